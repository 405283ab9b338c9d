/*
 * Shows a modal whose body is a MudBlazor timeline built from the ExemptionHistory array. Show
 * marks the dialog visible, loads the history for ExemptionId from the exemption service, then
 * re-renders, and Close hides it again. ExemptionHistory is the state the two share: Show is the
 * only writer and BuildRenderTree is the only reader. The entries are plain text in alert boxes,
 * and the dialog has no buttons that change the data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Data.FormModels;

namespace EvtaZa.Pages
{
    /// <summary>
    /// Read-only modal that shows an application's history entries as a timeline, one entry per
    /// item in the array, in array order.
    /// </summary>
    public class ViewExemptionHistoryDialog : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning before any frame is written means a hidden dialog adds no markup at all.
            // The loaded history array stays in memory while the dialog is hidden.
            if (!ShowDialog)
            {
                return;
            }

            // The sequence numbers are fixed constants so that Blazor's diff can match frames
            // between renders. Inside one builder they must stay unique and in increasing order,
            // so a new element needs a new number rather than a renumbering of the others.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "id", "ViewExemptionHistoryDialog");
            builder.AddAttribute(3, "tabindex", "-1");
            builder.AddAttribute(4, "role", "dialog");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-dialog modal-xl");
            builder.AddAttribute(7, "role", "document");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-content");

            // Header with title and close button
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-header");
            builder.OpenElement(12, "h5");
            builder.AddAttribute(13, "class", "modal-title m-0 d-flex align-items-center");
            builder.AddAttribute(14, "id", "titleLabel");
            builder.OpenComponent<Radzen.Blazor.RadzenIcon>(15);
            builder.AddAttribute(16, "Icon", "view_timeline");
            builder.CloseComponent();
            builder.AddContent(17, " View Exemption History");
            builder.CloseElement();
            builder.AddMarkupContent(18, " ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "close");
            // Clicking sets ShowDialog to false and re-renders, and the early return above then
            // drops the whole modal. ExemptionHistory is not cleared.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(23, "data-dismiss", "modal");
            builder.AddAttribute(24, "aria-label", "Close");
            builder.AddMarkupContent(25, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(26, " ");

            // Body with the history timeline
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-body");
            builder.OpenComponent<MudTimeline>(29);
            builder.AddAttribute(30, "TimelinePosition", TimelinePosition.Right);
            builder.AddAttribute(31, "TimelineAlign", TimelineAlign.End);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(timeline =>
            {
                // Empty until Show's fetch has assigned ExemptionHistory, so a render before it
                // shows an empty timeline.
                foreach (ExemptionHistory ExemptionHistoryItem in ExemptionHistory)
                {
                    // Every iteration reuses sequence numbers 33 to 53. With no key set, Blazor
                    // matches timeline items by position, so after a refetch item 0 is diffed
                    // against the old item 0, and so on.
                    timeline.OpenComponent<MudTimelineItem>(33);
                    timeline.AddAttribute(34, "Color", Color.Info);
                    timeline.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudAlert>(36);
                        item.AddAttribute(37, "Severity", Severity.Info);
                        item.AddAttribute(38, "ChildContent", (RenderFragment)(alert =>
                        {
                            alert.OpenComponent<MudText>(39);
                            alert.AddAttribute(40, "Typo", Typo.button);
                            // The loop variable is captured per iteration (C# 5+ foreach
                            // semantics), so each deferred fragment shows its own entry.
                            alert.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, ExemptionHistoryItem.EH_Title)));
                            alert.CloseComponent();
                            alert.AddMarkupContent(43, " ");

                            alert.OpenComponent<MudText>(44);
                            alert.AddAttribute(45, "Typo", Typo.body1);
                            alert.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, ExemptionHistoryItem.EH_Description)));
                            alert.CloseComponent();
                            alert.AddMarkupContent(48, " ");

                            alert.OpenComponent<MudText>(49);
                            alert.AddAttribute(50, "Typo", Typo.body2);
                            alert.AddAttribute(51, "Class", "mud-text-secondary");
                            // The date is passed as an object, so it renders with the server's
                            // default DateTime formatting and culture.
                            alert.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, ExemptionHistoryItem.EH_CreateDate)));
                            alert.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    timeline.CloseComponent();
                }
            }));
            builder.CloseComponent();
            // This closes modal-body. The three closes after it shut modal-content, modal-dialog
            // and the outer div, in the reverse of the order they were opened.
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter]
        public bool ShowDialog { get; set; }

        /// <summary>
        /// Read only when Show runs. If it changes while the dialog is open, nothing is refetched
        /// until Show is called again.
        /// </summary>
        [Parameter]
        public int ExemptionId { get; set; }

        private AddNoteFormModel addNoteFormModel = new AddNoteFormModel();
        
        /// <summary>
        /// async void: ShowDialog is set before the fetch, and a failure in GetExemptionHistory is
        /// shown as a notification. The first StateHasChanged runs only after the fetch returns,
        /// so the timeline renders with loaded data.
        /// </summary>
        public async void Show()
        {           
            ShowDialog = true;            
            // The fetch runs again on every Show, so the timeline reflects the current ExemptionId
            // each time the dialog opens.
            try
            {
                // If GetExemptionHistory throws, this assignment never happens and
                // ExemptionHistory keeps its old value: the entries from the last successful Show,
                // or the initial empty array. The result must not be null, because the render loop
                // enumerates it with foreach.
                ExemptionHistory = await excemptionService.GetExemptionHistory(ExemptionId);
            }
            catch (System.Exception ex)
            {
                notificationService.Notify(new Radzen.NotificationMessage { Severity = Radzen.NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
            // This runs after both success and failure. After a failure the dialog is still shown,
            // with the last successfully loaded entries, or none, next to the error notification.
            StateHasChanged();
        }      
        
        public void Close()
        {
            // This only hides the dialog. The next Show refetches anyway, so stale entries are
            // replaced whenever that fetch succeeds.
            ShowDialog = false;
            StateHasChanged();
        }

        [Inject]
        private Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; }

        [Inject]
        private Microsoft.AspNetCore.Identity.UserManager<Microsoft.AspNetCore.Identity.IdentityUser> UserManager { get; set; }

        [Inject]
        private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private EvtaZa.Services.ExemptionService excemptionService { get; set; }

        [Inject]
        private Radzen.NotificationService notificationService { get; set; }

        private Microsoft.AspNetCore.Identity.IdentityUser user = new Microsoft.AspNetCore.Identity.IdentityUser();

        private ExemptionNote[] ExemptionNotes;

        private Radzen.Blazor.RadzenGrid<EvtaZa.Data.GeneratedModels.ExemptionNote> ExemptionNoteGrid;
    
        /// <summary>
        /// This starts as a zero-length array rather than null, because a foreach over null throws
        /// and the timeline loop would break on any render before the first fetch. With two history
        /// entries the timeline shows two items, each holding a title, a description and a date.
        /// </summary>
        private ExemptionHistory[] ExemptionHistory = new ExemptionHistory[0];
    }
}
