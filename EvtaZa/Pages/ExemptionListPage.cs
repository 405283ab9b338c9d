using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Radzen;
using Radzen.Blazor;

namespace EvtaZa.Pages
{
    /// <summary>
    /// What the user's and the admin's lists of applications share: the grid parts, the status
    /// names, and the Notes and History dialogs (whose notes dialog reloads the lists).
    /// </summary>
    public abstract class ExemptionListPage : ComponentBase
    {
        /// <summary>
        /// These three services are injected per page, so both list pages share them through this
        /// base.
        /// </summary>
        [Inject] protected NavigationManager NavigationManager { get; set; }
        [Inject] protected NotificationService notificationService { get; set; }
        [Inject] protected ExemptionService exemptionService { get; set; }

        /// <summary>
        /// Placeholder until the first render, when the reference capture replaces it with the
        /// rendered dialog. Show calls before then reach this unrendered instance.
        /// </summary>
        private ViewNotesDialog viewNotesDialog = new ViewNotesDialog();
        private ViewExemptionHistoryDialog viewExemptionHistoryDialog = new ViewExemptionHistoryDialog();
        /// <summary>
        /// Cache keyed by status id; it fills across reloads and is never cleared.
        /// </summary>
        private Dictionary<int, string> StatusNames = new Dictionary<int, string>();

        /// <summary>The style of the row buttons.</summary>
        protected abstract string RowButtonStyle { get; }
        /// <summary>
        /// Also wired as the notes dialog's reload callback, so it runs again after the first load.
        /// </summary>
        protected abstract Task LoadData();

        /// <summary>
        /// Takes one sequence slot; the region lets the dialogs number from 0 without clashing with
        /// the caller's own numbers.
        /// </summary>
        protected void RenderNotesAndHistoryDialogs(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ViewNotesDialog>(0);
            // The page is the receiver, so it re-renders once the reload task finishes.
            builder.AddAttribute(1, "ReloadExemptionGrid", EventCallback.Factory.Create(this, LoadData));
            builder.AddComponentReferenceCapture(2, value => viewNotesDialog = (ViewNotesDialog)value);
            builder.CloseComponent();

            builder.OpenComponent<ViewExemptionHistoryDialog>(3);
            builder.AddComponentReferenceCapture(4, value => viewExemptionHistoryDialog = (ViewExemptionHistoryDialog)value);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The region gives each column its own numbering, so the same numbers can be reused per
        /// call.
        /// </summary>
        protected static void AddColumn(RenderTreeBuilder builder, int sequence, string property, string title, string format = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<ExemptionApplicant>>(0);
            builder.AddAttribute(1, "Property", property);
            builder.AddAttribute(2, "Title", title);
            // FormatString is added only when given; otherwise the column's own default applies.
            if (format != null)
            {
                builder.AddAttribute(3, "FormatString", format);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected void AddRowButton(RenderTreeBuilder builder, int sequence, string text, string icon, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Icon", icon);
            builder.AddAttribute(3, "Size", ButtonSize.Small);
            builder.AddAttribute(4, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(5, "Style", RowButtonStyle);
            // The page is the receiver, so it re-renders after the click handler returns.
            builder.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>Looks up the names of the statuses that the applications hold and are not known yet.</summary>
        protected async Task LoadStatusNames(IEnumerable<ExemptionApplicant> exemptions)
        {
            foreach (var exemption in exemptions)
            {
                // Skips applications with no status and ids already cached. A name that comes back
                // null is cached as null and not fetched again.
                if (exemption.ExemptionStatusId.HasValue && !StatusNames.ContainsKey(exemption.ExemptionStatusId.Value))
                {
                    StatusNames[exemption.ExemptionStatusId.Value] = (await exemptionService.GetExemptionStatus(exemption.ExemptionStatusId.Value))?.Name;
                }
            }
        }

        /// <summary>
        /// Null when there is no status or the id is not cached yet; the cell then shows nothing.
        /// </summary>
        protected string StatusName(ExemptionApplicant exemption) =>
            exemption.ExemptionStatusId.HasValue ? StatusNames.GetValueOrDefault(exemption.ExemptionStatusId.Value) : null;

        protected void Notify(Exception ex)
        {
            // The error shows for 5000 ms, i.e. 5 seconds.
            notificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
        }

        protected void ShowNotes(ExemptionApplicant exemption)
        {
            // The id is set before Show so the dialog opens on this application.
            viewNotesDialog.ExemptionId = exemption.ExemptionId;
            viewNotesDialog.Show();
        }

        protected void ShowHistory(ExemptionApplicant exemption)
        {
            viewExemptionHistoryDialog.ExemptionId = exemption.ExemptionId;
            viewExemptionHistoryDialog.Show();
        }
    }
}
