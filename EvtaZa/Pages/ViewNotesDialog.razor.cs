/*
 * Shows the notes of one exemption in a modal dialog with a Radzen grid that can be sorted,
 * filtered and paged, and draws nothing while ShowDialog is false. The parent sets ExemptionId and
 * calls Show, which fetches the notes into ExemptionNotes and re-renders, and Close hides the
 * dialog again. Row buttons delete a note (Admin role) or mark an unread note as read (Admin or
 * User role). Each action calls the exemption service, fetches the notes again for the same
 * ExemptionId and re-renders. Exceptions from these calls become error toasts through
 * ShowNotification instead of propagating.
 */
using EvtaZa.Data.FormModels;
using EvtaZa.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaZa.Data.GeneratedModels;

namespace EvtaZa.Pages
{
    public class ViewNotesDialog : ComponentBase
    {
        /// <summary>
        /// Read on every render to decide whether anything is drawn. Show and Close also set it,
        /// but because it is a parameter, a parent that binds it sets it again each time the parent
        /// re-renders.
        /// </summary>
        [Parameter]
        public bool ShowDialog { get; set; }

        /// <summary>
        /// Every fetch of notes uses this id. Notes are loaded only in Show and after a row action,
        /// so changing this value alone does not reload the grid.
        /// </summary>
        [Parameter]
        public int ExemptionId { get; set; }

        /// <summary>
        /// Invoked only after a note is marked as read, not after a deletion.
        /// </summary>
        [Parameter]

        public EventCallback ReloadExemptionGrid { get; set; }

        [Inject]
        private NotificationService notificationService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private UserManager<IdentityUser> UserManager { get; set; }

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private ExemptionService excemptionService { get; set; }

        private AddNoteFormModel addNoteFormModel = new AddNoteFormModel();

        /// <summary>
        /// Stays null until the first successful fetch, so the grid is given null data before that.
        /// </summary>
        private ExemptionNote[] ExemptionNotes;
        private RadzenGrid<ExemptionNote> ExemptionNoteGrid;


        private IdentityUser user = new IdentityUser();

        /// <summary>
        /// Keyed by DateTime.Now and written through the indexer, so two notifications with the
        /// same timestamp overwrite one entry instead of throwing.
        /// </summary>
        private Dictionary<DateTime, string> events = new Dictionary<DateTime, string>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While hidden, the component emits an empty tree, so Blazor removes the grid and
            // builds a new one the next time the dialog is shown.
            if (!ShowDialog)
            {
                return;
            }

            // The sequence numbers are fixed literals that Blazor uses to diff renders. An edit
            // must give each new call site its own unused number. The "d-block" class makes the
            // modal visible without any Bootstrap script.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "id", "ViewNotesDialog");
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
            builder.AddContent(17, " View Notes");
            builder.CloseElement();

            builder.AddMarkupContent(18, "\r\n                    ");

            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "close");
            // Hides the dialog through Close. The data-dismiss attribute only has an effect if
            // Bootstrap's script is present.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(23, "data-dismiss", "modal");
            builder.AddAttribute(24, "aria-label", "Close");
            builder.AddMarkupContent(25, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(26, "\r\n                ");

            // Body with the notes grid
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-body");

            builder.OpenComponent<RadzenGrid<ExemptionNote>>(29);
            builder.AddAttribute(30, "AllowSorting", true);
            builder.AddAttribute(31, "AllowFiltering", true);
            builder.AddAttribute(32, "AllowPaging", true);
            builder.AddAttribute(33, "PageSize", 5);
            // Every refetch assigns a new array to ExemptionNotes, and the next render passes that
            // array here, so the grid shows the new rows.
            builder.AddAttribute(34, "Data", ExemptionNotes);
            builder.AddAttribute(35, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenGridColumn<ExemptionNote>>(36);
                columns.AddAttribute(37, "Property", "ExemptionNoteTitle");
                columns.AddAttribute(38, "Title", "Note Title");
                columns.AddAttribute(39, "Type", "String");
                columns.CloseComponent();

                columns.AddMarkupContent(40, "\r\n                            ");

                columns.OpenComponent<RadzenGridColumn<ExemptionNote>>(41);
                columns.AddAttribute(42, "Property", "ExemptionNoteDescription");
                columns.AddAttribute(43, "Title", "Note Description");
                columns.AddAttribute(44, "Type", "String");
                columns.CloseComponent();

                columns.AddMarkupContent(45, "\r\n                            ");

                columns.OpenComponent<RadzenGridColumn<ExemptionNote>>(46);
                columns.AddAttribute(47, "Property", "CreateDate");
                columns.AddAttribute(48, "Title", "Create Date");
                columns.AddAttribute(49, "Type", "String");
                columns.CloseComponent();

                columns.AddMarkupContent(50, "\r\n                            ");

                // AuthorizeView treats Roles as a comma-separated list and matches any one of
                // them. A user in the Admin role therefore gets this Actions column and also the
                // one below, while a user who is only in User gets just the Mark as Read column.
                columns.OpenComponent<AuthorizeView>(51);
                columns.AddAttribute(52, "Roles", "Admin");
                columns.AddAttribute(53, "ChildContent", (RenderFragment<AuthenticationState>)(context => adminContent =>
                {
                    adminContent.OpenComponent<RadzenGridColumn<ExemptionNote>>(54);
                    adminContent.AddAttribute(55, "Title", "Actions");
                    adminContent.AddAttribute(56, "Sortable", false);
                    adminContent.AddAttribute(57, "Template", (RenderFragment<ExemptionNote>)(data => cell =>
                    {
                        cell.OpenElement(58, "button");
                        cell.AddAttribute(59, "class", "btn btn-primary");
                        // The lambda captures the row being rendered, so each button deletes its
                        // own note's ExemptionNoteID.
                        cell.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteExemptionNote(data.ExemptionNoteID)));
                        cell.AddAttribute(61, "href", "");
                        cell.AddContent(62, "Delete Note");
                        cell.CloseElement();
                    }));
                    adminContent.CloseComponent();
                }));
                columns.CloseComponent();

