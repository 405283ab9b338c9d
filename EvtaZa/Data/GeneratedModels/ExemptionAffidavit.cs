using System;
using System.ComponentModel.DataAnnotations;

namespace EvtaZa.Data.GeneratedModels
{
    /// <summary>The affidavit filled in online for an application.</summary>
    public class ExemptionAffidavit
    {
        [Key]
        public int ExemptionAffidavitID { get; set; }
        public string NameOfApplicant { get; set; }
        public string SexOfApplicant { get; set; }
        public string ApplicantAssociation { get; set; }
        public string MainPlaceOfWork { get; set; }
        public string NatureOfApplication { get; set; }
        public string StatementOfMaterialFacts { get; set; }
        public string PastRecOfCompWthPCCAE { get; set; }
        public string SpecialCircumstances { get; set; }
        public string PossiblePrecedentSet { get; set; }
        public string UnfairCompetition { get; set; }
        public string CollectiveBargaining { get; set; }
        public string PossibleLabourUnrest { get; set; }
        public string IncreasedEmployment { get; set; }
        public string Exploitation { get; set; }
        public string JobPreservation { get; set; }
        public string ConditionsOfEmployment { get; set; }
        public string PossibleBenefits { get; set; }
        public string HealthAndSafety { get; set; }
        public string InfringementOfBasicRights { get; set; }
        public string FinancialStability { get; set; }
        public string ImpactOnProductivity { get; set; }
        public string FutureRelWhtEmpTradeUnion { get; set; }
        public string OperationalRequirements { get; set; }
        public string StatementOfLegalIssues { get; set; }
        public DateTime? ExemptionPeriodStartDate { get; set; }
        public DateTime? ExemptionPeriodEndDate { get; set; }
        public string NumberAndDescriptionOfVehicles { get; set; }
        public string DetailsOfConsHeld { get; set; }
        public string ReliefRequired { get; set; }
        public string ProofOfAuditedFinStatemnts { get; set; }
        public string ScheduledLstOfDocs { get; set; }
        public string POSOnAllInterestedParties { get; set; }
        public string SubjectOfOtherExemptionApp { get; set; }
        public string OtherRelevantInformation { get; set; }
        public DateTime DateOfCreation { get; set; }
    }
}
