/*
 * Input for the add-dispute-award dialog, validated before submit. The commissioner's name and
 * e-mail are filled together from the dropdown choice, so only the name carries the required
 * check.
 */
using System.ComponentModel.DataAnnotations;

namespace JallaNo.Data.FormModels
{
    public class AddNewDisputeAwardFormModel
    {
        [Required(ErrorMessage = "Please enter the CMS-Case number")]
        public string DispACmscaseNum { get; set; }
        [Required(ErrorMessage = "Please enter the applicant's name")]
        public string DispAApplicantName { get; set; }
        [Required(ErrorMessage = "Please select a commissioner")]
        public string DispACommissionerName { get; set; }
        public string DispACommissionerEmail { get; set; }
        [Required(ErrorMessage = "Please select a case management officer")]
        public string DispACmoemail { get; set; }
        /// <summary>
        /// On a byte array, [Required] checks only for null, so it passes once any file has been
        /// read.
        /// </summary>
        [Required(ErrorMessage = "Please choose the initial award file")]
        public byte[] DispAInitialAwardFile { get; set; }
    }
}
