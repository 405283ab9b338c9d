/*
 * Fills in ViewRecordPage for a commissioner: three text fields bound to Name, ContactNo and
 * EmailAddress, loaded by id and saved through DisputeAwardService.
 */
namespace JallaNo.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using JallaNo.Data.GeneratedModels;
    using System.Threading.Tasks;

    /// <summary>Shows one commissioner for editing and stores the changes.</summary>
    [Route("/ViewCommissioner/{Id:int}")]
    public class ViewCommissioner : ViewRecordPage<Commissioner>
    {
        protected override string Title => "Commissioner";
        /// <summary>
        /// This is read on every render, so until the load completes the heading shows whatever a
        /// new Commissioner holds in Name.
        /// </summary>
        protected override string RecordName => this.formModel.Name;

        protected override void BuildFields(RenderTreeBuilder builder)
        {
            // Each field gets its own sequence number, 0 to 2, because each call opens a region
            // with it.
            FormFields.TextField(builder, this, 0, "Name", "Commissioner Name: ", "Enter Commissioner Name",
                this.formModel.Name, value => this.formModel.Name = value, () => this.formModel.Name);
            FormFields.TextField(builder, this, 1, "ContactNo", "Contact No: ", "Enter Contact No",
                this.formModel.ContactNo, value => this.formModel.ContactNo = value, () => this.formModel.ContactNo);
            FormFields.TextField(builder, this, 2, "EmailAddress", "Email Address: ", "Enter Email Address",
                this.formModel.EmailAddress, value => this.formModel.EmailAddress = value, () => this.formModel.EmailAddress);
        }

        protected override Task<Commissioner> Load(int id) => this._disputeAwardService.GetCommissionerFromId(id);

        /// <summary>
        /// Saves the edited formModel object itself. The base class navigates away only after this
        /// call finishes.
        /// </summary>
        protected override Task Update(Commissioner record) => this._disputeAwardService.UpdateCommissioner(record);
    }
}
