/*
 * Saves a new exemption application, lets an admin approve or decline a stored one, and manages
 * the application's files and levy numbers. Files picked on the page are read into memory as two
 * paired lists: the file entries and their bytes. Nothing is uploaded until
 * HandleApplicationValidDraft has created the record, because the folder paths need the new record
 * id. Those paths are built from the applicant name, passed through PathSegment, and the id, and
 * all file work goes through msTeamsService with GraphService. Each handler catches its own
 * exceptions and reports them through ShowNotification, which also logs an entry in events and
 * re-renders the page.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Graph;
using Microsoft.JSInterop;
using EvtaZa.Data.FormModels;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using EvtaZa.ValidatorModels;
using Radzen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaZa.Pages
{
    public partial class ExemptionForm
    {

        #region Variables

        [Inject]
        private IHtmlHelper Html { get; set; }

        /// <summary>
        /// Radzen service that ShowNotification hands every message to.
        /// </summary>
        [Inject]
        private NotificationService notificationService { get; set; }

        //
        // Summary:
        //     Gets or sets the JS runtime.
        //
        // Value:
        //     The JS runtime.
        [Inject]
        private IJSRuntime js { get; set; }

        //
        // Summary:
        //     Gets or sets the navigation manager.
        //
        // Value:
        //     The navigation manager.
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        //
        // Summary:
        //     Gets or sets the user manager.
        //
        // Value:
        //     The user manager.
        [Inject]
        private UserManager<IdentityUser> UserManager { get; set; }
        //
        // Summary:
        //     Gets or sets the authentication state provider.
        //
        // Value:
        //     The authentication state provider.
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        /// <summary>
        /// Sends the emails that follow a saved draft, an approval and a decline.
        /// </summary>
        [Inject]
        private MessageService messageService { get; set; }

        /// <summary>
        /// Does all folder, upload, listing and delete work, and each call gets GraphService as its
        /// first argument.
        /// </summary>
        [Inject]
        private MSTeamsService msTeamsService { get; set; }

        /// <summary>
        /// Reads and writes exemption records, their history rows and levy numbers, and decides
        /// whether an application is complete.
        /// </summary>
        [Inject]
        private ExemptionService exemptionService { get; set; }

        #endregion

        #region Validation

        /// <summary>
        /// Sets the flag that shows validation messages. Only HandleApplicationValidDraft clears it
        /// again, and only after its own validation has passed.
        /// </summary>
        private void HandleAffidavitInvalidSubmit()
        {
            displayValidationErrorMessages = true;
        }

        /// <summary>
        /// Runs in order: validate, create the record with a status that depends on completeness,
        /// upload the buffered files under the new id, then save queued levy numbers, make the four
        /// folders, send the email and leave the page. The EditContext argument is not read, and
        /// validation runs on NewExemptionForm directly.
        /// </summary>
        private async Task HandleApplicationValidDraft(EditContext context)
        {
            // A new validator is built on every call, and its result is kept in validationResult
            // for the page to show.
            exemptionApplicantValidator = new ExemptionApplicantValidator();

            validationResult = exemptionApplicantValidator.Validate(NewExemptionForm);
            // Only a valid form is stored. An invalid one only sets ShowErrors, and isLoading is
            // not touched on that path.
            if (validationResult.IsValid)
            {

                // Set before the first await, so the page can render its loading state while the
                // service calls run.
                isLoading = true;

                //Check if forms are compelted

                ExcemptionApplicationCompleted = await exemptionService.CheckExemptionComplete(NewExemptionForm);

                // Both branches write the same record and upload the same files. They differ in
                // the status id, the history row, and a success notification that only this branch
                // shows before the shared one further down.
                if (ExcemptionApplicationCompleted)
                {
                    // A failure anywhere in this try (creation, history or any upload) shows the
                    // message, clears isLoading and returns, so the shared block below never runs.
                    // This method does not remove a record that was already created.
                    try
                    {

                        //Create New Exemption Record
                        int newExemptionId = await exemptionService.CreateExemption(new ExemptionApplicant()
                        {

                            UserId = user.Id,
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
                            DateOfCreation = DateTime.Now,
                            ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                            ExemptionStatusId = (int)ExemptionService.ExemptStatuses.Draft,
                            ExemptionTypeId = SelectedValue,
                            IsDeleted = false,
                            EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid

                        });

                        //Get ExemptionId
                        ExemptionApplicant LExemption;
                        // The new row is read back by the id CreateExemption returned. The
                        // history row, folder paths and levy numbers all hang off this id.
                        LExemption = await exemptionService.GetExemption(newExemptionId);

                        //Create Exemption History
                        await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                        {
                            EH_ExemptionID = LExemption.ExemptionId,
                            EH_Title = "Draft",
                            EH_Description = "Draft Saved.",
                            EH_CreateDate = DateTime.Now,
                            EH_IsDeleted = false
                        });

                        //Update Page Model
                        ExemptionId = LExemption.ExemptionId;

                        //Upload Temp Attachment Files
                        int c = 0;
                        // Each byte array pairs by position with the entry at the same index in
                        // attachmentfiles. The upload handlers keep the two lists the same length,
                        // and the name for the path is taken from that entry.
                        foreach (var file in _addedAttachmentFiles)
                        {

                            // The stream starts at position zero over the buffered bytes, so
                            // UploadFile reads the whole file.
                            var stream = new MemoryStream(file);

                            // The folder is requested on every pass, before the upload into it.
                            // With no buffered files no folder is made here, but the shared block
                            // below still requests all four.
                            await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(ExemptionId));

                            // Example: applicant "X/Y", id 42 and file "a.pdf" give
                            // /ExemptionSystem/ExemptionApplicantFiles/X_Y-42/File_Attachments/a.pdf.
                            string AttachFileP = CreateFileAttachFolderP(ExemptionId) + "/" + PathSegment(attachmentfiles[c].Name);

                            await msTeamsService.UploadFile(GraphService, stream, AttachFileP);

                            stream.Close();
                            c++;



                        }

                        //Upload Temp Affidavit Files
                        int count = 0;
                        // Affidavit uploads follow the same pattern: the bytes in
                        // _addedAffidavitFiles pair by index with the entries in affidavitfiles.
                        foreach (var file in _addedAffidavitFiles)
                        {

                            var stream = new MemoryStream(file);
                            await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(ExemptionId));

                            string AfdavFileP = CreateAffidavitFolderP(ExemptionId) + "/" + PathSegment(affidavitfiles[count].Name);

                            await msTeamsService.UploadFile(GraphService, stream, AfdavFileP);

                            stream.Close();
                            count++;
                        }

                        //Upload Temp Medical Aid Files
                        int medicalAidFileCount = 0;
                        // Medical aid bytes pair by index with the entries in medicalaidfiles, and
                        // go into the Medical_Aid folder.
                        foreach (var file in _addedMedicalAidFiles)
                        {

                            var stream = new MemoryStream(file);
                            await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(ExemptionId));

                            string MedicalAidfileP = CreateMedicalAidFolderP(ExemptionId) + "/" + PathSegment(medicalaidfiles[medicalAidFileCount].Name);

                            await msTeamsService.UploadFile(GraphService, stream, MedicalAidfileP);
                            stream.Close();
                            medicalAidFileCount++;
                        }

                        // Called only after every buffered file has been uploaded. The incomplete
                        // branch ends with the same call.
                        HandleAffidavitValidSubmit();

                    

                        //Show Success Notification

                        await ShowNotification(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = "Draft Created Successfully",
                            Detail = "Exemption Application Draft was created successfully",
                            Duration = 5000
                        });


                    }
                    catch (Exception ex)
                    {
                        // The exception text itself becomes the notification detail.
                        await ShowNotification(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = "Oops!",
                            Detail = ex.Message,
                            Duration = 5000
                        });
                        isLoading = false;
                        // Returning here skips the levy numbers, the folders, the email and the
                        // navigation.
                        return;
                    }
                }
                else
                {

                    // Incomplete applications are still stored, but with the DetailsMissing status
                    // instead of Draft and a matching history row. No success notification is
                    // shown in this branch, only the shared one below.
                    try
                    {

                        //Create New Exemption Record
                        int newExemptionId = await exemptionService.CreateExemption(new ExemptionApplicant()
                        {

                            UserId = user.Id,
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
                            DateOfCreation = DateTime.Now,
                            ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                            ExemptionStatusId = (int)ExemptionService.ExemptStatuses.DetailsMissing,
                            ExemptionTypeId = SelectedValue,
                            IsDeleted = false,
                            EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid
                        });

                        //Get ExemptionId

                        ExemptionApplicant LExemption = await exemptionService.GetExemption(newExemptionId);

                        //Create Exemption History
                      
                        await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                        {
                            EH_ExemptionID = LExemption.ExemptionId,
                            EH_Title = "Details Missing",
                            EH_Description = "Application Details Missing.",
                            EH_CreateDate = DateTime.Now,
                            EH_IsDeleted = false
                        });

                        //Update Page Model
                        ExemptionId = LExemption.ExemptionId;

                        //Upload Temp Attachment Files

                        int attachmentFileCount = 0;
                        // Attachment bytes pair by index with attachmentfiles, as in the complete
                        // branch.
                        foreach (var file in _addedAttachmentFiles)
                        {

                            var stream = new MemoryStream(file);

                            await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(ExemptionId));

                            // The counter indexes attachmentfiles here, in step with _addedAttachmentFiles.
                            string AttachFileP = CreateFileAttachFolderP(ExemptionId) + "/" + PathSegment(attachmentfiles[attachmentFileCount].Name);

                            await msTeamsService.UploadFile(GraphService, stream, AttachFileP);

                            stream.Close();
                            attachmentFileCount++;



                        }

                        //Upload Temp Affidavit Files
                        int count = 0;
                        // Affidavit bytes pair by index with affidavitfiles, as in the complete
                        // branch.
                        foreach (var file in _addedAffidavitFiles)
                        {

                            var stream = new MemoryStream(file);
                            await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(ExemptionId));

                            string AfdavFileP = CreateAffidavitFolderP(ExemptionId) + "/" + PathSegment(affidavitfiles[count].Name);

                            await msTeamsService.UploadFile(GraphService, stream, AfdavFileP);

                            stream.Close();
                            count++;
                        }

                        //Upload Temp Medical Aid Files
                        int c = 0;
                        // Medical aid bytes pair by index with medicalaidfiles, as in the complete
                        // branch.
                        foreach (var file in _addedMedicalAidFiles)
                        {

                            var stream = new MemoryStream(file);
                            await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(ExemptionId));

                            string MedicalAidfileP = CreateMedicalAidFolderP(ExemptionId) + "/" + PathSegment(medicalaidfiles[c].Name);

                            await msTeamsService.UploadFile(GraphService, stream, MedicalAidfileP);
                            stream.Close();
                            c++;
                        }






                        HandleAffidavitValidSubmit();
                    }
                    catch (Exception ex)
                    {
                        await ShowNotification(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = "Oops!",
                            Detail = ex.Message,
                            Duration = 5000
                        });
                        isLoading = false;
                        // Returning here keeps both the shared block and the flag reset below from
                        // running.
                        return;
                    }
                }

                //Runs only once a branch above has stored the record and its files
                //Save Created Seperate levy number
                //Update Exemption History
                //Update Exemption table details
                //upload defualt Exemption folder structure
                try
                {
                    //Get Exemption Record
                    ExemptionApplicant LExemption = await exemptionService.GetExemption(ExemptionId);


                    //Save Created Seperate levy numbers
                    foreach (LevyNumber levyNumber in NewlyCreatedLevyNumbers)
                    {
                        // AddNewLevyNumber queued these with exemption id 0. Each one gets the new
                        // record's id here before it is saved, and an empty queue saves nothing.
                        levyNumber.LevyNo_ExemptionID = LExemption.ExemptionId;
                        await exemptionService.CreateExemptionLevyNumber(levyNumber);
                    }


                    // All four folders are requested whether or not any files went into them. The
                    // upload loops above may already have requested some of them.
                    await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(LExemption.ExemptionId));
                    await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(LExemption.ExemptionId));
                    await msTeamsService.CreateUserFolder(GraphService, CreateOutcomesFolderP(LExemption.ExemptionId));
                    await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(LExemption.ExemptionId));

                    // Sent to the email address on the form, using the applicant name from the
                    // form.
                    await messageService.SendEmail(NewExemptionForm.Email,
                           "Exemption Application Draft Saved",
                           NewExemptionForm.NameOfApplicant,
                           "Your exemption application draft has been Saved successfully.");

                    //Show Notification
                    await ShowNotification(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = "Draft Saved Successfully",
                        Detail = "Exemption Application Saved successfully",
                        Duration = 10000
                    });
                    // isLoading is reset here and in each catch, so an error does not leave it set.
                    isLoading = false;

                    // Navigation comes last, so a failure in any earlier step of this try keeps
                    // the user on the page with the error shown.
                    NavigationManager.NavigateTo("ManageExemptionsUser");
                }
                catch (Exception ex)
                {
                    //Show Error Notification
                    await ShowNotification(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = "Oops!",
                        Detail = ex.Message,
                        Duration = 5000
                    });
                    isLoading = false;
                }


                // These flags are cleared whether or not the last block above succeeded, because
                // validation itself passed. A failed branch has returned before them.
                displayValidationErrorMessages = false;
                ShowErrors = false;


            }
            else
            {
                // Validation failed: the page shows the errors from validationResult, and nothing
                // is stored.
                ShowErrors = true;
            }
        }

        /// <summary>
        /// Approval rewrites the whole record with status id 3 from the values on the form, so any
        /// field edited on the page is saved too. DateOfCreation keeps the stored creation date
        /// through that rewrite.
        /// </summary>
        private async void ApproveExemption()
        {
            // This is an async void method, so callers cannot await it. Every awaited step sits
            // inside this try, so a failure ends as a notification rather than escaping.
            try
            {

                // Writes the whole record. ExemptionAffidavitID comes from exemptionApplicant
                // rather than from the form, and the two yes/no answers come from page fields.
                await exemptionService.UpdateExemption(new ExemptionApplicant()
                {
                    ExemptionId = NewExemptionForm.ExemptionId,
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
                    ExemptionStatusId = (int)ExemptionService.ExemptStatuses.Approved,
                    ExemptionAffidavitID = exemptionApplicant.ExemptionAffidavitID,
                    ExemptionTypeId = NewExemptionForm.ExemptionTypeId,
                    IsDeleted = false,
                    EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid

                });

                //Create Exemption History
                await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                {
                    EH_ExemptionID = NewExemptionForm.ExemptionId,
                    EH_Title = "Approved",
                    EH_Description = "Application Approved.",
                    EH_CreateDate = DateTime.Now,
                    EH_IsDeleted = false
                });


                // The email follows the record update and the history row, so it is sent only when
                // both have succeeded.
                await messageService.SendEmail(NewExemptionForm.Email,
                            "Exemption Application Approved",
                            NewExemptionForm.NameOfApplicant,
                            "Your exemption application has been processed.");

                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Exemption Approved",
                    Detail = "Exemption Application Processed successfully",
                    Duration = 5000
                });
                // isLoading is cleared only on success. The catch below leaves it as it was.
                isLoading = false;

                // Success leaves the page for the admin list.
                NavigationManager.NavigateTo("ManageExemptionsAdmin");
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }
        }

        /// <summary>
        /// Declining mirrors approval but writes status id 4 and a "Declined" history row.
        /// DateOfCreation again keeps the stored creation date.
        /// </summary>
        private async void DeclineExemption()
        {
            // Like ApproveExemption, this is async void, and each failing step is caught here and
            // shown as a notification.
            try
            {

                // Same full-record rewrite as approval, including ExemptionAffidavitID taken from
                // exemptionApplicant, with only the status id changed.
                await exemptionService.UpdateExemption(new ExemptionApplicant()
                {
                    ExemptionId = NewExemptionForm.ExemptionId,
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
                    ExemptionStatusId = (int)ExemptionService.ExemptStatuses.Declined,
                    ExemptionAffidavitID = exemptionApplicant.ExemptionAffidavitID,
                    ExemptionTypeId = NewExemptionForm.ExemptionTypeId,
                    IsDeleted = false,
                    EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid
                });


                //Create Exemption History
              await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                {
                    EH_ExemptionID = NewExemptionForm.ExemptionId,
                    EH_Title = "Declined",
                    EH_Description = "Application Declined.",
                    EH_CreateDate = DateTime.Now,
                    EH_IsDeleted = false
                });

                //Send Email

              

                await messageService.SendEmail(NewExemptionForm.Email,
                            "Exemption Application Declined",
                            NewExemptionForm.NameOfApplicant,
                            "Your exemption application has been declined.");

                //Show Success Notification
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Info,
                    Summary = "Exemption Delcined",
                    Detail = "Exemption Application delcined successfully",
                    Duration = 5000
                });
                // isLoading is cleared only on success. The catch leaves it as it was.
                isLoading = false;

                // Success leaves the page for the same admin list as approval.
                NavigationManager.NavigateTo("ManageExemptionsAdmin");
            }
            catch (Exception ex)
            {
                //Show Error Notification

                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }
        }

        /// <summary>
        /// Only the switch value is used; the name argument is ignored.
        /// </summary>
        void OnAffidavitSwitchChange(bool value, string name)
        {
            DisplayAffidavitForm = value;
        }

        void OpenAddNoteDialog()
        {
            // The record id is handed to the dialog before Show is called, so the dialog already
            // holds it when it opens.
            DisplayDialog = true;
            addNoteDialog.ExcemptionId = ExemptionId;
            addNoteDialog.Show();
        }
        #endregion

        #region File Management Methods

        /// <summary>
        /// Turns one name into a single path segment for the Graph folder paths.
        /// </summary>
        private static string PathSegment(string value)
        {
            // Null becomes empty, and both kinds of slash become underscores, so a name cannot add
            // path levels. Example: "a/b\c.pdf" gives "a_b_c.pdf".
            var segment = (value ?? string.Empty).Replace('/', '_').Replace('\\', '_');
            // Only the exact names "." and ".." change, into "_" and "__". Other names keep their
            // dots, so "..." and "a..b" pass unchanged.
            return segment == "." || segment == ".." ? segment.Replace('.', '_') : segment;
        }

        /// <summary>
        /// The ExemptionId parameter hides the page field of the same name, so the folder follows
        /// the id passed in.
        /// </summary>
        private string CreateAffidavitFolderP(int ExemptionId)
        {

            // Example: applicant "X" and id 7 give
            // /ExemptionSystem/ExemptionApplicantFiles/X-7/Affidavit.
            string folderPath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/Affidavit";

            return folderPath;
        }

        /// <summary>
        /// Same root and applicant-id folder as the other builders, ending in File_Attachments.
        /// </summary>
        private string CreateFileAttachFolderP(int ExemptionId)
        {

            string folderPath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/File_Attachments";

            return folderPath;
        }

        /// <summary>
        /// Outcomes folder for the record. In this file it is only requested when a draft is saved,
        /// and nothing is uploaded into it here.
        /// </summary>
        private string CreateOutcomesFolderP(int ExemptionId)
        {
            string folderPath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/Outcomes";

            return folderPath;
        }

        /// <summary>
        /// Medical_Aid folder under the same applicant-id folder.
        /// </summary>
        private string CreateMedicalAidFolderP(int ExemptionId)
        {
            string folderPath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/Medical_Aid";

            return folderPath;
        }


        /// <summary>
        /// Unlike the folder builders, the file path builders read the page's ExemptionId field
        /// instead of taking an id argument. The path matches a folder built from
        /// NewExemptionForm.ExemptionId only while the two ids are equal.
        /// </summary>
        private string CreateAffidavitFileP(string FileName)
        {

            // Example: applicant "X", ExemptionId 7 and file "b.pdf" give
            // /ExemptionSystem/ExemptionApplicantFiles/X-7/Affidavit/b.pdf.
            string filePath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/Affidavit/" + PathSegment(FileName);

            return filePath;
        }

        /// <summary>
        /// The file name goes through PathSegment too, so a name containing slashes stays inside
        /// File_Attachments.
        /// </summary>
        private string CreateFileAttachFileP(string FileName)
        {

            string filePath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/File_Attachments/" + PathSegment(FileName);

            return filePath;
        }

        /// <summary>
        /// Same shape, under Medical_Aid, with the file name passed through PathSegment.
        /// </summary>
        private string CreateMedicalAidFileP(string FileName)
        {

            string filePath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/Medical_Aid/" + PathSegment(FileName);

            return filePath;
        }

        /// <summary>
        /// Same shape, under Outcomes, with the file name passed through PathSegment.
        /// </summary>
        private string CreateOutcomesFileP(string FileName)
        {

            string filePath = "/ExemptionSystem/ExemptionApplicantFiles/" + $"{PathSegment(NewExemptionForm.NameOfApplicant)}-{ExemptionId}/Outcomes/" + PathSegment(FileName);

            return filePath;
        }
        #endregion

        #region Notification

        /// <summary>
        /// Every error and success message in this file passes through here: it notifies, logs and
        /// then re-renders.
        /// </summary>
        async Task ShowNotification(NotificationMessage message)
        {
            // Shows the toast through Radzen's notification service.
            notificationService.Notify(message);

            // events is keyed by DateTime.Now, so two notifications at the same tick share one
            // entry.
            events[DateTime.Now] = $"{message.Severity} notification";

            // InvokeAsync runs StateHasChanged on the component's dispatcher, so this also works
            // when called after an await that resumed off that context.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        #endregion

        #region File Table Actions
        /// <summary>
        /// Rebuilds the affidavit list from the stored folder and updates the completion flag. As
        /// async void it returns at its first await, before the list is loaded.
        /// </summary>
        private async void ReloadAffidavitFileTable()
        {
            try
            {
                // Lists the folder built from NewExemptionForm.ExemptionId, not from the page's
                // ExemptionId field.
                AffidavitFiles = await msTeamsService.GetFolderFiles(GraphService, CreateAffidavitFolderP(NewExemptionForm.ExemptionId));
                AffidavitFilesCount = AffidavitFiles.Count();
                // A stored affidavit file, or one picked but not yet uploaded, marks the
                // affidavit part complete. The flag is only ever set here, never cleared.
                if (AffidavitFilesCount >= 1 || affidavitfiles.Count >= 1)
                {
                    ExcemptionAffidavitCompleted = true;
                }
                // Re-render is requested here, because callers do not wait for this method to
                // finish.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }

        }

        /// <summary>
        /// Rebuilds the attachment list and marks attachments complete once enough files exist,
        /// counting stored and picked files together.
        /// </summary>
        private async void ReloadFileAttachmentFileTable()
        {
            try
            {
                FileAttachmentFiles = await msTeamsService.GetFolderFiles(GraphService, CreateFileAttachFolderP(NewExemptionForm.ExemptionId));
                FileAttachmentFilesCount = FileAttachmentFiles.Count();


                // Example: AttachmentCount 3, with 2 stored and 1 picked, gives 3 >= 3, so the
                // flag is set. With AttachmentCount 0 the test always passes.
                if (FileAttachmentFilesCount + attachmentfiles.Count >= AttachmentCount)
                {
                    // Only set here, never cleared, so deleting files afterwards does not unset
                    // it.
                    FileAttachmentsCompleted = true;
                }
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }

        }

        /// <summary>
        /// Deletes one stored affidavit file by path and then reloads the list.
        /// </summary>
        private async void DeleteAffidavitFile(string FileName)
        {
            try
            {
                await msTeamsService.DeleteFile(GraphService, CreateAffidavitFileP(FileName));
                // The reload is async void, so this try does not see its errors. The reload
                // reports them itself.
                ReloadAffidavitFileTable();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }

        }

        /// <summary>
        /// Deletes one stored attachment by path, using the page's ExemptionId for that path, and
        /// then reloads.
        /// </summary>
        private async void DeleteFileAttachmentFile(string FileName)
        {
            try
            {
                await msTeamsService.DeleteFile(GraphService, CreateFileAttachFileP(FileName));
                // Not awaited: the reload runs on and reports its own errors.
                ReloadFileAttachmentFileTable();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }

        }

        /// <summary>
        /// Medical aid has no reload helper. The list and count are refreshed inline, and no
        /// completion flag is touched.
        /// </summary>
        private async void DeleteMedicalAidFile(string FileName)
        {
            try
            {
                await msTeamsService.DeleteFile(GraphService, CreateMedicalAidFileP(FileName));
                // The folder is listed by NewExemptionForm.ExemptionId, while the deleted file's
                // path used the page's ExemptionId field.
                MedicalAidFiles = await msTeamsService.GetFolderFiles(GraphService, CreateMedicalAidFolderP(NewExemptionForm.ExemptionId));
                MedicalAidFilesCount = MedicalAidFiles.Count();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }

        }




        #endregion

        #region Exemption Attachment Checker

        /// <summary>
        /// Switching the exemption type rereads the stored record and rebuilds the list of required
        /// attachments and their target count.
        /// </summary>
        async void OnExemptionTypeChange(object value)
        {

            try
            {
                // The record is reread first. If that read fails, SelectedValue and the criteria
                // keep their old values.
                exemptionApplicant = await exemptionService.GetExemption(ExemptionId);


                // Convert.ToInt32 throws when the value is not a number, and that ends in the
                // error notification.
                SelectedValue = Convert.ToInt32(value);
                // First throws when no type has this id, and the catch turns that into a
                // notification.
                ExemptionAttachmentsNeeded = ExemptionTypes.First(x => x.ExemptionTypeId == SelectedValue).ET_AttachmentsNeeded;
                // The target that ReloadFileAttachmentFileTable compares its file counts against.
                AttachmentCount = ExemptionTypes.First(x => x.ExemptionTypeId == SelectedValue).AttachmentCount;
                // Cleared first, so the list only ever holds the current type's criteria.
                ExemptionAttCriteria.Clear();

                // Split keeps spaces and empty parts. "A,B" gives two items, "A, B" gives "A" and
                // " B", and an empty string gives one empty item.
                foreach (var item in ExemptionAttachmentsNeeded.Split(","))
                {
                    ExemptionAttCriteria.Add((item));
                }
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }


        }
        #endregion

        #region LevyNumbers
        /// <summary>
        /// Saves the number straight away against the stored record id from the form, then reloads
        /// the list by the page's ExemptionId field and clears the input. Empty or repeated numbers
        /// are not checked here.
        /// </summary>
        public async void AddLevyNumber(string enteredLevyNo)
        {

            try
            {
                //Create Exemption History
                await exemptionService.CreateExemptionLevyNumber(new LevyNumber()
                {
                    LevyNo_ExemptionID = NewExemptionForm.ExemptionId,
                    LevyNo_LevyNumber = enteredLevyNo,
                    LevyNo_CreateDate = DateTime.Now,
                    LevyNo_IsDeleted = false
                });

                // Reloaded from the store, so the page shows what was actually saved.
                LevyNumbers = await exemptionService.GetExemptionLevyNumbers(ExemptionId);
                EnteredLevyNumber = "";
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }
        }

        /// <summary>
        /// Deletes one stored levy number by its own id, then reloads the list for the page's
        /// ExemptionId.
        /// </summary>
        public async void ClosedLevyNumber(int ExemptionLevyNumberId)
        {
            try
            {
                await exemptionService.DeleteExemptionLevyNumber(ExemptionLevyNumberId);
                LevyNumbers = await exemptionService.GetExemptionLevyNumbers(ExemptionId);
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }

        }

        /// <summary>
        /// Queues a number for an application that has not been saved yet. It is held with
        /// exemption id 0 and only written to the store by HandleApplicationValidDraft, which sets
        /// the real id first.
        /// </summary>
        public async void AddNewLevyNumber(string enteredLevyNo)
        {

            try
            {
                NewlyCreatedLevyNumbers.Add(new LevyNumber()
                {
                    LevyNo_ExemptionID = 0,
                    LevyNo_LevyNumber = enteredLevyNo,
                    LevyNo_CreateDate = DateTime.Now,
                    LevyNo_IsDeleted = false
                });
                // The input is cleared only after the number has been queued.
                EnteredLevyNumber = "";
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }

        }

        /// <summary>
        /// Drops a queued number. Nothing is stored yet, so no service call is needed.
        /// </summary>
        public async void ClosedNewLevyNumber(LevyNumber levyNumber)
        {
            try
            {
                // List.Remove takes off the first entry equal to the argument and does nothing if
                // none matches.
                NewlyCreatedLevyNumbers.Remove(levyNumber);
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }
        }
        #endregion

        #region Draft Keeping

        /// <summary>
        /// Reads each picked attachment into memory and keeps its entry. Uploading waits for
        /// HandleApplicationValidDraft.
        /// </summary>
        private async void UploadAttachmentFiles(InputFileChangeEventArgs e)
        {
            try
            {
                // GetMultipleFiles throws if more than ten files are picked, before any of them is
                // read.
                foreach (var inputfile in e.GetMultipleFiles(10))
                {
                    // The file entry is added before its bytes are read. If the read fails, the
                    // catch below takes it off again, so the upload indexes keep matching.
                    attachmentfiles.Add(inputfile);

                    // The limit is 1024 * 1024 * 15 = 15,728,640 bytes. A larger file throws while
                    // it is being read.
                    var maxFileSize = 1024 * 1024 * 15;
                    // The using declaration disposes the browser stream at the end of each loop
                    // pass.
                    using var fileStream = inputfile.OpenReadStream(maxFileSize);

                    using (var memoryString = new MemoryStream())
                    {
                        await fileStream.CopyToAsync(memoryString);
                        // The bytes are only buffered here. They are uploaded after a record id
                        // exists.
                        _addedAttachmentFiles.Add(memoryString.ToArray());
                    }



                }
                // The page renders again once every picked file is read, so the Submit button
                // counts them all.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // A file that could not be read leaves no name behind, so attachmentfiles stays
                // paired with _addedAttachmentFiles.
                if (attachmentfiles.Count > _addedAttachmentFiles.Count)
                {
                    // Example: three files picked and the second too large. The first stays in
                    // both lists, the second's entry is removed here, and the third is never read.
                    attachmentfiles.RemoveAt(attachmentfiles.Count - 1);
                }
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }
        }

        /// <summary>
        /// Same buffering as UploadAttachmentFiles, for affidavit files, but no re-render is
        /// requested on success.
        /// </summary>
        private async void UploadAffidavitFiles(InputFileChangeEventArgs e)
        {
            try
            {
                // More than ten picked files throws before any is read.
                foreach (var inputfile in e.GetMultipleFiles(10))
                {
                    affidavitfiles.Add(inputfile);

                    // Same 15,728,640-byte limit per file.
                    var maxFileSize = 1024 * 1024 * 15;
                    using var fileStream = inputfile.OpenReadStream(maxFileSize);

                    using (var memoryString = new MemoryStream())
                    {
                        await fileStream.CopyToAsync(memoryString);
                        // Buffered until a record id exists, then uploaded into the Affidavit
                        // folder.
                        _addedAffidavitFiles.Add(memoryString.ToArray());
                    }



                }
            }
            catch (Exception ex)
            {
                // A file that could not be read leaves no name behind, so affidavitfiles stays
                // paired with _addedAffidavitFiles.
                if (affidavitfiles.Count > _addedAffidavitFiles.Count)
                {
                    // Drops the entry whose bytes were never read. Files read earlier stay in both
                    // lists.
                    affidavitfiles.RemoveAt(affidavitfiles.Count - 1);
                }
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }
        }

        /// <summary>
        /// Same buffering for medical aid files. As with affidavits, there is no re-render on
        /// success.
        /// </summary>
        private async void UploadMedicalAidFiles(InputFileChangeEventArgs e)
        {
            try
            {
                // More than ten picked files throws before any is read.
                foreach (var inputfile in e.GetMultipleFiles(10))
                {
                    medicalaidfiles.Add(inputfile);

                    // Same 15,728,640-byte limit per file.
                    var maxFileSize = 1024 * 1024 * 15;
                    using var fileStream = inputfile.OpenReadStream(maxFileSize);

                    using (var memoryString = new MemoryStream())
                    {
                        await fileStream.CopyToAsync(memoryString);
                        // Buffered until a record id exists, then uploaded into the Medical_Aid
                        // folder.
                        _addedMedicalAidFiles.Add(memoryString.ToArray());
                    }



                }
            }
            catch (Exception ex)
            {
                // A file that could not be read leaves no name behind, so medicalaidfiles stays
                // paired with _addedMedicalAidFiles.
                if (medicalaidfiles.Count > _addedMedicalAidFiles.Count)
                {
                    // Drops the entry whose bytes were never read, keeping it in step with the
                    // byte list.
                    medicalaidfiles.RemoveAt(medicalaidfiles.Count - 1);
                }
                await ShowNotification(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Oops!",
                    Detail = ex.Message,
                    Duration = 5000
                });
            }
        }

        #endregion



    }
}
