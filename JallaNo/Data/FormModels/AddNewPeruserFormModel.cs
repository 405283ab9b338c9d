/*
 * Input for the add-peruser dialog: the first name, surname and a well-formed e-mail are required
 * before the form submits, while the title is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace JallaNo.Data.FormModels
{
    public class AddNewPeruserFormModel
    {
        [Required(ErrorMessage = "Please enter the first name")]
        public string PeruserFirstname { get; set; }
        [Required(ErrorMessage = "Please enter the surname")]
        public string PeruserSurname { get; set; }
        [Required(ErrorMessage = "Please enter the e-mail address")]
        [EmailAddress]
        public string PeruserEmail { get; set; }
        public string PeruserTitle { get; set; }
    }
}
