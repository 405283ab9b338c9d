/*
 * Input for the add-officer dialog; both fields are required, and the e-mail must be well formed
 * before the form submits.
 */
using System.ComponentModel.DataAnnotations;

namespace JallaNo.Data.FormModels
{
    public class AddNewCaseManagementOfficerFormModel
    {
        [Required(ErrorMessage = "Please enter the officer's name")]
        public string CMO { get; set; }
        [Required(ErrorMessage = "Please enter the e-mail address")]
        [EmailAddress]
        public string CMOEmail { get; set; }
    }
}
