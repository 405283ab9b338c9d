/*
 * Renders a modal dialog, built by hand with RenderTreeBuilder, where a user enters a meeting
 * title, description, start and end time and ticks attendees from the ApprovedExemptions array.
 * Show resets the form and makes the dialog visible. The EditForm calls HandleValidSubmit only
 * after data-annotation validation passes. That path turns the ticked emails into Graph attendees
 * and schedules a Teams meeting through MSTeamsService. It then marks each chosen exemption as
 * MeetingScheduled with a history entry, and builds an agenda PDF that it uploads through a second
 * Graph client obtained during the same submit. Exceptions thrown inside the try blocks are shown
 * to the user as an error notification through ShowNotification.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using System.Web;
using Task = System.Threading.Tasks.Task;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using EvtaZa.Data.FormModels;
using Microsoft.Extensions.Configuration;
using System.IO;
using BlazorPro.Spinkit;

namespace EvtaZa.Pages
{
    public class SceduleMeetingDialog : ComponentBase
    {
        [Inject]
        private NotificationService notificationService { get; set; }
        [Inject]
        private UserManager<IdentityUser> UserManager { get; set; } 
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        private PDFService pdfService { get; set; }
        [Inject]
        private JallaNo.Services.MSTeamsService msTeamsService { get; set; }
        [Inject]
        private ExemptionService exemptionService { get; set; }
        /// <summary>
        /// Replaced by ResetDialog every time Show runs, so the EditForm binds to a new model and
        /// earlier input is dropped.
        /// </summary>
        private ScheduleMeetingFormModel sceduleMeetingFormModel = new ScheduleMeetingFormModel();
        /// <summary>
        /// Holds the emails ticked in the checkbox list. It stays null until the user changes the
        /// selection, and ResetDialog does not clear it.
        /// </summary>
        private IEnumerable<string> Emails;
        /// <summary>
        /// Cleared at the start of each submit, so submitting twice does not carry over attendees
        /// from the previous attempt.
        /// </summary>
        private List<Attendee> attendees = new List<Attendee>();
        /// <summary>
        /// Notification log keyed by the moment each notification was raised; ShowNotification is
        /// the only writer.
        /// </summary>
        private Dictionary<DateTime, string> events = new Dictionary<DateTime, string>();
        /// <summary>
        /// Filled during submit by the token, auth-provider and Graph-client chain that the upload
        /// uses.
        /// </summary>
        private string MGToken = string.Empty;
        private string ClientId = string.Empty;
        private DelegateAuthenticationProvider AuthProvider { get; set; }
        private GraphServiceClient GraphService { get; set; }


        [Parameter]
        public bool ShowDialog { get; set; }
        [Parameter]
        public GraphServiceClient graphService { get; set; }
        [Parameter]
        public ExemptionApplicant[] ApprovedExemptions { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With ShowDialog false the component emits no markup at all, which is how Close hides
            // the dialog.
            if (!ShowDialog)
            {
                return;
            }

            // Sequence numbers are fixed literals so the renderer can match frames between
            // renders. They must stay unique and stable within this method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "id", "SceduleMeetingDialog");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "role", "dialog");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-dialog modal-xl");
            builder.AddAttribute(7, "role", "document");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-content");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-header");
            builder.OpenElement(12, "h5");
            builder.AddAttribute(13, "class", "modal-title m-0 d-flex align-items-center");
            builder.AddAttribute(14, "id", "titleLabel");
            builder.OpenComponent<RadzenIcon>(15);
            builder.AddAttribute(16, "Icon", "event");
            builder.CloseComponent();
            builder.AddContent(17, " Scedule a Teams Meeting");
            builder.CloseElement();
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "close");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(22, "data-dismiss", "modal");
            builder.AddAttribute(23, "aria-label", "Close");
            builder.AddMarkupContent(24, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "modal-body");
            builder.OpenComponent<EditForm>(27);
            builder.AddAttribute(28, "Model", sceduleMeetingFormModel);
            builder.AddAttribute(29, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is ignored and the BuildMeetingForm method group is
            // returned as the fragment. That fragment has its own sequence space, which is why its
            // numbers start again at 0.
            builder.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => BuildMeetingForm));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildMeetingForm(RenderTreeBuilder builder)
        {
            // Enables the model's data-annotation attributes, so OnValidSubmit fires only when
            // they all pass.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "form-group");
            builder.AddMarkupContent(3, "<label for=\"NoteTitle\">Meeting Title: </label>");
            builder.OpenComponent<InputText>(4);
            builder.AddAttribute(5, "id", "NoteTitle");
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "placeholder", "Enter meeting title");
            builder.AddAttribute(8, "Value", sceduleMeetingFormModel.Title);
            // ValueChanged writes the edit back into the model, and ValueExpression tells
            // InputText and ValidationMessage which field to track.
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => sceduleMeetingFormModel.Title = value));
            builder.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => sceduleMeetingFormModel.Title));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddAttribute(12, "For", (Expression<Func<string>>)(() => sceduleMeetingFormModel.Title));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "form-group");
            builder.AddMarkupContent(15, "<label for=\"MeetingDescription\">Meeting Description: </label>");
            builder.OpenComponent<InputTextArea>(16);
            builder.AddAttribute(17, "id", "MeetingDescription");
            builder.AddAttribute(18, "class", "form-control");
            builder.AddAttribute(19, "rows", "10");
            builder.AddAttribute(20, "cols", "50");
            builder.AddAttribute(21, "placeholder", "Enter meeting description");
            builder.AddAttribute(22, "Value", sceduleMeetingFormModel.Description);
            builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => sceduleMeetingFormModel.Description = value));
            builder.AddAttribute(24, "ValueExpression", (Expression<Func<string>>)(() => sceduleMeetingFormModel.Description));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(25);
            builder.AddAttribute(26, "For", (Expression<Func<string>>)(() => sceduleMeetingFormModel.Description));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "form-group");
            builder.AddMarkupContent(29, "<label for=\"MeetingStartDate\">Meeting Start date: </label>");
            builder.OpenComponent<RadzenDatePicker<DateTime>>(30);
            builder.AddAttribute(31, "id", "MeetingStartDate");
            builder.AddAttribute(32, "Placeholder", "select the start date of the meeting...");
            builder.AddAttribute(33, "ShowTime", true);
            builder.AddAttribute(34, "HourFormat", "12");
            builder.AddAttribute(35, "Class", "w-100");
            builder.AddAttribute(36, "value", sceduleMeetingFormModel.StartDate);
            builder.AddAttribute(37, "valueChanged", EventCallback.Factory.Create<DateTime>(this, value => sceduleMeetingFormModel.StartDate = value));
            builder.CloseComponent();
            builder.AddMarkupContent(38, "<label for=\"MeetingEndDate\">Meeting End date: </label>");
            builder.OpenComponent<RadzenDatePicker<DateTime>>(39);
            builder.AddAttribute(40, "id", "MeetingEndDate");
            builder.AddAttribute(41, "Placeholder", "select the end date of the meeting...");
            builder.AddAttribute(42, "ShowTime", true);
            builder.AddAttribute(43, "HourFormat", "12");
            builder.AddAttribute(44, "Class", "w-100");
            builder.AddAttribute(45, "value", sceduleMeetingFormModel.EndDate);
            builder.AddAttribute(46, "valueChanged", EventCallback.Factory.Create<DateTime>(this, value => sceduleMeetingFormModel.EndDate = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "form-group");
            builder.AddMarkupContent(49, "<label>Select meeting attendees: </label>");
            builder.OpenComponent<RadzenCheckBoxList<string>>(50);
            builder.AddAttribute(51, "Orientation", Radzen.Orientation.Vertical);
            // TextProperty and ValueProperty are both Email, so each row displays the applicant's
            // email and contributes that same string to Emails.
            builder.AddAttribute(52, "Data", ApprovedExemptions);
            builder.AddAttribute(53, "TextProperty", "Email");
            builder.AddAttribute(54, "ValueProperty", "Email");
            builder.AddAttribute(55, "Value", Emails);
            builder.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, value => Emails = value));
            builder.AddAttribute(57, "ValueExpression", (Expression<Func<IEnumerable<string>>>)(() => Emails));
            builder.CloseComponent();
            builder.CloseElement();

            // A submit button inside the EditForm triggers validation and then HandleValidSubmit.
            builder.AddMarkupContent(58, "<button type=\"submit\" class=\"btn btn-primary\">Scedule meeting</button>");
            builder.OpenElement(59, "a");
            builder.AddAttribute(60, "class", "btn btn-outline-primary");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(62, "Close");
            builder.CloseElement();
        }

        /// <summary>
        /// The model is reset before the flag is raised, so the first render of the opened dialog
        /// already shows empty fields.
        /// </summary>
        public void Show()
        {
            ResetDialog();
            ShowDialog = true;
            StateHasChanged();
        }

        /// <summary>
        /// ShowDialog is also a parameter, so a later parent render that passes a value replaces
        /// the one set here.
        /// </summary>
        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        private void ResetDialog()
        {
            sceduleMeetingFormModel = new ScheduleMeetingFormModel();
        }

        /// <summary>
        /// Steps run in order. If scheduling throws, no status is updated and no PDF is made, and
        /// the catch shows the message instead.
        /// </summary>
        private async void HandleValidSubmit()
        {
            try
            {
                attendees.Clear();
                // If the selection was never changed, Emails is null and this loop throws, which
                // lands in the catch below.
                foreach (var email in Emails)
                {
                    // First takes the first applicant with that email. It throws if none matches,
                    // and with duplicate emails the later applicants are never picked.
                    var e = ApprovedExemptions.First(x => x.Email == email);
                    attendees.Add(new Attendee()
                    {
                        EmailAddress = new EmailAddress()
                        {
                            Address = email,
                            Name = e.NameOfApplicant,
                        },
                        Type = AttendeeType.Required
                    });
                }

                // Uses the parent's graphService together with the attendee list built above.
                await msTeamsService.SceduleTeamsMeeting(graphService, sceduleMeetingFormModel.Title, sceduleMeetingFormModel.Description, sceduleMeetingFormModel.StartDate, sceduleMeetingFormModel.EndDate, attendees);

                List<ExemptionApplicant> Exemptions = new List<ExemptionApplicant>();
                foreach (var email in Emails)
                {
                    var e = ApprovedExemptions.First(x => x.Email == email);
                    // UpdateExemptionStatus returns void, so this call is not awaited. The loop
                    // moves on before the database writes finish, and their errors are reported
                    // inside that method.
                    UpdateExemptionStatus(e, (int)ExemptionService.ExemptStatuses.MeetingScheduled);
                    Exemptions.Add(e);
                }

                // The token, the auth provider and the Graph client are built fresh on every
                // submit and stored in fields. The upload below uses this client.
                MGToken = await msTeamsService.GetToken();
                AuthProvider = await msTeamsService.GetAuthProvider(MGToken);
                GraphService = await msTeamsService.GetGraphService(AuthProvider);
                // Returns a path to a generated PDF file. The agenda covers every exemption
                // collected above and is dated with the meeting start.
                var PDFPath = await pdfService.GenerateMeetingAgendaPDF(Exemptions, sceduleMeetingFormModel.StartDate);
                using FileStream PDFStream = new FileStream(PDFPath, FileMode.Open);
                // The folder path ends in a slash, so a file named agenda.pdf is uploaded as
                // /ExemptionSystem/MeetingAgendaFiles/agenda.pdf.
                await msTeamsService.UploadFile(GraphService, PDFStream, CreateMeetingAgendaFolderP() + Path.GetFileName(PDFPath));
                // The stream is closed before the delete so the file is no longer held open. The
                // using declaration disposes it again at scope end, which has no further effect.
                PDFStream.Close();
                System.IO.File.Delete(PDFPath);
                // The dialog closes only when every step above completed without an exception.
                ShowDialog = false;
                StateHasChanged();
            }
            catch(Exception ex)
            {
                // Only the exception message reaches the user, for five seconds. The dialog stays
                // open with its inputs intact.
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// Sets the status id on the applicant, saves it, loads that status to get its display
        /// name, and records a history row with that name.
        /// </summary>
        private async void UpdateExemptionStatus(ExemptionApplicant exemptionApplicant, int exemptionStatus)
        {
            try
            {
                exemptionApplicant.ExemptionStatusId = exemptionStatus;
                await exemptionService.UpdateExemption(exemptionApplicant);
                var exemptionstatus = await exemptionService.GetExemptionStatus(exemptionStatus);
                // Both the title and the description come from the status name. For a status named
                // Approved, the title is Approved and the description is Application Approved,
                // stamped with local time.
                await exemptionService.UpdateExemptionHistory(new EvtaZa.Data.GeneratedModels.ExemptionHistory { EH_ExemptionID = exemptionApplicant.ExemptionId, EH_Title = exemptionstatus.Name, EH_Description = $"Application {exemptionstatus.Name}", EH_CreateDate = DateTime.Now, EH_IsDeleted = false });

                // Triggers a render once each applicant's update completes, since those finish
                // after the submit loop has moved on.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = $"Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        private async Task ShowNotification(NotificationMessage message)
        {
            // Shows the toast through Radzen's service before the entry is logged in events.
            notificationService.Notify(message);

            // Two notifications stamped with the same DateTime.Now share one entry, the later one.
            events[DateTime.Now] = $"{message.Severity} notification";

            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, because this method
            // can be reached from a continuation after an await.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// Returns a fixed folder path with a trailing slash, so callers append a file name
        /// directly without adding a separator.
        /// </summary>
        private string CreateMeetingAgendaFolderP()
        {
            string MeetingAgendaFolderPath = $"/ExemptionSystem/MeetingAgendaFiles/";
            return MeetingAgendaFolderPath;
        }
    }
}
