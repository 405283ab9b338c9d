/*
 * Stored peruser, keyed by PeruserId through EF Core's convention; the name and a well-formed
 * e-mail are required, the title is optional, and PeruserIsDeleted is a nullable flag.
 */
using System.ComponentModel.DataAnnotations;

namespace JallaNo.Data.GeneratedModels
{
    public class Peruser
    {
        public int PeruserId { get; set; }
        [Required(ErrorMessage = "Please enter the first name")]
        public string PeruserFirstname { get; set; }
        [Required(ErrorMessage = "Please enter the surname")]
        public string PeruserSurname { get; set; }
        [Required(ErrorMessage = "Please enter the e-mail address")]
        [EmailAddress]
        public string PeruserEmail { get; set; }
        public string PeruserTitle { get; set; }
        public bool? PeruserIsDeleted { get; set; }
    }
}
