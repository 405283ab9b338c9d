/*
 * Declares the state that the ExemptionForm component works on: blank applicant, affidavit and
 * form models, a user, a note dialog, a timestamped event log, criteria and levy number lists, a
 * validation result and a token string. Every field starts non-null, so code that reads them
 * before anything is loaded sees empty objects or lists rather than null.
 */
using Microsoft.AspNetCore.Authorization;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using EvtaZa.Data;
using EvtaZa.Data.FormModels;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections;
using System.Collections.Generic;
using EvtaZa.Data.GeneratedModels;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components.Forms;
using EvtaZa.Services;
using System.ComponentModel;
using Microsoft.Graph;

namespace EvtaZa.Pages
{
    public partial class ExemptionForm : ComponentBase
    {
        private ExemptionApplicant exemptionApplicant = new ExemptionApplicant();
        private ExemptionAffidavit excemptionAffidavit = new ExemptionAffidavit();
        private ExemptionFormModel NewExemptionForm = new ExemptionFormModel();
        private AffidavitFormModel NewAffidavitForm = new AffidavitFormModel();
        private IdentityUser user = new IdentityUser();
        private AddNoteDialog addNoteDialog = new AddNoteDialog();

        private Dictionary<DateTime, String> events = new Dictionary<DateTime, string>();
        private List<String> ExemptionAttCriteria = new List<string>();
        private List<LevyNumber> LevyNumbers = new List<LevyNumber>();
        private List<LevyNumber> NewlyCreatedLevyNumbers = new List<LevyNumber>();
        ValidationResult validationResult = new ValidationResult();
        string MGToken = string.Empty;

        /// <summary>
        /// Each of the three upload categories keeps a pair of lists: the IBrowserFile entries
        /// picked in the browser and a separate list of byte arrays.
        /// </summary>
        IList<IBrowserFile> attachmentfiles = new List<IBrowserFile>();
        List<byte[]> _addedAttachmentFiles = new List<byte[]>();

        IList<IBrowserFile> affidavitfiles = new List<IBrowserFile>();
        List<byte[]> _addedAffidavitFiles = new List<byte[]>();

        IList<IBrowserFile> medicalaidfiles = new List<IBrowserFile>();
        List<byte[]> _addedMedicalAidFiles = new List<byte[]>();
    }
}
