/*
 * Calls the program's own services against the StandIns server at TestApp.StandInsUrl, and checks
 * effects in its data folder TestApp.StandInsData or in the database. The areas covered are drive
 * files, Teams meetings, token errors, both MessageService classes, the agenda PDF and the
 * Signiflow round trip of dispute awards. SignIn runs three steps: take a token, build an auth
 * provider from it, then build a GraphServiceClient. SendForSigning repeats the same three steps
 * inline. Folder names, subjects and case numbers carry a fresh Guid, so runs sharing the data
 * folder and database find only their own items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Bunit;
using EvtaZa.Data;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using JallaNo.Data.DatabaseContext;
using JallaNo.Data.FormModels;
using JallaNo.Data.Services;
using JallaNo.Pages.Dialogs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Xunit;

namespace App.Tests
{
    /// <summary>The program's joins to the outside services, through its own services, against the StandIns server.</summary>
    public class OutsideServicesTests
    {
        /// <summary>
        /// Returns the service with the client, because each service method takes the client as a
        /// parameter.
        /// </summary>
        private static async Task<(EvtaZa.Services.MSTeamsService, GraphServiceClient)> SignIn()
        {
            var teams = TestApp.Get<EvtaZa.Services.MSTeamsService>();
            var graph = await teams.GetGraphService(await teams.GetAuthProvider(await teams.GetToken()));
            return (teams, graph);
        }

        [Fact]
        public async Task DriveFilesUploadListDownloadAndDelete()
        {
            var (teams, graph) = await SignIn();
            var folder = "ExemptionSystem/" + Guid.NewGuid().ToString("N");

            // The folder is created before the upload into it.
            await teams.CreateUserFolder(graph, folder + "/Attachments");
            await teams.UploadFile(graph, new MemoryStream(Encoding.UTF8.GetBytes("levy proof")), folder + "/Attachments/proof 1.txt");

            // The upload lands on disk under drive/local-group followed by the same relative path.
            Assert.True(File.Exists(Path.Combine(TestApp.StandInsData, "drive", "local-group", folder, "Attachments", "proof 1.txt")));
            // The listing must hold exactly this one name.
            Assert.Equal(new[] { "proof 1.txt" }, (await teams.GetFolderFiles(graph, folder + "/Attachments")).Select(f => f.Name));
            var url = await teams.GetFileDownloadUrl(graph, folder + "/Attachments/proof 1.txt");
            // The download URL is fetched without any token and must return the uploaded text.
            Assert.Equal("levy proof", await new HttpClient().GetStringAsync(url));

            await teams.DeleteFile(graph, folder + "/Attachments/proof 1.txt");
            // After the delete, the folder lists nothing.
            Assert.Empty(await teams.GetFolderFiles(graph, folder + "/Attachments"));
        }

        [Fact]
        public async Task AScheduledMeetingIsListedAndStored()
        {
            var (teams, graph) = await SignIn();
            var subject = "Exemption meeting " + Guid.NewGuid().ToString("N");
            // Three days ahead, so the meeting counts as upcoming.
            var start = DateTime.Now.AddDays(3);
            var attendees = new List<Attendee> { new Attendee { EmailAddress = new EmailAddress { Address = "board@example.com" }, Type = AttendeeType.Required } };

            await teams.ScheduleTeamsMeeting(graph, subject, "<p>Agenda</p>", start, start.AddHours(1), 42, attendees);

            // GetMeetings must return the new event, and with a web link.
            Assert.Contains(await teams.GetMeetings(graph), e => e.Subject == subject && !string.IsNullOrEmpty(e.WebLink));
            using var db = new EvtaZaContext();
            // The subject is unique, so Single finds this run's row; 42 was passed as the
            // exemption id, and the attendee's address is stored as it was given.
            var stored = db.ExemptionMeetings.Single(m => m.ExemptionMeetingSubject == subject);
            Assert.Equal(42, stored.ExemptionId);
            Assert.Equal("board@example.com", stored.ExemptionMeetingAttendeesEmail);
            Assert.False(string.IsNullOrEmpty(stored.TeamsMeetingLink));
        }

        [Fact]
        public async Task AWrongSecretGivesTheTokenEndpointsErrorAndNoToken()
        {
            // Configuration sources added later win, so only clientSecret is overridden and all
            // other settings come from the test app.
            var settings = new ConfigurationBuilder().AddConfiguration(TestApp.Get<IConfiguration>())
                .AddInMemoryCollection(new Dictionary<string, string> { ["MSGraphSettings:clientSecret"] = "not-the-secret" }).Build();

            // A fresh service built on these settings; GetToken must throw
            // InvalidOperationException carrying the token endpoint's error text.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => new EvtaZa.Services.MSTeamsService(settings).GetToken());
            Assert.Contains("Invalid client secret", error.Message);
        }

        [Fact]
        public async Task UpcomingMeetingsOfEveryPageAreListedButNotOneThatStartedAnHourAgo()
        {
            var (teams, graph) = await SignIn();
            var tag = Guid.NewGuid().ToString("N");
            // Eleven upcoming meetings share one tag, and the count check below needs all eleven
            // in the result of GetMeetings.
            for (var i = 0; i < 11; i++)
                await teams.ScheduleTeamsMeeting(graph, $"Upcoming {tag} {i}", "<p>Agenda</p>", DateTime.Now.AddDays(2), DateTime.Now.AddDays(2).AddHours(1), 42, new List<Attendee>());
            // Meetings are made in South African time; this one began an hour ago.
            var started = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow.AddHours(-1), "South Africa Standard Time");
            await teams.ScheduleTeamsMeeting(graph, "Started " + tag, "<p>Agenda</p>", started, started.AddHours(2), 42, new List<Attendee>());

            var listed = (await teams.GetMeetings(graph)).Select(e => e.Subject).ToList();
            Assert.Equal(11, listed.Count(s => s.StartsWith("Upcoming " + tag)));
            Assert.DoesNotContain("Started " + tag, listed);
            // The meetings dialog shows five a page; these would push other meetings off its first.
            foreach (var file in Directory.GetFiles(Path.Combine(TestApp.StandInsData, "events")).Where(f => File.ReadAllText(f).Contains(tag)))
                File.Delete(file);
        }

        [Fact]
        public async Task BothMessageServicesPutTheFilledTemplateInTheOutbox()
        {
            var first = Guid.NewGuid().ToString("N");
            var second = Guid.NewGuid().ToString("N");

            // For EvtaZa the third argument follows "Dear" in the mail, and the fourth must
            // replace the ##EmailContent## placeholder; both calls must return true.
            Assert.True(await TestApp.Get<EvtaZa.Services.MessageService>().SendEmail("a@example.com", "Application", "Acme " + first, "Received"));
            // For JallaNo the third argument follows "Dear" as well, and the fourth is the mail's
            // content.
            Assert.True(await TestApp.Get<JallaNo.Data.Services.MessageService>().SendEmail("b@example.com", "Award", "Officer", "Perused " + second));

            // Reads every outbox file, including ones from earlier runs; the Guids pick out this
            // run's mails.
            var mails = Directory.GetFiles(Path.Combine(TestApp.StandInsData, "outbox")).Select(File.ReadAllText).ToList();
            Assert.Contains(mails, m => m.Contains("Dear Acme " + first) && m.Contains("a@example.com") && !m.Contains("##EmailContent##"));
            Assert.Contains(mails, m => m.Contains("Dear Officer") && m.Contains("Perused " + second) && m.Contains("b@example.com"));
        }

        [Fact]
        public async Task TheAgendaPdfNamesTheApplicantsAndTheirLevyNumbers()
        {
            var exemptions = TestApp.Get<ExemptionService>();
            var name = "Applicant" + Guid.NewGuid().ToString("N")[..8];
            var applicant = new ExemptionApplicant { NameOfApplicant = name, Address1 = "Durban", DateOfCreation = DateTime.Now };
            await exemptions.CreateExemption(applicant);
            await exemptions.CreateExemptionLevyNumber(new LevyNumber { LevyNo_ExemptionID = applicant.ExemptionId, LevyNo_LevyNumber = "L9917", LevyNo_CreateDate = DateTime.Now });

            // The date is pushed ahead by ExemptionId seconds, so each run asks for a different
            // meeting date.
            var path = await TestApp.Get<PDFService>().GenerateMeetingAgendaPDF(new List<ExemptionApplicant> { applicant }, DateTime.Now.AddSeconds(applicant.ExemptionId));

            var reader = new iTextSharp.text.pdf.PdfReader(path);
            // Reads each page's raw content stream decoded as Latin-1, not extracted text, so the
            // name and levy number must appear literally in that stream.
            var text = string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(p => Encoding.Latin1.GetString(reader.GetPageContent(p))));
            Assert.Contains(name, text);
            Assert.Contains("L9917", text);
            // Deletes the generated file after reading it.
            File.Delete(path);
        }

        [Fact]
        public async Task SignedDocumentsMoveOnAndRejectedOnesAreListed()
        {
            var completed = await SendForSigning();
            var rejected = await SendForSigning();
            var http = new HttpClient();
            (await http.PostAsync($"{TestApp.StandInsUrl}/signiflow/documents/{completed.DocFieldId}/Completed", null)).EnsureSuccessStatusCode();
            (await http.PostAsync($"{TestApp.StandInsUrl}/signiflow/documents/{rejected.DocFieldId}/Rejected", null)).EnsureSuccessStatusCode();

            var awards = TestApp.Get<DisputeAwardService>();
            // This call reads the Signiflow statuses; afterwards the completed award must be among
            // those distributed to CMO and the rejected one among the rejected items.
            await awards.GetAllSentSigniflowItems();

            Assert.Contains(await awards.GetAllDisputeAwardsDistributedToCMO(), a => a.DispAId == completed.DispAId);
            Assert.Contains(await awards.GetAllRejectedSigniflowItems(), a => a.DispAId == rejected.DispAId);
        }

        /// <summary>An award with a file in its case folder, sent through SelectDocumentForSigning.</summary>
        private static async Task<JallaNo.Data.GeneratedModels.DisputeAward> SendForSigning()
        {
            // Unique case number, used to find the created award again and to name its folder.
            var caseNumber = "CASE-" + Guid.NewGuid().ToString("N")[..8];
            var awards = TestApp.Get<DisputeAwardService>();
            await awards.CreateDisputeAward(new AddNewDisputeAwardFormModel { DispACmscaseNum = caseNumber, DispAApplicantName = "Applicant", DispACommissionerEmail = "commissioner@example.com" });
            // The award is read back by case number to get its DispAId.
            var award = TestApp.Get<JallaNoContext>().DisputeAward.Single(a => a.DispACmscaseNum == caseNumber);
            // The dialog's MSTeamsService is the page's (one per circuit), which built the Graph client.
            using var context = TestApp.NewContext("Admin");
            // Taken from the context's services, so the dialog rendered below gets this same
            // instance.
            var teams = context.Services.GetRequiredService<JallaNo.Services.MSTeamsService>();
            var graph = await teams.GetGraphService(await teams.GetAuthProvider(await teams.GetToken()));
            await teams.CreateUserFolder(graph, "/Dispute Awards System/" + caseNumber);
            await teams.UploadFile(graph, new MemoryStream(Encoding.UTF8.GetBytes("award")), "/Dispute Awards System/" + caseNumber + "/award.pdf");

            var dialog = context.Render<SelectDocumentForSigning>(p => p
                .Add(d => d.ShowDialog, true)
                .Add(d => d.disputeAward, award)
                .Add(d => d.GraphService, graph)
                .Add(d => d.docList, new List<SelectDocumentForSigningFormModel> { new SelectDocumentForSigningFormModel { Id = 0, Name = "award.pdf" } }));
            // Matches the button's text exactly, without trimming.
            dialog.FindAll("button").Single(b => b.TextContent == "Send for Signing").Click();

            JallaNo.Data.GeneratedModels.DisputeAward sent = null;
            // Re-reads the award until its status id is 4; `sent` keeps the last row read.
            TestApp.Eventually(() => (sent = TestApp.Get<JallaNoContext>().DisputeAward.Single(a => a.DispAId == award.DispAId)).DispAStatusId == 4);
            Assert.Equal("Pending", sent.SignFlowStatus);
            return sent;
        }

        [Fact]
        public async Task AnErrorReplyFromTheTokenEndpointRaisesAnError()
        {
            // The StandIns server's drive paths answer a request without a token with a JSON error reply.
            var configuration = new ConfigurationBuilder().AddConfiguration(TestApp.Get<IConfiguration>())
                .AddInMemoryCollection(new Dictionary<string, string> { ["MSGraphSettings:Instance"] = TestApp.StandInsUrl + "/v1.0/groups/local-group/drive" }).Build();

            // JallaNo's service reports the error reply as KeyNotFoundException, where EvtaZa's
            // raises InvalidOperationException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => new JallaNo.Services.MSTeamsService(configuration).GetToken());
        }
    }
}
