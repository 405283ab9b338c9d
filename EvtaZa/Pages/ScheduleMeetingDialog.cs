/*
 * Renders a hand-built modal form for booking a Teams meeting and carries out what happens after
 * it is submitted. Show seeds the attendee text from the approved applicants and makes the dialog
 * visible, and BuildRenderTree emits nothing while ShowDialog is false. On a valid submit the
 * semicolon-separated attendee text is parsed into distinct addresses. Each address becomes a
 * required Graph attendee, named after a matching applicant where there is one, and these are sent
 * to the Teams service with the form fields. Matching applicants then get a new status and a
 * history entry, and an agenda PDF for them is generated, uploaded, deleted locally, and the admin
 * page is reloaded; a failure shows an error notification and re-enables the submit button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.Graph;
using EvtaZa.Data;
using EvtaZa.Data.FormModels;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Radzen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EvtaZa.Pages
{
    public class ScheduleMeetingDialog : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        NotificationService notificationService { get; set; }
        [Inject]
        private UserManager<IdentityUser> UserManager { get; set; }
        [Inject]
        AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        PDFService pdfService { get; set; }
        [Inject]
        MSTeamsService msTeamsService { get; set; }
        [Inject]
        ExemptionService exemptionService { get; set; }

        /// <summary>
        /// Bound as the EditForm model; ResetDialog replaces it on every Show, so title,
        /// description and dates do not carry over between openings.
        /// </summary>
        private ScheduleMeetingFormModel scheduleMeetingFormModel = new ScheduleMeetingFormModel();
        private List<string> attendeesEmail = new List<string>();
        private List<string> EmailList = new List<string>();
        private List<string> defaultAttendeesEmail = new List<string>();

        /// <summary>
        /// Raw attendee textarea text with entries separated by ';'. Show seeds it and
        /// HandleValidSubmit parses it; it sits outside the form model, so form validation never
        /// checks it.
        /// </summary>
        private string AttendeeEmailString = "";

        private IEnumerable<string> Emails;
        private List<Microsoft.Graph.Attendee> attendees = new List<Microsoft.Graph.Attendee>();
        Dictionary<DateTime, string> events = new Dictionary<DateTime, string>();

        private DelegateAuthenticationProvider AuthProvider;
        GraphServiceClient GraphService;
        private ExemptionMeetings exemptionMeetings = new ExemptionMeetings();
        private readonly ScheduleMeetingService _scheduleMeetingService = new ScheduleMeetingService();
        private string MGToken = string.Empty;
        private string ClientId = string.Empty;
        /// <summary>
        /// Bound to the submit button's disabled attribute; set just before the Teams call and
        /// cleared only in the submit's catch, since a successful submit reloads the page.
        /// </summary>
        private bool disableScheduleMeetingButton = false;

        [Parameter]
        public bool ShowDialog { get; set; }
        [Parameter]
        public GraphServiceClient graphService { get; set; }
        [Parameter]
        public ExemptionApplicant[] ApprovedExemptions { get; set; }
        /// <summary>
        /// Passed through to the Teams service with the meeting details.
        /// </summary>
        [Parameter]
        public int exemptionId { get; set; }

        private ScheduleMeetingService scheduleMeetingService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With the flag false no markup is produced at all, so the modal exists in the page
            // only while open.
            if (!ShowDialog)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "id", "ScheduleMeetingDialog");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "role", "dialog");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-dialog modal-xl");
            builder.AddAttribute(7, "role", "document");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-content");

            // Regions give each helper its own sequence-number scope, so the header and body
            // builders can both start at 0 without clashing with the numbers used here.
            builder.OpenRegion(10);
            BuildDialogHeader(builder);
            builder.CloseRegion();

            builder.OpenRegion(11);
            BuildDialogBody(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildDialogHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-header");

            builder.OpenElement(2, "h5");
            builder.AddAttribute(3, "class", "modal-title m-0 d-flex align-items-center");
            builder.AddAttribute(4, "id", "titleLabel");
            builder.OpenComponent<Radzen.Blazor.RadzenIcon>(5);
            builder.AddAttribute(6, "Icon", "event");
            builder.CloseComponent();
            builder.AddContent(7, " Schedule a Teams Meeting");
            builder.CloseElement();

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "close");
            // Clicking runs Close, which hides the dialog by rerendering with ShowDialog false.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(12, "data-dismiss", "modal");
            builder.AddAttribute(13, "aria-label", "Close");
            builder.AddMarkupContent(14, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildDialogBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-body");

            builder.OpenComponent<EditForm>(2);
            builder.AddAttribute(3, "Model", scheduleMeetingFormModel);
            builder.AddAttribute(4, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is ignored; the fields are written into the form's own
            // builder, so they sit inside the EditForm and take part in its validation and submit.
            builder.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildFormFields(formBuilder)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildFormFields(RenderTreeBuilder builder)
        {
            // Makes the form model's data annotations decide whether OnValidSubmit fires.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            // Meeting title
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "form-group");
            builder.AddMarkupContent(3, "<label for=\"NoteTitle\">Meeting Title: </label>");
            builder.OpenComponent<InputText>(4);
            builder.AddAttribute(5, "id", "NoteTitle");
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "placeholder", "Enter meeting title");
            builder.AddAttribute(8, "Value", scheduleMeetingFormModel.Title);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { scheduleMeetingFormModel.Title = value; }));
            // Value, ValueChanged and ValueExpression together are the hand-written form of a
            // two-way binding; the expression lets the input and its ValidationMessage find this
            // field in the EditContext.
            builder.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => scheduleMeetingFormModel.Title));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddAttribute(12, "For", (Expression<Func<string>>)(() => scheduleMeetingFormModel.Title));
            builder.CloseComponent();
            builder.CloseElement();

            // Meeting description
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "form-group");
            builder.AddMarkupContent(15, "<label for=\"MeetingDescription\">Meeting Description: </label>");
            builder.OpenComponent<InputTextArea>(16);
            builder.AddAttribute(17, "id", "MeetingDescription");
            builder.AddAttribute(18, "class", "form-control");
            builder.AddAttribute(19, "rows", "10");
            builder.AddAttribute(20, "cols", "50");
            builder.AddAttribute(21, "placeholder", "Enter meeting description");
            builder.AddAttribute(22, "Value", scheduleMeetingFormModel.Description);
            builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { scheduleMeetingFormModel.Description = value; }));
            builder.AddAttribute(24, "ValueExpression", (Expression<Func<string>>)(() => scheduleMeetingFormModel.Description));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(25);
            builder.AddAttribute(26, "For", (Expression<Func<string>>)(() => scheduleMeetingFormModel.Description));
            builder.CloseComponent();
            builder.CloseElement();

            // Meeting start and end dates
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "form-group");
            builder.AddMarkupContent(29, "<label for=\"MeetingStartDate\">Meeting Start date: </label>");
            builder.OpenComponent<Radzen.Blazor.RadzenDatePicker<DateTime>>(30);
            builder.AddAttribute(31, "id", "MeetingStartDate");
            builder.AddAttribute(32, "Placeholder", "select the start date of the meeting...");
            // With ShowTime the picked DateTime carries a time of day, shown on a 12-hour clock,
            // and is written straight into the model.
            builder.AddAttribute(33, "ShowTime", true);
            builder.AddAttribute(34, "HourFormat", "12");
            builder.AddAttribute(35, "Class", "w-100");
            builder.AddAttribute(36, "value", scheduleMeetingFormModel.StartDate);
            builder.AddAttribute(37, "valueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime value) => { scheduleMeetingFormModel.StartDate = value; }));
            builder.CloseComponent();
            builder.AddMarkupContent(38, "<label for=\"MeetingEndDate\">Meeting End date: </label>");
            builder.OpenComponent<Radzen.Blazor.RadzenDatePicker<DateTime>>(39);
            builder.AddAttribute(40, "id", "MeetingEndDate");
            builder.AddAttribute(41, "Placeholder", "select the end date of the meeting...");
            builder.AddAttribute(42, "ShowTime", true);
            builder.AddAttribute(43, "HourFormat", "12");
            builder.AddAttribute(44, "Class", "w-100");
            builder.AddAttribute(45, "value", scheduleMeetingFormModel.EndDate);
            builder.AddAttribute(46, "valueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime value) => { scheduleMeetingFormModel.EndDate = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            // Attendees
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "form-group");
            builder.AddMarkupContent(49, "<label>Select meeting attendees: </label>");
            builder.AddMarkupContent(50, "<p style=\"color:red\">(Please seperate emails with semi colon)</p>");
            builder.OpenComponent<InputTextArea>(51);
            builder.AddAttribute(52, "class", "form-control");
            builder.AddAttribute(53, "rows", "10");
            builder.AddAttribute(54, "cols", "50");
            builder.AddAttribute(55, "Value", AttendeeEmailString);
            builder.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { AttendeeEmailString = value; }));
            // Bound to the plain field rather than the model, so edits here are kept even when the
            // form model is replaced.
            builder.AddAttribute(57, "ValueExpression", (Expression<Func<string>>)(() => AttendeeEmailString));
            builder.CloseComponent();
            builder.CloseElement();

            // Buttons
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "type", "submit");
            builder.AddAttribute(60, "class", "btn btn-primary");
            builder.AddAttribute(61, "disabled", disableScheduleMeetingButton);
            builder.AddContent(62, "Schedule meeting");
            builder.CloseElement();

            // An anchor rather than a button, so clicking it never submits the form.
            builder.OpenElement(63, "a");
            builder.AddAttribute(64, "class", "btn btn-outline-primary");
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(66, "Close");
            builder.CloseElement();
        }

        public void Show()
        {
            
            // The attendee text is built afresh from the approved applicants of this call, and
            // Distinct below keeps the joined string free of repeats.
            ResetDialog();
            ShowDialog = true;
            // When no applicants are supplied, the attendee text is left as it was from the
            // previous opening.
            if (ApprovedExemptions != null)
            {
                defaultAttendeesEmail.Clear();
                foreach (ExemptionApplicant ex in ApprovedExemptions)
                {
                    // Each address carries its own trailing ';', so two applicants join to
                    // "addr1;addr2;"; the empty piece after the last ';' is skipped by the parser.
                    defaultAttendeesEmail.Add(ex.Email + ";");
                }
                defaultAttendeesEmail = defaultAttendeesEmail.Distinct().ToList();
                AttendeeEmailString = string.Join("", defaultAttendeesEmail);
            }
            // Requests a render because this change comes from a direct method call rather than
            // from a parameter update or this component's own event.
            StateHasChanged();
        }

        /// <summary>
        /// Only hides the dialog; the form contents stay until the next Show resets them.
        /// </summary>
        public void Close()
        {
            ShowDialog = false;
            
            StateHasChanged();
        }

        /// <summary>
        /// Only the form model is replaced; the attendee text, parsed lists and button flag are
        /// left as they are.
        /// </summary>
        private void ResetDialog()
        {
           
            scheduleMeetingFormModel = new ScheduleMeetingFormModel();
        }

        /// <summary>
        /// Runs only after validation passes. It builds the attendee list first, then creates the
        /// meeting, then updates applicants and uploads the agenda, so nothing is changed if
        /// building the list or creating the meeting throws.
        /// </summary>
        private async void HandleValidSubmit()
        {
            try
            {
                attendees = new List<Attendee>();
                attendeesEmail = new List<string>();
                // For example "Name <addr1>;\naddr2;" splits into "Name <addr1>", "\naddr2" and
                // "", each handled by the branches below.
                var userEmails = AttendeeEmailString.Split(";");
                for (int i = 0; i < userEmails.Length; i++)
                {

                    //some emails are in format;Title <email>; seperated by a "\n" we need to get the email out of that
                    userEmails[i] = userEmails[i].Trim();
                    // After Trim a newline can remain only inside a piece. Such a piece without
                    // both angle brackets has its newlines removed and the rest is kept as one
                    // address; one with brackets falls through to the extraction below.
                    if (userEmails[i].Contains("\n"))
                    {
                        if (!userEmails[i].Contains("<") || !userEmails[i].Contains(">"))
                        {
                            var email = userEmails[i].Replace("\n","");
                            if(email == "")
                            {
                                continue;
                            }
                            attendeesEmail.Add(email);
                            continue;
                        }
                    }

                    // Takes the text between the first '<' and the next '>': "Name <addr1>" splits
                    // on '<' into "Name " and "addr1>", and splitting the second part on '>'
                    // leaves "addr1".
                    if (userEmails[i].Contains("<") && userEmails[i].Contains(">"))
                    {
                        userEmails[i].Trim();
                        var entry = userEmails[i].Split('<');

                        var getEmail = entry[1].ToString();
                        var splitEmail = getEmail.Split(">");
                        var email = splitEmail[0].ToString();
                        attendeesEmail.Add(email);
                    }
                    else
                    {
                        // Plain pieces are trimmed, and empty ones, such as the piece after a
                        // trailing ';', are dropped.
                        var email = userEmails[i].Trim();
                        if(email != "")
                            attendeesEmail.Add(email);
                    }
                }

                EmailList = new List<string>();
                // Distinct compares exact strings, so addresses differing only in letter case are
                // kept as separate attendees.
                EmailList = attendeesEmail.Distinct().ToList();
                foreach (var attendee in EmailList)
                {
                    // An address equal to an applicant's Email gets that applicant's name; any
                    // other gets the display name "Attendee", and every attendee is required.
                    if (ApprovedExemptions.FirstOrDefault(x => x.Email == attendee) != null)
                    {
                        ExemptionApplicant attendeeAppUser = ApprovedExemptions.First(x => x.Email == attendee);
                        attendees.Add(new Attendee()
                        {
                            EmailAddress = new EmailAddress()
                            {
                                Address = attendee,
                                Name = attendeeAppUser.NameOfApplicant
                            },
                            Type = AttendeeType.Required,
                        });
                    }
                    else
                    {
                        attendees.Add(new Attendee()
                        {
                            EmailAddress = new EmailAddress()
                            {
                                Address = attendee,
                                Name = "Attendee"
                            },
                            Type = AttendeeType.Required,
                        });
                    }
                }
                // Set before the awaited call so the button is disabled while the meeting is being
                // created.
                disableScheduleMeetingButton = true;
                // If this throws, no applicant status has been changed yet and the catch
                // re-enables the button for a retry.
                await msTeamsService.ScheduleTeamsMeeting(graphService, scheduleMeetingFormModel.Title, scheduleMeetingFormModel.Description, scheduleMeetingFormModel.StartDate, scheduleMeetingFormModel.EndDate, exemptionId, attendees);
                List<ExemptionApplicant> Exemptions = new List<ExemptionApplicant>();

                foreach (var attendee in EmailList)
                {
                    if (ApprovedExemptions.FirstOrDefault(x => x.Email == attendee) != null)
                    {
                        ExemptionApplicant approvedAppplicant = ApprovedExemptions.First(x => x.Email == attendee);
                        // UpdateExemptionStatus is async void and not awaited, so this loop and
                        // the PDF step continue while the saves run, and its errors surface
                        // through its own catch. The status id is set on the object before its
                        // first await, so the applicants passed to the PDF already carry the new
                        // status.
                        UpdateExemptionStatus(approvedAppplicant, (int)ExemptionService.ExemptStatuses.MeetingScheduled);
                        Exemptions.Add(approvedAppplicant);
                    }
                }
                // The upload uses a separate Graph client built from a newly fetched token, not
                // the graphService parameter used for the meeting.
                MGToken = await msTeamsService.GetToken();
                AuthProvider = await msTeamsService.GetAuthProvider(MGToken);
                GraphService = await msTeamsService.GetGraphService(AuthProvider);
                string PDFPath = await pdfService.GenerateMeetingAgendaPDF(Exemptions, scheduleMeetingFormModel.StartDate);
                using var PDFStream = new FileStream(PDFPath, FileMode.Open);
                // The target path is the fixed agenda folder with the generated file's name
                // appended.
                await msTeamsService.UploadFile(GraphService, PDFStream, CreateMeetingAgendaFolderP()+Path.GetFileName(PDFPath));
                // Closing releases the file handle before the local copy is deleted.
                PDFStream.Close();
                System.IO.File.Delete(PDFPath);
                ShowDialog = false;
                StateHasChanged();
                // A full load, so the lists are fetched again when the admin page is the one open.
                NavigationManager.NavigateTo("/ManageExemptionsAdmin", true);
            }
            catch (System.Exception ex)
            {
                // Re-enabling lets the user retry; the dialog stays open with its entries intact.
                disableScheduleMeetingButton = false;
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// Stores the looked-up meeting in the field and reports whether one was found, so a caller
        /// can test first and then read the stored meeting.
        /// </summary>
        public async Task<bool> FindExemptionMeeting(int ExemptionId)
        {
            exemptionMeetings = await _scheduleMeetingService.GetExemptionMeeting(ExemptionId);
            if (exemptionMeetings != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the new status, looks up the status record to get its name, and writes a history
        /// entry titled with that name, described as "Application " plus the name and stamped with
        /// local time. The error notification is shown here because callers do not await this
        /// method.
        /// </summary>
        private async void UpdateExemptionStatus(ExemptionApplicant exemptionApplicant, int exemptionStatus)
        {
            try
            {
                exemptionApplicant.ExemptionStatusId = exemptionStatus;
                await exemptionService.UpdateExemption(exemptionApplicant);

                ExemptionStatuses ExemptionStatus = await exemptionService.GetExemptionStatus(exemptionStatus);
                var exemptionHistory = new ExemptionHistory
                {
                    EH_ExemptionID = exemptionApplicant.ExemptionId,
                    EH_Title = ExemptionStatus.Name,
                    EH_Description = "Application " + ExemptionStatus.Name,
                    EH_CreateDate = DateTime.Now,
                    EH_IsDeleted = false
                };

                await exemptionService.UpdateExemptionHistory(exemptionHistory);
                StateHasChanged();
            }
            catch (System.Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// May run after awaits from async handlers, so the rerender is marshalled through
        /// InvokeAsync onto the component's dispatcher.
        /// </summary>
        private async Task ShowNotification(NotificationMessage message)
        {
            notificationService.Notify(message);

            // Records each notification with its timestamp. The dictionary is keyed by time, and
            // a second notification in the same tick replaces the first's entry.
            events[DateTime.Now] = $"{message.Severity} notification";
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });

        }

        /// <summary>
        /// Returns a fixed folder path ending in '/', so a file name can be appended directly; with
        /// no format arguments, string.Format returns the text unchanged.
        /// </summary>
        private string CreateMeetingAgendaFolderP()
        {
            string MeetingAgendaFolderP = string.Format(@"/ExemptionSystem/MeetingAgendaFiles/");
            return MeetingAgendaFolderP;
        }
    }
}