                columns.AddMarkupContent(63, "\r\n                            ");

                columns.OpenComponent<AuthorizeView>(64);
                columns.AddAttribute(65, "Roles", "Admin, User");
                columns.AddAttribute(66, "ChildContent", (RenderFragment<AuthenticationState>)(context => userContent =>
                {
                    userContent.OpenComponent<RadzenGridColumn<ExemptionNote>>(67);
                    userContent.AddAttribute(68, "Title", "Actions");
                    userContent.AddAttribute(69, "Sortable", false);
                    userContent.AddAttribute(70, "Template", (RenderFragment<ExemptionNote>)(data => cell =>
                    {
                        // Notes that are already read leave the cell empty, so for them this
                        // column shows no button.
                        if (!data.IsRead)
                        {
                            cell.OpenElement(71, "button");
                            cell.AddAttribute(72, "class", "btn btn-primary");
                            cell.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkExemptionNoteAsRead(data.ExemptionNoteID)));
                            cell.AddAttribute(74, "href", "");
                            cell.AddContent(75, "Mark as Read");
                            cell.CloseElement();
                        }
                    }));
                    userContent.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            // Keeps a reference to the grid instance Blazor creates. The reference is replaced
            // whenever the grid is rebuilt after the dialog is hidden and shown again.
            builder.AddComponentReferenceCapture(76, value => ExemptionNoteGrid = (RadzenGrid<ExemptionNote>)value);
            builder.CloseComponent();

            // These four calls close, in order, the modal-body, modal-content, modal-dialog and
            // outer modal divs. The header div was already closed earlier.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// ShowDialog is set before the await, but the explicit re-render comes only after the
        /// notes for the current ExemptionId have arrived, or their failure is shown. The parent
        /// must set ExemptionId before calling this.
        /// </summary>
        public async void Show()
        {
            ShowDialog = true;
            try
            {
                // If this fetch throws, ExemptionNotes keeps its old value. ShowNotification still
                // re-renders, so the dialog opens showing the previous notes, or null data on the
                // first show.
                ExemptionNotes = await excemptionService.GetExemptionNotes(ExemptionId);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>
        /// Keeps ExemptionNotes. Show does not re-render until the new fetch finishes, so stale
        /// rows never appear when the dialog is reopened.
        /// </summary>
        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        /// <summary>
        /// This is async void, and every awaited call sits inside the try, so failures are turned
        /// into toasts instead of escaping unobserved. Rather than removing the row locally, it
        /// fetches the list again from the service.
        /// </summary>
        private async void DeleteExemptionNote(int ExcemptionNoteId)
        {
            try
            {
                await excemptionService.DeleteExemptionNote(ExcemptionNoteId);

                ExemptionNotes = await excemptionService.GetExemptionNotes(ExemptionId);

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
        /// The order is: mark the note, let the parent reload its grid, then fetch the notes again.
        /// If the parent callback throws, the note is already marked as read, but the refetch is
        /// skipped and an error toast is shown.
        /// </summary>
        private async void MarkExemptionNoteAsRead(int ExemptionNoteId)
        {
            try
            {
                await excemptionService.MarkExemptionNoteAsRead(ExemptionNoteId);

                await ReloadExemptionGrid.InvokeAsync();

                ExemptionNotes = await excemptionService.GetExemptionNotes(ExemptionId);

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
        /// Sends the toast, records it in events, and then re-renders through InvokeAsync, so
        /// StateHasChanged runs on the renderer's dispatcher even when called after an await.
        /// </summary>
        private async Task ShowNotification(NotificationMessage message)
        {
            notificationService.Notify(message);
            events[DateTime.Now] = $"{message.Severity} notification";
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }


    }
}
