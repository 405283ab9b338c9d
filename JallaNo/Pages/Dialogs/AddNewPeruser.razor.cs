/*
 * Supplies the add dialog for perusers with its title and icon, text fields for first name,
 * surname, e-mail and title bound to the form model, and storage through the dispute award
 * service.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using JallaNo.Data.FormModels;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>Modal form that adds a peruser.</summary>
    public class AddNewPeruser : AddNewDialog<AddNewPeruserFormModel>
    {
        protected override string Title => "Peruser";
        protected override string Icon => "person_add";

        protected override void BuildFields(RenderTreeBuilder builder)
        {
            // Sequences 0 to 3 count inside the region that AddNewDialog opens for the fields; the
            // lambdas read formModel when called, so they follow the new model that each Show
            // creates.
            FormFields.TextField(builder, this, 0, "PeruserFirstname", "First Name: ", "Enter First Name",
                formModel.PeruserFirstname, value => formModel.PeruserFirstname = value, () => formModel.PeruserFirstname);
            FormFields.TextField(builder, this, 1, "PeruserSurname", "Surname: ", "Enter Surname",
                formModel.PeruserSurname, value => formModel.PeruserSurname = value, () => formModel.PeruserSurname);
            FormFields.TextField(builder, this, 2, "PeruserEmail", "Email: ", "Enter Email",
                formModel.PeruserEmail, value => formModel.PeruserEmail = value, () => formModel.PeruserEmail);
            FormFields.TextField(builder, this, 3, "PeruserTitle", "Title: ", "Enter Title",
                formModel.PeruserTitle, value => formModel.PeruserTitle = value, () => formModel.PeruserTitle);
        }

        protected override Task Create(AddNewPeruserFormModel model) => _disputeAwardService.CreatePeruser(model);
    }
}
