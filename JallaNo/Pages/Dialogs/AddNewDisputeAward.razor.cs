/*
 * Add dialog for dispute awards, built on AddNewDialog, with two text fields, a commissioner
 * dropdown, an officer dropdown and a file picker. The lists for both dropdowns are loaded once
 * when the component initialises. Picking a commissioner copies its name and e-mail into the form
 * model, picking an officer stores that officer's e-mail, and the chosen file is read fully into
 * the model's byte array. Show clears both dropdown selections before the base resets the model.
 */
using System;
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
using Radzen.Blazor;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>Modal form that adds a dispute award with its initial award file.</summary>
    public class AddNewDisputeAward : AddNewDialog<AddNewDisputeAwardFormModel>
    {
        private List<Commissioner> AllCommissioners = new List<Commissioner>();
        private List<CaseManagementOfficer> AllCaseManagementOfficers = new List<CaseManagementOfficer>();
        /// <summary>
        /// The current dropdown selections are kept apart from the model because the dropdowns bind
        /// object values: a boxed CommissionerID and an officer e-mail string.
        /// </summary>
        private object commissionerID;
        private object cmoEmail;

        protected override string Title => "Dispute Award";
        protected override string Icon => "note_add";

        protected override void BuildFields(RenderTreeBuilder formBuilder)
        {
            FormFields.TextField(formBuilder, this, 1, "DispACmscaseNum", "CMS-Case number: ", "Enter CMS-Case number",
                formModel.DispACmscaseNum, value => formModel.DispACmscaseNum = value, () => formModel.DispACmscaseNum);
            FormFields.TextField(formBuilder, this, 2, "DispAApplicantName", "Applicant name: ", "Enter Applicant's name",
                formModel.DispAApplicantName, value => formModel.DispAApplicantName = value, () => formModel.DispAApplicantName);
            // The dropdown's value is the commissioner id, but the validation message follows
            // DispACommissionerName, the field that carries [Required].
            BuildDropDown(formBuilder, 3, "DispACommissionerName", "Commissioner name: ", AllCommissioners, "Name", "CommissionerID",
                commissionerID, OnCommissionerChange, () => commissionerID, () => formModel.DispACommissionerName);
            // Here the value is the officer's e-mail itself, so it goes straight into the model;
            // clearing casts null to a null string, which fails the required check.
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
        }

        protected override async Task OnInitializedAsync()
        {
            // Loaded once per component instance; Show doesn't reload them, so rows added later
            // appear only in a newly created component.
            AllCommissioners = await _disputeAwardService.GetAllCommissioners();
            AllCaseManagementOfficers = await _disputeAwardService.GetAllCaseManagementOfficers();
        }

        public override void Show()
        {
            // Cleared before base.Show so the dropdowns don't show a choice that the new, empty
            // model lacks.
            commissionerID = null;
            cmoEmail = null;
            base.Show();
        }

        protected override Task Create(AddNewDisputeAwardFormModel model) => _disputeAwardService.CreateDisputeAward(model);

        /// <summary>Copies the chosen commissioner's name and e-mail into the award; clearing empties both.</summary>
        private void OnCommissionerChange(object value)
        {
            commissionerID = value;
            // Equals compares the boxed values, so a selected id of 7 finds the commissioner with
            // CommissionerID 7; a cleared dropdown passes null, Find returns null and both fields
            // become null.
            var commissioner = AllCommissioners.Find(x => Equals(x.CommissionerID, value));
            formModel.DispACommissionerName = commissioner?.Name;
            formModel.DispACommissionerEmail = commissioner?.EmailAddress;
        }

        private async Task OnInputFileChange(InputFileChangeEventArgs e)
        {
            // Passing the file size as the limit lets files above the default 500 KB be read.
            using var memoryStream = new MemoryStream();
            // The whole file is buffered in memory before the array goes on the model, where it
            // satisfies the required check.
            await e.File.OpenReadStream(e.File.Size).CopyToAsync(memoryStream);
            formModel.DispAInitialAwardFile = memoryStream.ToArray();
        }

        /// <summary>Renders a labelled dropdown; the validation message is for the model field it fills.</summary>
        private void BuildDropDown(RenderTreeBuilder builder, int sequence, string id, string label, IEnumerable<object> data,
            string textProperty, string valueProperty, object value, Action<object> setValue,
            Expression<Func<object>> valueExpression, Expression<Func<string>> validationFor)
        {
            // The region gives this helper its own numbering from 0, so both dropdowns reuse 0 to
            // 16 under the outer sequences 3 and 4.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.AddMarkupContent(2, $"<label for=\"{id}\">{label}</label>");
            builder.OpenComponent<RadzenDropDown<object>>(3);
            builder.AddAttribute(4, "AllowClear", true);
            builder.AddAttribute(5, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
            builder.AddAttribute(6, "AllowFiltering", true);
            builder.AddAttribute(7, "Class", "w-100");
            builder.AddAttribute(8, "Placeholder", "Select...");
            // The typed lists are passed here as IEnumerable<object> through covariance;
            // TextProperty and ValueProperty name the shown property and the chosen one.
            builder.AddAttribute(9, "Data", data);
            builder.AddAttribute(10, "TextProperty", textProperty);
            builder.AddAttribute(11, "ValueProperty", valueProperty);
            builder.AddAttribute(12, "Value", value);
            // Value is read back from the field on the next render, so setValue must update the
            // same field the value came from.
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
