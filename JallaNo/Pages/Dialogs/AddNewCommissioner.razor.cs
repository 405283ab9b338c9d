/*
 * Supplies the add dialog for commissioners with its title and icon, text fields for name, contact
 * number and e-mail bound to the form model, and storage through the dispute award service. Only
 * the name and e-mail carry validation, so an empty contact number still submits.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using JallaNo.Data.FormModels;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>Modal form that adds a commissioner.</summary>
    public class AddNewCommissioner : AddNewDialog<AddNewCommissionerFormModel>
    {
        protected override string Title => "Commissioner";
        protected override string Icon => "person_add";

        protected override void BuildFields(RenderTreeBuilder builder)
        {
            // The lambdas read formModel when called, so they follow the fresh model that each
            // Show creates.
            FormFields.TextField(builder, this, 0, "Name", "Commissioner Name: ", "Enter Commissioner Name",
                formModel.Name, value => formModel.Name = value, () => formModel.Name);
            FormFields.TextField(builder, this, 1, "ContactNo", "Contact No: ", "Enter Contact No",
                formModel.ContactNo, value => formModel.ContactNo = value, () => formModel.ContactNo);
            FormFields.TextField(builder, this, 2, "EmailAddress", "Email Address: ", "Enter Email Address",
                formModel.EmailAddress, value => formModel.EmailAddress = value, () => formModel.EmailAddress);
        }

        protected override Task Create(AddNewCommissionerFormModel model) => _disputeAwardService.CreateCommissioner(model);
    }
}
