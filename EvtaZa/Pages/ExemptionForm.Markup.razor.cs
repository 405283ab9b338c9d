/*
 * Builds the exemption page's whole render tree by hand with RenderTreeBuilder rather than from
 * Razor markup. It renders a heading, a note dialog, role-gated admin and user buttons, and three
 * collapsible panels for the application, the affidavit and file attachments. Each panel body is a
 * content method that reuses small helpers for field rows, inputs, file upload and file grids. The
 * methods share class state: NewExemptionForm, NewAffidavitForm, ReadOnly, ExemptionId, the file
 * lists and the switch flags. ReadOnly == 1 turns every bound input read-only, hides the
 * FluentValidation labels and is the only case in which admin buttons appear. Helpers either open
 * their own region with private sequence numbers, or write at fixed offsets from the caller's
 * sequence, so callers must leave gaps between sequence values.
 */
using BlazorPro.Spinkit;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using Newtonsoft.Json;
using EvtaZa.Data;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace EvtaZa.Pages
{
    public partial class ExemptionForm : ComponentBase
    {
        /// <summary>
        /// Emits the page in a fixed order: heading, container div, admin card, note dialog, the
        /// three panels, then the user buttons. The sequence literals (0 to 14) are constants the
        /// diff uses to match frames between renders. Keep each one unique and unchanged when
        /// editing, or Blazor will rebuild the frames instead of updating them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Exemption Details</h3>\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container");

            // AuthorizeView renders its ChildContent only for a user in the Admin role. The lambda
            // ignores the AuthenticationState and hands AdminActions over as the fragment, so
            // AdminActions does the drawing.
            builder.OpenComponent<AuthorizeView>(3);
            builder.AddAttribute(4, "Roles", "Admin");
            builder.AddAttribute(5, "ChildContent", (RenderFragment<AuthenticationState>)(authView => AdminActions));
            builder.CloseComponent();

            // The dialog is always in the tree; its visibility is driven by the DisplayDialog
            // value passed as ShowDialog on each render.
            builder.OpenComponent<AddNoteDialog>(6);
            builder.AddAttribute(7, "ExcemptionId", ExemptionId);
            builder.AddAttribute(8, "ShowDialog", DisplayDialog);
            // The reference capture stores the rendered dialog instance in addNoteDialog after
            // render. Until the first render finishes, that field does not yet point at this
            // instance.
            builder.AddComponentReferenceCapture(9, component => addNoteDialog = (AddNoteDialog)component);
            builder.CloseComponent();

            // Only the application panel starts expanded; the affidavit and attachment panels pass
            // collapsed = true. Each header shows a green tick or a red cross taken from the
            // matching completion flag at render time.
            RenderPanel(builder, 10, false, PanelHeader("article", "<b>Exemption Application</b>", ExcemptionApplicationCompleted), ApplicationPanelContent);
            RenderPanel(builder, 11, true, PanelHeader("article", "<b>Affidavit</b>", ExcemptionAffidavitCompleted), AffidavitPanelContent);
            RenderPanel(builder, 12, true, PanelHeader("attach_file", "<b>File Attachments</b>", FileAttachmentsCompleted), AttachmentsPanelContent);

            // This block is the same as the admin one but for the User role, and it renders
            // UserActions. A user who holds both roles sees both blocks.
            builder.OpenComponent<AuthorizeView>(13);
            builder.AddAttribute(14, "Roles", "User");
            builder.AddAttribute(15, "ChildContent", (RenderFragment<AuthenticationState>)(authView => UserActions));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Admin buttons appear only when ReadOnly == 1. Any other value, including 0, returns
        /// before anything is written, so an editable form shows no admin card.
        /// </summary>
        private void AdminActions(RenderTreeBuilder builder)
        {
            if (ReadOnly != 1)
            {
                return;
            }

            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(2, "div");
                card.AddAttribute(3, "class", "btn-group");
                // RenderActionButton writes five frames at sequence..sequence+4. That is why the
                // starts are 4, 9 and 14: for example, 4 takes 4 to 8 and the next button starts
                // at 9.
                RenderActionButton(card, 4, "btn btn-info", () => OpenAddNoteDialog(), "Add Note");
                RenderActionButton(card, 9, "btn btn-success", () => ApproveExemption(), "Process Exemption Application");
                RenderActionButton(card, 14, "btn btn-danger", () => DeclineExemption(), "Decline Exemption");
                card.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Chooses one submit button, or none, from ExemptionId, ReadOnly, the status and the
        /// attachment count. Each branch uses its own sequence numbers (0/1, 4/5, 8/9, 12/13, 16)
        /// so the diff treats them as different frames. The buttons live outside the EditForm, but
        /// form="ExemptionForm" ties them to the form whose id is set in ApplicationPanelContent,
        /// so clicking one submits that EditForm and runs its OnValidSubmit.
        /// </summary>
        private void UserActions(RenderTreeBuilder builder)
        {
            if (ExemptionId != 0)
            {
                // A draft still shows "Submit Application". Every other status shows "Update
                // Application". Both need the form to be editable (ReadOnly != 1).
                if (ReadOnly != 1 && NewExemptionForm.ExemptionStatusId == (int)ExemptionService.ExemptStatuses.Draft)
                {
                    // RenderSpinner uses three sequence numbers (1, 2, 3 here), so the next branch
                    // starts at 4.
                    builder.AddMarkupContent(0, "<button type=\"submit\" form=\"ExemptionForm\" class=\"btn btn-info\" Style=\"margin-top:10px\">Submit Application</button><br><br>");
                    RenderSpinner(builder, 1);
                    return;
                }
                if (ReadOnly != 1 && NewExemptionForm.ExemptionStatusId != (int)ExemptionService.ExemptStatuses.Draft)
                {
                    builder.AddMarkupContent(4, "<button type=\"submit\" form=\"ExemptionForm\" class=\"btn btn-info\" Style=\"margin-top:10px\">Update Application</button><br><br>");
                    RenderSpinner(builder, 5);
                    return;
                }
                if (ReadOnly != 1 || NewExemptionForm.ExemptionStatusId != (int)ExemptionService.ExemptStatuses.Approved && NewExemptionForm.ExemptionStatusId != (int)ExemptionService.ExemptStatuses.Declined && NewExemptionForm.ExemptionStatusId != (int)ExemptionService.ExemptStatuses.PendingReview && NewExemptionForm.ExemptionStatusId != (int)ExemptionService.ExemptStatuses.ReviewInProgress && NewExemptionForm.ExemptionStatusId != (int)ExemptionService.ExemptStatuses.MeetingScheduled && NewExemptionForm.ExemptionStatusId != (int)ExemptionService.ExemptStatuses.MeetingHeld)
                {
                    builder.AddMarkupContent(8, "<button type=\"submit\" form=\"ExemptionForm\" class=\"btn btn-info\" Style=\"margin-top:10px\">Submit Application</button><br><br>");
                    RenderSpinner(builder, 9);
                }
                return;
            }

            // For a new exemption, the files already stored and the files picked in this session
            // are added together and compared with AttachmentCount. A null attachmentfiles counts
            // as 0. For example, with AttachmentCount 3, one stored file and two picked files give
            // 3 >= 3, so the active button is shown.
            if (FileAttachmentFilesCount + (attachmentfiles?.Count ?? 0) >= AttachmentCount)
            {
                builder.AddMarkupContent(12, "<button type=\"submit\" form=\"ExemptionForm\" onclick=\"() => HandleApplicationValidSubmit(formContext)\" class=\"btn btn-info\" Style=\"margin-top:10px\">Submit Application</button><br><br>");
                RenderSpinner(builder, 13);
                return;
            }
            // When the attachment total is below AttachmentCount, the button is shown greyed and
            // disabled, so it cannot submit the form until enough files are picked.
            builder.AddMarkupContent(16, "<button type=\"submit\" form=\"ExemptionForm\" onclick=\"() => HandleApplicationValidSubmit(formContext)\" disabled class=\"btn btn-info\" Style=\"margin-top:10px;background-color:grey\">Submit Application</button>");
        }

        /// <summary>
        /// The id "ExemptionForm" given here is what the submit buttons in UserActions point at
        /// through their form attribute. Renaming it on one side only would leave those buttons
        /// with no form to submit.
        /// </summary>
        private void ApplicationPanelContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "Model", NewExemptionForm);
            builder.AddAttribute(2, "id", "ExemptionForm");
            builder.AddAttribute(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleApplicationValidSubmit));
            // The EditForm passes its EditContext into the child fragment. The lambda forwards it
            // so the Save Draft button can hand the same context to HandleApplicationValidDraft.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(formContext => formBuilder => ApplicationFormContent(formBuilder, formContext)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the application fields, each wrapped in OpenFieldRow/CloseFieldRow, with two
        /// validation layers under most inputs. RenderValidationErrors shows FluentValidation
        /// failures by property name. ValidationMessage shows DataAnnotations messages that come
        /// from the DataAnnotationsValidator added first.
        /// </summary>
        private void ApplicationFormContent(RenderTreeBuilder builder, EditContext formContext)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-8");

            // A saved exemption (ExemptionId != 0) shows LevyNumbers and removes a chip by its
            // LevyNoID. A new one shows NewlyCreatedLevyNumbers and removes by passing the whole
            // object. Both add the current EnteredLevyNumber, read when the button is clicked, not
            // when the page renders.
            if (ExemptionId != 0)
            {
                RenderLevyNumbers(builder, 10, LevyNumbers, levyNumber => ClosedLevyNumber(levyNumber.LevyNoID), () => AddLevyNumber(EnteredLevyNumber));
            }
            else
            {
                RenderLevyNumbers(builder, 11, NewlyCreatedLevyNumbers, levyNumber => ClosedNewLevyNumber(levyNumber), () => AddNewLevyNumber(EnteredLevyNumber));
            }

            // OpenFieldRow takes six sequence numbers (20 to 25), so the input in the row starts
            // at 26. The same +6 pattern repeats for every row below: 30/36, 40/46 and so on.
            OpenFieldRow(builder, 20, "margin-top:10px", "<label for=\"nameOfApplicant\">Name of Applicant</label>");
            RenderTextInput(builder, 26, "nameOfApplicant", "enter applicant name...", NewExemptionForm.NameOfApplicant, value => NewExemptionForm.NameOfApplicant = value);
            RenderValidationErrors(builder, 27, "NameOfApplicant");
            RenderValidationMessage(builder, 28, () => NewExemptionForm.NameOfApplicant);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 30, "margin-top:10px", "<label for=\"exemptionStartDate\">Exemption Start Date</label>");
            RenderDateInput(builder, 36, "exemptionStartDate", "select start date of exemption...", NewExemptionForm.ExemptionStartDate, value => NewExemptionForm.ExemptionStartDate = value);
            RenderValidationErrors(builder, 37, "ExemptionStartDate");
            RenderValidationMessage(builder, 38, () => NewExemptionForm.ExemptionStartDate);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 40, "margin-top:10px", "<label for=\"exemptionEndDate\">Exemption End Date</label>");
            RenderDateInput(builder, 46, "exemptionEndDate", "select end date of exemption...", NewExemptionForm.ExemptionEndDate, value => NewExemptionForm.ExemptionEndDate = value);
            RenderValidationErrors(builder, 47, "ExemptionEndDate");
            RenderValidationMessage(builder, 48, () => NewExemptionForm.ExemptionEndDate);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 50, "margin-top:10px", "<label for=\"address1\">Physical Address:</label>");
            RenderTextInput(builder, 56, "address1", "enter physical address...", NewExemptionForm.Address1, value => NewExemptionForm.Address1 = value);
            RenderValidationErrors(builder, 57, "Address1");
            RenderValidationMessage(builder, 58, () => NewExemptionForm.Address1);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 60, "margin-top:10px", "<label for=\"address2\">Address at which all documents can be served:</label>");
            RenderTextInput(builder, 66, "address2", "enter address where documents can be served...", NewExemptionForm.Address2, value => NewExemptionForm.Address2 = value);
            RenderValidationErrors(builder, 67, "Address2");
            RenderValidationMessage(builder, 68, () => NewExemptionForm.Address2);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 70, "margin-top:10px", "<label for=\"contactPerson\">Contact Person:</label>");
            RenderTextInput(builder, 76, "contactPerson", "enter contact person name...", NewExemptionForm.ContactPerson, value => NewExemptionForm.ContactPerson = value);
            RenderValidationErrors(builder, 77, "ContactPerson");
            RenderValidationMessage(builder, 78, () => NewExemptionForm.ContactPerson);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 80, "margin-top:10px", "<label for=\"telephone\">Contact Telephone No:</label>");
            RenderTextInput(builder, 86, "telephone", "enter telephone number...", NewExemptionForm.Telephone, value => NewExemptionForm.Telephone = value);
            RenderValidationErrors(builder, 87, "Telephone");
            RenderValidationMessage(builder, 88, () => NewExemptionForm.Telephone);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 90, "margin-top:10px", "<label for=\"faxNo\">Contact Fax No:</label>");
            RenderTextInput(builder, 96, "faxNo", "enter fax number...", NewExemptionForm.FaxNo, value => NewExemptionForm.FaxNo = value);
            // The fax row has only the annotation message and no FluentValidation label. That is
            // why the number 97 is skipped, while 96 and 98 are used.
            RenderValidationMessage(builder, 98, () => NewExemptionForm.FaxNo);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 100, "margin-top:10px", "<label for=\"email\">Contact Email Address</label>");
            RenderTextInput(builder, 106, "email", "enter email address...", NewExemptionForm.Email, value => NewExemptionForm.Email = value);
            RenderValidationErrors(builder, 107, "Email");
            RenderValidationMessage(builder, 108, () => NewExemptionForm.Email);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 110, "margin-top:10px", "<label for=\"activitiesOfBusiness\">Activities of Business</label>");
            RenderTextInput(builder, 116, "activitiesOfBusiness", null, NewExemptionForm.ActivitiesOfBusiness, value => NewExemptionForm.ActivitiesOfBusiness = value);
            RenderValidationErrors(builder, 117, "ActivitiesOfBusiness");
            RenderValidationMessage(builder, 118, () => NewExemptionForm.ActivitiesOfBusiness);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 120, "margin-top:10px", "<label for=\"dateOfCommencementOfBusiness\">Date of Commencement of Business</label>");
            RenderDateInput(builder, 126, "dateOfCommencementOfBusiness", "select the date of commencement of business...", NewExemptionForm.DateOfCommencementOfBusiness, value => NewExemptionForm.DateOfCommencementOfBusiness = value);
            RenderValidationErrors(builder, 127, "DateOfCommencementOfBusiness");
            RenderValidationMessage(builder, 128, () => NewExemptionForm.DateOfCommencementOfBusiness);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 130, "margin-top:10px", "<label for=\"dateOfRegistrationWithCouncil\">Date of Registration with Council</label>");
            RenderDateInput(builder, 136, "dateOfRegistrationWithCouncil", "select the date of Registration with Council...", NewExemptionForm.DateOfRegistrationWithCouncil, value => NewExemptionForm.DateOfRegistrationWithCouncil = value);
            RenderValidationErrors(builder, 137, "DateOfRegistrationWithCouncil");
            RenderValidationMessage(builder, 138, () => NewExemptionForm.DateOfRegistrationWithCouncil);
            CloseFieldRow(builder);

            // The switch writes straight into businessAMemberOfARegisteredEmployers. The
            // EventCallback is created with this component as receiver, so the component
            // re-renders after a change and the conditional block below appears or disappears.
            RenderSwitchRow(builder, 140, "<label for=\"businessAMemberOfARegisteredEmployers\" style=\"margin-right:10px\">Is the Business a member of a Registered Employer?</label>",
                "businessAMemberOfARegisteredEmployers", businessAMemberOfARegisteredEmployers,
                value => businessAMemberOfARegisteredEmployers = value, () => businessAMemberOfARegisteredEmployers);

            // The particulars row is only in the tree while the switch is on. Turning it off hides
            // the input but leaves any value already typed in
            // NewExemptionForm.ParticularsOfEmpOrg.
            if (businessAMemberOfARegisteredEmployers)
            {
                OpenFieldRow(builder, 150, "margin-top:10px", "<label for=\"ParticularsOfEmpOrg\">If yes – particulars of employers’ organization:</label>");
                RenderTextInput(builder, 156, "ParticularsOfEmpOrg", null, NewExemptionForm.ParticularsOfEmpOrg, value => NewExemptionForm.ParticularsOfEmpOrg = value);
                RenderValidationMessage(builder, 158, () => NewExemptionForm.ParticularsOfEmpOrg);
                CloseFieldRow(builder);
            }

            RenderSwitchRow(builder, 160, "<label for=\"employerAMemberOfMedicalAid\" style=\"margin-right:10px\">Does the employer have medical aid?</label>",
                "employerAMemberOfMedicalAid", employerAMemberOfMedicalAid,
                value => employerAMemberOfMedicalAid = value, () => employerAMemberOfMedicalAid);

            // When medical aid is switched on, the panel shows the list of files to provide, an
            // upload control for medicalaidfiles and a grid of stored MedicalAidFiles. Sequences
            // 170 to 173 sit inside this block only.
            if (employerAMemberOfMedicalAid)
            {
                builder.AddMarkupContent(170, "<div class=\"row\" style=\"margin-top:10px\"><div class=\"col-md-12\"><div class=\"row\"><label>Please upload the following files:</label></div></div></div>");
                builder.AddMarkupContent(171, "<div class=\"row\" style=\"margin-top:20px\"><div class=\"col-md-7\"><div class=\"row\" style=\"padding-left:15px\"><ol><li>Proof of Payment</li><li>Brochure</li></ol></div></div></div>");
                RenderFileUpload(builder, 172, "medicalFileInput", UploadMedicalAidFiles, medicalaidfiles);
                RenderFileGrid(builder, 173, MedicalAidFiles, name => DeleteMedicalAidFile(name));
            }

            builder.CloseElement();
            builder.CloseElement();

            // Save Draft is offered only for a new exemption on an editable form. This test uses
            // ReadOnly == 0 rather than != 1, so any other ReadOnly value also hides it.
            if (ReadOnly == 0 && ExemptionId == 0)
            {
                builder.OpenElement(180, "button");
                builder.AddAttribute(181, "type", "button");
                // type="button" keeps this click from submitting the EditForm, so OnValidSubmit
                // and the validators do not run. The draft handler gets formContext and works from
                // there.
                builder.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleApplicationValidDraft(formContext)));
                builder.AddAttribute(183, "class", "btn btn-info");
                builder.AddAttribute(184, "Style", "margin-top:10px");
                builder.AddContent(185, "Save Draft");
                builder.CloseElement();
                builder.AddMarkupContent(186, "<br><br>");
                RenderSpinner(builder, 187);
            }
        }

        /// <summary>
        /// Renders the affidavit panel. A switch at the top chooses between uploading a finished
        /// affidavit file and filling in the affidavit form online, based on DisplayAffidavitForm.
        /// </summary>
        private void AffidavitPanelContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-top:10px");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-8");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            builder.AddMarkupContent(7, "<label for=\"AffidavitOnline\" style=\"margin-right:10px\">Fill in Affidavit online?</label>");
            builder.OpenComponent<RadzenSwitch>(8);
            builder.AddAttribute(9, "id", "AffidavitOnline");
            // The switch has only a Change handler and no bound Value. OnAffidavitSwitchChange
            // receives the new bool plus the tag "Switch" and is where DisplayAffidavitForm would
            // change.
            builder.AddAttribute(10, "Change", EventCallback.Factory.Create<bool>(this, args => OnAffidavitSwitchChange(args, "Switch")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // When the online form is off, this branch renders the upload control and the stored
            // AffidavitFiles grid, then returns before the EditForm is built.
            if (!DisplayAffidavitForm)
            {
                builder.AddMarkupContent(11, "<div class=\"row\" style=\"margin-top:10px\"><div class=\"col-md-12\"><div class=\"row\"><label>Please upload your completed Affidavit:</label></div></div></div>");
                RenderFileUpload(builder, 12, "fileaffidavitInput", UploadAffidavitFiles, affidavitfiles);
                RenderFileGrid(builder, 13, AffidavitFiles, name => DeleteAffidavitFile(name));
                return;
            }

            // The affidavit EditForm has both valid and invalid submit handlers. Its child
            // fragment ignores the context and renders AffidavitFormContent directly.
            builder.OpenComponent<EditForm>(14);
            builder.AddAttribute(15, "Model", NewAffidavitForm);
            builder.AddAttribute(16, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleAffidavitValidSubmit));
            builder.AddAttribute(17, "OnInvalidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleAffidavitInvalidSubmit));
            builder.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => AffidavitFormContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the affidavit as numbered paragraphs of labels and inputs bound to
        /// NewAffidavitForm. Every input goes through the same helpers as the application form, so
        /// ReadOnly == 1 locks all of them at once.
        /// </summary>
        private void AffidavitFormContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-8");

            OpenFieldRow(builder, 10, "margin-top:50px", "<label for=\"NameOfApplicant\">I, the undersigned...</label>");
            RenderTextInput(builder, 16, "NameOfApplicant", null, NewAffidavitForm.NameOfApplicant, value => NewAffidavitForm.NameOfApplicant = value);
            builder.AddMarkupContent(17, "<label>...do hereby make oath and state as follows:</label>");
            CloseFieldRow(builder);

            OpenFieldRow(builder, 20, "margin-top:50px", "<label for=\"SexOfApplicant\">1. I am an adult...</label>");
            // The select is built by hand with the same value/onchange/SetUpdatesAttributeName
            // trio that @bind produces. The DOM value is set from SexOfApplicant and every change
            // is written back to it.
            builder.OpenElement(26, "select");
            builder.AddAttribute(27, "class", "form-control");
            builder.AddAttribute(28, "id", "SexOfApplicant");
            builder.AddAttribute(29, "value", BindConverter.FormatValue(NewAffidavitForm.SexOfApplicant));
            builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => NewAffidavitForm.SexOfApplicant = value, NewAffidavitForm.SexOfApplicant));
            // SetUpdatesAttributeName("value") tells the renderer that the onchange binder updates
            // the "value" attribute. The renderer then keeps its copy in step with what the
            // browser already shows, instead of treating it as stale.
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(31, "option");
            builder.AddAttribute(32, "value", true);
            builder.AddAttribute(33, "selected", true);
            builder.AddContent(34, "...");
            builder.CloseElement();
            builder.OpenElement(35, "option");
            builder.AddAttribute(36, "value", "Male");
            builder.AddContent(37, "Male");
            builder.CloseElement();
            builder.OpenElement(38, "option");
            builder.AddAttribute(39, "value", "Female");
            builder.AddContent(40, "Female");
            builder.CloseElement();
            builder.OpenElement(41, "option");
            builder.AddAttribute(42, "value", "Other");
            builder.AddContent(43, "Other");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "<label for=\"ApplicantAssociation\">...,the Applicant’s...</label>");
            RenderTextInput(builder, 45, "ApplicantAssociation", null, NewAffidavitForm.ApplicantAssociation, value => NewAffidavitForm.ApplicantAssociation = value);
            builder.AddMarkupContent(46, "<label for=\"MainPlaceOfWork\">and am duly authorized to depose to this Affidavit and my main place of work is:</label>");
            RenderTextInput(builder, 47, "MainPlaceOfWork", "enter your place of work...", NewAffidavitForm.MainPlaceOfWork, value => NewAffidavitForm.MainPlaceOfWork = value);
            CloseFieldRow(builder);

            builder.AddMarkupContent(50, "<div class=\"row\" style=\"margin-top:10px\"><div class=\"col-md-15\"><label>2. The facts contained in this affidavit are within my personal knowledge and are true and correct.</label></div></div>");

            OpenFieldRow(builder, 60, "margin-top:10px", "<label for=\"NameOfApplicant2\">3. The Applicant is:</label>");
            // This input is bound to the same NewAffidavitForm.NameOfApplicant as the first
            // paragraph. Editing either one changes both after the next render.
            RenderTextInput(builder, 66, "NameOfApplicant2", null, NewAffidavitForm.NameOfApplicant, value => NewAffidavitForm.NameOfApplicant = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 70, "margin-top:10px", "<label for=\"NatureOfApplication\">4. NATURE OF APPLICATION (refer to specific Clauses in Main Collective Agreement):</label>");
            // The rows argument is a string passed straight to the textarea's rows attribute; "40"
            // gives a 40-line box. The column width is fixed at 50 inside RenderTextArea.
            RenderTextArea(builder, 76, "NatureOfApplication", "40", NewAffidavitForm.NatureOfApplication, value => NewAffidavitForm.NatureOfApplication = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 80, "margin-top:10px", "<label for=\"StatementOfMaterialFacts\">5. STATEMENT OF MATERIAL FACTS IN RESPECT OF CLAUSE/CLAUSES REFERRED TO IN PARAGRAPH 4 (sufficient detail must be given in order to enable any party to reply to it): (NB: You may submit fuller typed facts attached to this Application).</label>");
            RenderTextArea(builder, 86, "StatementOfMaterialFacts", "30", NewAffidavitForm.StatementOfMaterialFacts, value => NewAffidavitForm.StatementOfMaterialFacts = value);
            CloseFieldRow(builder);

            builder.AddMarkupContent(90, "<div class=\"row\" style=\"margin-top:20px\"><div class=\"col-md-12\"><label>6. GROUNDS IN TERMS OF CLAUSE 74(9) OF THE MAIN COLLECTIVE AGREEMENT [NB: You may submit fuller typed grounds attached to this application]:</label></div></div>");

            OpenFieldRow(builder, 100, "margin-top:10px", "<label for=\"PastRecOfCompWthPCCAE\">6.1 (a) The Applicant’s past record (if applicable) of compliance with the provisions of Council’s Collective Agreements and Exemption Certificates:</label>");
            RenderTextArea(builder, 106, "PastRecOfCompWthPCCAE", "10", NewAffidavitForm.PastRecOfCompWthPCCAE, value => NewAffidavitForm.PastRecOfCompWthPCCAE = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 110, "margin-top:10px", "<label for=\"SpecialCircumstances\">(b) Any special circumstances that exist:</label>");
            RenderTextArea(builder, 116, "SpecialCircumstances", "10", NewAffidavitForm.SpecialCircumstances, value => NewAffidavitForm.SpecialCircumstances = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 120, "margin-top:10px", "<label for=\"PossiblePrecedentSet\">(c) Any precedent that might be set:</label>");
            RenderTextArea(builder, 126, "PossiblePrecedentSet", "10", NewAffidavitForm.PossiblePrecedentSet, value => NewAffidavitForm.PossiblePrecedentSet = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 130, "margin-top:10px", "<label>(d) How does the Exemption Application impact on the interests of the Industry with regards to the following?</label>");
            builder.AddMarkupContent(136, "<label for=\"UnfairCompetition\">(i) Unfair competition:</label>");
            RenderTextArea(builder, 137, "UnfairCompetition", "10", NewAffidavitForm.UnfairCompetition, value => NewAffidavitForm.UnfairCompetition = value);
            builder.AddMarkupContent(138, "<label for=\"CollectiveBargaining\">(ii) collective bargaining:</label>");
            RenderTextArea(builder, 139, "CollectiveBargaining", "10", NewAffidavitForm.CollectiveBargaining, value => NewAffidavitForm.CollectiveBargaining = value);
            builder.AddMarkupContent(140, "<label for=\"PossibleLabourUnrest\">(iii) potential for labour unrest:</label>");
            RenderTextArea(builder, 141, "PossibleLabourUnrest", "10", NewAffidavitForm.PossibleLabourUnrest, value => NewAffidavitForm.PossibleLabourUnrest = value);
            builder.AddMarkupContent(142, "<label for=\"IncreasedEmployment\">(iv) increased employment:</label>");
            RenderTextArea(builder, 143, "IncreasedEmployment", "10", NewAffidavitForm.IncreasedEmployment, value => NewAffidavitForm.IncreasedEmployment = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 150, "margin-top:10px", "<label>(e) How does the Exemption Application impact on the interests of employees with regards to the following?</label>");
            builder.AddMarkupContent(156, "<label for=\"Exploitation\">(i) exploitation:</label>");
            RenderTextArea(builder, 157, "Exploitation", "10", NewAffidavitForm.Exploitation, value => NewAffidavitForm.Exploitation = value);
            builder.AddMarkupContent(158, "<label for=\"JobPreservation\">(ii) job preservation:</label>");
            RenderTextArea(builder, 159, "JobPreservation", "10", NewAffidavitForm.JobPreservation, value => NewAffidavitForm.JobPreservation = value);
            builder.AddMarkupContent(160, "<label for=\"ConditionsOfEmployment\">(iii) sound conditions of employment:</label>");
            RenderTextArea(builder, 161, "ConditionsOfEmployment", "10", NewAffidavitForm.ConditionsOfEmployment, value => NewAffidavitForm.ConditionsOfEmployment = value);
            builder.AddMarkupContent(162, "<label for=\"PossibleBenefits\">(iv) possible benefits:</label>");
            RenderTextArea(builder, 163, "PossibleBenefits", "10", NewAffidavitForm.PossibleBenefits, value => NewAffidavitForm.PossibleBenefits = value);
            builder.AddMarkupContent(164, "<label for=\"HealthAndSafety\">(v) health and safety:</label>");
            RenderTextArea(builder, 165, "HealthAndSafety", "10", NewAffidavitForm.HealthAndSafety, value => NewAffidavitForm.HealthAndSafety = value);
            builder.AddMarkupContent(166, "<label for=\"InfringementOfBasicRights\">(vi) infringement of basic rights:</label>");
            RenderTextArea(builder, 167, "InfringementOfBasicRights", "10", NewAffidavitForm.InfringementOfBasicRights, value => NewAffidavitForm.InfringementOfBasicRights = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 170, "margin-top:10px", "<label>(f) How does the Exemption Application impact on the interests of the employer with regards to the following?</label>");
            builder.AddMarkupContent(176, "<label for=\"FinancialStability\">(i) financial stability:</label>");
            RenderTextArea(builder, 177, "FinancialStability", "10", NewAffidavitForm.FinancialStability, value => NewAffidavitForm.FinancialStability = value);
            builder.AddMarkupContent(178, "<label for=\"ImpactOnProductivity\">(ii) impact on productivity:</label>");
            RenderTextArea(builder, 179, "ImpactOnProductivity", "10", NewAffidavitForm.ImpactOnProductivity, value => NewAffidavitForm.ImpactOnProductivity = value);
            builder.AddMarkupContent(180, "<label for=\"FutureRelWhtEmpTradeUnion\">(iii) future relationship with employees’ trade union:</label>");
            RenderTextArea(builder, 181, "FutureRelWhtEmpTradeUnion", "10", NewAffidavitForm.FutureRelWhtEmpTradeUnion, value => NewAffidavitForm.FutureRelWhtEmpTradeUnion = value);
            builder.AddMarkupContent(182, "<label for=\"OperationalRequirements\">(iv) operational requirements:</label>");
            RenderTextArea(builder, 183, "OperationalRequirements", "10", NewAffidavitForm.OperationalRequirements, value => NewAffidavitForm.OperationalRequirements = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 190, "margin-top:20px", "<label for=\"StatementOfLegalIssues\">7. STATEMENT OF LEGAL ISSUES (if necessary and applicable, sufficient detail must be given in order to enable any Party to reply to it):</label>");
            RenderTextArea(builder, 196, "StatementOfLegalIssues", "10", NewAffidavitForm.StatementOfLegalIssues, value => NewAffidavitForm.StatementOfLegalIssues = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 200, "margin-top:10px", "<label>PERIOD EXEMPTION REQUIRED FOR:</label>");
            builder.AddMarkupContent(206, "<label for=\"ExcemptionPeriodStartDate\">Start Date:</label>");
            RenderDateInput(builder, 207, "ExcemptionPeriodStartDate", null, NewAffidavitForm.ExemptionPeriodStartDate, value => NewAffidavitForm.ExemptionPeriodStartDate = value);
            builder.AddMarkupContent(208, "<label for=\"ExcemptionPeriodEndDate\">End Date:</label>");
            RenderDateInput(builder, 209, "ExcemptionPeriodEndDate", null, NewAffidavitForm.ExemptionPeriodEndDate, value => NewAffidavitForm.ExemptionPeriodEndDate = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 210, "margin-top:20px", "<label>9. (a) Number of affected employees (please attach list of names and their respective allocated computer numbers, see File Attachments dropdown)</label>");
            builder.AddMarkupContent(216, "<label for=\"NumberAndDescriptionOfVehicles\">(b) Number and description of vehicles:</label>");
            RenderTextArea(builder, 217, "NumberAndDescriptionOfVehicles", "5", NewAffidavitForm.NumberAndDescriptionOfVehicles, value => NewAffidavitForm.NumberAndDescriptionOfVehicles = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 220, "margin-top:20px", "<label for=\"DetailsOfConsHeld\">10. (a) DETAILS OF CONSULTATIONS HELD WITH EMPLOYEES/TRADE UNION/EMPLOYEE REPRESENTATIVES. (Please attach proof and signatures, see File Attachments dropdown):</label>");
            RenderTextArea(builder, 226, "DetailsOfConsHeld", "5", NewAffidavitForm.DetailsOfConsHeld, value => NewAffidavitForm.DetailsOfConsHeld = value);
            builder.AddMarkupContent(227, "<label>(b) STATEMENT BY PROVINCIAL/REGIONAL LEADERSHIP OF THE TRADE UNION WHO’S MEMBERS ARE AFFECTED BY THE APPLICATION.</label>");
            builder.AddMarkupContent(228, "<label>We hereby declare that the trade union members/representatives were properly consulted and that our members’ views are reflected in the attached document.</label>");
            builder.AddMarkupContent(229, "<label>Signature(s)</label>");
            builder.AddMarkupContent(230, "<label>(1)</label>");
            // These signature and date inputs are raw markup with no binder. What is typed into
            // them is never written to NewAffidavitForm or any other field.
            builder.AddMarkupContent(231, UnboundInputMarkup("text"));
            builder.AddMarkupContent(232, "<label>(2)</label>");
            builder.AddMarkupContent(233, UnboundInputMarkup("text"));
            builder.AddMarkupContent(234, "<label>(3)</label>");
            builder.AddMarkupContent(235, UnboundInputMarkup("text"));
            builder.AddMarkupContent(236, "<label>Date:</label>");
            builder.AddMarkupContent(237, UnboundInputMarkup("date"));
            CloseFieldRow(builder);

            OpenFieldRow(builder, 240, "margin-top:20px", "<label for=\"ReliefRequired\">11. RELIEF REQUIRED:</label>");
            RenderTextArea(builder, 246, "ReliefRequired", "10", NewAffidavitForm.ReliefRequired, value => NewAffidavitForm.ReliefRequired = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 250, "margin-top:10px", "<label for=\"ProofOfAuditedFinStatemnts\">12. PROOF OF AUDITED FINANCIAL STATEMENTS (including last submission to SARS if reliance is place on financial constraints, see File Attachments dropdown):</label>");
            RenderTextArea(builder, 256, "ProofOfAuditedFinStatemnts", "10", NewAffidavitForm.ProofOfAuditedFinStatemnts, value => NewAffidavitForm.ProofOfAuditedFinStatemnts = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 260, "margin-top:10px", "<label for=\"ScheduledLstOfDocs\">13. SCHEDULED LIST OF DOCUMENTS THAT ARE MATERIAL AND RELEVANT TO THE APPLICATION (these documents are to accompany the Application and if more space is required, attach annexures to this Application, utilizing this space to inform of such annexures which must be properly numbered, see File Attachments dropdown):</label>");
            RenderTextArea(builder, 266, "ScheduledLstOfDocs", "10", NewAffidavitForm.ScheduledLstOfDocs, value => NewAffidavitForm.ScheduledLstOfDocs = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 270, "margin-top:10px", "<label for=\"POSOnAllInterestedParties\">14. PROOF OF SERVICE ON ALL INTERESTED PARTIES (attach and number all relevant documents, see File Attachments dropdown):</label>");
            RenderTextArea(builder, 276, "POSOnAllInterestedParties", "10", NewAffidavitForm.POSOnAllInterestedParties, value => NewAffidavitForm.POSOnAllInterestedParties = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 280, "margin-top:10px", "<label>15. HAS THIS MATTER BEEN THE SUBJECT OF ANY OTHER EXEMPTION APPLICATION / HEARING IN THIS FORUM OR ELSEWHERE? IF YES, PROVIDE DETAILS AND REFERENCE (indicate expiry date, if any, of previous exemption licence(s)):</label>");
            RenderTextArea(builder, 286, "activitiesOfBusiness", "10", NewAffidavitForm.SubjectOfOtherExemptionApp, value => NewAffidavitForm.SubjectOfOtherExemptionApp = value);
            CloseFieldRow(builder);

            OpenFieldRow(builder, 290, "margin-top:10px", "<label for=\"OtherRelevantInformation\">16. ANY OTHER RELEVANT INFORMATION:</label>");
            RenderTextArea(builder, 296, "OtherRelevantInformation", "30", NewAffidavitForm.OtherRelevantInformation, value => NewAffidavitForm.OtherRelevantInformation = value);
            CloseFieldRow(builder);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the exemption type dropdown, the attachment criteria labels for that type, an
        /// upload control for attachmentfiles and the grid of stored FileAttachmentFiles.
        /// </summary>
        private void AttachmentsPanelContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-top:10px");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-7");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            // The dropdown lists ExemptionTypes, shows ET_Title and stores ExemptionTypeId. Value,
            // ValueChanged and ValueExpression together act as two-way binding on
            // NewExemptionForm.ExemptionTypeId.
            builder.OpenComponent<RadzenDropDown<int>>(7);
            builder.AddAttribute(8, "AllowClear", true);
            builder.AddAttribute(9, "Data", ExemptionTypes);
            builder.AddAttribute(10, "class", "w-100");
            builder.AddAttribute(11, "TextProperty", "ET_Title");
            builder.AddAttribute(12, "Placeholder", "Select Type of Exemption...");
            builder.AddAttribute(13, "ValueProperty", "ExemptionTypeId");
            // Change fires in addition to ValueChanged and gives OnExemptionTypeChange the
            // selected value as an object.
            builder.AddAttribute(14, "Change", EventCallback.Factory.Create<object>(this, args => OnExemptionTypeChange(args)));
            builder.AddAttribute(15, "Value", NewExemptionForm.ExemptionTypeId);
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<int>(this, value => NewExemptionForm.ExemptionTypeId = value));
            builder.AddAttribute(17, "ValueExpression", (Expression<Func<int>>)(() => NewExemptionForm.ExemptionTypeId));
            // The rendered dropdown instance is kept in ExemptionTypeDropdown after render so the
            // class can act on it directly.
            builder.AddComponentReferenceCapture(18, component => ExemptionTypeDropdown = (RadzenDropDown<int>)component);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(19, "<div class=\"row\" style=\"margin-top:10px\"><div class=\"col-md-12\"><div class=\"row\"><label>Please upload the following files:</label></div></div></div>");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "row");
            builder.AddAttribute(22, "style", "margin-top:20px");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col-md-7");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "row");
            // Each criterion becomes one label. Reusing sequences 27/28 inside the loop is the
            // normal pattern: the diff matches repeated frames by their position in the loop.
            foreach (string criterion in ExemptionAttCriteria)
            {
                builder.OpenElement(27, "label");
                builder.AddContent(28, criterion);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            RenderFileUpload(builder, 30, "fileInput", UploadAttachmentFiles, attachmentfiles);
            RenderFileGrid(builder, 31, FileAttachmentFiles, name => DeleteFileAttachmentFile(name));
        }

        /// <summary>
        /// Draws the levy-number chips with a text box and an add button, inside its own region so
        /// its sequence numbers start at 0. The caller supplies the list and the remove and add
        /// actions, which lets saved and new exemptions share this markup.
        /// </summary>
        private void RenderLevyNumbers(RenderTreeBuilder builder, int sequence, IEnumerable<LevyNumber> levyNumbers, Action<LevyNumber> closeLevyNumber, Action addLevyNumber)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-top:10px");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-md-12");
            builder.AddMarkupContent(5, "<label>LevyNo</label>");
            builder.OpenComponent<MudChipSet<string>>(6);
            builder.AddAttribute(7, "AllClosable", true);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(chips =>
            {
                foreach (LevyNumber levyNumber in levyNumbers)
                {
                    chips.OpenComponent<MudChip<string>>(9);
                    // foreach gives each pass its own levyNumber variable, so every chip's OnClose
                    // passes back the LevyNumber it was drawn for.
                    chips.AddAttribute(10, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, () => closeLevyNumber(levyNumber)));
                    chips.AddAttribute(11, "Text", levyNumber.LevyNo_LevyNumber);
                    chips.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "class", "form-control");
            builder.AddAttribute(15, "style", "margin-top:10px");
            builder.AddAttribute(16, "id", "enteredLevyNumber");
            builder.AddAttribute(17, "placeholder", "enter levy number...");
            builder.AddAttribute(18, "value", BindConverter.FormatValue(EnteredLevyNumber));
            // The text box is bound on change to EnteredLevyNumber. The add action reads that
            // field, so the text counts only once the change event has reached the component.
            builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => EnteredLevyNumber = value, EnteredLevyNumber));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(20, "Add LevyNumber ");
            builder.OpenComponent<MudIconButton>(21);
            builder.AddAttribute(22, "Icon", MudBlazor.Icons.Material.Filled.Add);
            // Wrapping the Action in an EventCallback with this as receiver makes the component
            // re-render after a click. This lets the chip list show the result of the add.
            builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, addLevyNumber));
            builder.CloseComponent();
            RenderValidationMessage(builder, 24, () => NewExemptionForm.NameOfApplicant);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws one bound text input inside its own region. The caller's sequence sets its place
        /// in the parent, and the inner numbers 0 to 7 are free to repeat across calls.
        /// </summary>
        private void RenderTextInput(RenderTreeBuilder builder, int sequence, string id, string placeholder, string value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "text");
            // Blazor writes a bool attribute only when it is true. ReadOnly == 1 therefore adds
            // readonly, and any other value leaves the input editable.
            builder.AddAttribute(2, "readonly", ReadOnly == 1);
            builder.AddAttribute(3, "class", "form-control");
            builder.AddAttribute(4, "id", id);
            // A null placeholder leaves sequence 5 unused. Skipped sequence numbers are allowed as
            // long as the order still rises.
            if (placeholder != null)
            {
                builder.AddAttribute(5, "placeholder", placeholder);
            }
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value));
            // CreateBinder calls setValue with the new string on change, and the value argument is
            // what the binder reports as current. Callers pass lambdas that assign the model
            // property, such as NewExemptionForm.Email.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same as RenderTextInput but for a nullable DateTime bound to a date input.
        /// </summary>
        private void RenderDateInput(RenderTreeBuilder builder, int sequence, string id, string placeholder, DateTime? value, Action<DateTime?> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "date");
            builder.AddAttribute(2, "readonly", ReadOnly == 1);
            builder.AddAttribute(3, "class", "form-control");
            builder.AddAttribute(4, "id", id);
            if (placeholder != null)
            {
                builder.AddAttribute(5, "placeholder", placeholder);
            }
            // The value is written as yyyy-MM-dd with InvariantCulture because a browser date
            // input only accepts that form. The binder parses with the same format, so a null
            // value renders as an empty box and an empty box binds back as null.
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Textarea version of the bound input. It takes rows from the caller and always uses 50
        /// columns; readonly follows ReadOnly == 1 as in the other helpers.
        /// </summary>
        private void RenderTextArea(RenderTreeBuilder builder, int sequence, string id, string rows, string value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "textarea");
            builder.AddAttribute(1, "class", "form-control");
            builder.AddAttribute(2, "readonly", ReadOnly == 1);
            builder.AddAttribute(3, "rows", rows);
            builder.AddAttribute(4, "cols", "50");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns plain input markup of the given type. It adds the bare readonly attribute when
        /// ReadOnly == 1, so these unbound inputs lock together with the bound ones.
        /// </summary>
        private string UnboundInputMarkup(string type)
        {
            return ReadOnly == 1
                ? "<input type=\"" + type + "\" readonly class=\"form-control\" id=\"activitiesOfBusiness\">"
                : "<input type=\"" + type + "\" class=\"form-control\" id=\"activitiesOfBusiness\">";
        }

        /// <summary>
        /// Writes one red label for each FluentValidation failure whose PropertyName equals
        /// propertyName. The match is exact and case-sensitive, so "Email" matches only failures
        /// reported as "Email".
        /// </summary>
        private void RenderValidationErrors(RenderTreeBuilder builder, int sequence, string propertyName)
        {
            // Nothing is shown on a read-only form or while ShowErrors is false. Past this check
            // validationResult is read, so it must be set whenever ShowErrors is true on an
            // editable form.
            if (ReadOnly == 1 || !ShowErrors)
            {
                return;
            }

            builder.OpenRegion(sequence);
            // Several failures for the same property each get their own label in the order the
            // result lists them. Repeating sequences 0 to 2 inside the loop is the usual pattern.
            foreach (ValidationFailure failure in validationResult.Errors)
            {
                if (failure.PropertyName == propertyName)
                {
                    builder.OpenElement(0, "label");
                    builder.AddAttribute(1, "style", "color:red");
                    builder.AddContent(2, failure.ErrorMessage);
                    builder.CloseElement();
                }
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds a ValidationMessage for the field expression, using sequence and sequence + 1.
        /// Callers leave the next number free, for example 28 and 29, with the next row starting at
        /// 30.
        /// </summary>
        private static void RenderValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
        {
            builder.OpenComponent<ValidationMessage<TValue>>(sequence);
            builder.AddAttribute(sequence + 1, "For", field);
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens a row div and a col-md-12 div and writes the label markup, using sequence to
        /// sequence + 5. It leaves both divs open, so each call must be followed by CloseFieldRow
        /// once the row's inputs are written.
        /// </summary>
        private static void OpenFieldRow(RenderTreeBuilder builder, int sequence, string style, string labelMarkup)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "row");
            builder.AddAttribute(sequence + 2, "style", style);
            builder.OpenElement(sequence + 3, "div");
            builder.AddAttribute(sequence + 4, "class", "col-md-12");
            builder.AddMarkupContent(sequence + 5, labelMarkup);
        }

        /// <summary>
        /// Closes the two divs that OpenFieldRow opened. Calling it without a matching open, or
        /// calling it twice, puts the element nesting out of step for the rest of the tree.
        /// </summary>
        private static void CloseFieldRow(RenderTreeBuilder builder)
        {
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws a labelled RadzenSwitch in its own region. Value, ValueChanged and ValueExpression
        /// make it behave like a two-way binding; the caller passes the current bool, the setter
        /// and an expression for the same field.
        /// </summary>
        private void RenderSwitchRow(RenderTreeBuilder builder, int sequence, string labelMarkup, string id, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddAttribute(2, "style", "margin-top:10px");
            builder.AddMarkupContent(3, labelMarkup);
            builder.OpenComponent<RadzenSwitch>(4);
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "Value", value);
            // The callback is created with this as receiver, so after setValue runs the component
            // re-renders and any block that depends on the flag updates.
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws a hidden multi-file InputFile, a button that opens it and, when files have been
        /// picked, a list of their names and sizes. uploadFiles receives each change event;
        /// selectedFiles is only read here for display.
        /// </summary>
        private void RenderFileUpload(RenderTreeBuilder builder, int sequence, string inputId, Action<InputFileChangeEventArgs> uploadFiles, IEnumerable<IBrowserFile> selectedFiles)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin-top:10px");
            builder.OpenComponent<InputFile>(2);
            builder.AddAttribute(3, "id", inputId);
            builder.AddAttribute(4, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, uploadFiles));
            builder.AddAttribute(5, "hidden", true);
            builder.AddAttribute(6, "multiple", true);
            builder.CloseComponent();
            // MudButton rendered as a label with for = inputId targets the hidden input by id.
            // Clicking it opens the file picker, so each call needs an inputId that is unique on
            // the page.
            builder.OpenComponent<MudButton>(7);
            builder.AddAttribute(8, "HtmlTag", "label");
            builder.AddAttribute(9, "Size", MudBlazor.Size.Small);
            builder.AddAttribute(10, "Variant", MudBlazor.Variant.Filled);
            builder.AddAttribute(11, "Color", MudBlazor.Color.Primary);
            builder.AddAttribute(12, "StartIcon", MudBlazor.Icons.Material.Filled.CloudUpload);
            builder.AddAttribute(13, "for", inputId);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(15, "Select Files")));
            builder.CloseComponent();
            // Before any pick, selectedFiles is null and only the button is shown. An empty,
            // non-null list shows "0 Files:" with no items.
            if (selectedFiles != null)
            {
                builder.OpenComponent<MudText>(16);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(18, selectedFiles.Count());
                    text.AddContent(19, " File");
                    // Adds the plural ending: one file reads "1 File:", three read "3 Files:" and
                    // zero reads "0 Files:".
                    text.AddContent(20, selectedFiles.Count() == 1 ? "" : "s");
                    text.AddContent(21, ":");
                }));
                builder.CloseComponent();
                builder.OpenComponent<MudList<string>>(22);
                builder.AddAttribute(23, "Size", MudBlazor.Size.Small);
                builder.AddAttribute(24, "Dense", true);
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(list =>
                {
                    foreach (IBrowserFile file in selectedFiles)
                    {
                        list.OpenComponent<MudListItem<string>>(26);
                        list.AddAttribute(27, "Icon", MudBlazor.Icons.Material.Filled.AttachFile);
                        list.AddAttribute(28, "Size", MudBlazor.Size.Small);
                        list.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
                        {
                            item.AddContent(30, file.Name);
                            item.AddContent(31, " ");
                            item.OpenElement(32, "code");
                            item.AddContent(33, file.Size);
                            item.AddContent(34, " bytes");
                            item.CloseElement();
                        }));
                        // Keying each list item by its IBrowserFile lets the diff match items by
                        // file rather than by position when the selection changes.
                        list.SetKey(file);
                        list.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows stored drive items in a sortable, filterable RadzenGrid with name, creation time
        /// and an actions column. deleteFile is called with the row's Name, so names must tell
        /// files apart within one list.
        /// </summary>
        private void RenderFileGrid(RenderTreeBuilder builder, int sequence, IEnumerable<Microsoft.Graph.DriveItem> files, Action<string> deleteFile)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin-top:20px");
            builder.OpenComponent<RadzenGrid<Microsoft.Graph.DriveItem>>(2);
            builder.AddAttribute(3, "AllowSorting", true);
            builder.AddAttribute(4, "AllowFiltering", true);
            builder.AddAttribute(5, "AllowPaging", true);
            // Paging shows five rows at a time; for example, 12 files spread over 3 pages (5, 5,
            // 2).
            builder.AddAttribute(6, "PageSize", 5);
            builder.AddAttribute(7, "Data", files);
            builder.AddAttribute(8, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenGridColumn<Microsoft.Graph.DriveItem>>(9);
                columns.AddAttribute(10, "Property", "Name");
                columns.AddAttribute(11, "Title", "File Name");
                columns.AddAttribute(12, "Type", "string");
                columns.CloseComponent();
                columns.OpenComponent<RadzenGridColumn<Microsoft.Graph.DriveItem>>(13);
                columns.AddAttribute(14, "Property", "CreatedDateTime");
                columns.AddAttribute(15, "Title", "Upload Date");
                columns.AddAttribute(16, "Type", "string");
                columns.CloseComponent();
                columns.OpenComponent<RadzenGridColumn<Microsoft.Graph.DriveItem>>(17);
                columns.AddAttribute(18, "Title", "Actions");
                columns.AddAttribute(19, "Sortable", false);
                columns.AddAttribute(20, "Template", (RenderFragment<Microsoft.Graph.DriveItem>)(data => actions =>
                {
                    // The link is the download URL that the folder listing gave for the row's file.
                    object downloadUrl = null;
                    // The download URL is read from the item's AdditionalData under the Graph
                    // download-URL key. If the key or the dictionary is missing, downloadUrl stays
                    // null.
                    data.AdditionalData?.TryGetValue("@microsoft.graph.downloadUrl", out downloadUrl);
                    actions.OpenElement(0, "a");
                    actions.AddAttribute(1, "class", "btn btn-primary btn-sm");
                    actions.AddAttribute(2, "style", "margin-left:10px");
                    // A null href is left out of the rendered element, so a row without a download
                    // URL gets a link that goes nowhere.
                    actions.AddAttribute(3, "href", downloadUrl?.ToString());
                    actions.OpenComponent<RadzenIcon>(4);
                    actions.AddAttribute(5, "Icon", "file_download");
                    actions.CloseComponent();
                    actions.CloseElement();
                    actions.OpenElement(6, "button");
                    actions.AddAttribute(7, "type", "button");
                    actions.AddAttribute(8, "class", "btn btn-primary btn-sm");
                    actions.AddAttribute(9, "style", "margin-left:10px");
                    // type="button" keeps this click from submitting any surrounding form. The
                    // lambda captures the row's DriveItem and passes its Name when clicked.
                    actions.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => deleteFile(data.Name)));
                    actions.OpenComponent<RadzenIcon>(11);
                    actions.AddAttribute(12, "Icon", "clear");
                    actions.CloseComponent();
                    actions.CloseElement();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps a header and a body fragment in a collapsible RadzenPanel whose content sits
        /// inside a RadzenCard. The region keeps the inner numbers 0 to 6 private, so each call
        /// needs only one sequence from the caller.
        /// </summary>
        private static void RenderPanel(RenderTreeBuilder builder, int sequence, bool collapsed, RenderFragment header, RenderFragment body)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenPanel>(0);
            builder.AddAttribute(1, "AllowCollapse", true);
            // Collapsed is set only when asked for; otherwise the attribute is left out and the
            // panel uses its default state.
            if (collapsed)
            {
                builder.AddAttribute(2, "Collapsed", true);
            }
            builder.AddAttribute(3, "HeaderTemplate", header);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<RadzenCard>(5);
                panel.AddAttribute(6, "ChildContent", body);
                panel.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a header fragment with a leading icon, the title markup, and then a green "done"
        /// icon when completed is true or a red "close" icon when it is false. The two branches use
        /// different sequence ranges (6–9 and 10–13) so the diff sees them as different frames when
        /// completion changes.
        /// </summary>
        private static RenderFragment PanelHeader(string icon, string titleMarkup, bool completed) => builder =>
        {
            builder.OpenElement(0, "h4");
            builder.AddAttribute(1, "class", "m-0 d-flex align-items-center");
            builder.OpenComponent<RadzenIcon>(2);
            builder.AddAttribute(3, "Icon", icon);
            builder.AddAttribute(4, "Class", "mr-1");
            builder.CloseComponent();
            builder.AddMarkupContent(5, titleMarkup);
            if (completed)
            {
                builder.OpenComponent<RadzenIcon>(6);
                builder.AddAttribute(7, "Icon", "done");
                builder.AddAttribute(8, "Class", "mr-1");
                builder.AddAttribute(9, "Style", "color:limegreen");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenIcon>(10);
                builder.AddAttribute(11, "Icon", "close");
                builder.AddAttribute(12, "Class", "mr-1");
                builder.AddAttribute(13, "Style", "color:red");
                builder.CloseComponent();
            }
            builder.CloseElement();
        };

        /// <summary>
        /// Writes one button at sequence to sequence + 4. The click Action is wrapped in an
        /// EventCallback with this as receiver, so the component re-renders after the handler runs.
        /// </summary>
        private void RenderActionButton(RenderTreeBuilder builder, int sequence, string cssClass, Action onClick, string text)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(sequence + 3, "Style", "margin-top:10px");
            builder.AddContent(sequence + 4, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Adds a wave SpinLoader that follows the isLoading field, using sequence to sequence + 2.
        /// It picks up a new isLoading value only when this component renders again.
        /// </summary>
        private void RenderSpinner(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenComponent<SpinLoader>(sequence);
            builder.AddAttribute(sequence + 1, "IsLoading", isLoading);
            builder.AddAttribute(sequence + 2, "Spinner", SpinnerType.Wave);
            builder.CloseComponent();
        }
    }
}
