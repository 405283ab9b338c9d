using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bunit;
using JallaNo.Data.DatabaseContext;
using JallaNo.Data.FormModels;
using JallaNo.Data.GeneratedModels;
using JallaNo.Data.Services;
using JallaNo.Pages;
using JallaNo.Pages.Dialogs;
using JallaNo.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;

namespace App.Tests
{
    public class DisputeAwardManagementTests
    {
        /// <summary>
        /// Creates the award through the service, then finds it again by case number to get the
        /// stored row with its generated DispAId.
        /// </summary>
        private static DisputeAward CreateAward(string caseNumber)
        {
            TestApp.Get<DisputeAwardService>().CreateDisputeAward(new AddNewDisputeAwardFormModel { DispACmscaseNum = caseNumber, DispAApplicantName = "Applicant", DispACmoemail = "cmo@example.com" });
            // Single throws if two rows share the case number, so every caller passes a tagged,
            // unique number.
            return TestApp.Get<JallaNoContext>().DisputeAward.Single(a => a.DispACmscaseNum == caseNumber);
        }

        /// <summary>An award whose document the signing service holds, in process, then completed or rejected by the signer.</summary>
        private static async Task<DisputeAward> SignedAward(string caseNumber, string signerAct)
        {
            var award = CreateAward(caseNumber);
            var document = Path.Combine(Path.GetTempPath(), caseNumber + ".pdf");
            File.WriteAllText(document, "award");
            var http = new HttpClient();
            // The response body is handed unchanged to UpdateSignFlowStatus below, which stores
            // what the signing service answered for this award.
            var sent = await http.PostAsync(TestApp.StandInsUrl + "/signiflow/SendSignFlowDocument", new FormUrlEncodedContent(new Dictionary<string, string> { ["docname"] = document, ["emails"] = "c@example.com" }));
            var awards = TestApp.Get<DisputeAwardService>();
            await awards.UpdateSignFlowStatus(award, await sent.Content.ReadAsStringAsync(), "Pending");
            await awards.UpdateDisputeAwardStatus(award.DispAId, (int)DisputeAwardService.DisputeAwardStatus.InProcess);
            award = await awards.GetDisputeAwardsFromId(award.DispAId);
            (await http.PostAsync($"{TestApp.StandInsUrl}/signiflow/documents/{award.DocFieldId}/{signerAct}", null)).EnsureSuccessStatusCode();
            return award;
        }

        /// <summary>The case numbers in the grid of the named tab (all pages).</summary>
        private static IEnumerable<string> Listed(IRenderedComponent<DisputeAwardManagement> page, string tab)
        {
            // Tab titles are read in render order so that a title's position can pick the grid at
            // the same position; this relies on one grid per tab, in the same order.
            var titles = page.FindComponents<RadzenTabsItem>().Select(t => t.Instance.Text).ToList();
            // Instance.Data is the whole bound list rather than the visible page, so awards on
            // later pages count too. An unknown tab gives IndexOf -1 and the indexer throws.
            return page.FindComponents<RadzenDataGrid<DisputeAward>>()[titles.IndexOf(tab)].Instance.Data.Select(a => a.DispACmscaseNum);
        }

        [Fact]
        public async Task TheGridsListTheAwardsByStatusAfterTheSigningServiceWasPolled()
        {
            // The first eight hex digits of a new GUID, e.g. "3f9a0c1e", appended to every case
            // number in this test.
            var tag = Guid.NewGuid().ToString("N")[..8];
            var waiting = CreateAward("WAIT-" + tag).DispACmscaseNum;
            var completed = (await SignedAward("DONE-" + tag, "Completed")).DispACmscaseNum;
            var rejected = (await SignedAward("REJ-" + tag, "Rejected")).DispACmscaseNum;

            using var context = TestApp.NewContext("Admin");
            var page = context.Render<DisputeAwardManagement>();

            // Retries until the page has loaded its data; the later checks run once this has
            // passed.
            page.WaitForAssertion(() => Assert.Contains(waiting, Listed(page, "Not Assigned")));
            Assert.Contains(completed, Listed(page, "To be Distributed to CMO"));
            // Filtering by the tag keeps only this test's three awards. The exact match shows that
            // only the rejected one stays In Process: the completed one has moved on and the
            // waiting one was never sent.
            Assert.Equal(new[] { rejected }, Listed(page, "In Process").Where(c => c.EndsWith(tag)));
            Assert.Equal(new[] { rejected }, Listed(page, "Rejected by signer").Where(c => c.EndsWith(tag)));
        }

