/*
 * Renders a modal dialog by hand in BuildRenderTree that lists scheduled meetings in a sortable,
 * filterable, paged Radzen grid, followed by an agenda custom element. Show turns the dialog on,
 * loads the meetings through msTeamsService using the graphService parameter, and shows a
 * notification if that load fails. It then re-renders. Close hides the dialog again. The
 * graphService parameter must be set before Show is called.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.Graph;
using EvtaZa.Services;
using Radzen.Blazor;
using System.Collections.Generic;

namespace EvtaZa.Pages
{
    public class ViewMeetingsDialog : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private UserManager<IdentityUser> UserManager { get; set; }
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject]
        private MSTeamsService msTeamsService { get; set; }
        [Inject]
        ExemptionService excemptionService { get; set; }
        [Inject]
        private Radzen.NotificationService notificationService { get; set; }
        /// <summary>
        /// When false, BuildRenderTree emits nothing. Show and Close also set it, but a parent
        /// re-render that passes this parameter overwrites their value.
        /// </summary>
        [Parameter]
        public bool ShowDialog { get; set; } = false;
        /// <summary>
        /// Passed unchanged to GetScheduledMeetings in Show.
        /// </summary>
        [Parameter]
        public GraphServiceClient graphService { get; set; }
        /// <summary>
        /// Stays null until a load in Show succeeds, so the grid is first bound to null data. A
        /// failed load keeps the previous array.
        /// </summary>
        private Event[] Meetings { get; set; }
        /// <summary>
        /// Assigned by the reference capture inside BuildRenderTree once the grid component exists.
        /// </summary>
        RadzenGrid<Event> MeetingsGrid;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning early leaves the render tree empty, so closing removes the whole modal
            // from the DOM rather than hiding it with CSS.
            if (!ShowDialog)
            {
                return;
            }

            // The sequence numbers are fixed literals that rise in source order, which lets the
            // diffing algorithm match frames between renders.
            builder.OpenElement(0, "div");
            // The show and d-block classes make the modal visible through CSS alone, with no
            // script toggling it.
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "id", "ViewMeetingsDialog");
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
            builder.OpenComponent<RadzenIcon>(15);
            builder.AddAttribute(16, "Icon", "notes");
            builder.CloseComponent();
            builder.AddContent(17, " View Meetings");
            builder.CloseElement();

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "close");
            // The callback is created with this component as receiver, so clicking it runs Close
            // and then re-renders this component.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(22, "data-dismiss", "modal");
            builder.AddAttribute(23, "aria-label", "Close");
            builder.AddMarkupContent(24, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();

            builder.CloseElement();

            // Body with the meetings grid
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "modal-body");

            builder.OpenComponent<RadzenGrid<Event>>(27);
            builder.AddAttribute(28, "AllowSorting", true);
            builder.AddAttribute(29, "AllowFiltering", true);
            builder.AddAttribute(30, "AllowPaging", true);
            builder.AddAttribute(31, "PageSize", 5);
            // Meetings may be null here until the first successful load.
            builder.AddAttribute(32, "Data", Meetings);
            // The columns fragment runs with its own builder, and its sequence numbers continue
            // from the outer ones.
            builder.AddAttribute(33, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenGridColumn<Event>>(34);
                columns.AddAttribute(35, "Property", "Subject");
                columns.AddAttribute(36, "Title", "Meeting Title");
                columns.AddAttribute(37, "Type", "String");
                columns.CloseComponent();

                columns.OpenComponent<RadzenGridColumn<Event>>(38);
                columns.AddAttribute(39, "Property", "CreatedDateTime");
                columns.AddAttribute(40, "Title", "CreationDate");
                columns.AddAttribute(41, "Type", "String");
                columns.CloseComponent();

                columns.OpenComponent<RadzenGridColumn<Event>>(42);
                // Property names a nested path, so the grid reads Start, then DateTime, on each
                // event.
                columns.AddAttribute(43, "Property", "Start.DateTime");
                columns.AddAttribute(44, "Title", "Meeting Date");
                columns.AddAttribute(45, "Type", "String");
                columns.CloseComponent();

                columns.OpenComponent<RadzenGridColumn<Event>>(46);
                columns.AddAttribute(47, "Title", "Actions");
                columns.AddAttribute(48, "Sortable", false);
                // For each row, data is that row's Event, and the cell renders a button-styled
                // link that opens its WebLink in a new tab.
                columns.AddAttribute(49, "Template", (RenderFragment<Event>)(data => cell =>
                {
                    cell.OpenElement(50, "a");
                    cell.AddAttribute(51, "class", "btn btn-primary btn-sm");
                    cell.AddAttribute(52, "target", "_blank");
                    cell.AddAttribute(53, "href", data.WebLink);
                    cell.AddAttribute(54, "style", "margin-left:10px");
                    cell.OpenComponent<RadzenIcon>(55);
                    cell.AddAttribute(56, "Icon", "visibility");
                    cell.CloseComponent();
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            // The reference capture must come after the grid's attributes and before
            // CloseComponent.
            builder.AddComponentReferenceCapture(57, value => MeetingsGrid = (RadzenGrid<Event>)value);
            builder.CloseComponent();

            // Added as raw markup, so Blazor does not interpret this element or its attributes.
            builder.AddMarkupContent(58, "<mgt-agenda preferred-timezone=\"South Africa Standard Time\" group-by-day></mgt-agenda>");

            // Closes modal-body, modal-content, modal-dialog and then the outer modal div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Async void so callers can fire it without awaiting; the dialog opens before the meetings
        /// arrive, and an exception from the service call is shown as a notification.
        /// </summary>
        public async void Show()
        {
            // No re-render is requested before the await, so any earlier display of the dialog
            // depends on the caller's own rendering.
            ShowDialog = true;
            try
            {
                Meetings = await msTeamsService.GetScheduledMeetings(graphService);
            }
            catch (System.Exception ex)
            {
                // Duration is in milliseconds, so the message stays for five seconds.
                notificationService.Notify(new Radzen.NotificationMessage { Severity = Radzen.NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }

            // Reached after both success and failure, so the dialog renders either with the new
            // meetings or with the earlier data.
            StateHasChanged();
        }
        public void Close()
        {
            // Clearing the flag makes the next render emit nothing.
            ShowDialog = false;
            StateHasChanged();
        }
    }
}
