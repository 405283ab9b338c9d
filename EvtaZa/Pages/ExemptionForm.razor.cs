/*
 * Holds the state of a routable Blazor page. The page matches either the bare path or a path with
 * four integer segments; the int constraints reject any other URL. Its fields keep Microsoft Graph
 * drive items for three attachment groups, each with a count, plus completion flags, form options
 * and a Graph client with its delegate authentication provider.
 */
using BlazorPro.Spinkit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.ValidatorModels;
using Newtonsoft.Json;
using Radzen.Blazor;
using System.Net.Http.Headers;



namespace EvtaZa.Pages
{
    [Route("/ExemptionForm")]
    [Route("/ExemptionForm/{ExemptionId:int}/{ExemptionAffidavitId:int}/{ReviewInProgress:int}/{ReadOnly:int}")]
    public partial class ExemptionForm : ComponentBase
    {
        /// <summary>
        /// All three arrays are null until assigned, and each count field starts at zero, so code
        /// reading them must check for null.
        /// </summary>
        private DriveItem[] AffidavitFiles;
        private DriveItem[] FileAttachmentFiles;
        private DriveItem[] MedicalAidFiles;
        private ExemptionType[] ExemptionTypes;
        /// <summary>
        /// The dropdown is typed to int, so it holds integer values.
        /// </summary>
        private RadzenDropDown<int> ExemptionTypeDropdown;
        private ExemptionApplicantValidator exemptionApplicantValidator;
        private bool ShowErrors;
        private int AffidavitFilesCount;
        private int FileAttachmentFilesCount;
        private int MedicalAidFilesCount;
        private bool displayValidationErrorMessages;
        private bool DisplayDialog;
        private bool ExcemptionApplicationCompleted;
        private bool ExcemptionAffidavitCompleted;
        private bool FileAttachmentsCompleted;
        private bool MedicalAidAttachmentCompleted;
        private bool BrochureAttachmentCompleted;
        private bool DisplayAffidavitForm;
        private bool businessAMemberOfARegisteredEmployers;
        private bool DisplayLoadingbar;
        private bool employerAMemberOfMedicalAid;
        private bool isLoading;
        private DelegateAuthenticationProvider AuthProvider;
        /// <summary>
        /// Starts null and must be assigned before any Graph call goes through it.
        /// </summary>
        private GraphServiceClient GraphService;
        private string ExemptionAttachmentsNeeded;
        private int AttachmentCount;
        private string EnteredLevyNumber;
        private int SelectedValue;
    }
}
