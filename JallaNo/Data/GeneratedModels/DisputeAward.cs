/*
 * EF Core entity for a dispute award, keyed by DispAId through [Key] because that name doesn't fit
 * the Id naming convention.
 */
using System.ComponentModel.DataAnnotations;

namespace JallaNo.Data.GeneratedModels
{
    /// <summary>A dispute award, its people (by name and e-mail), files and signing state.</summary>
    public class DisputeAward
    {
        [Key]
        public int DispAId { get; set; }
        [Required(ErrorMessage = "Please enter the CMS-Case number")]
        public string DispACmscaseNum { get; set; }
        [Required(ErrorMessage = "Please enter the applicant's name")]
        public string DispAApplicantName { get; set; }
        /// <summary>
        /// The commissioner and officer are held as copied names and e-mails; the officer's record
        /// is found again by matching DispACmoemail.
        /// </summary>
        public string DispACommissionerName { get; set; }
        public string DispACommissionerEmail { get; set; }
        public string DispACmoemail { get; set; }
        public short? DispAStatusId { get; set; }
        public int? DispAPeruserId { get; set; }
        public byte[] DispAInitialAwardFile { get; set; }
        public byte[] DispAPerusedAwardFile { get; set; }
        public bool? DispAIsDeleted { get; set; }
        public string SignFlowStatus { get; set; }
        public string DocFieldId { get; set; }
        public string RejectedReason { get; set; }
        /// <summary>
        /// Set through the perusal notification once its e-mail has been sent; RejectedReason is
        /// saved from the same dialog.
        /// </summary>
        public bool? CMONotified { get; set; }
        public string Notes { get; set; }
    }
}
