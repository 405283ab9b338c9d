/*
 * Lists the dispute awards for users in the Admin role, one tab per status, each tab holding a
 * sortable grid paged five rows at a time. On first load it awaits GetAllSentSigniflowItems and
 * only then LoadData, which fills AwardLists with pairs of a title and an award list. Both dialogs
 * receive LoadData as their RefreshData callback, so anything they report back reloads every tab.
 * A row's Send for Signing button builds a Graph client, lists that award's case folder into
 * docList, stores the award and requests a render before showing the signing dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using JallaNo.Data.FormModels;
using JallaNo.Data.GeneratedModels;
using JallaNo.Data.Services;
using JallaNo.Pages.Dialogs;
using JallaNo.Services;
using Radzen;
using Radzen.Blazor;

namespace JallaNo.Pages
{
    /// <summary>The dispute awards in one tab per status list, loaded after the signing service has been polled.</summary>
    [Route("/DisputeAwardManagement")]
    public class DisputeAwardManagement : ComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private DisputeAwardService _disputeAwardService { get; set; }
        [Inject] private MSTeamsService msTeamsService { get; set; }

        /// <summary>
        /// These are placeholder instances until the first render. The reference captures in
        /// RenderAuthorizedContent then replace both fields with the dialogs in the render tree, so
        /// Show reaches those dialogs.
        /// </summary>
        private AddNewDisputeAward addNewDisputeAward = new AddNewDisputeAward();
        private SelectDocumentForSigning selectDocumentForSigning = new SelectDocumentForSigning();

        /// <summary>
        /// Tab order follows the order of this list. The list starts empty, so no tabs appear until
        /// LoadData has replaced it.
        /// </summary>
        private List<(string Title, List<DisputeAward> Awards)> AwardLists = new();
        /// <summary>
        /// SelectedAward, GraphService and docList are handed to the signing dialog as parameters.
        /// They stay null, null and empty until the first Send for Signing click.
        /// </summary>
        private DisputeAward SelectedAward;
        private GraphServiceClient GraphService;
        private List<SelectDocumentForSigningFormModel> docList = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>Dispute Award Management</h2>\r\n\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            builder.AddAttribute(2, "Roles", "Admin");
            // The context is not used. Users outside the Admin role see only the heading, because
            // no NotAuthorized content is given.
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorizedContent));
            builder.CloseComponent();
        }

        private void RenderAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Text", "Add New Dispute Award");
            builder.AddAttribute(2, "Icon", "add_circle_outline");
            // The lambda reads the field when the button is clicked, so it reaches the captured
            // dialog rather than the placeholder created with the page.
            builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => addNewDisputeAward.Show()));
            builder.AddAttribute(4, "ButtonStyle", ButtonStyle.Secondary);
            builder.CloseComponent();

            builder.OpenComponent<RadzenCard>(5);
            builder.AddAttribute(6, "Style", "margin-top:25px");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenTabs>(0);
                // Client mode builds the content of every tab on each render and switches between
                // tabs in the browser.
                card.AddAttribute(1, "RenderMode", TabRenderMode.Client);
                card.AddAttribute(2, "Tabs", (RenderFragment)(tabs =>
                {
                    // The tabs render each item's content before the item takes its new parameters,
                    // so the content reads the current list when it runs.
                    for (var i = 0; i < AwardLists.Count; i++)
                    {
                        // The fragment runs after the loop has ended, so it needs this per-pass
                        // copy. With seven lists, i would read 7 by then and index past the end.
                        var index = i;
                        tabs.OpenComponent<RadzenTabsItem>(0);
                        tabs.AddAttribute(1, "Text", AwardLists[index].Title);
                        tabs.AddAttribute(2, "ChildContent", (RenderFragment)(grid => RenderGrid(grid, AwardLists[index].Awards)));
                        tabs.CloseComponent();
                    }
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AddNewDisputeAward>(8);
            // LoadData takes no argument, so the bool that the dialog passes is dropped. Any
            // invocation reloads all seven lists, and the page re-renders afterwards.
            builder.AddAttribute(9, "RefreshData", EventCallback.Factory.Create<bool>(this, LoadData));
            builder.AddComponentReferenceCapture(10, value => addNewDisputeAward = (AddNewDisputeAward)value);
            builder.CloseComponent();

            builder.OpenComponent<SelectDocumentForSigning>(11);
            builder.AddAttribute(12, "disputeAward", SelectedAward);
            builder.AddAttribute(13, "GraphService", GraphService);
            builder.AddAttribute(14, "docList", docList);
            builder.AddAttribute(15, "RefreshData", EventCallback.Factory.Create<bool>(this, LoadData));
            builder.AddComponentReferenceCapture(16, value => selectDocumentForSigning = (SelectDocumentForSigning)value);
            builder.CloseComponent();
        }

        private void RenderGrid(RenderTreeBuilder builder, List<DisputeAward> awards)
        {
            builder.OpenComponent<RadzenDataGrid<DisputeAward>>(0);
            builder.AddAttribute(1, "AllowSorting", true);
            builder.AddAttribute(2, "AllowPaging", true);
            builder.AddAttribute(3, "PageSize", 5);
            builder.AddAttribute(4, "ShowPagingSummary", true);
            builder.AddAttribute(5, "Data", awards);
            // Radzen 3's pager below the rows keeps a stale count after a page change and hides itself.
            builder.AddAttribute(6, "PagerPosition", PagerPosition.Top);
            builder.AddAttribute(7, "Columns", (RenderFragment)(columns =>
            {
                AddColumn(columns, 0, "DispACmscaseNum", "CMS-Case number");
                AddColumn(columns, 1, "DispAApplicantName", "Applicant");
                AddColumn(columns, 2, "DispACommissionerName", "Commissioner");
                AddColumn(columns, 3, "DispACmoemail", "CMO email");
                AddColumn(columns, 4, "SignFlowStatus", "Signing status");
                columns.OpenComponent<RadzenDataGridColumn<DisputeAward>>(5);
                columns.AddAttribute(6, "Sortable", false);
                columns.AddAttribute(7, "Width", "400px");
                // The template is called once per row, so each button closure holds that row's
                // award.
                columns.AddAttribute(8, "Template", (RenderFragment<DisputeAward>)(award => row =>
                {
                    // With forceLoad false, navigation stays inside the running app: an award with
                    // DispAId 12 opens ViewAward/12. Returning the completed task lets the lambda
                    // fit Func<Task>.
                    AddRowButton(row, 0, "View", "visibility", () => { NavigationManager.NavigateTo("ViewAward/" + award.DispAId, false); return Task.CompletedTask; });
                    AddRowButton(row, 1, "Send for Signing", "send", () => ShowSelectDocumentForSigningDialog(award));
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// OpenRegion gives each column its own sequence space. The inner numbers 0 to 2 can
        /// therefore repeat across calls, while callers pass the distinct numbers 0 to 4.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, int sequence, string property, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<DisputeAward>>(0);
            builder.AddAttribute(1, "Property", property);
            builder.AddAttribute(2, "Title", title);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddRowButton(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Icon", icon);
            builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(5, "Style", "margin-left:10px");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // If this throws, LoadData never runs and AwardLists stays empty, so no tabs appear.
            await _disputeAwardService.GetAllSentSigniflowItems();
            await LoadData();
        }

        private async Task LoadData()
        {
            // The seven queries run one after another, in the order listed. The new list is
            // assigned only after every await has finished, so a render during loading still sees
            // the previous lists, and a failing query leaves them untouched.
            AwardLists = new()
            {
                ("Not Assigned", await _disputeAwardService.GetAllUnAssignedDisputeAwards()),
                ("Not Delivered", await _disputeAwardService.GetAllNonDeliveredDisputeAwards()),
                ("SigniFlow Error", await _disputeAwardService.GetAllSigniflowErrDisputeAwards()),
                ("In Process", await _disputeAwardService.GetAllInProcessDisputeAwards()),
                ("To be Distributed to CMO", await _disputeAwardService.GetAllDisputeAwardsDistributedToCMO()),
                ("Archived", await _disputeAwardService.GetAllArchivedDisputeAwards()),
                ("Rejected by signer", await _disputeAwardService.GetAllRejectedSigniflowItems())
            };
        }

        /// <summary>Builds the Graph client as ViewAward does and offers the files of the award's case folder, by position.</summary>
        private async Task ShowSelectDocumentForSigningDialog(DisputeAward award)
        {
            // A token, an auth provider and a Graph client are fetched anew on every click and
            // kept in GraphService for the dialog.
            GraphService = await msTeamsService.GetGraphService(await msTeamsService.GetAuthProvider(await msTeamsService.GetToken()));
            var files = await msTeamsService.GetFolderFiles(GraphService, "Dispute Awards System/" + award.DispACmscaseNum);
            // Ids follow the order in which the files come back: the third file gets Id 2, so an
            // Id has meaning only against this docList.
            docList = files.Select((file, i) => new SelectDocumentForSigningFormModel { Id = i, Name = file.Name }).ToList();
            SelectedAward = award;
            // Requests a render before Show, so the dialog can receive the new award, client and
            // file list as parameters.
            StateHasChanged();
            selectDocumentForSigning.Show();
        }
    }
}
