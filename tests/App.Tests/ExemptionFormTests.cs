using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AngleSharp.Dom;
using Bunit;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Pages;
using EvtaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Xunit;
using Status = EvtaZa.Services.ExemptionService.ExemptStatuses;

namespace App.Tests
{
    /// <summary>The exemption form's jobs: applying, saving a draft, reviewing, approving and declining.</summary>
    public class ExemptionFormTests
    {
        /// <summary>
        /// One service instance shared by all tests; its tasks are awaited with .Result because
        /// most tests are synchronous.
        /// </summary>
        private static readonly ExemptionService Exemptions = TestApp.Get<ExemptionService>();

        [Fact]
        public void AUserSubmitsAnApplicationWithLevyNumbersTypeAndFiles()
        {
            var user = TestApp.CreateUser();
            var name = "Acme " + Guid.NewGuid().ToString("N")[..8];

            var stored = Submit(user, name);

            Assert.Equal(name, stored.NameOfApplicant);
            Assert.Equal((int)Status.Submitted, stored.ExemptionStatusId);
            // The type stored is the one Submit picks as "General Exemption".
            Assert.Equal(1, stored.ExemptionTypeId);
            Assert.True(stored.EmployerAMemberOfMedicalAid);
            // Levy numbers are stored in the order they were added.
            Assert.Equal(new[] { "L100", "L200" }, Exemptions.GetExemptionLevyNumbers(stored.ExemptionId).Result.Select(l => l.LevyNo_LevyNumber));
            // The case folder is named after the applicant, a dash, then the application's id,
            // e.g. "Acme 1a2b3c4d-57".
            var folder = Path.Combine(TestApp.StandInsData, "drive", "local-group", "ExemptionSystem", "ExemptionApplicantFiles", $"{name}-{stored.ExemptionId}");
            // Files from the attachment input land in File_Attachments. They are sorted because
            // GetFiles gives no fixed order.
            Assert.Equal(new[] { "proof.txt", "statements.txt" }, Directory.GetFiles(Path.Combine(folder, "File_Attachments")).Select(Path.GetFileName).Order());
            // Files from the medical-aid input go to their own folder, with the content Upload
            // gave them.
            Assert.Equal("content of medical.txt", File.ReadAllText(Path.Combine(folder, "Medical_Aid", "medical.txt")));
            // The Outcomes folder is created at submission even though nothing is put in it.
            Assert.True(Directory.Exists(Path.Combine(folder, "Outcomes")));
            // Each outbox file is one message as text, so the recipient, subject and applicant
            // name are all matched in it.
            Assert.Contains(Outbox(), m => m.Contains(user.Email) && m.Contains("Exemption Application Submitted") && m.Contains(name));
        }

        [Fact]
        public void SubmitIsDisabledUntilTheTypesAttachmentsArePicked()
        {
            using var context = TestApp.NewContext("User");
            var page = context.Render<ExemptionForm>();
            // A local function that finds the button again on each call, because a rerender
            // replaces the element found before.
            IElement Submit() => page.FindAll("button").Single(b => b.TextContent == "Submit Application");

            Upload(page, "fileInput", "statements.txt");
            // One of the two attachments is not enough to enable the button.
            Assert.True(Submit().HasAttribute("disabled"));

            Upload(page, "fileInput", "proof.txt");
            Assert.False(Submit().HasAttribute("disabled"));
        }

        [Fact]
        public void ANewApplicationWithADetailMissingIsNotCalledSubmitted()
        {
            var user = TestApp.CreateUser();
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = context.Render<ExemptionForm>();
            // The telephone field is left empty.
            Fill(page, "Missing " + Guid.NewGuid().ToString("N")[..8], user.Email, "telephone");

            page.Find("form#ExemptionForm").Submit();

            WaitForNavigation(context, "ManageExemptionsUser");
            Assert.Equal((int)Status.DetailsMissing, OnlyApplicationOf(user).ExemptionStatusId);
            // Neither the page's notifications nor the mail may call the incomplete application
            // submitted.
            Assert.DoesNotContain(context.Services.GetRequiredService<NotificationService>().Messages, m => m.Summary.Contains("Submitted"));
            Assert.DoesNotContain(Outbox(), m => m.Contains(user.Email) && m.Contains("Submitted"));
        }

