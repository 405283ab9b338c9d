/*
 * Input for the add-commissioner dialog; the name and a well-formed e-mail are required, while the
 * contact number may be left empty.
 */
using System.ComponentModel.DataAnnotations;

namespace JallaNo.Data.FormModels
{
    public class AddNewCommissionerFormModel
    {
        [Required(ErrorMessage = "Please enter the commissioner's name")]
        public string Name { get; set; }
        public string ContactNo { get; set; }
        [Required(ErrorMessage = "Please enter the e-mail address")]
        [EmailAddress]
        public string EmailAddress { get; set; }
    }
}
