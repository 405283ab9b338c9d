/*
 * Checks scheduling a meeting from an approved application's view dialog. OpenDialog renders
 * ViewApprovedExemptionsDialog read-only, waits for the form to load, then opens the schedule
 * dialog and waits for the applicant's email to be prefilled. The full run fills in title,
 * description and start and end times, with the date pickers answered through bUnit's JavaScript
 * interop, and then submits. It then expects navigation to the admin page, an event file, an
 * agenda PDF named after the start, status 7 with a history entry, a stored meeting, and the
 * application in the Meeting Scheduled tab. The second test leaves out the title and expects a
 * validation message with nothing changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
    public class ScheduleMeetingTests
    {
        [Fact]
        public async Task SchedulingFromTheApprovedApplicationStoresTheEventUploadsTheAgendaAndMovesItOn()
        {
            var approved = await TestExemptions.Create(TestApp.CreateUser().Id, 3);
            // The levy number must show among the dialog's chips.
            await TestApp.Get<ExemptionService>().CreateExemptionLevyNumber(new LevyNumber { LevyNo_ExemptionID = approved.ExemptionId, LevyNo_LevyNumber = "L4471", LevyNo_CreateDate = DateTime.Now });
            var subject = "Exemption body meeting " + Guid.NewGuid().ToString("N");
            // A start of its own, as the agenda file is named after it.
            var start = DateTime.Today.AddDays(10).AddSeconds(approved.ExemptionId % 86400);
            using var context = TestApp.NewContext("Admin");
            var navigation = context.Services.GetRequiredService<NavigationManager>();
            var view = OpenDialog(context, approved);
            Assert.Contains("L4471", view.Find(".mud-chipset").TextContent);
            view.Find("#NoteTitle").Change(subject);
            view.Find("#MeetingDescription").Change("Agenda of the exemption body");
            // The date picker reads what was typed through JavaScript.
            context.JSInterop.Setup<string>("Radzen.getInputValue", _ => true).SetResult(start.ToString("yyyy-MM-dd HH:mm:ss"));
            view.Find("#MeetingStartDate input").Change("");
            context.JSInterop.Setup<string>("Radzen.getInputValue", _ => true).SetResult(start.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
            view.Find("#MeetingEndDate input").Change("");
            view.Find("#ScheduleMeetingDialog form").Submit();

            // Navigation to the admin page comes after scheduling has finished, so the checks
            // below can run.
            TestApp.Eventually(() => navigation.Uri.EndsWith("/ManageExemptionsAdmin"));
            Assert.Contains(Directory.GetFiles(Path.Combine(TestApp.StandInsData, "events")), f => File.ReadAllText(f).Contains(subject));
            // The file name is the start formatted as yyyy-MM-dd-HH-mm-ss, so two runs with
            // different starts get different files.
            Assert.True(File.Exists(Path.Combine(TestApp.StandInsData, "drive", "local-group", "ExemptionSystem", "MeetingAgendaFiles", $"AGENDA - Exemption Body Meeting {start:yyyy-MM-dd-HH-mm-ss}.pdf")));
            using (var db = new EvtaZaContext())
            {
                // Status 7 is Meeting Scheduled, up from 3.
                Assert.Equal(7, db.ExemptionApplicant.Find(approved.ExemptionId).ExemptionStatusId);
                Assert.Contains(db.ExemptionHistory, h => h.EH_ExemptionID == approved.ExemptionId && h.EH_Title == "Meeting Scheduled");
                Assert.Equal(approved.ExemptionId, db.ExemptionMeetings.Single(m => m.ExemptionMeetingSubject == subject).ExemptionId);
            }

            var admin = context.Render<ManageExemptionsAdmin>();
            // Panel 3 is the Meeting Scheduled tab; View Meetings is taken from the Approved tab,
            // panel 1.
            Assert.Contains(approved.NameOfApplicant, admin.FindAll(".rz-tabview-panel")[3].TextContent);
            admin.FindAll(".rz-tabview-panel")[1].ClickButton("View Meetings");
            admin.WaitForAssertion(() => Assert.Contains(subject, admin.Find("#ViewMeetingsDialog").TextContent));
        }

        [Fact]
        public async Task AMeetingWithNoTitleIsRefusedWithItsMessageAndNothingIsScheduled()
        {
            var approved = await TestExemptions.Create(TestApp.CreateUser().Id, 3);
            using var context = TestApp.NewContext("Admin");
            var view = OpenDialog(context, approved);

            view.Find("#MeetingDescription").Change("Agenda of the exemption body");
            view.Find("#ScheduleMeetingDialog form").Submit();

            // Submitting without a title stops at validation, with the Title field's message
            // shown.
            Assert.Contains("The Title field is required.", view.Find("#ScheduleMeetingDialog .validation-message").TextContent);
            using var db = new EvtaZaContext();
            // Status stays 3 and no meeting row is stored for the application.
            Assert.Equal(3, db.ExemptionApplicant.Find(approved.ExemptionId).ExemptionStatusId);
            Assert.DoesNotContain(db.ExemptionMeetings, m => m.ExemptionId == approved.ExemptionId);
        }

        /// <summary>Opens the approved application as its View button does, then its Schedule Meeting dialog.</summary>
        private static IRenderedComponent<ViewApprovedExemptionsDialog> OpenDialog(BunitContext context, ExemptionApplicant approved)
        {
            // ReadOnly 1 matches the value the View button's route ends with.
            var view = context.Render<ViewApprovedExemptionsDialog>(p => p.Add(d => d.ExemptionId, approved.ExemptionId).Add(d => d.ReadOnly, 1));
            view.WaitForAssertion(() => Assert.Equal(approved.NameOfApplicant, view.Find("#nameOfApplicant").GetAttribute("value")));
            // The first btn-primary button opens the schedule dialog.
            view.Find("button.btn-primary").Click();
            // Waits until the attendee textarea holds only this applicant's email followed by ";".
            view.WaitForAssertion(() => Assert.Equal(approved.Email + ";", view.Find("#ScheduleMeetingDialog textarea:not(#MeetingDescription)").GetAttribute("value")));
            return view;
        }
    }
}
