/*
 * Sends a notification email by filling an HTML template and posting it as JSON to a configured
 * mail API. SendEmail loads the template from disk, swaps in the applicant name and body text,
 * wraps the result with recipient and subject in an EmailInfoModel, posts it to
 * EmailAPISettings:PostURL, and reports the HTTP outcome as a bool.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JallaNo.Data.CustomModels;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace EvtaZa.Services
{
    public class MessageService
    {
        public MessageService(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public async Task<bool> SendEmail(string toAddress, string mailSubject, string applicantName, string mailBodyContent)
        {
            using HttpClient client = new HttpClient();
            // The template path is built from the working directory, so it resolves when the
            // process runs from the content root.
            string path = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "HtmlTemplates", "EmailNotificationTemplate", "EmailNotificationTemplate.Html");
            // A missing template file throws here, before any request is sent.
            string EmailTemplateHtmlText = System.IO.File.ReadAllText(path);
            // Replace swaps every occurrence of each marker; mailBodyContent goes in as-is, so it
            // may carry HTML.
            EmailTemplateHtmlText = EmailTemplateHtmlText.Replace("##ApplicantName##", applicantName);
            EmailTemplateHtmlText = EmailTemplateHtmlText.Replace("##EmailContent##", mailBodyContent);
            EmailInfoModel emailInfoModel = new EmailInfoModel()
            {
                toAddress = toAddress,
                mailsubject = mailSubject,
                mailbodyhtmlContent = EmailTemplateHtmlText
            };
            var myContent = JsonConvert.SerializeObject(emailInfoModel);
            string address = Configuration.GetSection("EmailAPISettings").GetSection("PostURL").Value;
            HttpContent httpContent = new StringContent(myContent, System.Text.Encoding.UTF8, "application/json");

            using HttpResponseMessage httpResponseMessage = await client.PostAsync(address, httpContent);

            // Only a 2xx status gives true; a failure to reach the API throws from PostAsync
            // instead of returning false.
            if (httpResponseMessage.IsSuccessStatusCode)
                return true;
            else
                return false;
        }
    }
}
