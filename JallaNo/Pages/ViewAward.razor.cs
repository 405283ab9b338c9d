/*
 * Renders a page, routed by case id, that loads one dispute award and lets the user edit it, pick
 * a commissioner and a case management officer from dropdowns, and upload files to a Graph folder
 * named after the award's CMS case number. OnInitializedAsync loads the award, turns its stored
 * commissioner name and officer email back into dropdown ids, fills both dropdown lists, builds a
 * Graph client from a token and lists the case folder's files. The render methods build the form
 * with RenderTreeBuilder and bind inputs straight to ObjCase's properties. A dropdown change
 * copies the chosen person's details into ObjCase, and a valid submit saves the award, uploads the
 * selected files and navigates away. The perusal button hands ObjCase to a captured
 * NotifyAfterPerusal child and shows it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using JallaNo.Data.Services;
using JallaNo.Pages.Dialogs;
using JallaNo.Services;
using Radzen;
using Radzen.Blazor;

namespace JallaNo.Pages
{
    /// <summary>
    /// The int constraint means a non-numeric segment does not match this page, so CaseId is always
    /// a parsed integer here.
    /// </summary>
    [Route("/ViewAward/{CaseId:int}")]
    public class ViewAward : ComponentBase
    {
        [Inject]
        MSTeamsService msTeamsService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private DisputeAwardService _disputeAwardService { get; set; }

        [Parameter]
        public int CaseId { get; set; }

        /// <summary>
        /// Without [Parameter] no parent can set this, so unless code assigns it, it stays a
        /// default EventCallback, whose InvokeAsync completes without calling anything.
        /// </summary>
        public Microsoft.AspNetCore.Components.EventCallback<bool> RefreshData { get; set; }

        [Parameter]
        public string FolderPath { get; set; }

        /// <summary>
        /// Whatever a parent passes here is replaced by the client built in OnInitializedAsync.
        /// </summary>
        [Parameter]
        public GraphServiceClient GraphService { get; set; }

        [Parameter]
        public EventCallback ReloadFiles { get; set; }

        /// <summary>
        /// Starts as an empty award so the first render, which can happen before OnInitializedAsync
        /// finishes loading, has a non-null form model.
        /// </summary>
        private JallaNo.Data.GeneratedModels.DisputeAward ObjCase = new JallaNo.Data.GeneratedModels.DisputeAward();

        private Dictionary<DateTime, string> events = new Dictionary<DateTime, string>();

        private string MGToken = string.Empty;

        /// <summary>
        /// AllCommissioners and AllCaseManagementOfficers feed the dropdowns; the two lists below
        /// only hold the rows of the latest single lookup.
        /// </summary>
        List<JallaNo.Data.GeneratedModels.Commissioner> AllCommissioners = new List<JallaNo.Data.GeneratedModels.Commissioner>();
        List<JallaNo.Data.GeneratedModels.CaseManagementOfficer> AllCaseManagementOfficers = new List<JallaNo.Data.GeneratedModels.CaseManagementOfficer>();
        List<JallaNo.Data.GeneratedModels.Commissioner> commissioner = new List<JallaNo.Data.GeneratedModels.Commissioner>();
        List<JallaNo.Data.GeneratedModels.CaseManagementOfficer> caseManagementOfficer = new List<JallaNo.Data.GeneratedModels.CaseManagementOfficer>();

        /// <summary>
        /// Typed as object because it is the bound value of a RadzenDropDown&lt;object&gt;; null
        /// shows the placeholder.
        /// </summary>
        private object commissionerID;

        private object caseManagementOfficerID;

        /// <summary>
        /// Replaced by the rendered instance through the reference capture in BuildRenderTree, so
        /// Show is called on the dialog that is actually on the page.
        /// </summary>
        NotifyAfterPerusal notifyAfterPerusal = new NotifyAfterPerusal();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h2");
            builder.AddContent(1, "View/Update Dispute Award - ");
            builder.AddContent(2, ObjCase.DispACmscaseNum);
            builder.CloseElement();

            builder.OpenComponent<RadzenCard>(3);
            // RenderForm is passed as a RenderFragment, so the card renders the form as its child
            // content.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();

            builder.OpenComponent<NotifyAfterPerusal>(5);
            builder.AddComponentReferenceCapture(6, component => notifyAfterPerusal = (NotifyAfterPerusal)component);
            builder.CloseComponent();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", ObjCase);
            builder.AddAttribute(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext is ignored; every render of the form gets the same field fragment.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(formContext => RenderFormFields));
            builder.CloseComponent();
        }

        private void RenderFormFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            RenderTextField(builder, 1, "DispACmscaseNum", "CMS-Case number: ", "Enter CMS-Case number", true,
                ObjCase.DispACmscaseNum, value => ObjCase.DispACmscaseNum = value, () => ObjCase.DispACmscaseNum);

            RenderTextField(builder, 2, "DispAApplicantName", "Applicant name: ", "Enter Applicant's name", false,
                ObjCase.DispAApplicantName, value => ObjCase.DispAApplicantName = value, () => ObjCase.DispAApplicantName);

            // Radzen reads "Name" for the shown text and "CommissionerID" for the value from each
            // commissioner row, so the selected value is an id, not a name.
            RenderDropDown(builder, 3, "DispACommissionerName", "Commissioner name: ", AllCommissioners, "Name", "CommissionerID",
                OnChange, commissionerID, value => commissionerID = value, () => commissionerID);

            RenderTextField(builder, 4, "DispACommissionerEmail", "Commissioner email: ", "Enter Commissioner's email", false,
                ObjCase.DispACommissionerEmail, value => ObjCase.DispACommissionerEmail = value, () => ObjCase.DispACommissionerEmail);

            RenderDropDown(builder, 5, "DispACmoemail", "CMO email: ", AllCaseManagementOfficers, "CMO", "Id",
                CaseManagementOfficerOnChange, caseManagementOfficerID, value => caseManagementOfficerID = value, () => caseManagementOfficerID);

            RenderTextField(builder, 6, "Notes", "Notes: ", "Enter Notes", false,
                ObjCase.Notes, value => ObjCase.Notes = value, () => ObjCase.Notes);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-group");
            builder.OpenElement(9, "ul");
            // driveItems is null until the folder listing in OnInitializedAsync returns, so the
            // list renders empty before that.
            if (driveItems != null)
            {
                // Each item reuses sequence numbers 10 to 14 and carries no key, so the diff
                // matches links by position.
                foreach (DriveItem item in driveItems)
                {
                    builder.OpenElement(10, "li");
                    builder.OpenElement(11, "a");
                    builder.AddAttribute(12, "href", item.WebUrl);
                    builder.AddAttribute(13, "target", "_blank");
                    builder.AddContent(14, item.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.OpenComponent<InputFile>(21);
            builder.AddAttribute(22, "multiple", true);
            builder.AddAttribute(23, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChange));
            builder.CloseComponent();
            builder.CloseElement();

            // Submitting runs DataAnnotationsValidator first; HandleValidSubmit runs only when the
            // model has no validation errors.
            builder.AddMarkupContent(15, "<button type=\"submit\" class=\"btn btn-primary\">Update Dispute Award</button>");

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            // The lambda reads ObjCase when clicked, so the dialog gets the loaded award with any
            // unsaved edits.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowNotifyAfterPerusalDialog(ObjCase)));
            builder.AddAttribute(19, "class", "btn btn-primary");
            builder.AddContent(20, "Update Perusal Outcome");
            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion gives each field its own sequence space, so the inner numbers 0 to 12 can
        /// repeat across calls. The same expression drives InputText's field identity and the
        /// ValidationMessage, so errors appear under the right input.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string id, string label, string placeholder, bool disabled,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.AddMarkupContent(2, $"<label for=\"{id}\">{label}</label>");
            builder.OpenComponent<InputText>(3);
            builder.AddAttribute(4, "id", id);
            builder.AddAttribute(5, "class", "form-control");
            builder.AddAttribute(6, "placeholder", placeholder);
            // The attribute is added only when disabled is true; the CMS case number is the one
            // field passed true, so it cannot be edited.
            if (disabled)
            {
                builder.AddAttribute(7, "disabled", "disabled");
            }
            builder.AddAttribute(8, "Value", value);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(10, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddAttribute(12, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same region scheme as RenderTextField. ValueChanged writes the id back to the page's
        /// field, while change runs the lookup that copies details into the award.
        /// </summary>
        private void RenderDropDown(RenderTreeBuilder builder, int sequence, string id, string label, IEnumerable data,
            string textProperty, string valueProperty, Func<object, Task> change, object value, Action<object> setValue,
            Expression<Func<object>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.AddMarkupContent(2, $"<label for=\"{id}\">{label}</label>");
            builder.OpenComponent<RadzenDropDown<object>>(3);
            builder.AddAttribute(4, "AllowClear", true);
            builder.AddAttribute(5, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddAttribute(6, "AllowFiltering", true);
            builder.AddAttribute(7, "Class", "w-100");
            builder.AddAttribute(8, "Placeholder", "Select...");
            builder.AddAttribute(9, "Data", data);
            builder.AddAttribute(10, "TextProperty", textProperty);
            builder.AddAttribute(11, "ValueProperty", valueProperty);
            builder.AddAttribute(12, "Change", EventCallback.Factory.Create<object>(this, change));
            builder.AddAttribute(13, "Value", value);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<object>(this, setValue));
            builder.AddAttribute(15, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // The award is loaded first because the two lookups below use its stored name and
            // email, and the folder listing uses its case number.
            ObjCase = await _disputeAwardService.GetDisputeAwardsFromId(CaseId);
            // The award stores the commissioner by name, not id, so the name is looked up to
            // preselect the dropdown; with no match commissionerID stays null.
            commissioner = await _disputeAwardService.GetCommissionerID(ObjCase.DispACommissionerName);
            foreach (var comm in commissioner)
            {
                commissionerID = comm.CommissionerID;
            }

            // The officer is matched by the stored email. As with the commissioner, the last row
            // wins and no match leaves caseManagementOfficerID null.
            caseManagementOfficer = await _disputeAwardService.GetCaseManagementOfficerID(ObjCase.DispACmoemail);
            foreach (var cmo in caseManagementOfficer)
            {
                caseManagementOfficerID = cmo.Id;
            }

            AllCommissioners = await _disputeAwardService.GetAllCommissioners();

            AllCaseManagementOfficers = await _disputeAwardService.GetAllCaseManagementOfficers();

            // Each step needs the previous one: the token builds the auth provider, which builds
            // the Graph client.
            MGToken = await msTeamsService.GetToken();
            AuthProvider = await msTeamsService.GetAuthProvider(MGToken);
            GraphService = await msTeamsService.GetGraphService(AuthProvider);

            // For case number ABC123 this lists "Dispute Awards System/ABC123".
            driveItems = await msTeamsService.GetFolderFiles(GraphService, "Dispute Awards System/" + ObjCase.DispACmscaseNum);
        }

        DelegateAuthenticationProvider AuthProvider;

        /// <summary>
        /// The award is saved before any upload, so a failed upload does not undo the save.
        /// </summary>
        private async void HandleValidSubmit()
        {
            await _disputeAwardService.UpdateDisputeAward(ObjCase);

            if (selectedFiles != null)
            {
                foreach (IBrowserFile file in selectedFiles)
                {
                    // Passing the file's own size as the limit lifts the default 512,000-byte cap,
                    // so larger files can be read.
                    using var stream = file.OpenReadStream(file.Size);

                    // Called once per file with the same path, e.g. "/Dispute Awards
                    // System/ABC123".
                    await msTeamsService.CreateUserFolder(GraphService, CreateCaseFolderP(ObjCase.DispACmscaseNum));

                    // With FolderPath "Shared", case ABC123 and file a.pdf this is "Shared/Dispute
                    // Awards System/ABC123/a.pdf"; a null FolderPath concatenates as empty, giving
                    // "/Dispute Awards System/ABC123/a.pdf".
                    var path = FolderPath + "/Dispute Awards System/" + ObjCase.DispACmscaseNum + "/" + file.Name;

                    await msTeamsService.UploadFile(GraphService, stream, path);
                    stream.Close();
                }
            }

            // The files are read from this page's file input, so navigation waits for the uploads.
            NavigationManager.NavigateTo(@$"DisputeAwardManagement", false);

            StateHasChanged();

            // ReloadFiles and RefreshData are invoked after navigation is requested.
            await ReloadFiles.InvokeAsync();

            await RefreshData.InvokeAsync(true);
        }
        /// <summary>
        /// Builds the case folder path with a leading slash, e.g. "ABC123" gives "/Dispute Awards
        /// System/ABC123".
        /// </summary>
        string CreateCaseFolderP(string casenumber)
        {
            var newFolderPath = "/Dispute Awards System/" + casenumber;

            return newFolderPath;
        }

        DriveItem[] driveItems;

        IReadOnlyList<IBrowserFile> selectedFiles;

        void OnInputFileChange(InputFileChangeEventArgs e)
        {
            // Each change replaces the previous selection; choosing more than 10 files makes
            // GetMultipleFiles throw.
            selectedFiles = e.GetMultipleFiles(maximumFileCount: 10);
            StateHasChanged();
        }

        /// <summary>
        /// Clearing the dropdown passes null, which Convert.ToInt32 turns into 0 and looks up as id
        /// 0. Name and email come from the last row returned; with no rows the award keeps its old
        /// values.
        /// </summary>
        private async Task OnChange(object value) {
            commissioner = await _disputeAwardService.GetCommissionerViaID(Convert.ToInt32(value));
            foreach (var comm in commissioner)
            {
                ObjCase.DispACommissionerEmail = comm.EmailAddress;

                ObjCase.DispACommissionerName = comm.Name;
            }
            
        }

        /// <summary>
        /// Only the email is copied into the award, since DispACmoemail is the officer field the
        /// award stores; with no rows it is left unchanged.
        /// </summary>
        private async Task CaseManagementOfficerOnChange(object value)
        {
            caseManagementOfficer = await _disputeAwardService.GetCaseManagementOfficerViaID(Convert.ToInt32(value));
            foreach (var cmo in caseManagementOfficer)
            {
                ObjCase.DispACmoemail = cmo.CMOEmail;
            }
        }

        /// <summary>
        /// The dialog gets the same instance as the form, not a copy, so edits made in either place
        /// show in both.
        /// </summary>
        private void ShowNotifyAfterPerusalDialog(JallaNo.Data.GeneratedModels.DisputeAward disputeAward)
        {
            notifyAfterPerusal.disputeAward = disputeAward;
            notifyAfterPerusal.Show();
            StateHasChanged();
        }
    }
}
