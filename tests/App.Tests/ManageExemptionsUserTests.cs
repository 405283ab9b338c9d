/*
 * Holds the shared TestExemptions helpers and the tests for a user's own exemptions page. The
 * helpers create applications through ExemptionService with unique names, find a grid row once the
 * page has loaded it, and click a button by its shown text. The tests check several things: a user
 * sees only their own applications, with status and unread-note count; marking a note read updates
 * both the grid and the database; and history lists newest first. They also check that dialogs
 * turn a database failure into exactly one notification. That failure is made by pointing the
 * connection-string environment variable at port 1 for the length of one call and restoring it
 * afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AngleSharp.Dom;
using Bunit;
using EvtaZa.Data;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Pages;
using EvtaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace App.Tests
{
    /// <summary>Applications made straight through ExemptionService, and rows of the pages' grids.</summary>
    public static class TestExemptions
    {
        /// <summary>
        /// Returns the object passed to CreateExemption; callers read ExemptionId from it
        /// afterwards and find rows by its name.
        /// </summary>
        public static async Task<ExemptionApplicant> Create(string userId, int statusId, int? affidavitId = null)
        {
            var name = "Applicant " + Guid.NewGuid().ToString("N")[..8];
            var exemption = new ExemptionApplicant
            {
                UserId = userId, NameOfApplicant = name, Email = name.Replace(" ", ".") + "@example.com", Address1 = "Durban",
                DateOfCreation = DateTime.Now, ExemptionStartDate = DateTime.Today, ExemptionEndDate = DateTime.Today.AddYears(1),
                ExemptionStatusId = statusId, ExemptionTypeId = 1, ExemptionAffidavitID = affidavitId
            };
            await TestApp.Get<ExemptionService>().CreateExemption(exemption);
            return exemption;
        }

        /// <summary>The grid row with the text, once the page has loaded it.</summary>
        public static IElement Row(this IRenderedComponent<IComponent> page, string text)
        {
            IElement row = null;
            // Retries until exactly one tr contains the text; Single throws on none or several, so
            // a text that is also part of another row keeps the assertion failing, and `row` keeps
            // the match from the passing try.
            page.WaitForAssertion(() => row = page.FindAll("tr").Single(r => r.TextContent.Contains(text)));
            return row;
        }

        /// <summary>
        /// Takes the text of the .rz-button-text span when the button has one, else the whole
        /// button text, trimmed; exactly one button under the element must match.
        /// </summary>
        public static void ClickButton(this IElement element, string text) =>
            element.QuerySelectorAll("button").Single(b => (b.QuerySelector(".rz-button-text")?.TextContent ?? b.TextContent).Trim() == text).Click();
    }

    public class ManageExemptionsUserTests
    {
        [Fact]
        public async Task TheUserSeesOnlyOwnApplicationsWithStatusAndUnreadNotesAndMarksANoteRead()
        {
            var user = TestApp.CreateUser();
            var mine = await TestExemptions.Create(user.Id, 1);
            // Another user's application, to prove the page filters by user.
            var others = await TestExemptions.Create(TestApp.CreateUser().Id, 1);
            var note = new ExemptionNote { ExemptionID = mine.ExemptionId, ExemptionNoteTitle = "Levy proof", ExemptionNoteDescription = "Please upload the levy proof", CreateDate = DateTime.Now };
            await TestApp.Get<ExemptionService>().CreateExemptionNote(note);
            // Signs in as this user with the User role, so the page's filter applies to `user`.
            using var context = TestApp.NewContextAs(user.UserName, "User");

            var page = context.Render<ManageExemptionsUser>();

            Assert.DoesNotContain(others.NameOfApplicant, page.Markup);
            var cells = page.Row(mine.NameOfApplicant).QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToList();
            // Column 4 holds the status name and column 5 the unread-note count; these indexes
            // follow the grid's column order.
            Assert.Equal("Submitted", cells[4]);
            Assert.Equal("1", cells[5]);

            page.Row(mine.NameOfApplicant).ClickButton("Notes");
            // The button is searched only inside the notes dialog opened by the click above.
            page.Find("#ViewNotesDialog").ClickButton("Mark as Read");

            // The count drops from 1 to 0 once the note is read, and the grid must show it without
            // a new render.
            page.WaitForAssertion(() => Assert.Equal("0", page.Row(mine.NameOfApplicant).QuerySelectorAll("td")[5].TextContent.Trim()));
            Assert.Contains("Please upload the levy proof", page.Find("#ViewNotesDialog").TextContent);
            // After marking, the dialog no longer offers the button for that note.
            Assert.DoesNotContain(page.Find("#ViewNotesDialog").QuerySelectorAll("button"), b => b.TextContent == "Mark as Read");
            // A new context reads the database apart from the page's services, so the flag must
            // really be saved.
            using var db = new EvtaZaContext();
            Assert.True(db.ExemptionNote.Find(note.ExemptionNoteID).IsRead);
        }

        [Fact]
        public async Task HistoryShowsTheTimelineNewestFirst()
        {
            var user = TestApp.CreateUser();
            var mine = await TestExemptions.Create(user.Id, 6);
            var exemptions = TestApp.Get<ExemptionService>();
            // The two entries are created in order with DateTime.Now, so the second has the later
            // date and must come first.
            await exemptions.UpdateExemptionHistory(new ExemptionHistory { EH_ExemptionID = mine.ExemptionId, EH_Title = "Submitted", EH_Description = "Application Submitted", EH_CreateDate = DateTime.Now });
            await exemptions.UpdateExemptionHistory(new ExemptionHistory { EH_ExemptionID = mine.ExemptionId, EH_Title = "Review In Progress", EH_Description = "Application Review In Progress.", EH_CreateDate = DateTime.Now });
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var page = context.Render<ManageExemptionsUser>();

            page.Row(mine.NameOfApplicant).ClickButton("History");

            // WaitForElements waits until timeline items are rendered inside the history dialog.
            var items = page.WaitForElements("#ViewExemptionHistoryDialog .mud-timeline-item").Select(i => i.TextContent).ToList();
            Assert.Equal(2, items.Count);
            Assert.Contains("Application Review In Progress.", items[0]);
            Assert.Contains("Application Submitted", items[1]);
        }

        [Fact]
        public void TheHistoryDialogShownByItsParameterRendersAnEmptyTimelineBeforeAnyFetch()
        {
            using var context = TestApp.NewContext("User");

            // ShowDialog is set as a parameter without calling Show, so nothing has been fetched;
            // the dialog must render an empty timeline, not fail.
            var dialog = context.Render<ViewExemptionHistoryDialog>(p => p.Add(d => d.ShowDialog, true));

            Assert.Empty(dialog.FindAll(".mud-timeline-item"));
        }

        [Fact]
        public async Task NotesThatCannotBeLoadedAreShownAsAMessage()
        {
            using var context = TestApp.NewContext("User");
            var dialog = context.Render<ViewNotesDialog>(p => p.Add(d => d.ExemptionId, 1));

            await WhileTheDatabaseIsOutOfReach(() => dialog.InvokeAsync(dialog.Instance.Show));

            // Exactly one notification: the failed load is reported once.
            Assert.Single(context.Services.GetRequiredService<Radzen.NotificationService>().Messages);
            // The dialog's title stays in the markup after the failure.
            Assert.Contains("View Notes", dialog.Markup);
        }

        [Fact]
        public async Task HistoryThatCannotBeLoadedIsShownAsAMessage()
        {
            using var context = TestApp.NewContext("User");
            var dialog = context.Render<ViewExemptionHistoryDialog>(p => p.Add(d => d.ExemptionId, 1));

            await WhileTheDatabaseIsOutOfReach(() => dialog.InvokeAsync(dialog.Instance.Show));

            Assert.Single(context.Services.GetRequiredService<Radzen.NotificationService>().Messages);
            Assert.Contains("View Exemption History", dialog.Markup);
        }

        /// <summary>
        /// Replaces "Port=5432" with "Port=1" in the process-wide variable; a string without
        /// "Port=5432" is left as it is, and an unset variable makes Replace throw
        /// NullReferenceException.
        /// </summary>
        private static async Task WhileTheDatabaseIsOutOfReach(Func<Task> action)
        {
            var connection = Environment.GetEnvironmentVariable("ConnectionStrings__EvtaZaContext");
            Environment.SetEnvironmentVariable("ConnectionStrings__EvtaZaContext", connection.Replace("Port=5432", "Port=1"));
            try
            {
                await action();
            }
            finally
            {
                // The finally restores the old value even when the action throws, so later tests
                // reach the database again.
                Environment.SetEnvironmentVariable("ConnectionStrings__EvtaZaContext", connection);
            }
        }

        [Fact]
        public async Task EditAndNewOpenTheFormAndDeleteRemovesTheApplication()
        {
            var user = TestApp.CreateUser();
            // A Draft application with affidavit 77, so its Edit route must end /77/0/0.
            var edited = await TestExemptions.Create(user.Id, 9, affidavitId: 77);
            var deleted = await TestExemptions.Create(user.Id, 2);
            using var context = TestApp.NewContextAs(user.UserName, "User");
            var navigation = context.Services.GetRequiredService<NavigationManager>();
            var page = context.Render<ManageExemptionsUser>();

            page.Row(edited.NameOfApplicant).ClickButton("Edit");
            TestApp.Eventually(() => navigation.Uri.EndsWith($"/ExemptionForm/{edited.ExemptionId}/77/0/0"));
            // The New button is searched among the siblings of the page's h2 heading, not in a
            // grid row.
            page.Find("h2").ParentElement.ClickButton("New Exemption Application");
            TestApp.Eventually(() => navigation.Uri.EndsWith("/ExemptionForm"));

            // A Details Missing application of the same user, deleted from its row.
            page.Row(deleted.NameOfApplicant).ClickButton("Delete");

            page.WaitForAssertion(() => Assert.DoesNotContain(deleted.NameOfApplicant, page.Markup));
            Assert.Contains(edited.NameOfApplicant, page.Markup);
            using var db = new EvtaZaContext();
            // Find still returns the row, so Delete keeps it and sets IsDeleted, which also hides
            // it from the page.
            Assert.True(db.ExemptionApplicant.Find(deleted.ExemptionId).IsDeleted);
        }
    }
}