        [Fact]
        public void AnAddedAwardIsListedAndSendForSigningOffersTheFilesOfItsCaseFolder()
        {
            var tag = Guid.NewGuid().ToString("N")[..8];
            var awards = TestApp.Get<DisputeAwardService>();
            // Tagged names let the dialog's dropdowns below pick these entries among those of
            // other tests.
            awards.CreateCommissioner(new AddNewCommissionerFormModel { Name = "Commissioner " + tag, EmailAddress = $"commissioner-{tag}@example.com" });
            awards.CreateCaseManagementOfficer(new AddNewCaseManagementOfficerFormModel { CMO = "Officer " + tag, CMOEmail = $"cmo-{tag}@example.com" });
            // Enough awards before it that the new one is listed pages further on.
            for (var n = 0; n < 10; n++) CreateAward($"OLD-{n}-{tag}");
            var caseNumber = "NEW-" + tag;
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<DisputeAwardManagement>();
            // Waits for the first render that has grids, so the add button and the tabs exist.
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<RadzenDataGrid<DisputeAward>>()));

            page.FindAll("button").First(b => b.TextContent.Contains("Add New Dispute Award")).Click();
            // WaitForElement waits for the modal's form to render before typing into it.
            page.WaitForElement("#DispACmscaseNum").Change(caseNumber);
            page.Find("#DispAApplicantName").Change("Acme Ltd");
            page.FindAll(".modal .rz-dropdown-item").First(i => i.TextContent.Contains("Commissioner " + tag)).Click();
            page.FindAll(".modal .rz-dropdown-item").First(i => i.TextContent.Contains("Officer " + tag)).Click();
            // Supplies the initial award file that the add form takes.
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("initial", "initial.pdf"));
            page.Find(".modal form").Submit();

            page.WaitForAssertion(() => Assert.Contains(caseNumber, Listed(page, "Not Assigned")));
            // The modal closes once the award has been stored.
            Assert.Empty(page.FindAll(".modal"));

            var folder = Path.Combine(TestApp.StandInsData, "drive", "local-group", "Dispute Awards System", caseNumber);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "annexure.pdf"), "annexure");
            File.WriteAllText(Path.Combine(folder, "award.pdf"), "award");
            // Index 0 is the first tab's grid, the one Listed reads as "Not Assigned" here.
            var grid = page.FindComponents<RadzenDataGrid<DisputeAward>>()[0];
            // The grid pages, so it clicks Next until the new row is shown, at most 50 times. If
            // the row never appears, First on the next line throws.
            for (var turn = 0; turn < 50 && !grid.FindAll("tr").Any(r => r.TextContent.Contains(caseNumber)); turn++)
                grid.Find(".rz-paginator-next").Click();
            grid.FindAll("tr").First(r => r.TextContent.Contains(caseNumber)).QuerySelectorAll("button").First(b => b.TextContent.Contains("Send for Signing")).Click();

            page.WaitForAssertion(() => Assert.Contains("Select Document to Send for Signing", page.Find(".modal").TextContent));
            var dialog = page.FindComponent<SelectDocumentForSigning>().Instance;
            // The dialog receives the award of the row whose button was clicked, together with a
            // Graph service for reading the case folder.
            Assert.Equal(caseNumber, dialog.disputeAward.DispACmscaseNum);
            Assert.NotNull(dialog.GraphService);
            // Each file of the case folder becomes an entry, numbered from 0 in the order shown.
            Assert.Equal(new[] { (0, "annexure.pdf"), (1, "award.pdf") }, dialog.docList.Select(d => (d.Id, d.Name)));
        }

        [Fact]
        public async Task DeletingAnAwardFlagsThatAwardAndAddsNoRow()
        {
            var award = CreateAward("DEL-" + Guid.NewGuid().ToString("N")[..8]);

            // Deletion takes the award's id together with a form model and reports success as
            // true.
            Assert.True(await TestApp.Get<DisputeAwardService>().DeleteDisputeAward(award.DispAId, new AddNewDisputeAwardFormModel { DispACmscaseNum = award.DispACmscaseNum, DispAApplicantName = "Applicant", DispACmoemail = "cmo@example.com" }));

            var stored = TestApp.Get<JallaNoContext>().DisputeAward.Where(a => a.DispACmscaseNum == award.DispACmscaseNum).Select(a => new { a.DispAId, a.DispAIsDeleted }).ToList();
            // One row with the same id, now flagged deleted: deletion updates the row rather than
            // removing it or adding a row.
            Assert.Equal(new[] { new { award.DispAId, DispAIsDeleted = (bool?)true } }, stored);
        }

        [Fact]
        public async Task ACompletedAwardThatWasArchivedStaysArchivedAtTheNextPoll()
        {
            var award = await SignedAward("ARCH-" + Guid.NewGuid().ToString("N")[..8], "Completed");
            var awards = TestApp.Get<DisputeAwardService>();
            // The first poll sees the signer's completion and moves the award on.
            await awards.GetAllSentSigniflowItems();
            // The award is archived between two polls.
            await awards.UpdateDisputeAwardStatus(award.DispAId, (int)DisputeAwardService.DisputeAwardStatus.Archived);

            // The second poll must leave the Archived status in place; the assertion below would
            // fail if the poll moved the award back.
            await awards.GetAllSentSigniflowItems();

            Assert.Contains(await awards.GetAllArchivedDisputeAwards(), a => a.DispAId == award.DispAId);
        }

        /// <summary>The Send for Signing dialog of a new award whose case folder holds the given files, as the page opens it.</summary>
        private static async Task<(DisputeAward, IRenderedComponent<SelectDocumentForSigning>)> SigningDialog(BunitContext context, params string[] files)
        {
            var award = CreateAward("SIGN-" + Guid.NewGuid().ToString("N")[..8]);
            // CreateDirectory returns the folder's DirectoryInfo and does nothing if the folder
            // already exists.
            var folder = Directory.CreateDirectory(Path.Combine(TestApp.StandInsData, "drive", "local-group", "Dispute Awards System", award.DispACmscaseNum));
            // Each file's content is its own name.
            foreach (var file in files) File.WriteAllText(Path.Combine(folder.FullName, file), file);
            // Taken from the context's services, so a configuration the test registered on the
            // context first is the one used.
            var teams = context.Services.GetRequiredService<MSTeamsService>();
            // A token, an auth provider built from it and a Graph service built from that, in that
            // order.
            var graph = await teams.GetGraphService(await teams.GetAuthProvider(await teams.GetToken()));
            // Renders the dialog with the parameters the page passes, numbering the files from 0
            // in the order given.
            return (award, context.Render<SelectDocumentForSigning>(p => p
                .Add(d => d.ShowDialog, true).Add(d => d.disputeAward, award).Add(d => d.GraphService, graph)
                .Add(d => d.docList, files.Select((file, i) => new SelectDocumentForSigningFormModel { Id = i, Name = file }).ToList())));
        }

        /// <summary>
        /// Finds the award by its id; Single throws if the row is missing.
        /// </summary>
        private static DisputeAward Stored(DisputeAward award) => TestApp.Get<JallaNoContext>().DisputeAward.Single(a => a.DispAId == award.DispAId);

        [Fact]
        public async Task ADocumentTheSigningServiceRefusesMarksTheAwardAsASigningError()
        {
            using var context = TestApp.NewContext("Admin");
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddConfiguration(TestApp.Get<IConfiguration>())
                .AddInMemoryCollection(new Dictionary<string, string> { ["BaseSigniflowEndPoint"] = TestApp.StandInsUrl + "/no-signing/" }).Build());
            // Called after the override is registered, so the dialog's services read the replaced
            // endpoint.
            var (award, dialog) = await SigningDialog(context, "award.pdf");

            dialog.Find("button.btn-primary").Click();

            // New awards start as NotAssigned, so any change shows that the send has finished.
            TestApp.Eventually(() => Stored(award).DispAStatusId != (short)DisputeAwardService.DisputeAwardStatus.NotAssigned);
            // The refusal leaves the award marked as a signing error, with no signing document id
            // stored.
            Assert.Equal(((short?)DisputeAwardService.DisputeAwardStatus.SigniFlowError, null), (Stored(award).DispAStatusId, Stored(award).DocFieldId));
        }

        [Fact]
        public async Task SendingADocumentLeavesOtherFilesInTheTemporaryUploadsFolder()
        {
            // The path is relative to the working directory; the GUID name stands for a file of
            // some other send.
            var other = Path.Combine("data", "TemporaryUploads", Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(other, "another user's document");
            using var context = TestApp.NewContext("Admin");
            var (award, dialog) = await SigningDialog(context, "award.pdf");

            dialog.Find("button.btn-primary").Click();

            // Waits until the send has finished before checking the folder.
            TestApp.Eventually(() => Stored(award).DispAStatusId == (short)DisputeAwardService.DisputeAwardStatus.InProcess);
            Assert.True(File.Exists(other));
            // Removes the file, since the folder outlives the test.
            File.Delete(other);
        }

        [Fact]
        public async Task SendingFromAnEmptyCaseFolderReportsTheErrorToTheRenderer()
        {
            using var context = TestApp.NewContext("Admin");
            // No files, so the dialog gets an empty document list.
            var (_, dialog) = await SigningDialog(context);

            await dialog.Find("button.btn-primary").ClickAsync(new MouseEventArgs());

            // The renderer's UnhandledException task completes with the exception the click
            // raised. WaitAsync throws a TimeoutException if none comes within 20 seconds, and
            // IsType requires exactly IndexOutOfRangeException.
            Assert.IsType<IndexOutOfRangeException>(await context.Renderer.UnhandledException.WaitAsync(TimeSpan.FromSeconds(20)));
        }
    }
}
