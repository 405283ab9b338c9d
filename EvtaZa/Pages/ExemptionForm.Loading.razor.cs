/*
 * Loads an exemption application page's data. On initialization it builds a Microsoft Graph client
 * through msTeamsService. Depending on which route ids are non-zero, it loads the stored exemption
 * and affidavit into the form models, counts the files in their folders, and sets the completion
 * flags. When ReviewInProgress is 1, it also writes the record back with the review-in-progress
 * status and adds a history entry. The exemption block must run before the affidavit and
 * attachment checks, because those read the counts it sets. After the first render, the signed-in
 * user is looked up separately.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.Graph;
using EvtaZa.Data.FormModels;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Radzen;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaZa.Pages
{
    public partial class ExemptionForm : ComponentBase
    {

        /// <summary>
        /// Id of the exemption to load; zero skips loading the applicant, the folder counts, the
        /// review update and the levy numbers.
        /// </summary>
        [Parameter]
        public int ExemptionId { get; set; }

        /// <summary>
        /// Id of the affidavit to load; zero skips the affidavit step entirely.
        /// </summary>
        [Parameter]
        public int ExemptionAffidavitId { get; set; }

        /// <summary>
        /// Only the value 1 switches on review mode, which rewrites the stored status during
        /// initialization.
        /// </summary>
        [Parameter]
        public int ReviewInProgress { get; set; }

        [Parameter]
        public int ReadOnly { get; set; }

        protected override async Task OnInitializedAsync()
        {
            isLoading = false;
            try
            {
                // Each call feeds the next: the token builds the auth provider, which builds the
                // Graph client used for every folder listing below. If any of them throws,
                // GraphService is not assigned here, and the folder calls below then fail into
                // their own catch.
                MGToken = await msTeamsService.GetToken();
                AuthProvider = await msTeamsService.GetAuthProvider(MGToken);
                GraphService = await msTeamsService.GetGraphService(AuthProvider);
            }
            catch (Exception e)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = e.Message, Duration = 5000 });
            }

            // Every step in this block shares one try, so a failure at any step skips all later
            // steps in it, including the review status update and the levy numbers.
            if (ExemptionId != 0)
            {
                try
                {
                    exemptionApplicant = await exemptionService.GetExemption(ExemptionId);
                    // PopulateExemptionForm is async void, but it awaits nothing outside its
                    // catch, so its assignments finish before it returns and
                    // CheckExemptionComplete sees the filled form.
                    PopulateExemptionForm();
                    ExcemptionApplicationCompleted = await exemptionService.CheckExemptionComplete(NewExemptionForm);

                    // The folder path is built from the exemption id just copied into
                    // NewExemptionForm.
                    AffidavitFiles = await msTeamsService.GetFolderFiles(GraphService, CreateAffidavitFolderP(NewExemptionForm.ExemptionId));
                    AffidavitFilesCount = AffidavitFiles.Count();

                    // The affidavit counts as done if a file is stored in the folder or one is
                    // held in affidavitfiles; for example, 0 stored and 1 held still sets the
                    // flag.
                    if (AffidavitFilesCount >= 1 || affidavitfiles.Count >= 1)
                    {
                        ExcemptionAffidavitCompleted = true;
                    }

                    // The same folder listing runs for general attachments; this count is used in
                    // the completion check at the end of initialization.
                    FileAttachmentFiles = await msTeamsService.GetFolderFiles(GraphService, CreateFileAttachFolderP(NewExemptionForm.ExemptionId));
                    FileAttachmentFilesCount = FileAttachmentFiles.Count();

                    MedicalAidFiles = await msTeamsService.GetFolderFiles(GraphService, CreateMedicalAidFolderP(NewExemptionForm.ExemptionId));
                    MedicalAidFilesCount = MedicalAidFiles.Count();

                    //If the user is in review mode, update the status to reviewinprogress
                    if (ReviewInProgress == 1)
                    {
                        // Sends the whole record rebuilt from the form, with only the status
                        // forced to ReviewInProgress. The two membership flags come from the
                        // component fields set in PopulateExemptionForm, and the affidavit id
                        // comes from the loaded applicant rather than the form.
                        await exemptionService.UpdateExemption(new ExemptionApplicant
                        {
                            ExemptionId = ExemptionId,
                            UserId = NewExemptionForm.UserId,
                            NameOfApplicant = NewExemptionForm.NameOfApplicant,
                            ExemptionStartDate = NewExemptionForm.ExemptionStartDate,
                            ExemptionEndDate = NewExemptionForm.ExemptionEndDate,
                            Address1 = NewExemptionForm.Address1,
                            Address2 = NewExemptionForm.Address2,
                            ContactPerson = NewExemptionForm.ContactPerson,
                            Telephone = NewExemptionForm.Telephone,
                            FaxNo = NewExemptionForm.FaxNo,
                            Email = NewExemptionForm.Email,
                            ActivitiesOfBusiness = NewExemptionForm.ActivitiesOfBusiness,
                            DateOfCommencementOfBusiness = NewExemptionForm.DateOfCommencementOfBusiness,
                            DateOfRegistrationWithCouncil = NewExemptionForm.DateOfRegistrationWithCouncil,
                            BusinessAMemberOfARegisteredEmployers = businessAMemberOfARegisteredEmployers,
                            DateOfCreation = NewExemptionForm.DateOfCreation,
                            ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                            ExemptionStatusId = (int)ExemptionService.ExemptStatuses.ReviewInProgress,
                            ExemptionAffidavitID = exemptionApplicant.ExemptionAffidavitID,
                            ExemptionTypeId = NewExemptionForm.ExemptionTypeId,
                            EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid,
                            IsDeleted = false
                        });
                        //Update Exemption History Table to "Review In Progress"
                        await exemptionService.UpdateExemptionHistory(new ExemptionHistory
                        {
                            EH_ExemptionID = ExemptionId,
                            EH_Title = "Review In Progress",
                            EH_Description = "Application Review In Progress.",
                            EH_CreateDate = DateTime.Now,
                            EH_IsDeleted = false
                        });
                    }

                    // Levy numbers are loaded last, after any review update, and only when every
                    // earlier step in this block succeeded.
                    LevyNumbers = await exemptionService.GetExemptionLevyNumbers(ExemptionId);
                }
                catch (Exception ex)
                {
                    await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
                }
            }

            // This runs after the exemption block, so when both ids are given, AffidavitFilesCount
            // already holds the folder count read above.
            if (ExemptionAffidavitId != 0)
            {
                try
                {
                    excemptionAffidavit = await exemptionService.GetExemptionAffidavit(ExemptionAffidavitId);
                    PopulateAffidavitForm();

                    // A stored affidavit file marks the affidavit complete directly; otherwise the
                    // service decides from the saved record. The else branch assigns the service
                    // result, so it can turn off a flag set earlier only because affidavitfiles
                    // was non-empty.
                    if (AffidavitFilesCount > 0)
                    {
                        ExcemptionAffidavitCompleted = true;
                    }
                    else
                    {
                        ExcemptionAffidavitCompleted = await exemptionService.CheckExemptionAffidavitComplete(ExemptionAffidavitId);
                    }
                }
                catch (Exception ex)
                {
                    await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
                }
            }

            try
            {
                // Exemption types load on every visit, including a new form with no ids, because
                // they drive the attachment criteria.
                ExemptionTypes = await exemptionService.GetAllExemptionTypes();

                if (NewExemptionForm.ExemptionTypeId != 0)
                {
                    //setting ExemptionAttachmentsNeeded dynamically
                    ExemptionAttachmentsNeeded = ExemptionTypes.First(x => x.ExemptionTypeId == NewExemptionForm.ExemptionTypeId).ET_AttachmentsNeeded;
                    // First throws when no type has this id; the catch below then reports it, and
                    // the attachment completion check is skipped.
                    AttachmentCount = ExemptionTypes.First(x => x.ExemptionTypeId == NewExemptionForm.ExemptionTypeId).AttachmentCount;

                    ExemptionAttCriteria.Clear();
                    // ET_AttachmentsNeeded is a comma-separated list, and each piece is added as
                    // it stands without trimming, so "A, B" yields "A" and " B".
                    foreach (string att in ExemptionAttachmentsNeeded.Split(","))
                    {
                        ExemptionAttCriteria.Add(att);
                    }
                }
                else
                {
                    //setting ExemptionAttachmentsNeeded dynamically
                    ExemptionAttachmentsNeeded = ExemptionTypes.First(x => x.ExemptionTypeId == 1).ET_AttachmentsNeeded;
                    // With no type chosen, type 1 supplies the attachment list and count; First
                    // throws here too if type 1 is absent.
                    AttachmentCount = ExemptionTypes.First(x => x.ExemptionTypeId == 1).AttachmentCount;

                    ExemptionAttCriteria.Clear();
                    foreach (string att in ExemptionAttachmentsNeeded.Split(","))
                    {
                        ExemptionAttCriteria.Add(att);
                    }
                }

                // The files are counted against the type's AttachmentCount only once it is set.
                if (FileAttachmentFilesCount + attachmentfiles.Count >= AttachmentCount)
                {
                    // Stored and pending files are added together: with AttachmentCount 3, two
                    // stored files plus one in attachmentfiles reach 3 and set the flag. The flag
                    // is only ever set to true here, never cleared.
                    FileAttachmentsCompleted = true;
                }
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The user lookup runs once, on the first render only, rather than in
            // OnInitializedAsync.
            if (firstRender)
            {
                try
                {
                    var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
                    var userp = authState.User;
                    // The account is found by the user name from the authentication state; if
                    // there is no identity, the exception is caught and reported.
                    user = await UserManager.FindByNameAsync(userp.Identity.Name);
                }
                catch (Exception ex)
                {
                    await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
                }
            }
        }

        /// <summary>
        /// Function used to populate form fields with the exemption applicant
        /// </summary>
        private async void PopulateExemptionForm()
        {
            try
            {
                //exemption table fields. In ExemptionFormModel
                NewExemptionForm.ExemptionId = ExemptionId;
                // Fields are copied one by one from the loaded exemptionApplicant, which
                // OnInitializedAsync must assign before calling this; a null applicant throws into
                // the catch.
                NewExemptionForm.UserId = exemptionApplicant.UserId;
                NewExemptionForm.NameOfApplicant = exemptionApplicant.NameOfApplicant;
                NewExemptionForm.ExemptionStartDate = exemptionApplicant.ExemptionStartDate;
                NewExemptionForm.ExemptionEndDate = exemptionApplicant.ExemptionEndDate;
                NewExemptionForm.Address1 = exemptionApplicant.Address1;
                NewExemptionForm.Address2 = exemptionApplicant.Address2;
                NewExemptionForm.ContactPerson = exemptionApplicant.ContactPerson;
                NewExemptionForm.Telephone = exemptionApplicant.Telephone;
                NewExemptionForm.FaxNo = exemptionApplicant.FaxNo;
                NewExemptionForm.Email = exemptionApplicant.Email;
                NewExemptionForm.ActivitiesOfBusiness = exemptionApplicant.ActivitiesOfBusiness;
                NewExemptionForm.DateOfCommencementOfBusiness = exemptionApplicant.DateOfCommencementOfBusiness;
                NewExemptionForm.DateOfRegistrationWithCouncil = exemptionApplicant.DateOfRegistrationWithCouncil;
                // A null membership answer becomes false, so the component field always holds a
                // bool that the review update can send back.
                businessAMemberOfARegisteredEmployers = exemptionApplicant.BusinessAMemberOfARegisteredEmployers.HasValue ? exemptionApplicant.BusinessAMemberOfARegisteredEmployers.Value : false;
                NewExemptionForm.DateOfCreation = exemptionApplicant.DateOfCreation;
                NewExemptionForm.ParticularsOfEmpOrg = exemptionApplicant.ParticularsOfEmpOrg;
                // The stored status is copied for display; the review-mode update ignores it and
                // sends ReviewInProgress instead.
                NewExemptionForm.ExemptionStatusId = exemptionApplicant.ExemptionStatusId;
                employerAMemberOfMedicalAid = exemptionApplicant.EmployerAMemberOfMedicalAid.HasValue ? exemptionApplicant.EmployerAMemberOfMedicalAid.Value : false;
                // When the stored type is null, NewExemptionForm.ExemptionTypeId keeps its current
                // value; if that is 0, the type lookup in OnInitializedAsync falls back to type 1.
                if (exemptionApplicant.ExemptionTypeId.HasValue)
                {
                    NewExemptionForm.ExemptionTypeId = exemptionApplicant.ExemptionTypeId.Value;
                }
                NewExemptionForm.IsDeleted = exemptionApplicant.IsDeleted;
            }
            catch (Exception ex)
            {
                // Because the method is async void, its caller cannot await it or catch its
                // errors, so failures surface only through this notification.
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// Function used to populate form fields with the affidavit applicant
        /// </summary>
        private async void PopulateAffidavitForm()
        {
            try
            {
                //affidavit table fields.In ExemptionAffidavitFormModel
                NewAffidavitForm.NameOfApplicant = excemptionAffidavit.NameOfApplicant;
                NewAffidavitForm.SexOfApplicant = excemptionAffidavit.SexOfApplicant;
                NewAffidavitForm.ApplicantAssociation = excemptionAffidavit.ApplicantAssociation;
                NewAffidavitForm.MainPlaceOfWork = excemptionAffidavit.MainPlaceOfWork;
                NewAffidavitForm.NatureOfApplication = excemptionAffidavit.NatureOfApplication;
                NewAffidavitForm.StatementOfMaterialFacts = excemptionAffidavit.StatementOfMaterialFacts;
                NewAffidavitForm.PastRecOfCompWthPCCAE = excemptionAffidavit.PastRecOfCompWthPCCAE;
                NewAffidavitForm.SpecialCircumstances = excemptionAffidavit.SpecialCircumstances;
                NewAffidavitForm.PossiblePrecedentSet = excemptionAffidavit.PossiblePrecedentSet;
                NewAffidavitForm.UnfairCompetition = excemptionAffidavit.UnfairCompetition;
                NewAffidavitForm.CollectiveBargaining = excemptionAffidavit.CollectiveBargaining;
                NewAffidavitForm.PossibleLabourUnrest = excemptionAffidavit.PossibleLabourUnrest;
                NewAffidavitForm.IncreasedEmployment = excemptionAffidavit.IncreasedEmployment;
                NewAffidavitForm.Exploitation = excemptionAffidavit.Exploitation;
                NewAffidavitForm.JobPreservation = excemptionAffidavit.JobPreservation;
                NewAffidavitForm.ConditionsOfEmployment = excemptionAffidavit.ConditionsOfEmployment;
                NewAffidavitForm.PossibleBenefits = excemptionAffidavit.PossibleBenefits;
                NewAffidavitForm.HealthAndSafety = excemptionAffidavit.HealthAndSafety;
                NewAffidavitForm.InfringementOfBasicRights = excemptionAffidavit.InfringementOfBasicRights;
                NewAffidavitForm.FinancialStability = excemptionAffidavit.FinancialStability;
                NewAffidavitForm.ImpactOnProductivity = excemptionAffidavit.ImpactOnProductivity;
                NewAffidavitForm.FutureRelWhtEmpTradeUnion = excemptionAffidavit.FutureRelWhtEmpTradeUnion;
                NewAffidavitForm.OperationalRequirements = excemptionAffidavit.OperationalRequirements;
                NewAffidavitForm.StatementOfLegalIssues = excemptionAffidavit.StatementOfLegalIssues;
                // The affidavit keeps its own exemption period dates, separate from the
                // exemption's start and end dates copied in PopulateExemptionForm.
                NewAffidavitForm.ExemptionPeriodStartDate = excemptionAffidavit.ExemptionPeriodStartDate;
                NewAffidavitForm.ExemptionPeriodEndDate = excemptionAffidavit.ExemptionPeriodEndDate;
                NewAffidavitForm.NumberAndDescriptionOfVehicles = excemptionAffidavit.NumberAndDescriptionOfVehicles;
                NewAffidavitForm.DetailsOfConsHeld = excemptionAffidavit.DetailsOfConsHeld;
                NewAffidavitForm.ReliefRequired = excemptionAffidavit.ReliefRequired;
                NewAffidavitForm.ProofOfAuditedFinStatemnts = excemptionAffidavit.ProofOfAuditedFinStatemnts;
                NewAffidavitForm.ScheduledLstOfDocs = excemptionAffidavit.ScheduledLstOfDocs;
                NewAffidavitForm.POSOnAllInterestedParties = excemptionAffidavit.POSOnAllInterestedParties;
                NewAffidavitForm.SubjectOfOtherExemptionApp = excemptionAffidavit.SubjectOfOtherExemptionApp;
                NewAffidavitForm.OtherRelevantInformation = excemptionAffidavit.OtherRelevantInformation;
            }
            catch (Exception ex)
            {
                // As in PopulateExemptionForm, this method awaits nothing before its catch, so the
                // form is filled by the time OnInitializedAsync checks affidavit completion.
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }
    }
}
