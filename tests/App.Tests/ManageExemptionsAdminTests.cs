/*
 * Checks the admin exemptions page with bUnit. Applications made through the services in every
 * status must show only in their own tab, and the Review and View buttons must navigate to the
 * form and approved-view routes. The meeting-dialog tests check two things: the attendee textarea
 * is filled from approved applicants, and a later render replaces that list. The last test checks
 * that a Graph call failing with 401 ends as a notification while the dialog stays on screen. Each
 * test makes its own user and uniquely named applications, so rows left by other tests in the
 * shared database are told apart by name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Pages;
using EvtaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Xunit;

namespace App.Tests
{
    public class ManageExemptionsAdminTests
    {
        [Fact]
        public async Task EachTabListsItsApplicationsAndOpensThem()
        {
            var userId = TestApp.CreateUser().Id;
            // status ids: 1 Submitted, 2 Details Missing, 3 Approved, 4 Declined, 6 Review In Progress, 7 Meeting Scheduled, 8 Meeting Held, 9 Draft
            var submitted = await TestExemptions.Create(userId, 1, affidavitId: 12);
            var inReview = await TestExemptions.Create(userId, 6);
            var approved = await TestExemptions.Create(userId, 3);
            var declined = await TestExemptions.Create(userId, 4);
            var scheduled = await TestExemptions.Create(userId, 7);
            var held = await TestExemptions.Create(userId, 8);
            var draft = await TestExemptions.Create(userId, 9);
            var missing = await TestExemptions.Create(userId, 2);
            // Approved like `approved`, but deleted right after, so it must be missing from the
            // Approved tab even though its status matches.
            var deleted = await TestExemptions.Create(userId, 3);
            await TestApp.Get<EvtaZa.Services.ExemptionService>().DeleteExemption(deleted.ExemptionId);
            using var context = TestApp.NewContext("Admin");
            var navigation = context.Services.GetRequiredService<NavigationManager>();

            var page = context.Render<ManageExemptionsAdmin>();
            // Row waits until the grid has loaded this row, so the panels read next already hold
            // the data.
            page.Row(submitted.NameOfApplicant);

            var panels = page.FindAll(".rz-tabview-panel").Select(p => p.TextContent).ToList();
            // Index by tab: 0 holds Submitted and Review In Progress, 1 Approved, 2 Declined, 3
            // Meeting Scheduled, 4 Meeting Held; Draft, Details Missing and the deleted one belong
            // to none.
            var expected = new[] { new[] { submitted, inReview }, new[] { approved }, new[] { declined }, new[] { scheduled }, new[] { held } };
            var all = new[] { submitted, inReview, approved, declined, scheduled, held, draft, missing, deleted };
            for (var tab = 0; tab < 5; tab++)
                foreach (var exemption in all)
                    Assert.Equal(expected[tab].Contains(exemption), panels[tab].Contains(exemption.NameOfApplicant));
            Assert.Contains("Review In Progress", page.Row(inReview.NameOfApplicant).TextContent);

            page.Row(submitted.NameOfApplicant).ClickButton("Review");
            // Eventually polls because the click handler may navigate after the render returns;
            // the route is id, affidavit 12, then 1/1, where the user's Edit route ends 0/0.
            TestApp.Eventually(() => navigation.Uri.EndsWith($"/ExemptionForm/{submitted.ExemptionId}/12/1/1"));
            page.Row(approved.NameOfApplicant).ClickButton("View");
            TestApp.Eventually(() => navigation.Uri.EndsWith($"/ViewApprovedExemptionsDialog/{approved.ExemptionId}/1"));
        }

        [Fact]
        public async Task TheMeetingDialogInvitesEveryApprovedApplicant()
        {
            var userId = TestApp.CreateUser().Id;
            var first = await TestExemptions.Create(userId, 3);
            var second = await TestExemptions.Create(userId, 3);
            using var context = TestApp.NewContext("Admin");
            var page = context.Render<ManageExemptionsAdmin>();
            page.Row(first.NameOfApplicant);

            // Panel 1 is the Approved tab, and the button is looked up only inside it.
            page.FindAll(".rz-tabview-panel")[1].ClickButton("Schedule a Microsoft Teams Meeting");

            // Two textareas are in the dialog; the attendee list is the one without the
            // MeetingDescription id, each email followed by ";".
            var attendees = page.WaitForElement("#ScheduleMeetingDialog textarea:not(#MeetingDescription)").GetAttribute("value");
            Assert.Contains(first.Email + ";", attendees);
            Assert.Contains(second.Email + ";", attendees);
        }

        [Fact]
        public async Task TheReopenedMeetingDialogInvitesOnlyTheApplicantsApprovedNow()
        {
            using var context = TestApp.NewContext("Admin");
            // The dialog is rendered directly with a one-item array and then shown through its
            // Show method.
            var dialog = context.Render<ScheduleMeetingDialog>(p => p.Add(d => d.ApprovedExemptions, new[] { new ExemptionApplicant { Email = "first@example.com" } }));
            await dialog.InvokeAsync(dialog.Instance.Show);

            // A second render with a new array then Show; the exact equality below proves the
            // first email was dropped, not kept alongside.
            dialog.Render(p => p.Add(d => d.ApprovedExemptions, new[] { new ExemptionApplicant { Email = "second@example.com" } }));
            await dialog.InvokeAsync(dialog.Instance.Show);

            Assert.Equal("second@example.com;", dialog.Find("textarea:not(#MeetingDescription)").GetAttribute("value"));
        }

        [Fact]
        public async Task MeetingsThatCannotBeFetchedAreShownAsAMessage()
        {
            using var context = TestApp.NewContext("Admin");
            var teams = TestApp.Get<MSTeamsService>();
            // A token that the calendar does not take, as one that has expired.
            var graph = await teams.GetGraphService(await teams.GetAuthProvider("expired-token"));
            var dialog = context.Render<ViewMeetingsDialog>(p => p.Add(d => d.graphService, graph));

            await dialog.InvokeAsync(dialog.Instance.Show);

            // Waits up to ten seconds for a notification whose detail contains the 401 status.
            dialog.WaitForAssertion(() => Assert.Contains(context.Services.GetRequiredService<NotificationService>().Messages, m => m.Detail.Contains("401")), TimeSpan.FromSeconds(10));
            // The dialog's title is still in the markup after the failure.
            Assert.Contains("View Meetings", dialog.Markup);
        }
    }
}
