/*
 * Fills in ViewRecordPage for a case management officer: two text fields bound to CMO and
 * CMOEmail, loaded and saved through DisputeAwardService.
 */
namespace JallaNo.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using JallaNo.Data.GeneratedModels;
    using System.Threading.Tasks;

    /// <summary>Shows one case management officer for editing and stores the changes.</summary>
    [Route("/ViewCaseManagementOfficer/{Id:int}")]
    public class ViewCaseManagementOfficer : ViewRecordPage<CaseManagementOfficer>
    {
        protected override string Title => "Case Management Officer";
        /// <summary>
        /// This is read on every render, including the first. Until the load completes, the heading
        /// shows whatever a new CaseManagementOfficer holds in CMO.
        /// </summary>
        protected override string RecordName => this.formModel.CMO;

        protected override void BuildFields(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 and 1 open separate regions, one for each field.
            FormFields.TextField(builder, this, 0, "CMO", "CMO Name: ", "Enter CMO Name",
                this.formModel.CMO, value => this.formModel.CMO = value, () => this.formModel.CMO);
            FormFields.TextField(builder, this, 1, "CMOEmail", "Email Address: ", "Enter Email Address",
                this.formModel.CMOEmail, value => this.formModel.CMOEmail = value, () => this.formModel.CMOEmail);
        }

        protected override Task<CaseManagementOfficer> Load(int id) => this._disputeAwardService.GetCaseManagementOfficerFromId(id);

        protected override Task Update(CaseManagementOfficer record) => this._disputeAwardService.UpdateCaseManagementOfficer(record);
    }
}
