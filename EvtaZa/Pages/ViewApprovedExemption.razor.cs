/*
 * Renders an admin-only Blazor page that shows the details of one exemption application, with the
 * render tree written by hand through RenderTreeBuilder rather than Razor markup. On
 * initialisation it asks msTeamsService for a token, auth provider and Graph client. When an
 * ExemptionId is routed in, it also loads the exemption record and its levy numbers, copies the
 * record into ApprovedExemptionForm, and forces ReadOnly to 1. Levy numbers appear as closable
 * chips; closing one deletes it through exemptionService and reloads the list. A button rebuilds
 * the Graph client and hands it, with the loaded record and id, to a captured
 * ScheduleMeetingDialog before showing it. Every caught exception is reported through
 * ShowNotification as an error toast.
 */
using Microsoft.AspNetCore.Components;
using EvtaZa.Data.FormModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Graph;
using EvtaZa.Services;
using Microsoft.JSInterop;
using Radzen;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Data;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using System.Net.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Components.Authorization;
using iText.Html2pdf;
using System.IO;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Forms;
using System.Globalization;
using Radzen.Blazor;

namespace EvtaZa.Pages
{
    /// <summary>
    /// The second route binds ExemptionId and ReadOnly from int URL segments. The bare route leaves
    /// both at 0, so no record is loaded, levy chips are hidden, and only the fax field gets an
    /// input box.
    /// </summary>
    [Route("/ViewApprovedExemptionsDialog")]
    [Route("/ViewApprovedExemptionsDialog/{ExemptionId:int}/{ReadOnly:int}")]
    public class ViewApprovedExemptionsDialog : ComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to every element and markup string so that scoped CSS
        /// selectors match what this component renders.
        /// </summary>
        private const string CssScope = "b-mse76noe5o";
        /// <summary>
        /// Matches the value format of an HTML date input. It is used with the invariant culture
        /// both to format the value and to parse changes back, so 5 March 2021 is written as
        /// "2021-03-05" whatever the server culture.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        bool isLoading;
        [Inject]
        private Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper Html { get; set; }
        [Inject]
        private NotificationService notificationService { get; set; }
        [Inject]
        private IJSRuntime js { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private UserManager<IdentityUser> UserManager { get; set; }
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        private MessageService messageService { get; set; }
        [Inject]
        private MSTeamsService msTeamsService { get; set; }
        [Inject]
        private ExemptionService exemptionService { get; set; }
        ExemptionApplicant exemptionApplicant = new ExemptionApplicant();
        /// <summary>
        /// Holds exactly one slot, filled with the loaded record in OnInitializedAsync and handed
        /// to the meeting dialog as ApprovedExemptions. When no exemption is loaded the slot stays
        /// null.
        /// </summary>
        ExemptionApplicant[] exemptionApplicantArray = new ExemptionApplicant[1];
        [Parameter] public int ExemptionId { get; set; }
        /// <summary>
        /// A value of 1 renders every field as a readonly input; any other value changes which
        /// inputs exist (see RenderTextField and RenderDateField). OnInitializedAsync overwrites it
        /// with 1 whenever a record is loaded.
        /// </summary>
        [Parameter] public int ReadOnly { get; set; }
        

        /// <summary>
        /// Replaced on initialisation and again on every dialog open; SetMGToken can also fill it
        /// from the browser.
        /// </summary>
        string MGToken = string.Empty;
        // Microsoft Graph
        private DelegateAuthenticationProvider AuthProvider;
        /// <summary>
        /// Built from AuthProvider, which in turn is built from MGToken, so the three are always
        /// refreshed together and in that order.
        /// </summary>
        private GraphServiceClient GraphService;

        /// <summary>
        /// Written only by ShowNotification, one entry per distinct call time.
        /// </summary>
        Dictionary<DateTime, string> events = new Dictionary<DateTime, string>();

        /// <summary>
        /// Starts as a plain instance, then is replaced by the rendered dialog once the reference
        /// capture in RenderAdminContent runs on first render.
        /// </summary>
        ScheduleMeetingDialog scheduleMeetingDialog = new ScheduleMeetingDialog();

        /// <summary>
        /// Wraps everything in an AuthorizeView with the Admin role, so RenderAdminContent is
        /// produced only for users in that role. The authentication state passed to the child
        /// content is ignored.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container");
            builder.AddAttribute(2, CssScope);
            builder.OpenComponent<AuthorizeView>(3);
            builder.AddAttribute(4, "Roles", "Admin");
            builder.AddAttribute(5, "ChildContent", (RenderFragment<AuthenticationState>)(authState => RenderAdminContent));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the heading, a collapsible panel holding the form, the meeting button and the
        /// dialog component, in that order. Sequence numbers restart at 0 because this runs as its
        /// own render fragment.
        /// </summary>
        private void RenderAdminContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, $"<h3 {CssScope}>Approved Exemption Details</h3>");
            builder.OpenComponent<RadzenPanel>(1);
            builder.AddAttribute(2, "AllowCollapse", true);
            builder.AddAttribute(3, "HeaderTemplate", (RenderFragment)RenderPanelHeader);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderPanelBody);
            builder.CloseComponent();
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "btn btn-primary btn-sm");
            builder.AddAttribute(7, "style", "margin:10px 0px 10px 0px;");
            // Clicking runs OpenMeetingDialog, which configures and shows the dialog captured
            // below.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenMeetingDialog()));
            builder.AddAttribute(9, CssScope);
            builder.AddContent(10, "Schedule a Microsoft Teams Meeting");
            builder.CloseElement();
            builder.OpenComponent<ScheduleMeetingDialog>(11);
            // After each render this stores the live dialog instance, so OpenMeetingDialog sets
            // properties on the component that is actually in the tree.
            builder.AddComponentReferenceCapture(12, value => scheduleMeetingDialog = (ScheduleMeetingDialog)value);
            builder.CloseComponent();
        }

        private void RenderPanelHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h4");
            builder.AddAttribute(1, "class", "m-0 d-flex align-items-center");
            builder.AddAttribute(2, CssScope);
            builder.OpenComponent<RadzenIcon>(3);
            builder.AddAttribute(4, "Icon", "article");
            builder.AddAttribute(5, "Class", "mr-1");
            builder.CloseComponent();
            builder.AddMarkupContent(6, $"<b {CssScope}>Exemption Application</b>");
            builder.OpenComponent<RadzenIcon>(7);
            builder.AddAttribute(8, "Icon", "done");
            builder.AddAttribute(9, "Class", "mr-1");
            builder.AddAttribute(10, "Style", "color:limegreen");
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Puts an EditForm bound to ApprovedExemptionForm inside a card. The form's EditContext
        /// argument is ignored and RenderExemptionForm draws the fields.
        /// </summary>
        private void RenderPanelBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<EditForm>(0);
                cardBuilder.AddAttribute(1, "Model", ApprovedExemptionForm);
                cardBuilder.AddAttribute(2, "id", "ExemptionForm");
                cardBuilder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(formContext => RenderExemptionForm));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Registers data-annotation validation for the model, then opens a row and a column div
        /// that the two CloseElement calls at the end close. The levy chips render only when an
        /// exemption id is present.
        /// </summary>
        private void RenderExemptionForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            builder.AddAttribute(3, CssScope);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-8");
            builder.AddAttribute(6, CssScope);

            if (ExemptionId != 0)
            {
                // Each helper below runs inside its own region, which gives it a separate
                // sequence-number space. That is what lets every helper restart its numbering at 0
                // without colliding in Blazor's diff.
                builder.OpenRegion(7);
                RenderLevyNumbers(builder);
                builder.CloseRegion();
            }

            // The region numbers 8 to 19 are fixed per field, so each field keeps its identity
            // across renders in the diff.
            RenderTextField(builder, 8, "nameOfApplicant", "Name of Applicant", "enter applicant name...",
                ApprovedExemptionForm.NameOfApplicant, value => ApprovedExemptionForm.NameOfApplicant = value, () => ApprovedExemptionForm.NameOfApplicant);
            RenderDateField(builder, 9, "exemptionStartDate", "Exemption Start Date", "select start date of exemption...",
                ApprovedExemptionForm.ExemptionStartDate, value => ApprovedExemptionForm.ExemptionStartDate = value, () => ApprovedExemptionForm.ExemptionStartDate);
            RenderDateField(builder, 10, "exemptionEndDate", "Exemption End Date", "select end date of exemption...",
                ApprovedExemptionForm.ExemptionEndDate, value => ApprovedExemptionForm.ExemptionEndDate = value, () => ApprovedExemptionForm.ExemptionEndDate);
            RenderTextField(builder, 11, "address1", "Physical Address:", "enter physical address...",
                ApprovedExemptionForm.Address1, value => ApprovedExemptionForm.Address1 = value, () => ApprovedExemptionForm.Address1);
            RenderTextField(builder, 12, "address2", "Address at which all documents can be served:", "enter address where documents can be served...",
                ApprovedExemptionForm.Address2, value => ApprovedExemptionForm.Address2 = value, () => ApprovedExemptionForm.Address2);
            RenderTextField(builder, 13, "contactPerson", "Contact Person:", "enter contact person name...",
                ApprovedExemptionForm.ContactPerson, value => ApprovedExemptionForm.ContactPerson = value, () => ApprovedExemptionForm.ContactPerson);
            RenderTextField(builder, 14, "telephone", "Contact Telephone No:", "enter telephone number...",
                ApprovedExemptionForm.Telephone, value => ApprovedExemptionForm.Telephone = value, () => ApprovedExemptionForm.Telephone);
            // Fax is the only field passing true. With ReadOnly 0, fax gets an editable input
            // while every other field shows only its label and validation message.
            RenderTextField(builder, 15, "faxNo", "Contact Fax No:", "enter fax number...",
                ApprovedExemptionForm.FaxNo, value => ApprovedExemptionForm.FaxNo = value, () => ApprovedExemptionForm.FaxNo, true);
            RenderTextField(builder, 16, "email", "Contact Email Address", "enter email address...",
                ApprovedExemptionForm.Email, value => ApprovedExemptionForm.Email = value, () => ApprovedExemptionForm.Email);
            RenderTextField(builder, 17, "activitiesOfBusiness", "Activities of Business", null,
                ApprovedExemptionForm.ActivitiesOfBusiness, value => ApprovedExemptionForm.ActivitiesOfBusiness = value, () => ApprovedExemptionForm.ActivitiesOfBusiness);
            RenderDateField(builder, 18, "dateOfCommencementOfBusiness", "Date of Commencement of Business", "select the date of commencement of business...",
                ApprovedExemptionForm.DateOfCommencementOfBusiness, value => ApprovedExemptionForm.DateOfCommencementOfBusiness = value, () => ApprovedExemptionForm.DateOfCommencementOfBusiness);
            RenderDateField(builder, 19, "dateOfRegistrationWithCouncil", "Date of Registration with Council", "select the date of Registration with Council...",
                ApprovedExemptionForm.DateOfRegistrationWithCouncil, value => ApprovedExemptionForm.DateOfRegistrationWithCouncil = value, () => ApprovedExemptionForm.DateOfRegistrationWithCouncil);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a labelled MudChipSet with one closable chip per entry in LevyNumbers, showing
        /// LevyNo_LevyNumber as the chip text.
        /// </summary>
        private void RenderLevyNumbers(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-top:10px");
            builder.AddAttribute(3, CssScope);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-12");
            builder.AddAttribute(6, CssScope);
            builder.AddMarkupContent(7, $"<label {CssScope}>LevyNo</label>");
            builder.OpenComponent<MudChipSet<string>>(8);
            builder.AddAttribute(9, "AllClosable", true);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(chipBuilder =>
            {
                foreach (var levyNumber in LevyNumbers)
                {
                    chipBuilder.OpenComponent<MudChip<string>>(0);
                    // The foreach variable is fresh on each iteration, so every chip's close
                    // handler passes its own LevyNoID to ClosedLevyNumber.
                    chipBuilder.AddAttribute(1, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, () => ClosedLevyNumber(levyNumber.LevyNoID)));
                    chipBuilder.AddAttribute(2, "Text", levyNumber.LevyNo_LevyNumber);
                    chipBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            RenderValidationMessage(builder, 11, () => ApprovedExemptionForm.NameOfApplicant);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Opens two nested divs and deliberately leaves them open; every caller must close both.
        /// It uses sequence numbers 0 to 7, so callers continue from 8 within the same region.
        /// </summary>
        private void OpenFieldRow(RenderTreeBuilder builder, string id, string label)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-top:10px");
            builder.AddAttribute(3, CssScope);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-12");
            builder.AddAttribute(6, CssScope);
            builder.AddMarkupContent(7, $"<label for=\"{id}\" {CssScope}>{label}</label>");
        }

        /// <summary>
        /// With ReadOnly 1 the input is readonly. With any other ReadOnly value an editable input
        /// appears only when editableWhenNotReadOnly is true; otherwise there is no input at all.
        /// Sequences 8 and 9 differ so that switching between the two modes produces distinct
        /// frames rather than a patched one.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string id, string label, string placeholder,
            string value, Action<string> setter, System.Linq.Expressions.Expression<Func<string>> field, bool editableWhenNotReadOnly = false)
        {
            builder.OpenRegion(sequence);
            OpenFieldRow(builder, id, label);
            if (ReadOnly == 1)
            {
                RenderTextInput(builder, 8, id, placeholder, value, setter, true);
            }
            else if (editableWhenNotReadOnly)
            {
                RenderTextInput(builder, 9, id, placeholder, value, setter, false);
            }
            RenderValidationMessage(builder, 10, field);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Binds one text input to a form property. The value is formatted for display, and the
        /// change binder passes the browser's new text to setter.
        /// </summary>
        private void RenderTextInput(RenderTreeBuilder builder, int sequence, string id, string placeholder,
            string value, Action<string> setter, bool isReadOnly)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "text");
            if (isReadOnly)
            {
                // A name-only attribute, so it renders as a bare readonly flag.
                builder.AddAttribute(2, "readonly");
            }
            builder.AddAttribute(3, "class", "form-control");
            builder.AddAttribute(4, "id", id);
            builder.AddAttribute(5, "placeholder", placeholder);
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            // Marks the onchange handler as updating "value", so the renderer keeps the browser's
            // current value in step with the bound property, as two-way binding requires.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(8, CssScope);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Unlike text fields, a date input is rendered only when ReadOnly is 1. In every other
        /// mode the field shows just its label and validation message.
        /// </summary>
        private void RenderDateField(RenderTreeBuilder builder, int sequence, string id, string label, string placeholder,
            DateTime? value, Action<DateTime?> setter, System.Linq.Expressions.Expression<Func<DateTime?>> field)
        {
            builder.OpenRegion(sequence);
            OpenFieldRow(builder, id, label);
            if (ReadOnly == 1)
            {
                builder.OpenElement(8, "input");
                builder.AddAttribute(9, "type", "date");
                builder.AddAttribute(10, "readonly");
                builder.AddAttribute(11, "class", "form-control");
                builder.AddAttribute(12, "id", id);
                builder.AddAttribute(13, "placeholder", placeholder);
                // Formats with DateFormat under the invariant culture, for example 2021-03-05. The
                // binder on the next line parses changes back using the same pair.
                builder.AddAttribute(14, "value", BindConverter.FormatValue(value, DateFormat, CultureInfo.InvariantCulture));
                builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, DateFormat, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(16, CssScope);
                builder.CloseElement();
            }
            RenderValidationMessage(builder, 17, field);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows data-annotation messages for the single property that the For expression selects.
        /// </summary>
        private void RenderValidationMessage<T>(RenderTreeBuilder builder, int sequence, System.Linq.Expressions.Expression<Func<T>> field)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ValidationMessage<T>>(0);
            builder.AddAttribute(1, "For", field);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses two separate try blocks, so a failure setting up Microsoft Teams access is reported
        /// but does not stop the exemption from loading.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {

            try
            {
                MGToken = await msTeamsService.GetToken();
                // set up MS Teams

                AuthProvider = await msTeamsService.GetAuthProvider(MGToken);
                GraphService = await msTeamsService.GetGraphService(AuthProvider);
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }

            try
            {
                if (ExemptionId != 0)
                {
                    // The order matters here. The record is fetched first, then
                    // PopulateExemptionForm copies it, then the array slot is filled for the
                    // dialog.
                    exemptionApplicant = await exemptionService.GetExemption(ExemptionId);
                    // Its only await sits in its catch block, so on success it finishes copying
                    // before this line returns, even though it is async void.
                    PopulateExemptionForm();
                    exemptionApplicantArray[0] = exemptionApplicant;
                    LevyNumbers = await exemptionService.GetExemptionLevyNumbers(ExemptionId);
                    // Forces read-only display for any loaded record, overriding whatever ReadOnly
                    // the URL supplied.
                    ReadOnly = 1;
                }
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }

        }

        /// <summary>
        /// Shows the toast, logs it in events, and then requests a re-render through InvokeAsync so
        /// StateHasChanged runs on the component's dispatcher even when the caller is not on it.
        /// </summary>
        async Task ShowNotification(NotificationMessage message)
        {
            notificationService.Notify(message);

            // The dictionary is keyed by the time of each call. Two notifications that share the
            // same DateTime.Now value share one entry.
            events[DateTime.Now] = $"{message.Severity} notification";

            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

        /// <summary>
        /// Copies the loaded record field by field into the form model. ExemptionId comes from the
        /// route parameter rather than from the record.
        /// </summary>
        private async void PopulateExemptionForm()
        {
            try
            {
                ApprovedExemptionForm.ExemptionId = ExemptionId!;
                ApprovedExemptionForm.UserId = exemptionApplicant.UserId!;
                ApprovedExemptionForm.NameOfApplicant = exemptionApplicant.NameOfApplicant;
                ApprovedExemptionForm.ExemptionStartDate = exemptionApplicant.ExemptionStartDate;
                ApprovedExemptionForm.ExemptionEndDate = exemptionApplicant.ExemptionEndDate;
                ApprovedExemptionForm.Address1 = exemptionApplicant.Address1;
                ApprovedExemptionForm.Address2 = exemptionApplicant.Address2;
                ApprovedExemptionForm.ContactPerson = exemptionApplicant.ContactPerson;
                ApprovedExemptionForm.Telephone = exemptionApplicant.Telephone;
                ApprovedExemptionForm.FaxNo = exemptionApplicant.FaxNo;
                ApprovedExemptionForm.Email = exemptionApplicant.Email;
                ApprovedExemptionForm.ActivitiesOfBusiness = exemptionApplicant.ActivitiesOfBusiness;
                ApprovedExemptionForm.DateOfCommencementOfBusiness = exemptionApplicant.DateOfCommencementOfBusiness;
                ApprovedExemptionForm.DateOfRegistrationWithCouncil = exemptionApplicant.DateOfRegistrationWithCouncil;
                ApprovedExemptionForm.DateOfCreation = exemptionApplicant.DateOfCreation;
                ApprovedExemptionForm.ParticularsOfEmpOrg = exemptionApplicant.ParticularsOfEmpOrg!;
                ApprovedExemptionForm.ExemptionStatusId = exemptionApplicant.ExemptionStatusId;
                // When the record has no type id, the form keeps its existing ExemptionTypeId,
                // which is the model's default on a fresh form.
                if (exemptionApplicant.ExemptionTypeId.HasValue)
                {
                    ApprovedExemptionForm.ExemptionTypeId = exemptionApplicant.ExemptionTypeId.Value;
                }

                ApprovedExemptionForm.IsDeleted = exemptionApplicant.IsDeleted;
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// If any step of the token, provider or client chain throws, the dialog is not shown and
        /// an error toast appears instead.
        /// </summary>
        private async void OpenMeetingDialog ()
        {
            try
            {
                // A fresh token is taken from msTeamsService on every open, and the auth provider
                // and Graph client are rebuilt from it.
                MGToken = await msTeamsService.GetToken();

                AuthProvider = await msTeamsService.GetAuthProvider(MGToken);
                GraphService = await msTeamsService.GetGraphService(AuthProvider);

                // All three properties are set before Show, so the dialog opens already holding
                // the Graph client, the one-element record array and the id.
                scheduleMeetingDialog.graphService = GraphService;
                scheduleMeetingDialog.ApprovedExemptions = exemptionApplicantArray;
                scheduleMeetingDialog.exemptionId = ExemptionId;
                scheduleMeetingDialog.Show();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }

        }

        /// <summary>
        /// Deletes the levy-number link with the given id, then refetches the whole list rather
        /// than removing the chip locally. The explicit StateHasChanged is needed because this
        /// async void method returns to the event callback at its first await; any automatic
        /// re-render therefore happens before the deletion and reload have finished.
        /// </summary>
        public async void ClosedLevyNumber(int ExemptionLevyNumberId)
        {
            try
            {
                await exemptionService.DeleteExemptionLevyNumber (ExemptionLevyNumberId);
                LevyNumbers = await exemptionService.GetExemptionLevyNumbers(ExemptionId);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// Reads a token by calling the browser-side JavaScript function "getToken". Any failure,
        /// including a JS interop error, leaves MGToken empty instead of propagating.
        /// </summary>
        private async Task SetMGToken()
        {
            try
            {
                string mgToken = await js.InvokeAsync<string>("getToken");
                MGToken = mgToken;
            }
            catch (Exception)
            {
                MGToken = string.Empty;
            }
        }

        private bool displayValidationErrorMessages = false;
        /// <summary>
        /// Bound to the EditForm. It is filled by PopulateExemptionForm and written back by each
        /// input's change binder.
        /// </summary>
        ExemptionFormModel ApprovedExemptionForm = new ExemptionFormModel();
        /// <summary>
        /// Drives the chip list. It is replaced as a whole by each service fetch, never edited in
        /// place.
        /// </summary>
        List<LevyNumber> LevyNumbers = new List<LevyNumber>();

    }
}
