/*
 * Supplies the add dialog for case management officers with its title and icon, name and e-mail
 * text fields bound to the form model, and storage through the dispute award service.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using JallaNo.Data.FormModels;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>Modal form that adds a case management officer.</summary>
    public class AddNewCaseManagementOfficer : AddNewDialog<AddNewCaseManagementOfficerFormModel>
    {
        protected override string Title => "Case Management Officer";
        protected override string Icon => "person_add";

        protected override void BuildFields(RenderTreeBuilder builder)
        {
            // Sequences 0 and 1 count inside the region that AddNewDialog opens for the fields;
            // the lambdas read formModel when called, so they follow the new model that each Show
            // creates.
            FormFields.TextField(builder, this, 0, "CMO", "CMO Name: ", "Enter CMO Name",
                formModel.CMO, value => formModel.CMO = value, () => formModel.CMO);
            FormFields.TextField(builder, this, 1, "CMOEmail", "Email Address: ", "Enter Email Address",
                formModel.CMOEmail, value => formModel.CMOEmail = value, () => formModel.CMOEmail);
        }

        protected override Task Create(AddNewCaseManagementOfficerFormModel model) => _disputeAwardService.CreateCaseManagementOfficer(model);
    }
}
