/*
 * Drives the ViewAward page for awards created through DisputeAwardService, checking both the
 * database and the StandIns server's data folder. Each award carries an eight-character tag from a
 * new Guid in its case number, names and addresses, so lookups, file folders and outbox mails stay
 * distinct within the shared run. Open waits for the heading to show the case number before
 * returning, so each test starts on a loaded page.
 */
using System;
using System.IO;
using System.Linq;
using Bunit;
using JallaNo.Data.DatabaseContext;
using JallaNo.Data.FormModels;
using JallaNo.Data.GeneratedModels;
using JallaNo.Data.Services;
using JallaNo.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace App.Tests
{
    public class ViewAwardTests
    {
        /// <summary>A new award (commissioner and officer by name and e-mail, as the add dialog stores them).</summary>
        private static DisputeAward CreateAward(string tag)
        {
            var awards = TestApp.Get<DisputeAwardService>();
            awards.CreateCommissioner(new AddNewCommissionerFormModel { Name = "Commissioner " + tag, EmailAddress = $"commissioner-{tag}@example.com" });
            awards.CreateCaseManagementOfficer(new AddNewCaseManagementOfficerFormModel { CMO = "Officer " + tag, CMOEmail = $"cmo-{tag}@example.com" });
            // The award starts with a commissioner other than the tagged one, so choosing the
            // tagged one later shows as a change; its officer e-mail matches the officer created
            // above, which the rejection test relies on for the recipient and greeting.
            awards.CreateDisputeAward(new AddNewDisputeAwardFormModel
            {
                DispACmscaseNum = "CASE-" + tag, DispAApplicantName = "Applicant", DispACommissionerName = "Someone",
                DispACommissionerEmail = "someone@example.com", DispACmoemail = $"cmo-{tag}@example.com"
            });
            return TestApp.Get<JallaNoContext>().DisputeAward.Single(a => a.DispACmscaseNum == "CASE-" + tag);
        }

        private static IRenderedComponent<ViewAward> Open(BunitContext context, DisputeAward award)
        {
            var page = context.Render<ViewAward>(p => p.Add(v => v.CaseId, award.DispAId));
            page.WaitForAssertion(() => Assert.Contains(award.DispACmscaseNum, page.Find("h2").TextContent));
            return page;
        }

        [Fact]
        public void UpdateStoresTheChosenCommissionerAndUploadsTheChosenFilesToTheCaseFolder()
        {
            var tag = Guid.NewGuid().ToString("N")[..8];
            var award = CreateAward(tag);
            // Files written under this folder of the StandIns data are expected to appear as the
            // case's documents; seeding one first shows that uploads are added beside existing
            // files.
            var folder = Path.Combine(TestApp.StandInsData, "drive", "local-group", "Dispute Awards System", award.DispACmscaseNum);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "earlier.pdf"), "earlier");
            using var context = TestApp.NewContext("Admin");
            var page = Open(context, award);
            page.WaitForAssertion(() => Assert.Equal(new[] { "earlier.pdf" }, page.FindAll("li a").Select(a => a.TextContent)));

            // Only the name is chosen here; the stored e-mail asserted below must therefore come
            // from the commissioner record.
            page.FindAll(".rz-dropdown-item").First(i => i.TextContent.Contains("Commissioner " + tag)).Click();
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("award", "award.pdf"), InputFileContent.CreateFromText("annexure", "annexure.pdf"));
            page.Find("form").Submit();

            // Waits, for up to 20 seconds, until the page navigates to the award management list
            // before checking the folder and the database.
            TestApp.Eventually(() => context.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/DisputeAwardManagement"));
            Assert.Equal("annexure", File.ReadAllText(Path.Combine(folder, "annexure.pdf")));
            var stored = TestApp.Get<JallaNoContext>().DisputeAward.Single(a => a.DispAId == award.DispAId);
            Assert.Equal(("Commissioner " + tag, $"commissioner-{tag}@example.com"), (stored.DispACommissionerName, stored.DispACommissionerEmail));
            using var again = TestApp.NewContext("Admin");
            var reopened = Open(again, award);
            // A second context reloads the list, which must now show all three files in this
            // order.
            reopened.WaitForAssertion(() => Assert.Equal(new[] { "annexure.pdf", "award.pdf", "earlier.pdf" }, reopened.FindAll("li a").Select(a => a.TextContent)));
        }

        [Fact]
        public void ARejectedPerusalStoresTheReasonAndMailsTheOfficer()
        {
            var tag = Guid.NewGuid().ToString("N")[..8];
            var award = CreateAward(tag);
            using var context = TestApp.NewContext("Admin");
            var page = Open(context, award);

            page.FindAll("button").First(b => b.TextContent == "Update Perusal Outcome").Click();
            // The reason field appears only after Rejected is picked, so it is waited for.
            page.WaitForElements(".modal .rz-dropdown-item").First(i => i.TextContent.Contains("Rejected")).Click();
            page.WaitForElement("#RejectedReason").Change("Wrong employer " + tag);
            page.FindAll(".modal button").First(b => b.TextContent == "Notify").Click();

            page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
            var stored = TestApp.Get<JallaNoContext>().DisputeAward.Single(a => a.DispAId == award.DispAId);
            Assert.Equal(("Wrong employer " + tag, true), (stored.RejectedReason, stored.CMONotified));
            // The outbox is shared by every test in the run, so the mail is picked by its tagged
            // reason; Single fails if none or several match.
            var mail = Directory.GetFiles(Path.Combine(TestApp.StandInsData, "outbox")).Select(File.ReadAllText).Single(m => m.Contains("Wrong employer " + tag));
            // The officer's address and name come from the case management officer created along
            // with the award.
            Assert.Contains($"\"toAddress\":\"cmo-{tag}@example.com\"", mail);
            Assert.Contains("Dear Officer " + tag, mail);
        }
    }
}