        [Fact]
        public void AFileOverTheSizeLimitIsRefusedAndLaterFilesKeepTheirNames()
        {
            var user = TestApp.CreateUser();
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = context.Render<ExemptionForm>();
            var name = "Big " + Guid.NewGuid().ToString("N")[..8];
            Fill(page, name, user.Email);

            page.FindComponents<InputFile>().Single(f => (string)f.Instance.AdditionalAttributes["id"] == "fileInput")
                .UploadFiles(InputFileContent.CreateFromBinary(new byte[15 * 1024 * 1024 + 1], "scan.pdf"));
            // The refusal is shown as an error notification.
            page.WaitForAssertion(() => Assert.Contains(context.Services.GetRequiredService<NotificationService>().Messages, m => m.Severity == NotificationSeverity.Error));
            Upload(page, "fileInput", "statements.txt", "proof.txt");
            page.Find("form#ExemptionForm").Submit();

            WaitForNavigation(context, "ManageExemptionsUser");
            var folder = Path.Combine(TestApp.StandInsData, "drive", "local-group", "ExemptionSystem", "ExemptionApplicantFiles", $"{name}-{OnlyApplicationOf(user).ExemptionId}", "File_Attachments");
            // Only the two later files are stored, under their own names, so the refused file took
            // no slot or name.
            Assert.Equal(new[] { "proof.txt", "statements.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
            Assert.Equal("content of proof.txt", File.ReadAllText(Path.Combine(folder, "proof.txt")));
        }

        /// <summary>
        /// With the telephone empty the draft is "Details Missing". With no field left empty, since
        /// null matches no id in Fill, it is a plain draft.
        /// </summary>
        [Theory]
        [InlineData("telephone", Status.DetailsMissing, "Details Missing")]
        [InlineData(null, Status.Draft, "Draft")]
        public void ADraftIsDetailsMissingWhenAFieldIsEmptyAndDraftOtherwise(string emptyField, Status status, string history)
        {
            var user = TestApp.CreateUser();
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = context.Render<ExemptionForm>();
            Fill(page, "Draft " + Guid.NewGuid().ToString("N")[..8], user.Email, emptyField);

            page.FindAll("button").Single(b => b.TextContent == "Save Draft").Click();

            WaitForNavigation(context, "ManageExemptionsUser");
            var stored = OnlyApplicationOf(user);
            Assert.Equal((int)status, stored.ExemptionStatusId);
            // Single: saving a new draft writes exactly one history entry.
            Assert.Equal(history, Exemptions.GetExemptionHistory(stored.ExemptionId).Result.Single().EH_Title);
            Assert.Contains(Outbox(), m => m.Contains(user.Email) && m.Contains("Exemption Application Draft Saved"));
        }

        [Fact]
        public void ABadEmailAddressShowsTheValidatorsMessageAndSavesNothing()
        {
            var user = TestApp.CreateUser();
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = context.Render<ExemptionForm>();
            Fill(page, "Acme", "not-an-address");

            page.Find("form#ExemptionForm").Submit();

            // The validator's message is shown on the page.
            page.WaitForAssertion(() => Assert.Contains("Please enter a valid email address.", page.Markup));
            // Nothing is stored for the user.
            Assert.Empty(Exemptions.GetUserExemptions(user.Id).Result);
        }

        [Fact]
        public void AUsersUpdateKeepsTheApplicationsAffidavit()
        {
            var user = TestApp.CreateUser();
            var applied = Submit(user, "Update " + Guid.NewGuid().ToString("N")[..8]);

            var updated = UpdateContactPerson(user, applied);
            // The submitted application has an affidavit, so the equality below is a real check.
            Assert.NotNull(applied.ExemptionAffidavitID);
            Assert.Equal(applied.ExemptionAffidavitID, updated.ExemptionAffidavitID);
        }

        [Fact]
        public async Task AnUpdateOfAnApplicationWithDetailsMissingReturnsToTheList()
        {
            var user = TestApp.CreateUser();
            // The application is created directly in the DetailsMissing state, without the form.
            var applied = Exemptions.GetExemption((await TestExemptions.Create(user.Id, (int)Status.DetailsMissing)).ExemptionId).Result;

            // The helper's own checks are this test's checks: it must reach the user list with the
            // new contact person and an unchanged creation date.
            UpdateContactPerson(user, applied);
        }

        [Fact]
        public void AnApplicationWithoutTheTypesAttachmentsOpensWithThemIncomplete()
        {
            var user = TestApp.CreateUser();
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var draft = context.Render<ExemptionForm>();
            // No files are uploaded before the draft is saved.
            Fill(draft, "No files " + Guid.NewGuid().ToString("N")[..8], user.Email);
            draft.FindAll("button").Single(b => b.TextContent == "Save Draft").Click();
            WaitForNavigation(context, "ManageExemptionsUser");
            var applied = OnlyApplicationOf(user);
            var page = Open(context, applied, 0);
            // Waits until the page has loaded the type and rendered its attachment list.
            page.WaitForAssertion(() => Assert.Contains("Audited financial statements", page.Markup));

            var header = page.FindAll("h4").Single(h => h.TextContent.Contains("File Attachments"));
            // The attachments header shows "close" and not "done" while the type's files are
            // missing.
            Assert.Contains("close", header.TextContent);
            Assert.DoesNotContain("done", header.TextContent);
        }

        [Fact]
        public void EachFileRowDownloadsItsOwnFileAndDeletingAMedicalAidFileOnlyDeletesIt()
        {
            var user = TestApp.CreateUser();
            var draft = Submit(user, "Files " + Guid.NewGuid().ToString("N")[..8], draft: true);
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = Open(context, draft, 0);
            // The href of the first link in the file's row. HttpClient has no base address here,
            // so the link must be an absolute URL.
            string Link(string file) => page.Row(file).QuerySelector("a").GetAttribute("href");

            using var http = new HttpClient();
            foreach (var file in new[] { "medical.txt", "brochure.txt" })
                Assert.Equal("content of " + file, http.GetStringAsync(Link(file)).Result);

            // The first button in the brochure's row deletes that file.
            page.Row("brochure.txt").QuerySelector("button").Click();

            page.WaitForAssertion(() => Assert.DoesNotContain("brochure.txt", page.Markup));
            Assert.Contains("medical.txt", page.Markup);
            // Deleting a file does not change the status or add a history entry.
            Assert.Equal((int)Status.Draft, Exemptions.GetExemption(draft.ExemptionId).Result.ExemptionStatusId);
            Assert.Equal("Draft", Exemptions.GetExemptionHistory(draft.ExemptionId).Result.Single().EH_Title);
            // The page stays where it is instead of moving on to a list.
            Assert.EndsWith("/", context.Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public void AnAdminReviewsAddsANoteAndApproves()
        {
            var applicant = Submit(TestApp.CreateUser(), "Review " + Guid.NewGuid().ToString("N")[..8]);
            using var context = TestApp.NewContext("Admin");
            // Opens the application in review mode; Review also checks the status change this
            // causes.
            var page = Review(context, applicant);

            page.FindAll("button").Single(b => b.TextContent == "Add Note").Click();
            page.WaitForElement("#NoteTitle").Change("Levy proof");
            page.Find("#NoteDescription").Change("Please upload the 2026 levy statement.");
            page.Find(".modal form").Submit();
            // Polls until the note is stored; it is the application's only unread note.
            TestApp.Eventually(() => Exemptions.GetUnReadExemptionNotes(applicant.ExemptionId).Result.Length == 1);
            var note = Exemptions.GetUnReadExemptionNotes(applicant.ExemptionId).Result.Single();
            Assert.Equal("Levy proof", note.ExemptionNoteTitle);
            // Saving the note closes its dialog.
            Assert.Empty(page.FindAll(".modal"));

            page.FindAll("button").Single(b => b.TextContent == "Process Exemption Application").Click();

            WaitForNavigation(context, "ManageExemptionsAdmin");
            var approved = Exemptions.GetExemption(applicant.ExemptionId).Result;
            Assert.Equal((int)Status.Approved, approved.ExemptionStatusId);
            // Review and approval rewrite the whole row; the link to the affidavit stays.
            Assert.NotNull(applicant.ExemptionAffidavitID);
            Assert.Equal(applicant.ExemptionAffidavitID, approved.ExemptionAffidavitID);
            // The creation date survives the review and the approval.
            Assert.Equal(applicant.DateOfCreation, approved.DateOfCreation);
            // First is read as the latest history entry, as Review also does.
            Assert.Equal("Approved", Exemptions.GetExemptionHistory(applicant.ExemptionId).Result.First().EH_Title);
            Assert.Contains(Outbox(), m => m.Contains(applicant.Email) && m.Contains("Exemption Application Approved"));
        }

        [Fact]
        public void AnAdminDeclinesAnApplication()
        {
            var applicant = Submit(TestApp.CreateUser(), "Decline " + Guid.NewGuid().ToString("N")[..8]);
            using var context = TestApp.NewContext("Admin");
            var page = Review(context, applicant);

            page.FindAll("button").Single(b => b.TextContent == "Decline Exemption").Click();

            WaitForNavigation(context, "ManageExemptionsAdmin");
            var declined = Exemptions.GetExemption(applicant.ExemptionId).Result;
            Assert.Equal((int)Status.Declined, declined.ExemptionStatusId);
            Assert.Equal(applicant.DateOfCreation, declined.DateOfCreation);
            Assert.Equal("Declined", Exemptions.GetExemptionHistory(applicant.ExemptionId).Result.First().EH_Title);
            Assert.Contains(Outbox(), m => m.Contains(applicant.Email) && m.Contains("Exemption Application Declined"));
        }

        /// <summary>Applies, or saves a draft, through the form as the user, with two levy numbers, the type, two attachments and two medical-aid files.</summary>
        private static ExemptionApplicant Submit(IdentityUser user, string name, bool draft = false)
        {
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = context.Render<ExemptionForm>();
            foreach (var levy in new[] { "L100", "L200" })
            {
                // Each levy number is typed into the input, then added with the button that
                // follows it as a sibling.
                page.Find("#enteredLevyNumber").Change(levy);
                page.Find("#enteredLevyNumber ~ button").Click();
            }
            Fill(page, name, user.Email);
            // The test fires mouseup, not change, on this control; the stored
            // EmployerAMemberOfMedicalAid flag then comes out true.
            page.Find("#employerAMemberOfMedicalAid").MouseUp();
            // Single requires exactly one dropdown item that contains the type name.
            page.FindAll("li.rz-dropdown-item").Single(li => li.TextContent.Contains("General Exemption")).Click();
            Upload(page, "fileInput", "statements.txt", "proof.txt");
            Upload(page, "medicalFileInput", "medical.txt", "brochure.txt");

            // The draft path clicks Save Draft; the other path submits the form itself.
            if (draft) page.FindAll("button").Single(b => b.TextContent == "Save Draft").Click();
            else page.Find("form#ExemptionForm").Submit();

            // The page moves on to the user's list only once everything is stored, so the row can
            // be read afterwards.
            WaitForNavigation(context, "ManageExemptionsUser");
            return OnlyApplicationOf(user);
        }

        /// <summary>The user opens the application, changes its contact person and saves; the stored row afterwards, its creation date kept.</summary>
        private static ExemptionApplicant UpdateContactPerson(IdentityUser user, ExemptionApplicant applied)
        {
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = Open(context, applied, 0);
            // Waits until the stored row has been loaded into the inputs, so the change below is
            // made to loaded data.
            page.WaitForAssertion(() => Assert.Equal(applied.NameOfApplicant, page.Find("#nameOfApplicant").GetAttribute("value")));

            page.Find("#contactPerson").Change("Sipho Dlamini");
            page.Find("form#ExemptionForm").Submit();

            WaitForNavigation(context, "ManageExemptionsUser");
            var updated = Exemptions.GetExemption(applied.ExemptionId).Result;
            Assert.Equal("Sipho Dlamini", updated.ContactPerson);
            // The update keeps the original creation date.
            Assert.Equal(applied.DateOfCreation, updated.DateOfCreation);
            return updated;
        }

        private static void Fill(IRenderedComponent<ExemptionForm> page, string name, string email, string emptyField = null)
        {
            // Eleven fields, each set by the id of its input; dates are given in yyyy-MM-dd form.
            foreach (var (id, value) in new[] { ("nameOfApplicant", name), ("exemptionStartDate", "2027-01-01"), ("exemptionEndDate", "2027-12-31"),
                ("address1", "1 Main Road, Durban"), ("address2", "PO Box 1, Durban"), ("contactPerson", "Thandi Nkosi"), ("telephone", "031 000 0000"),
                ("email", email), ("activitiesOfBusiness", "Road freight"), ("dateOfCommencementOfBusiness", "2010-03-01"), ("dateOfRegistrationWithCouncil", "2010-04-01") })
            {
                // The field named by emptyField is skipped and keeps whatever the page shows; null
                // skips none.
                if (id != emptyField) page.Find("#" + id).Change(value);
            }
        }

        /// <summary>
        /// Finds the one InputFile whose id attribute matches. Every InputFile on the page needs an
        /// id attribute, because the indexer throws for a missing key. Each file's content is
        /// "content of " followed by its name, which tests read back.
        /// </summary>
        private static void Upload(IRenderedComponent<ExemptionForm> page, string inputId, params string[] names) =>
            page.FindComponents<InputFile>().Single(f => (string)f.Instance.AdditionalAttributes["id"] == inputId)
                .UploadFiles(names.Select(n => InputFileContent.CreateFromText("content of " + n, n)).ToArray());

        /// <summary>Opens the application for review as the admin list does, and waits until the page has marked it as under review.</summary>
        private static IRenderedComponent<ExemptionForm> Review(BunitContext context, ExemptionApplicant applicant)
        {
            // Review mode sets ReviewInProgress and ReadOnly both to 1.
            var page = Open(context, applicant, 1);
            // Opening in review mode writes a "Review In Progress" history entry. Polling for it
            // waits until the page has done so.
            TestApp.Eventually(() => Exemptions.GetExemptionHistory(applicant.ExemptionId).Result.First().EH_Title == "Review In Progress");
            var reviewed = Exemptions.GetExemption(applicant.ExemptionId).Result;
            Assert.Equal((int)Status.ReviewInProgress, reviewed.ExemptionStatusId);
            Assert.Equal(applicant.DateOfCreation, reviewed.DateOfCreation);
            return page;
        }

        /// <summary>Opens the application as the lists' Edit (0) and Review (1) buttons do.</summary>
        private static IRenderedComponent<ExemptionForm> Open(BunitContext context, ExemptionApplicant applicant, int review) =>
            context.Render<ExemptionForm>(p => p.Add(f => f.ExemptionId, applicant.ExemptionId).Add(f => f.ExemptionAffidavitId, applicant.ExemptionAffidavitID ?? 0)
                .Add(f => f.ReviewInProgress, review).Add(f => f.ReadOnly, review));

        /// <summary>The page moves on to the list only once everything is stored and sent.</summary>
        private static void WaitForNavigation(BunitContext context, string list)
        {
            var navigation = context.Services.GetRequiredService<NavigationManager>();
            // Compares only the end of the URI with the list's name, e.g. "ManageExemptionsUser".
            TestApp.Eventually(() => navigation.Uri.EndsWith(list));
        }

        /// <summary>
        /// Single throws if the user has no application or several, which is why every test creates
        /// its own user.
        /// </summary>
        private static ExemptionApplicant OnlyApplicationOf(IdentityUser user) => Exemptions.GetUserExemptions(user.Id).Result.Single();

        /// <summary>
        /// Messages from all tests pile up in one folder, so callers filter by the recipient's
        /// address and the subject.
        /// </summary>
        private static string[] Outbox() => Directory.GetFiles(Path.Combine(TestApp.StandInsData, "outbox")).Select(File.ReadAllText).ToArray();
    }
}
