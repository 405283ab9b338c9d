using System;

namespace EvtaZa.Data.FormModels
{
    /// <summary>The fields of the exemption application form.</summary>
    public class ExemptionFormModel
    {
        public int ExemptionId { get; set; }
        public string UserId { get; set; }
        public string NameOfApplicant { get; set; }
        public DateTime? ExemptionStartDate { get; set; }
        public DateTime? ExemptionEndDate { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string ContactPerson { get; set; }
        public string Telephone { get; set; }
        public string FaxNo { get; set; }
        public string Email { get; set; }
        public string ActivitiesOfBusiness { get; set; }
        public DateTime? DateOfCommencementOfBusiness { get; set; }
        public DateTime? DateOfRegistrationWithCouncil { get; set; }
        public DateTime DateOfCreation { get; set; }
        public string ParticularsOfEmpOrg { get; set; }
        public int? ExemptionStatusId { get; set; }
        public int ExemptionTypeId { get; set; }
        public bool IsDeleted { get; set; }
    }
}
