/*
 * Builds a meeting-agenda PDF by filling an HTML agenda template read from disk with per-applicant
 * HTML snippets stored in the database, then returns the path of the written PDF.
 * GenerateMeetingAgendaPDF drives the flow: it loads the main template and the snippets, queries
 * the exemption service once per applicant for levy numbers, fills the ##...## placeholders and
 * passes the finished HTML to CreatePdf. All relative paths resolve against the process's current
 * working directory.
 */
using iText.Html2pdf;
using EvtaZa.Data;
using EvtaZa.Data.GeneratedModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaZa.Services
{
    public class PDFService
    {
        /// <summary>
        /// Shared by every GenerateMeetingAgendaPDF call on this instance, one levy-number lookup
        /// per applicant.
        /// </summary>
        ExemptionService exemptionService = new ExemptionService();
        public async Task<string> GenerateMeetingAgendaPDF(List<ExemptionApplicant> exemptionApplicants, DateTime MeetingStartDateTime)
        {
            // Colons are avoided in the file name, for example 2024-03-05-14-30-00.
            string MeetingdateTimeStr = Convert.ToDateTime(MeetingStartDateTime).ToString("yyyy-MM-dd-HH-mm-ss");
            // A meeting at the same second overwrites the previous PDF.
            string path = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "HtmlTemplates", "AGENDA - Exemption Body Meeting " + MeetingdateTimeStr + ".pdf");

            // ReadAllText throws if the agenda template file is absent from the working directory.
            string MainTemplatehtml = System.IO.File.ReadAllText(Path.Combine(System.IO.Directory.GetCurrentDirectory(), "HtmlTemplates", "AgendaTemplate", "AGENDA - Exemption Body Meeting.Html"));
            string ExemptionApplicantHtml = await GetExemptionApplicantHtml();
            string ApplicationReasonHtml = await GetApplicationReasonHtml();

            string ApplicationReasons = "";
            string ExemptionApplicants = "";

            MainTemplatehtml = MainTemplatehtml.Replace("##Date##", MeetingStartDateTime.Date.ToString("dd-MM-yyyy"));
            // TimeSpan's default format gives hours, minutes and seconds, for example 14:30:00.
            MainTemplatehtml = MainTemplatehtml.Replace("##Time##", MeetingStartDateTime.TimeOfDay.ToString());
            string LevyNumbers = "";
            foreach (ExemptionApplicant applicant in exemptionApplicants)
            {
                // Reset per applicant so levy numbers don't carry over; each list keeps a trailing
                // ", ".
                LevyNumbers = "";
                List<LevyNumber> levyNumbers = await exemptionService.GetExemptionLevyNumbers(applicant.ExemptionId);
                foreach (var levyNumber in levyNumbers)
                {
                    // Applicants with levy numbers L1 and L2 get "L1, L2, "; applicants without
                    // any get an empty string.
                    LevyNumbers = LevyNumbers + levyNumber.LevyNo_LevyNumber + ", ";
                }

                // Replace substitutes every occurrence of the placeholder in the snippet, not just
                // the first.
                string ApplicantHtml = ExemptionApplicantHtml.Replace("##LevyNumbers##", LevyNumbers);
                ApplicantHtml = ApplicantHtml.Replace("##ApplicantName##", applicant.NameOfApplicant);
                // A null Address1 is passed to Replace as the new value, which clears the
                // placeholder rather than throwing.
                ApplicantHtml = ApplicantHtml.Replace("##Address##", applicant.Address1);
                // ApplicationReasons is always empty here, so the placeholder is cleared.
                ApplicantHtml = ApplicantHtml.Replace("##ApplicationReasons##", ApplicationReasons);
                // Applicant blocks are appended in the order of the input list.
                ExemptionApplicants = ExemptionApplicants + ApplicantHtml;
            }
            MainTemplatehtml = MainTemplatehtml.Replace("##Applicants##", ExemptionApplicants);
            // DateTime.ToString uses the current culture, so this text can differ from the fixed
            // dd-MM-yyyy date above.
            MainTemplatehtml = MainTemplatehtml.Replace("##DateTime##", MeetingStartDateTime.ToString());
            CreatePdf(MainTemplatehtml, path);
            return path;
        }
        public async Task<string> GetExemptionApplicantHtml()
        {
            string templateHtml = "";
            using (var _context = new EvtaZaContext())
            {
                // First throws if the template row is missing.
                templateHtml = _context.TemplateHTML.Where(x => x.HTMLDescription == "Exemption_Applicant_Entry").First().HtmlString;
            }
            // The query has already run synchronously, so the returned task is always complete.
            return await Task.FromResult(templateHtml);
        }
        public async Task<string> GetApplicationReasonHtml()
        {
            string templateHtml = "";
            using (var _context = new EvtaZaContext())
            {
                templateHtml = _context.TemplateHTML.Where(x => x.HTMLDescription == "Exemption_Application_Reason").First().HtmlString;
            }
            return await Task.FromResult(templateHtml);
        }
        public void CreatePdf(string html, string path)
        {
            try
            {
                ConverterProperties converterProperties = new ConverterProperties();
                // Relative image sources in the HTML resolve against TemplateImages; the trailing
                // separator makes URI resolution treat it as a folder rather than a file.
                converterProperties.SetBaseUri(Path.GetFullPath(Path.Combine("HtmlTemplates", "AgendaTemplate", "TemplateImages") + Path.DirectorySeparatorChar));
                // The FileStream is disposed even when the conversion throws.
                using var pdfStream = new FileStream(path, FileMode.Create);
                HtmlConverter.ConvertToPdf(html, pdfStream, converterProperties);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " - " + e.StackTrace);
                // The caller must not hand on the path of a missing or partial PDF.
                throw;
            }
        }
    }
}
