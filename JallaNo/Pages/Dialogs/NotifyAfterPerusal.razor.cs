/*
 * Dialog for one dispute award that records a perusal outcome and e-mails the award's case
 * management officer. The owner sets disputeAward and calls Show; the dialog offers Approved or
 * Rejected, plus a reason box for Rejected only. Notify saves the reason when the award is
 * rejected and builds the subject and an HTML body. It then looks up the officer by the award's
 * CMO e-mail for a display name and sends the mail, with the perused file attached when there is
 * one. Last, it marks the award as notified and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JallaNo.Data.CustomModels;
using JallaNo.Data.GeneratedModels;
using JallaNo.Data.Services;
using Radzen.Blazor;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>
    /// Modal dialog that records the perusal outcome of an award (with a reason when rejected) and
    /// e-mails it to the award's case management officer, attaching the perused award if there is one.
    /// </summary>
    public class NotifyAfterPerusal : ComponentBase
    {
        /// <summary>
        /// Id of the Rejected outcome, used both in the outcome list and in every rejected check.
        /// </summary>
        private const int Rejected = 2;

        /// <summary>
        /// Must be set before Show: rendering reads its case number, and the reason box writes into
        /// it directly.
        /// </summary>
        public DisputeAward disputeAward { get; set; }
        [Inject]
        MessageService _messageService { get; set; }
        [Inject]
        DisputeAwardService _disputeAwardService { get; set; }

        private bool ShowDialog;
        /// <summary>
        /// Null means no choice yet; Show resets it to null on each opening.
        /// </summary>
        private int? OutcomeId;
        private List<PerusalOutcomeModel> Outcomes = new List<PerusalOutcomeModel>
        {
            new PerusalOutcomeModel { Id = 1, PerusalOutcome = "Approved" },
            new PerusalOutcomeModel { Id = Rejected, PerusalOutcome = "Rejected" }
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ShowDialog)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog modal-l");
            builder.AddAttribute(6, "role", "document");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");

            // header
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header");
            builder.OpenElement(11, "h5");
            builder.AddAttribute(12, "class", "modal-title m-0 d-flex align-items-center");
            builder.OpenComponent<RadzenIcon>(13);
            builder.AddAttribute(14, "Icon", "mail");
            builder.CloseComponent();
            builder.AddContent(15, " Perusal Outcome - ");
            builder.AddContent(16, disputeAward.DispACmscaseNum);
            builder.CloseElement();
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "close");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(21, "aria-label", "Close");
            builder.AddMarkupContent(22, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();

            // body
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "modal-body");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "form-group");
            builder.AddMarkupContent(27, "<label for=\"PerusalOutcome\">Perusal outcome: </label>");
            builder.OpenComponent<RadzenDropDown<int?>>(28);
            builder.AddAttribute(29, "Class", "w-100");
            builder.AddAttribute(30, "Placeholder", "Select...");
            builder.AddAttribute(31, "Data", Outcomes);
            builder.AddAttribute(32, "TextProperty", "PerusalOutcome");
            builder.AddAttribute(33, "ValueProperty", "Id");
            builder.AddAttribute(34, "Value", OutcomeId);
            builder.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { OutcomeId = value; }));
            builder.AddAttribute(36, "ValueExpression", (Expression<Func<int?>>)(() => OutcomeId));
            builder.CloseComponent();
            builder.CloseElement();

            // Evaluated on each render, so choosing Rejected adds the reason box and switching
            // back removes it; whatever was typed stays on the award.
            if (OutcomeId == Rejected)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "form-group");
                builder.AddMarkupContent(39, "<label for=\"RejectedReason\">Reason for rejection: </label>");
                builder.OpenElement(40, "textarea");
                builder.AddAttribute(41, "id", "RejectedReason");
                builder.AddAttribute(42, "class", "form-control");
                // Prefilled with the award's stored reason, since Show doesn't clear it.
                builder.AddAttribute(43, "value", disputeAward.RejectedReason);
                // The binder writes on change straight into the shared award object, so the text
                // stays there even if the dialog closes without notifying.
                builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => disputeAward.RejectedReason = value, disputeAward.RejectedReason));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Notify stays disabled until an outcome is chosen.
            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "type", "button");
            builder.AddAttribute(47, "disabled", OutcomeId == null);
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Notify));
            builder.AddAttribute(49, "class", "btn btn-primary");
            builder.AddContent(50, "Notify");
            builder.CloseElement();
            builder.AddMarkupContent(51, "  \r\n");
            builder.OpenElement(52, "a");
            builder.AddAttribute(53, "class", "btn btn-outline-primary");
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(55, "Close");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Show()
        {
            // Clears only the outcome; the award and its reason are left as they are.
            OutcomeId = null;
            ShowDialog = true;
            StateHasChanged();
        }

        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        private async Task Notify()
        {
            bool rejected = OutcomeId == Rejected;
            // Always finds a match here: the button is disabled while OutcomeId is null, and the
            // dropdown offers only ids 1 and 2.
            string outcome = Outcomes.Find(x => x.Id == OutcomeId).PerusalOutcome;
            if (rejected)
            {
                // The reason is saved before anything is sent, so it is stored even if the e-mail
                // then fails.
                await _disputeAwardService.UpdateDisputeAwardRejectedReason(disputeAward);
            }

            // The mail body is HTML, so the stored texts are encoded before they go in.
            string caseNumber = disputeAward.DispACmscaseNum;
            // For case ABC-1, rejected, the subject reads "Dispute award ABC-1: perusal outcome
            // Rejected".
            string subject = $"Dispute award {caseNumber}: perusal outcome {outcome}";
            string body = $"The perusal of dispute award {WebUtility.HtmlEncode(caseNumber)} is complete. Outcome: {outcome}.";
            if (rejected)
            {
                // For example, a reason of "<missing>" goes into the body as "&lt;missing&gt;".
                body += $"<br/>Reason: {WebUtility.HtmlEncode(disputeAward.RejectedReason)}";
            }
            // Used only for the recipient's display name; if no officer is stored under that
            // e-mail, null is passed as the name.
            var cmo = await _disputeAwardService.GetCaseManagementOfficerFromEmail(disputeAward.DispACmoemail);

            if (disputeAward.DispAPerusedAwardFile != null)
            {
                // The perused file is sent base64-encoded and named after the case number, for
                // example ABC-1.pdf.
                await _messageService.SendEmailWithAttachment(disputeAward.DispACmoemail, subject, cmo?.CMO, body,
                    Convert.ToBase64String(disputeAward.DispAPerusedAwardFile), $"{caseNumber}.pdf");
            }
            else
            {
                await _messageService.SendEmail(disputeAward.DispACmoemail, subject, cmo?.CMO, body);
            }

            // Reached only once sending has returned without throwing; if sending throws, the flag
            // stays unchanged and the dialog remains open.
            await _disputeAwardService.UpdateDisputeAwardCMONotified(disputeAward);
            Close();
        }
    }
}
