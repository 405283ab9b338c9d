/*
 * Sends notification emails by filling an HTML template and posting it as JSON to an HTTP endpoint
 * whose URL comes from configuration. Both send methods follow the same path: read the template,
 * replace two placeholders, wrap the result in a model, serialize it with Newtonsoft, post it and
 * turn the status code into a bool. The injected configuration is the only shared state, and each
 * call creates and disposes its own HttpClient.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JallaNo.Data.CustomModels;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace JallaNo.Data.Services
{
    public class MessageService
    {
        public MessageService(IConfiguration configuration)
        {
            Configuration = configuration;
        }
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Returns true only for a 2xx status; a failed connection makes PostAsync throw instead of
        /// returning false.
        /// </summary>
        public async Task<bool> SendEmail(string toAddress, string mailSubject, string applicantName, string mailBodyContent)
        {
            using var httpClient = new HttpClient();
            // The template path is built from the process working directory, so it resolves when
            // the app runs from its content root; a missing file throws before any request is sent.
            var body = File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "HtmlTemplates", "EmailNotificationTemplate", "EmailNotificationTemplate.Html"));
            // Replace swaps every occurrence of the placeholder, and a null applicantName removes
            // the placeholder instead of throwing.
            body = body.Replace("##ApplicantName##", applicantName);
            body = body.Replace("##EmailContent##", mailBodyContent);

            var info = new EmailInfoModel
            {
                toAddress = toAddress,
                mailsubject = mailSubject,
                mailbodyhtmlContent = body
            };
            string JSONString =JsonConvert.SerializeObject(info);
            // Reads the EmailAPISettings:PostURL key on each call.
            var url = Configuration.GetSection("EmailAPISettings").GetSection("PostURL").Value;
            HttpContent content = new StringContent(JSONString, Encoding.UTF8, "application/json");            
            using var response2 = await httpClient.PostAsync(url, content);

            if (response2.IsSuccessStatusCode)
            {
                return true;
            }
            return false;           
        }

        /// <summary>
        /// Works like SendEmail, but adds the file name and base64 text to the payload and posts to
        /// PostWithAttachmentURL; the base64 string is sent exactly as given, with no encoding or
        /// checks here.
        /// </summary>
        public async Task<bool> SendEmailWithAttachment(string toAddress, string mailSubject, string applicantName, string mailBodyContent,string base64,string filename)
        {
            using var httpClient = new HttpClient();
            var body = File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "HtmlTemplates", "EmailNotificationTemplate", "EmailNotificationTemplate.Html"));
            body = body.Replace("##ApplicantName##", applicantName);
            body = body.Replace("##EmailContent##", mailBodyContent);

            var info = new EmailInfoAttachmentModel
            {
                toAddress = toAddress,
                mailsubject = mailSubject,
                mailbodyhtmlContent = body,
                fileName=filename,
                base64=base64
            };
            string JSONString = JsonConvert.SerializeObject(info);
            var url = Configuration.GetSection("EmailAPISettings").GetSection("PostWithAttachmentURL").Value;
            HttpContent content = new StringContent(JSONString, Encoding.UTF8, "application/json");
            using var response2 = await httpClient.PostAsync(url, content);

            // Any non-2xx status, such as a 400 from the API, returns false with the response body
            // left unread.
            if (response2.IsSuccessStatusCode)
            {
                return true;
            }
            return false;
        }
    }
}
