// Stand-in for iText pdfHTML (iText.Html2pdf): only ConverterProperties.SetBaseUri and
// HtmlConverter.ConvertToPdf, which hand the HTML on to iTextSharp.LGPLv2.Core's HtmlWorker.
using System.IO;
using System.Text.RegularExpressions;
using System.util;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace iText.Html2pdf
{
    public class ConverterProperties
    {
        public string BaseUri { get; private set; }

        public ConverterProperties SetBaseUri(string baseUri)
        {
            BaseUri = baseUri;
            return this;
        }
    }

    public static class HtmlConverter
    {
        /// <summary>Writes the HTML as an A4 PDF to the stream and closes the stream.</summary>
        public static void ConvertToPdf(string html, Stream pdfStream, ConverterProperties converterProperties)
        {
            var document = new Document(PageSize.A4);
            PdfWriter.GetInstance(document, pdfStream);
            document.Open();
            var properties = new NullValueDictionary<string, object>();
            if (converterProperties?.BaseUri != null)
                properties["img_baseurl"] = converterProperties.BaseUri;
            // HtmlWorker would print the head's title and style text as body text.
            html = Regex.Replace(html, @"<(head|title|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            foreach (var element in HtmlWorker.ParseToList(new StringReader(html), new StyleSheet(), properties))
                document.Add(element);
            document.Close();
            pdfStream.Dispose();
        }
    }
}
