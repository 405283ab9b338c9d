using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JallaNo.Data.FormModels;
using JallaNo.Data.GeneratedModels;
using JallaNo.Data.Services;
using Radzen;
using Radzen.Blazor;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>Modal form that adds a dispute award with its initial award file; nothing is rendered while it is hidden.</summary>
    public class AddNewDisputeAward : ComponentBase
    {
        [Parameter]
        public EventCallback<bool> RefreshData { get; set; }
        [Inject]
        DisputeAwardService _disputeAwardService { get; set; }

        private bool ShowDialog;
        private AddNewDisputeAwardFormModel formModel = new AddNewDisputeAwardFormModel();
        private List<Commissioner> AllCommissioners = new List<Commissioner>();
        private List<CaseManagementOfficer> AllCaseManagementOfficers = new List<CaseManagementOfficer>();
        private object commissionerID;
        private object cmoEmail;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ShowDialog)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog modal-l");
            builder.AddAttribute(6, "role", "document");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");

            // header
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header");
            builder.OpenElement(11, "h5");
            builder.AddAttribute(12, "class", "modal-title m-0 d-flex align-items-center");
            builder.OpenComponent<RadzenIcon>(13);
            builder.AddAttribute(14, "Icon", "note_add");
            builder.CloseComponent();
            builder.AddContent(15, " Add New Dispute Award");
            builder.CloseElement();
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "close");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(20, "aria-label", "Close");
            builder.AddMarkupContent(21, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();

            // body
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body");
            builder.OpenComponent<EditForm>(24);
            builder.AddAttribute(25, "Model", formModel);
            builder.AddAttribute(26, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddAttribute(27, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(0);
                formBuilder.CloseComponent();
                BuildTextField(formBuilder, 1, "DispACmscaseNum", "CMS-Case number: ", "Enter CMS-Case number",
                    formModel.DispACmscaseNum, value => formModel.DispACmscaseNum = value, () => formModel.DispACmscaseNum);
                BuildTextField(formBuilder, 2, "DispAApplicantName", "Applicant name: ", "Enter Applicant's name",
                    formModel.DispAApplicantName, value => formModel.DispAApplicantName = value, () => formModel.DispAApplicantName);
                BuildDropDown(formBuilder, 3, "DispACommissionerName", "Commissioner name: ", AllCommissioners, "Name", "CommissionerID",
                    commissionerID, OnCommissionerChange, () => commissionerID, () => formModel.DispACommissionerName);
                BuildDropDown(formBuilder, 4, "DispACmoemail", "CMO email: ", AllCaseManagementOfficers, "CMO", "CMOEmail",
                    cmoEmail, value => { cmoEmail = value; formModel.DispACmoemail = (string)value; }, () => cmoEmail, () => formModel.DispACmoemail);

                formBuilder.OpenElement(5, "div");
                formBuilder.AddAttribute(6, "class", "form-group");
                formBuilder.AddMarkupContent(7, "<label for=\"DispAInitialAwardFile\">Initial award file: </label>");
                formBuilder.OpenComponent<InputFile>(8);
                formBuilder.AddAttribute(9, "id", "DispAInitialAwardFile");
                formBuilder.AddAttribute(10, "class", "form-control");
                formBuilder.AddAttribute(11, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChange));
                formBuilder.CloseComponent();
                formBuilder.OpenComponent<ValidationMessage<byte[]>>(12);
                formBuilder.AddAttribute(13, "For", (Expression<Func<byte[]>>)(() => formModel.DispAInitialAwardFile));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                formBuilder.AddMarkupContent(14, "<button type=\"submit\" class=\"btn btn-primary\">Add Dispute Award</button>");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            AllCommissioners = await _disputeAwardService.GetAllCommissioners();
            AllCaseManagementOfficers = await _disputeAwardService.GetAllCaseManagementOfficers();
        }

        public void Show()
        {
            formModel = new AddNewDisputeAwardFormModel();
            commissionerID = null;
            cmoEmail = null;
            ShowDialog = true;
            StateHasChanged();
        }

        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        private async Task HandleValidSubmit()
        {
            await _disputeAwardService.CreateDisputeAward(formModel);
            await RefreshData.InvokeAsync(true);
            Close();
        }

        /// <summary>Copies the chosen commissioner's name and e-mail into the award; clearing empties both.</summary>
        private void OnCommissionerChange(object value)
        {
            commissionerID = value;
            var commissioner = AllCommissioners.Find(x => Equals(x.CommissionerID, value));
            formModel.DispACommissionerName = commissioner?.Name;
            formModel.DispACommissionerEmail = commissioner?.EmailAddress;
        }

        private async Task OnInputFileChange(InputFileChangeEventArgs e)
        {
            // Passing the file size as the limit lets files above the default 500 KB be read.
            using var memoryStream = new MemoryStream();
            await e.File.OpenReadStream(e.File.Size).CopyToAsync(memoryStream);
            formModel.DispAInitialAwardFile = memoryStream.ToArray();
        }

        /// <summary>Renders a labelled text input with its validation message.</summary>
        private void BuildTextField(RenderTreeBuilder builder, int sequence, string id, string label, string placeholder,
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
            builder.AddAttribute(7, "Value", value);
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(9, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(10);
            builder.AddAttribute(11, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>Renders a labelled dropdown; the validation message is for the model field it fills.</summary>
        private void BuildDropDown(RenderTreeBuilder builder, int sequence, string id, string label, IEnumerable data,
            string textProperty, string valueProperty, object value, Action<object> setValue,
            Expression<Func<object>> valueExpression, Expression<Func<string>> validationFor)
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
            builder.AddAttribute(12, "Value", value);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<object>(this, setValue));
            builder.AddAttribute(14, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(15);
            builder.AddAttribute(16, "For", validationFor);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
