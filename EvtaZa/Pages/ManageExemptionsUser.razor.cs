/*
 * Lists the signed-in user's exemption applications in a sortable, paged grid, shown only to users
 * in the User role. Each row has its status, unread note count and edit, notes, history and delete
 * buttons. On initialisation the Identity user is looked up from the authentication state, then
 * LoadData fills the applications, their status names and a map of unread note counts that the
 * grid's template cells read. Deleting reloads everything and re-renders; editing navigates to the
 * application form. The column, row-button, status and dialog helpers are inherited from
 * ExemptionListPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Radzen;
using Radzen.Blazor;

namespace EvtaZa.Pages
{
    /// <summary>The signed-in user's own applications, with their notes and history.</summary>
    [Route("/ManageExemptionsUser")]
    public class ManageExemptionsUser : ExemptionListPage
    {
        [Inject] private UserManager<IdentityUser> UserManager { get; set; }
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        /// <summary>
        /// Starts as an empty user so the field holds an object until OnInitializedAsync replaces
        /// it with the looked-up one.
        /// </summary>
        private IdentityUser user = new IdentityUser();
        /// <summary>
        /// Empty until LoadData finishes, so the grid's first render, which comes before the
        /// awaited loads complete, has an array to bind.
        /// </summary>
        private ExemptionApplicant[] UserExemptions = new ExemptionApplicant[0];
        /// <summary>
        /// Maps ExemptionId to that application's unread note count; the grid reads it with
        /// GetValueOrDefault, so an id not yet counted shows 0.
        /// </summary>
        private Dictionary<int, int> UnreadNotes = new Dictionary<int, int>();

        protected override string RowButtonStyle => "margin-left:5px";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>My Exemption Applications</h2>\r\n\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            builder.AddAttribute(2, "Roles", "User");
            // AuthorizeView renders this fragment only for users in the User role; no
            // NotAuthorized fragment is given, so anyone else sees just the heading. The
            // authentication state argument is ignored.
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorizedContent));
            builder.CloseComponent();
        }

        private void RenderAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Text", "New Exemption Application");
            builder.AddAttribute(2, "Icon", "add_circle_outline");
            builder.AddAttribute(3, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/ExemptionForm", false)));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGrid<ExemptionApplicant>>(5);
            builder.AddAttribute(6, "AllowSorting", true);
            builder.AddAttribute(7, "AllowPaging", true);
            builder.AddAttribute(8, "PageSize", 10);
            builder.AddAttribute(9, "Style", "margin-top:20px");
            builder.AddAttribute(10, "Data", UserExemptions);
            builder.AddAttribute(11, "Columns", (RenderFragment)(columns =>
            {
                AddColumn(columns, 0, "NameOfApplicant", "Name of Applicant");
                AddColumn(columns, 1, "DateOfCreation", "Date Created", "{0:yyyy-MM-dd}");
                AddColumn(columns, 2, "ExemptionStartDate", "Start Date", "{0:yyyy-MM-dd}");
                AddColumn(columns, 3, "ExemptionEndDate", "End Date", "{0:yyyy-MM-dd}");
                AddTemplateColumn(columns, 4, "Status", null, (exemption, cell) => cell.AddContent(0, StatusName(exemption)));
                AddTemplateColumn(columns, 5, "Unread Notes", null, (exemption, cell) => cell.AddContent(0, UnreadNotes.GetValueOrDefault(exemption.ExemptionId)));
                AddTemplateColumn(columns, 6, "Actions", "360px", (exemption, cell) =>
                {
                    AddRowButton(cell, 0, "Edit", "edit", () => EditExemption(exemption));
                    AddRowButton(cell, 1, "Notes", "notes", () => ShowNotes(exemption));
                    AddRowButton(cell, 2, "History", "history", () => ShowHistory(exemption));
                    AddRowButton(cell, 3, "Delete", "delete", () => DeleteExemption(exemption));
                });
            }));
            builder.CloseComponent();

            RenderNotesAndHistoryDialogs(builder, 12);
        }

        /// <summary>
        /// Adds a grid column whose cells are written by the cell callback instead of a bound
        /// property, with sorting turned off. The region scopes the sequence numbers, so the 0 to 4
        /// inside never clash with a sibling column's and each caller passes a single sequence.
        /// </summary>
        private static void AddTemplateColumn(RenderTreeBuilder builder, int sequence, string title, string width, Action<ExemptionApplicant, RenderTreeBuilder> cell)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<ExemptionApplicant>>(0);
            builder.AddAttribute(1, "Title", title);
            builder.AddAttribute(2, "Sortable", false);
            builder.AddAttribute(3, "Width", width);
            // Adapts the two-argument callback to Radzen's per-row template: item is the row's
            // ExemptionApplicant and cellBuilder writes that cell's content.
            builder.AddAttribute(4, "Template", (RenderFragment<ExemptionApplicant>)(item => cellBuilder => cell(item, cellBuilder)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Any exception from the authentication lookup, the user lookup or loading is caught
            // and passed to Notify, leaving the grid empty. If no user matches the name, user
            // becomes null and LoadData's user.Id throws, which also lands here.
            try
            {
                var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
                user = await UserManager.FindByNameAsync(authState.User.Identity.Name);
                await LoadData();
            }
            catch (Exception ex)
            {
                Notify(ex);
            }
        }

        /// <summary>Reloads the user's applications, their status names and unread note counts.</summary>
        protected override async Task LoadData()
        {
            UserExemptions = await exemptionService.GetUserExemptions(user.Id);
            await LoadStatusNames(UserExemptions);
            foreach (var exemption in UserExemptions)
            {
                // One unread-notes query per application, counting the array it returns: a user
                // with 4 applications causes 4 calls after the list query. Each reload overwrites
                // the existing keys.
                UnreadNotes[exemption.ExemptionId] = (await exemptionService.GetUnReadExemptionNotes(exemption.ExemptionId)).Length;
            }
        }

        private void EditExemption(ExemptionApplicant exemption)
        {
            // The affidavit id falls back to 0 when unset, so application 12 without an affidavit
            // goes to ExemptionForm/12/0/0/0. The path is relative and is resolved against the
            // app's base URI.
            NavigationManager.NavigateTo($"ExemptionForm/{exemption.ExemptionId}/{exemption.ExemptionAffidavitID ?? 0}/0/0", false);
        }

        /// <summary>
        /// Nothing awaits this async void method, so failures have to be caught inside it; they go
        /// to Notify.
        /// </summary>
        private async void DeleteExemption(ExemptionApplicant exemption)
        {
            try
            {
                await exemptionService.DeleteExemption(exemption.ExemptionId);
                await LoadData();
                // Needed because the event's own re-render happens when the handler first yields,
                // before the delete and reload finish; this call shows the reloaded list.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Notify(ex);
            }
        }
    }
}
