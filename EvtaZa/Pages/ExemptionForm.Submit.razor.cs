/*
 * Handles the submit of the exemption application page. It re-validates NewExemptionForm, then
 * either updates the application identified by a non-zero ExemptionId or creates a new one. The
 * status is Submitted or DetailsMissing, depending on CheckExemptionComplete. Each path writes a
 * matching history entry, uploads the queued attachment, affidavit and medical aid byte arrays to
 * per-exemption folders through msTeamsService and GraphService, and then calls
 * HandleAffidavitValidSubmit, which creates or updates the affidavit and links it to the
 * exemption. The new-application path then stores the levy numbers, creates the four per-exemption
 * folders and e-mails the applicant before navigating away. State is shared through page fields:
 * ExemptionId, isLoading, the validation flags, and three pairs of lists, one pair per upload
 * kind, where each byte list must match its name list in order and length.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using EvtaZa.Data.FormModels;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Microsoft.Graph;
using EvtaZa.ValidatorModels;
using Radzen;
using Radzen.Blazor;
using System;
using Microsoft.AspNetCore.Components.Authorization;
using System.IO;
using System.Threading.Tasks;

namespace EvtaZa.Pages
{
    public partial class ExemptionForm
    {
        /// <summary>
        /// Runs when the form's own validation has passed. The FluentValidation rules are run again
        /// here, and every save path below depends on their result.
        /// </summary>
        private async Task HandleApplicationValidSubmit(EditContext context)
        {
            // A new validator is built on every submit, so no state carries over from an earlier
            // attempt.
            exemptionApplicantValidator = new ExemptionApplicantValidator();
            // The result is kept in the validationResult field rather than a local, so the page
            // can list its errors once ShowErrors is set below.
            validationResult = exemptionApplicantValidator.Validate(NewExemptionForm);

            // Only a valid result reaches the save paths. An invalid one sets ShowErrors and
            // stores nothing.
            if (validationResult.IsValid)
            {
                // isLoading is raised before the first awaited call. Every path clears it again,
                // on success just before navigating and in each catch block.
                isLoading = true;

                // A non-zero ExemptionId means the page was opened on a stored application. Zero
                // means a new one, and the new paths assign ExemptionId from the row they create.
                if (ExemptionId != 0) //EDIT
                {
                    // The completeness check is stored in a field and picks the status: false
                    // leads to DetailsMissing, true leads to Submitted. In the new path the same
                    // field later chooses the e-mail and notification wording.
                    ExcemptionApplicationCompleted = await exemptionService.CheckExemptionComplete(NewExemptionForm);
                    if (!ExcemptionApplicationCompleted)
                    {
                        // The whole update sequence runs inside one try. A failure at any step
                        // leaves the steps already finished in place, because nothing here rolls
                        // them back.
                        try
                        {
                            // Every field is rebuilt from the form on update, but the affidavit
                            // link, kept from the stored row. DateOfCreation keeps the stored
                            // creation date that the form was loaded with.
                            await exemptionService.UpdateExemption(new ExemptionApplicant()
                            {
                                ExemptionId = NewExemptionForm.ExemptionId,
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
                                DateOfCreation = NewExemptionForm.DateOfCreation,
                                ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                                ExemptionStatusId = (int)ExemptionService.ExemptStatuses.DetailsMissing,
                                ExemptionAffidavitID = (await exemptionService.GetExemption(NewExemptionForm.ExemptionId)).ExemptionAffidavitID,
                                ExemptionTypeId = NewExemptionForm.ExemptionTypeId,
                                IsDeleted = false,
                                EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid,
                            });

                            // The history entry is keyed to the form's ExemptionId, and its title
                            // matches the DetailsMissing status just stored, so the history and
                            // the row agree.
                            await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                            {
                                EH_ExemptionID = NewExemptionForm.ExemptionId,
                                EH_Title = "Details Missing",
                                EH_Description = "Application Details Missing.",
                                EH_CreateDate = System.DateTime.Now,
                                EH_IsDeleted = false
                            });

                            // i is the position in attachmentfiles, and it advances once per byte
                            // array. If the name list is shorter than _addedAttachmentFiles, the
                            // index throws ArgumentOutOfRangeException, which the catch below
                            // turns into an error notification.
                            int i = 0;

                            //File Attachments
                            foreach (byte[] item in _addedAttachmentFiles)
                            {
                                // Each byte array gets its own MemoryStream, which is closed once
                                // its upload has returned.
                                MemoryStream fileStream = new MemoryStream(item);
                                // The folder call runs before every upload with the same path, so
                                // the folder exists even for the first file. With an empty list no
                                // call is made, and no folder is created here.
                                await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(ExemptionId));
                                // For ExemptionId 42 and the name "C:\scans\id.pdf", the target is
                                // the path CreateFileAttachFolderP returns for 42, followed by
                                // "/id.pdf". An unusable name throws and stops the loop, with
                                // earlier files already uploaded.
                                string spPath = CreateFileAttachFolderP(ExemptionId) + "/" + GetUploadFileName(attachmentfiles[i].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                i++;
                            }

                            //Affidavit
                            int count = 0;
                            // Affidavit files follow the same pattern as the attachments, with
                            // count pairing _addedAffidavitFiles with affidavitfiles by position.
                            foreach (byte[] item in _addedAffidavitFiles)
                            {
                                // A new stream is made per file, so no position state is shared
                                // between uploads.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(ExemptionId));
                                string spPath = CreateAffidavitFolderP(ExemptionId) + "/" + GetUploadFileName(affidavitfiles[count].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                count++;
                            }

                            //Medical aid
                            int medicalAidFileCount = 0;
                            // Medical aid files use medicalAidFileCount to pair
                            // _addedMedicalAidFiles with medicalaidfiles. The two lists must stay
                            // in step, as with the other two kinds.
                            foreach (byte[] item in _addedMedicalAidFiles)
                            {
                                // The stream wraps the stored bytes and is closed after the upload
                                // call returns.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(ExemptionId));
                                string spPath = CreateMedicalAidFolderP(ExemptionId) + "/" + GetUploadFileName(medicalaidfiles[medicalAidFileCount].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                medicalAidFileCount++;
                            }

                            // HandleAffidavitValidSubmit returns no Task, so this call is not
                            // awaited. It runs until its first await, and the notification and
                            // navigation below then go ahead while the affidavit save may still be
                            // pending. It catches and shows its own errors.
                            HandleAffidavitValidSubmit();

                            // The summary reads "Updated" while the stored status is
                            // DetailsMissing, and the detail text tells the user that details are
                            // still missing. The duration is 5000 ms.
                            await ShowNotification(new NotificationMessage()
                            {
                                Severity = NotificationSeverity.Success,
                                Summary = "Updated Successfully",
                                Detail = "Exemption Application Updated, details are still missing",
                                Duration = 5000
                            });
                            isLoading = false;
                            // forceLoad is false, so this is an in-app navigation to the user's
                            // list of applications with no full page reload.
                            NavigationManager.NavigateTo("ManageExemptionsUser", false);
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the update, the history write, the folder calls,
                            // the uploads or a bad file name ends here. Its message is shown as
                            // is, and the page stays open with the form's values.
                            await ShowNotification(new NotificationMessage()
                            {
                                Severity = NotificationSeverity.Error,
                                Summary = "Oops!",
                                Detail = ex.Message,
                                Duration = 5000
                            });
                            isLoading = false;
                        }
                    }
                    else
                    {
                        // A complete edit runs the same sequence as the incomplete one. Only the
                        // status, the history title and the notification text differ.
                        try
                        {
                            // This rewrites the whole row from the form, as in the incomplete
                            // branch, but stores Submitted. The affidavit link is again read from
                            // the stored row inside the initializer.
                            await exemptionService.UpdateExemption(new ExemptionApplicant()
                            {
                                ExemptionId = NewExemptionForm.ExemptionId,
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
                                DateOfCreation = NewExemptionForm.DateOfCreation,
                                ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                                ExemptionStatusId = (int)ExemptionService.ExemptStatuses.Submitted,
                                ExemptionAffidavitID = (await exemptionService.GetExemption(NewExemptionForm.ExemptionId)).ExemptionAffidavitID,
                                ExemptionTypeId = NewExemptionForm.ExemptionTypeId,
                                IsDeleted = false,
                                EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid,
                            });

                            // The history entry records the move to Submitted for the same
                            // ExemptionId that was just updated.
                            await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                            {
                                EH_ExemptionID = NewExemptionForm.ExemptionId,
                                EH_Title = "Submitted",
                                EH_Description = "Application Submitted.",
                                EH_CreateDate = System.DateTime.Now,
                                EH_IsDeleted = false
                            });

                            //File Attachment
                            int attachmentFileCount = 0;
                            // In this branch the counter named attachmentFileCount indexes the
                            // attachment names, and i indexes the medical aid names. Each counter
                            // must still move in step with its own byte list.
                            foreach (byte[] item in _addedAttachmentFiles)
                            {
                                // Each attachment's bytes are wrapped, uploaded to the attachment
                                // folder for ExemptionId, and closed in turn.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(ExemptionId));
                                // GetUploadFileName reduces the stored name to its last path
                                // segment before it is appended. A null or dot-only name throws
                                // and ends the try.
                                string spPath = CreateFileAttachFolderP(ExemptionId) + "/" + GetUploadFileName(attachmentfiles[attachmentFileCount].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                attachmentFileCount++;
                            }

                            //Affidavit
                            int count = 0;
                            foreach (byte[] item in _addedAffidavitFiles)
                            {
                                // Affidavit uploads go to the affidavit folder, paired by count
                                // with affidavitfiles.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(ExemptionId));
                                string spPath = CreateAffidavitFolderP(ExemptionId) + "/" + GetUploadFileName(affidavitfiles[count].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                count++;
                            }

                            //Medical Aid
                            int i = 0;
                            // In this branch i indexes medicalaidfiles, so it must advance only
                            // inside this loop.
                            foreach (byte[] item in _addedMedicalAidFiles)
                            {
                                // The medical aid stream is closed after each upload, as in the
                                // other loops.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(ExemptionId));
                                string spPath = CreateMedicalAidFolderP(ExemptionId) + "/" + GetUploadFileName(medicalaidfiles[i].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                i++;
                            }
                            // The affidavit save starts here without being awaited, as in the
                            // incomplete edit branch.
                            HandleAffidavitValidSubmit();

                            await ShowNotification(new NotificationMessage()
                            {
                                Severity = NotificationSeverity.Success,
                                Summary = "Updated Successfully",
                                Detail = "Exemption Application Updated successfully",
                                Duration = 5000
                            });
                            isLoading = false;
                            // The user returns to the application list after a complete edit.
                            // There is no e-mail or levy number step in the edit paths.
                            NavigationManager.NavigateTo("ManageExemptionsUser", false);
                        }
                        catch (Exception ex)
                        {
                            // On failure the page stays put, and isLoading is cleared so the form
                            // can be submitted again.
                            await ShowNotification(new NotificationMessage()
                            {
                                Severity = NotificationSeverity.Error,
                                Summary = "Oops!",
                                Detail = ex.Message,
                                Duration = 5000
                            });
                            isLoading = false;
                        }
                    }
                }
                else //NEW
                {
                    // In the new path the check's result is still in
                    // ExcemptionApplicationCompleted when the shared block below picks its e-mail
                    // subject and notification text.
                    ExcemptionApplicationCompleted = await exemptionService.CheckExemptionComplete(NewExemptionForm);
                    if (ExcemptionApplicationCompleted)
                    {
                        try
                        {
                            // CreateExemption returns the new row's id. DateOfCreation is taken
                            // from the clock and ExemptionTypeId from SelectedValue, whereas the
                            // edit paths copy both from the form.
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
                                DateOfCreation = System.DateTime.Now,
                                ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                                ExemptionStatusId = (int)ExemptionService.ExemptStatuses.Submitted,
                                ExemptionTypeId = SelectedValue,
                                IsDeleted = false,
                                EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid,
                            });

                            // The row just created is read back by the id CreateExemption returned.
                            // The history entry, the upload folders and the levy numbers all hang
                            // off this id.
                            var LExemption = await exemptionService.GetExemption(newExemptionId);

                            // The history entry uses the id of the row read back, so it is keyed
                            // to the stored record.
                            await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                            {
                                EH_ExemptionID = LExemption.ExemptionId,
                                EH_Title = "Submitted",
                                EH_Description = "Application Submitted.",
                                EH_CreateDate = System.DateTime.Now,
                                EH_IsDeleted = false
                            });

                            // ExemptionId is set before the uploads and before
                            // HandleAffidavitValidSubmit, which reads it to pick the exemption to
                            // link. A later submit from the same page instance would take the edit
                            // path.
                            ExemptionId = LExemption.ExemptionId;

                            // i pairs _addedAttachmentFiles with attachmentfiles by position, as
                            // in the edit branches.
                            int i = 0;

                            //File Attachments
                            foreach (byte[] item in _addedAttachmentFiles)
                            {
                                // The stream for each attachment is created from its bytes and
                                // closed after the upload.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(ExemptionId));
                                string spPath = CreateFileAttachFolderP(ExemptionId) + "/" + GetUploadFileName(attachmentfiles[i].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                i++;
                            }

                            //Affidavit
                            int count = 0;
                            foreach (byte[] item in _addedAffidavitFiles)
                            {
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(ExemptionId));
                                // The affidavit file name is reduced by GetUploadFileName and
                                // appended to the affidavit folder path for the new ExemptionId.
                                string spPath =CreateAffidavitFolderP(ExemptionId) + "/" + GetUploadFileName(affidavitfiles[count].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                count++;
                            }

                            //Medical Aid
                            int medicalAidFileCount = 0;
                            foreach (byte[] item in _addedMedicalAidFiles)
                            {
                                // Medical aid uploads target the medical aid folder of the newly
                                // created exemption.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(ExemptionId));
                                string spPath = CreateMedicalAidFolderP(ExemptionId) + "/" + GetUploadFileName(medicalaidfiles[medicalAidFileCount].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                medicalAidFileCount++;
                            }

                            // The affidavit is created or updated without being awaited, and the
                            // success notification follows straight away.
                            HandleAffidavitValidSubmit();

                            // This is the first success message. After it, execution falls through
                            // to the shared block below, which shows its own message and
                            // navigates.
                            await ShowNotification(new NotificationMessage()
                            {
                                Severity = NotificationSeverity.Success,
                                Summary = "Created Successfully",
                                Detail = "Exemption Application was created successfully",
                                Duration = 5000
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failure here can come after CreateExemption has succeeded, so the
                            // new row and any uploads finished so far stay stored.
                            await ShowNotification(new NotificationMessage()
                            {
                                Severity = NotificationSeverity.Error,
                                Summary = "Oops!",
                                Detail = ex.Message,
                                Duration = 5000
                            });
                            // Returning skips the shared block, so no levy numbers, e-mail or
                            // navigation follow, and the validation flags below keep their values.
                            isLoading = false;
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // This is the same creation as in the complete branch, but with status
                            // DetailsMissing, and it shows no notification of its own.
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
                                DateOfCreation = System.DateTime.Now,
                                ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                                ExemptionStatusId = (int)ExemptionService.ExemptStatuses.DetailsMissing,
                                ExemptionTypeId = SelectedValue,
                                IsDeleted = false,
                                EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid,
                            });

                            // The record just created is read back by its id, as in the complete
                            // branch. Its id is needed before any history entry or upload can be
                            // keyed to it.
                            ExemptionApplicant Exemption = await exemptionService.GetExemption(newExemptionId);

                            // The history title "Details Missing" matches the stored status
                            // DetailsMissing.
                            await exemptionService.UpdateExemptionHistory(new ExemptionHistory()
                            {
                                EH_ExemptionID = Exemption.ExemptionId,
                                EH_Title = "Details Missing",
                                EH_Description = "Application Details Missing.",
                                EH_CreateDate = System.DateTime.Now,
                                EH_IsDeleted = false
                            });

                            // ExemptionId is assigned before the uploads and the affidavit step,
                            // which both key on it, and before the shared block reads it again.
                            ExemptionId = Exemption.ExemptionId;

                            //File Attachment
                            int attachmentFileCount = 0;
                            // As in the edit branch, attachmentFileCount here indexes
                            // attachmentfiles. It must advance once per attachment byte array.
                            foreach (byte[] item in _addedAttachmentFiles)
                            {
                                // Each attachment stream is created from the queued bytes and
                                // closed after its upload.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(ExemptionId));
                                string spPath = CreateFileAttachFolderP(ExemptionId) + "/" + GetUploadFileName(attachmentfiles[attachmentFileCount].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                attachmentFileCount++;
                            }

                            //Affidavit
                            int count = 0;
                            foreach (byte[] item in _addedAffidavitFiles)
                            {
                                // The affidavit file is uploaded to the affidavit folder of the
                                // new exemption.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(ExemptionId));
                                string spPath = CreateAffidavitFolderP(ExemptionId) + "/" + GetUploadFileName(affidavitfiles[count].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                count++;
                            }

                            //Medical Aid
                            int i = 0;
                            foreach (byte[] item in _addedMedicalAidFiles)
                            {
                                // The medical aid file is uploaded under the new ExemptionId,
                                // paired with its name by i.
                                MemoryStream fileStream = new MemoryStream(item);
                                await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(ExemptionId));
                                string spPath = CreateMedicalAidFolderP(ExemptionId) + "/" + GetUploadFileName(medicalaidfiles[i].Name);
                                await msTeamsService.UploadFile(GraphService, fileStream, spPath);
                                fileStream.Close();
                                i++;
                            }

                            // No notification is shown here. The shared block below supplies the
                            // "Saved, Details Missing" message.
                            HandleAffidavitValidSubmit();

                        }
                        catch (Exception ex)
                        {
                            // An error here returns before the shared block, so the user stays on
                            // the page with the stored row already created.
                            await ShowNotification(new NotificationMessage()
                            {
                                Severity = NotificationSeverity.Error,
                                Summary = "Oops!",
                                Detail = ex.Message,
                                Duration = 5000
                            });
                            isLoading = false;
                            return;
                        }
                    }

                    // This block runs after either new-application branch has stored the record
                    // and its files; a branch whose catch has shown an error returns before it.
                    // It looks the exemption up again by the ExemptionId assigned above.
                    try
                    {
                        // The row is fetched again by the ExemptionId assigned in either branch. A
                        // failed lookup or a null row ends in the catch below.
                        var LExemption = await exemptionService.GetExemption(ExemptionId);

                        // Each pending levy number gets the exemption id and is stored one at a
                        // time. An empty list stores nothing, and a failure partway leaves the
                        // earlier ones stored.
                        foreach (var item in NewlyCreatedLevyNumbers)
                        {
                            // The id is written onto the item itself before it is saved.
                            item.LevyNo_ExemptionID = LExemption.ExemptionId;
                            await exemptionService.CreateExemptionLevyNumber(item);
                        }

                        // All four folders, affidavit, attachment, outcomes and medical aid, are
                        // created for the exemption whether or not any file was uploaded. The
                        // outcomes folder is made only here.
                        await msTeamsService.CreateUserFolder(GraphService, CreateAffidavitFolderP(LExemption.ExemptionId));
                        await msTeamsService.CreateUserFolder(GraphService, CreateFileAttachFolderP(LExemption.ExemptionId));
                        await msTeamsService.CreateUserFolder(GraphService, CreateOutcomesFolderP(LExemption.ExemptionId));
                        await msTeamsService.CreateUserFolder(GraphService, CreateMedicalAidFolderP(LExemption.ExemptionId));

                        // The confirmation goes to the e-mail address typed into the form, not to
                        // the signed-in user's account address. An incomplete application is
                        // stored as details missing and is not called submitted.
                        await messageService.SendEmail(NewExemptionForm.Email, ExcemptionApplicationCompleted ? "Exemption Application Submitted" : "Exemption Application Details Missing", NewExemptionForm.NameOfApplicant,
                            ExcemptionApplicationCompleted ? "Your exemption application has been submitted successfully." : "Your exemption application has been saved, but some of its details are missing.");

                        // The wording follows ExcemptionApplicationCompleted, and this message
                        // stays on screen for 10000 ms, twice as long as the others.
                        await ShowNotification(new NotificationMessage()
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = ExcemptionApplicationCompleted ? "Submitted Successfully" : "Saved, Details Missing",
                            Detail = ExcemptionApplicationCompleted ? "Exemption Application Submitted successfully" : "Exemption Application Saved, details are missing",
                            Duration = 10000
                        });
                        // isLoading is cleared just before navigating away. If an exception
                        // occurs, the catch below clears it.
                        isLoading = false;
                        // This is an in-app navigation back to the application list, without a
                        // full reload.
                        NavigationManager.NavigateTo("ManageExemptionsUser", false); 
                    }
                    catch (Exception ex)
                    {
                        // An error in the levy, folder or e-mail steps is shown here. The
                        // exemption row already exists, so a later submit from this page takes the
                        // edit path, since ExemptionId is now non-zero.
                        await ShowNotification(new NotificationMessage()
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = "Oops!",
                            Detail = ex.Message,
                            Duration = 5000
                        });
                        // isLoading is cleared here because this catch does not return, and
                        // control reaches the flag resets below.
                        isLoading = false;
                    }
                }
                // This clears the validation display after a valid submit, whichever branch ran.
                // A failed new-application branch has returned before it.
                displayValidationErrorMessages = false;
                // ShowErrors is cleared together with displayValidationErrorMessages, so no
                // leftover validation messages show after a valid submit.
                ShowErrors = false;
            }
            else
            {
                // Only the FluentValidation result gets here. isLoading is untouched because it
                // was never raised on this path.
                ShowErrors = true;
            }
        }

        /// <summary>
        /// Raises the flag that the valid path and HandleAffidavitValidSubmit later clear, so
        /// validation messages show only until a valid submit.
        /// </summary>
        private void HandleApplicationInvalidSubmit(EditContext context)
        {
            displayValidationErrorMessages = true;
        }

        /// <summary>
        /// Reduces a client-supplied file name to a bare name before it is appended to an upload
        /// folder path, so the name cannot add or climb path segments.
        /// </summary>
        private static string GetUploadFileName(string name)
        {
            // Backslashes are turned into forward slashes first, so the last segment is taken on
            // any platform: "C:\scans\id.pdf" becomes "C:/scans/id.pdf", then "id.pdf". Null is
            // treated as an empty string.
            string fileName = Path.GetFileName((name ?? string.Empty).Replace('\\', '/'));
            // An empty, whitespace, "." or ".." result is rejected. A name ending in a slash, such
            // as "docs/", also gives an empty result and is rejected.
            if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
            {
                // The exception is not caught here. It ends the caller's try, whose catch shows
                // "Invalid file name." as the error detail.
                throw new ArgumentException("Invalid file name.");
            }
            return fileName;
        }

        /// <summary>
        /// Saves the affidavit form. It updates the existing affidavit when ExemptionAffidavitId is
        /// non-zero; otherwise it creates one and rewrites the exemption identified by ExemptionId
        /// to point at it. It returns no Task, so callers cannot await it, and each failure is
        /// caught here and shown as a notification.
        /// </summary>
        private async void HandleAffidavitValidSubmit()
        {
            // A non-zero ExemptionAffidavitId means the page loaded an existing affidavit. Zero
            // leads to the create-and-link branch.
            if (ExemptionAffidavitId != 0)
            {
                // The update is the only step in this branch, so a failure leaves the exemption
                // row as the caller stored it.
                try
                {
                    // All affidavit fields are taken from NewAffidavitForm, and DateOfCreation
                    // keeps the date of the affidavit loaded with the page.
                    await exemptionService.UpdateExemptionAffidavit(
                     new ExemptionAffidavit()
                     {
                         ExemptionAffidavitID = ExemptionAffidavitId,
                         NameOfApplicant = NewAffidavitForm.NameOfApplicant,
                         SexOfApplicant = NewAffidavitForm.SexOfApplicant,
                         ApplicantAssociation = NewAffidavitForm.ApplicantAssociation,
                         MainPlaceOfWork = NewAffidavitForm.MainPlaceOfWork,
                         NatureOfApplication = NewAffidavitForm.NatureOfApplication,
                         StatementOfMaterialFacts = NewAffidavitForm.StatementOfMaterialFacts,
                         PastRecOfCompWthPCCAE = NewAffidavitForm.PastRecOfCompWthPCCAE,
                         SpecialCircumstances = NewAffidavitForm.SpecialCircumstances,
                         PossiblePrecedentSet = NewAffidavitForm.PossiblePrecedentSet,
                         UnfairCompetition = NewAffidavitForm.UnfairCompetition,
                         CollectiveBargaining = NewAffidavitForm.CollectiveBargaining,
                         PossibleLabourUnrest = NewAffidavitForm.PossibleLabourUnrest,
                         IncreasedEmployment = NewAffidavitForm.IncreasedEmployment,
                         Exploitation = NewAffidavitForm.Exploitation,
                         JobPreservation = NewAffidavitForm.JobPreservation,
                         ConditionsOfEmployment = NewAffidavitForm.ConditionsOfEmployment,
                         PossibleBenefits = NewAffidavitForm.PossibleBenefits,
                         HealthAndSafety = NewAffidavitForm.HealthAndSafety,
                         InfringementOfBasicRights = NewAffidavitForm.InfringementOfBasicRights,
                         FinancialStability = NewAffidavitForm.FinancialStability,
                         ImpactOnProductivity = NewAffidavitForm.ImpactOnProductivity,
                         FutureRelWhtEmpTradeUnion = NewAffidavitForm.FutureRelWhtEmpTradeUnion,
                         OperationalRequirements = NewAffidavitForm.OperationalRequirements,
                         StatementOfLegalIssues = NewAffidavitForm.StatementOfLegalIssues,
                         ExemptionPeriodStartDate = NewAffidavitForm.ExemptionPeriodStartDate,
                         ExemptionPeriodEndDate = NewAffidavitForm.ExemptionPeriodEndDate,
                         NumberAndDescriptionOfVehicles = NewAffidavitForm.NumberAndDescriptionOfVehicles,
                         DetailsOfConsHeld = NewAffidavitForm.DetailsOfConsHeld,
                         ReliefRequired = NewAffidavitForm.ReliefRequired,
                         ProofOfAuditedFinStatemnts = NewAffidavitForm.ProofOfAuditedFinStatemnts,
                         ScheduledLstOfDocs = NewAffidavitForm.ScheduledLstOfDocs,
                         POSOnAllInterestedParties = NewAffidavitForm.POSOnAllInterestedParties,
                         SubjectOfOtherExemptionApp = NewAffidavitForm.SubjectOfOtherExemptionApp,
                         OtherRelevantInformation = NewAffidavitForm.OtherRelevantInformation,
                         DateOfCreation = excemptionAffidavit.DateOfCreation
                     });
                }
                catch (Exception ex)
                {
                    // The error message is shown, and execution continues to the flag reset at the
                    // end of the method.
                    await ShowNotification(new NotificationMessage()
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = "Oops!",
                        Detail = ex.Message,
                        Duration = 5000
                    });
                }
            }
            else
            {
                // The create branch has three steps in order: create the affidavit, read back it
                // and the exemption, then rewrite the exemption with the new link.
                try
                {
                    // CreateExemptionAffidavit returns the new id, and the creation date is taken
                    // from the clock.
                    int newAffidavitId = await exemptionService.CreateExemptionAffidavit(
                    new ExemptionAffidavit()
                    {
                        NameOfApplicant = NewAffidavitForm.NameOfApplicant,
                        SexOfApplicant = NewAffidavitForm.SexOfApplicant,
                        ApplicantAssociation = NewAffidavitForm.ApplicantAssociation,
                        MainPlaceOfWork = NewAffidavitForm.MainPlaceOfWork,
                        NatureOfApplication = NewAffidavitForm.NatureOfApplication,
                        StatementOfMaterialFacts = NewAffidavitForm.StatementOfMaterialFacts,
                        PastRecOfCompWthPCCAE = NewAffidavitForm.PastRecOfCompWthPCCAE,
                        SpecialCircumstances = NewAffidavitForm.SpecialCircumstances,
                        PossiblePrecedentSet = NewAffidavitForm.PossiblePrecedentSet,
                        UnfairCompetition = NewAffidavitForm.UnfairCompetition,
                        CollectiveBargaining = NewAffidavitForm.CollectiveBargaining,
                        PossibleLabourUnrest = NewAffidavitForm.PossibleLabourUnrest,
                        IncreasedEmployment = NewAffidavitForm.IncreasedEmployment,
                        Exploitation = NewAffidavitForm.Exploitation,
                        JobPreservation = NewAffidavitForm.JobPreservation,
                        ConditionsOfEmployment = NewAffidavitForm.ConditionsOfEmployment,
                        PossibleBenefits = NewAffidavitForm.PossibleBenefits,
                        HealthAndSafety = NewAffidavitForm.HealthAndSafety,
                        InfringementOfBasicRights = NewAffidavitForm.InfringementOfBasicRights,
                        FinancialStability = NewAffidavitForm.FinancialStability,
                        ImpactOnProductivity = NewAffidavitForm.ImpactOnProductivity,
                        FutureRelWhtEmpTradeUnion = NewAffidavitForm.FutureRelWhtEmpTradeUnion,
                        OperationalRequirements = NewAffidavitForm.OperationalRequirements,
                        StatementOfLegalIssues = NewAffidavitForm.StatementOfLegalIssues,
                        ExemptionPeriodStartDate = NewAffidavitForm.ExemptionPeriodStartDate,
                        ExemptionPeriodEndDate = NewAffidavitForm.ExemptionPeriodEndDate,
                        NumberAndDescriptionOfVehicles = NewAffidavitForm.NumberAndDescriptionOfVehicles,
                        DetailsOfConsHeld = NewAffidavitForm.DetailsOfConsHeld,
                        ReliefRequired = NewAffidavitForm.ReliefRequired,
                        ProofOfAuditedFinStatemnts = NewAffidavitForm.ProofOfAuditedFinStatemnts,
                        ScheduledLstOfDocs = NewAffidavitForm.ScheduledLstOfDocs,
                        POSOnAllInterestedParties = NewAffidavitForm.POSOnAllInterestedParties,
                        SubjectOfOtherExemptionApp = NewAffidavitForm.SubjectOfOtherExemptionApp,
                        OtherRelevantInformation = NewAffidavitForm.OtherRelevantInformation,
                        DateOfCreation = System.DateTime.Now
                    });

                    // The affidavit just created is read back by the id CreateExemptionAffidavit
                    // returned. Its id is what links it to the exemption below.
                    var LastExcemptionAffidavit = await exemptionService.GetExemptionAffidavit(newAffidavitId);

                    // The exemption linked here is the one identified by ExemptionId, which every
                    // caller has set to the saved application.
                    var lastExemption = await exemptionService.GetExemption(ExemptionId);

                    // This rewrites the exemption from the form so it can carry the new
                    // ExemptionAffidavitID. The status and the creation date are copied from the
                    // stored row, so the status set by the caller is kept.
                    await exemptionService.UpdateExemption(new ExemptionApplicant()
                    {
                        ExemptionId = lastExemption.ExemptionId,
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
                        DateOfCreation = lastExemption.DateOfCreation,
                        ParticularsOfEmpOrg = NewExemptionForm.ParticularsOfEmpOrg,
                        ExemptionStatusId = lastExemption.ExemptionStatusId,
                        ExemptionTypeId = NewExemptionForm.ExemptionTypeId,
                        IsDeleted = false,
                        ExemptionAffidavitID = LastExcemptionAffidavit.ExemptionAffidavitID,
                        EmployerAMemberOfMedicalAid = employerAMemberOfMedicalAid,
                    });
                }
                catch (Exception ex)
                {
                    // If the creation succeeded but a later step failed, the new affidavit stays
                    // stored without the exemption pointing at it.
                    await ShowNotification(new NotificationMessage()
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = "Oops!",
                        Detail = ex.Message,
                        Duration = 5000
                    });
                }
            }
            // This runs after either branch, including after a caught error, and clears the flag
            // set by HandleApplicationInvalidSubmit.
            displayValidationErrorMessages = false;
        }
    }
}
