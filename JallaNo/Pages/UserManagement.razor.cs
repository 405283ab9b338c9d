/*
 * Renders an admin-only page that lists perusers, commissioners and case management officers in
 * three paged Radzen grids, with the render tree built by hand through RenderTreeBuilder. LoadData
 * fills three list fields from DisputeAwardService, and the grids bind to those lists. LoadData
 * runs on initialization, runs again after every delete, and is passed to each add dialog as its
 * RefreshData callback. The helper methods wrap what they emit in regions so each call can number
 * its frames from zero. View buttons navigate to a per-record page, and add buttons call Show on
 * dialog components whose instances are captured during render.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using JallaNo.Pages.Dialogs;
using JallaNo.Data.Services;
using JallaNo.Data.GeneratedModels;

using Radzen;
using Radzen.Blazor;

namespace JallaNo.Pages
{
    [Route("/UserManagement")]
    public class UserManagement : ComponentBase
    {
        /// <summary>
        /// Used by the ViewEdit methods to move to a record's page.
        /// </summary>
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Supplies the three lists and the three delete operations.
        /// </summary>
        [Inject] private DisputeAwardService _disputeAwardService { get; set; }

        /// <summary>
        /// These fields start as instances that are never rendered. Once the authorized content
        /// renders, AddComponentReferenceCapture overwrites them with the live dialog components,
        /// which are the ones whose Show calls take effect on screen.
        /// </summary>
        private AddNewPeruser addNewPeruser = new AddNewPeruser();

        private AddNewCommissioner addNewCommissioner = new AddNewCommissioner();
        private AddNewDisputeAward addNewDisputeAward = new AddNewDisputeAward();
        private AddNewCaseManagementOfficer addNewCaseManagementOfficer = new AddNewCaseManagementOfficer();

        /// <summary>
        /// The grids bind to these lists. LoadData assigns new list objects, so each reload hands
        /// every grid a new Data reference.
        /// </summary>
        private List<Peruser> AllPerusers = new();
        private List<Commissioner> AllCommissioners = new();
        private List<CaseManagementOfficer> AllCaseManagementOfficers = new();

        /// <summary>
        /// The heading renders for every visitor. The card, the tabs and the dialogs render only
        /// through AuthorizeView's Authorized fragment, which requires the Admin role.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>User Management</h2>\r\n\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            builder.AddAttribute(2, "Roles", "Admin");
            // The fragment ignores the authentication state and returns the
            // RenderAuthorizedContent method group as the RenderFragment to render.
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorizedContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// The three dialogs sit outside the card as siblings. Each one receives LoadData as
        /// RefreshData, so a dialog that invokes the callback makes this page reload all three
        /// lists.
        /// </summary>
        private void RenderAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "Style", "margin-top:25px");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderTabs);
            builder.CloseComponent();

            builder.OpenComponent<AddNewPeruser>(3);
            builder.AddAttribute(4, "RefreshData", EventCallback.Factory.Create<bool>(this, LoadData));
            // The capture runs after this frame is rendered, which is why the Show methods read
            // the field at click time rather than caching it.
            builder.AddComponentReferenceCapture(5, value => addNewPeruser = (AddNewPeruser)value);
            builder.CloseComponent();

            builder.OpenComponent<AddNewCommissioner>(6);
            builder.AddAttribute(7, "RefreshData", EventCallback.Factory.Create<bool>(this, LoadData));
            builder.AddComponentReferenceCapture(8, value => addNewCommissioner = (AddNewCommissioner)value);
            builder.CloseComponent();

            builder.OpenComponent<AddNewCaseManagementOfficer>(9);
            builder.AddAttribute(10, "RefreshData", EventCallback.Factory.Create<bool>(this, LoadData));
            builder.AddComponentReferenceCapture(11, value => addNewCaseManagementOfficer = (AddNewCaseManagementOfficer)value);
            builder.CloseComponent();
        }

        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabs>(0);
            // The Client mode is passed to RadzenTabs to decide how switching between the three
            // tab items is handled.
            builder.AddAttribute(2, "RenderMode", TabRenderMode.Client);
            builder.AddAttribute(3, "Tabs", (RenderFragment)RenderTabItems);
            builder.CloseComponent();
        }

        private void RenderTabItems(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabsItem>(0);
            builder.AddAttribute(1, "Text", "Perusers");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPerusersTab);
            builder.CloseComponent();

            builder.OpenComponent<RadzenTabsItem>(3);
            builder.AddAttribute(4, "Text", "Commissioners");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderCommissionersTab);
            builder.CloseComponent();

            builder.OpenComponent<RadzenTabsItem>(6);
            builder.AddAttribute(7, "Text", "Case Management Officers");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderCaseManagementOfficersTab);
            builder.CloseComponent();
        }

        private void RenderPerusersTab(RenderTreeBuilder builder)
        {
            // The button and the grid share this builder, so the button's region takes sequence 0
            // and the grid starts at 1.
            AddNewButton(builder, 0, "Add New Peruser", ShowAddNewPeruserDialog);

            builder.OpenComponent<RadzenDataGrid<Peruser>>(1);
            builder.AddAttribute(2, "AllowFiltering", false);
            builder.AddAttribute(3, "AllowSorting", true);
            builder.AddAttribute(4, "PageSize", 5);
            builder.AddAttribute(5, "AllowPaging", true);
            builder.AddAttribute(6, "ShowPagingSummary", true);
            builder.AddAttribute(7, "Data", AllPerusers);
            builder.AddAttribute(8, "Columns", (RenderFragment)(columns =>
            {
                // The false argument emits Filterable=false for the id column only. The other
                // columns keep the column default, although AllowFiltering is already off for the
                // whole grid.
                AddColumn<Peruser>(columns, 0, "PeruserId", "System Number", false);
                AddColumn<Peruser>(columns, 1, "PeruserFirstname", "First Name");
                AddColumn<Peruser>(columns, 2, "PeruserSurname", "Surname");
                AddColumn<Peruser>(columns, 3, "PeruserEmail", "Email");
                AddColumn<Peruser>(columns, 4, "PeruserTitle", "Title");
                AddActionColumn<Peruser>(columns, 5, "View / Edit Peruser", ViewEditPeruser, DeletePeruser);
            }));
            // Radzen 3's pager below the rows keeps a stale count after a page change and hides itself.
            builder.AddAttribute(9, "PagerPosition", PagerPosition.Top);
            builder.CloseComponent();
        }

        private void RenderCommissionersTab(RenderTreeBuilder builder)
        {
            AddNewButton(builder, 0, "Add New Commissioner", ShowAddNewCommissionerDialog);

            builder.OpenComponent<RadzenDataGrid<Commissioner>>(1);
            builder.AddAttribute(2, "AllowFiltering", false);
            builder.AddAttribute(3, "AllowColumnResize", true);
            builder.AddAttribute(4, "AllowSorting", true);
            builder.AddAttribute(5, "PageSize", 5);
            builder.AddAttribute(6, "AllowPaging", true);
            builder.AddAttribute(7, "PagerPosition", PagerPosition.Top);
            builder.AddAttribute(8, "ShowPagingSummary", true);
            builder.AddAttribute(9, "Data", AllCommissioners);
            // With AllowFiltering false, no filter UI is shown, so this operator setting has no
            // visible effect here.
            builder.AddAttribute(10, "LogicalFilterOperator", LogicalFilterOperator.Or);
            builder.AddAttribute(11, "Columns", (RenderFragment)(columns =>
            {
                AddColumn<Commissioner>(columns, 0, "CommissionerID", "System Number", false);
                AddColumn<Commissioner>(columns, 1, "Name", "Commissioner Name");
                AddColumn<Commissioner>(columns, 2, "ContactNo", "Contact No");
                AddColumn<Commissioner>(columns, 3, "EmailAddress", "Email Address");
                AddActionColumn<Commissioner>(columns, 4, "View / Edit Commissioner", ViewEditCommissioner, DeleteCommissioner);
            }));
            builder.CloseComponent();
        }

        private void RenderCaseManagementOfficersTab(RenderTreeBuilder builder)
        {
            // The button text is passed through exactly as given here.
            AddNewButton(builder, 0, "Case Management Officer", ShowAddNewCaseManagementOfficerDialog);

            builder.OpenComponent<RadzenDataGrid<CaseManagementOfficer>>(1);
            builder.AddAttribute(2, "AllowFiltering", false);
            builder.AddAttribute(3, "AllowColumnResize", true);
            builder.AddAttribute(4, "AllowSorting", true);
            builder.AddAttribute(5, "PageSize", 5);
            builder.AddAttribute(6, "AllowPaging", true);
            builder.AddAttribute(7, "PagerPosition", PagerPosition.Top);
            builder.AddAttribute(8, "ShowPagingSummary", true);
            builder.AddAttribute(9, "Data", AllCaseManagementOfficers);
            builder.AddAttribute(10, "LogicalFilterOperator", LogicalFilterOperator.Or);
            builder.AddAttribute(11, "Columns", (RenderFragment)(columns =>
            {
                AddColumn<CaseManagementOfficer>(columns, 0, "Id", "System Number", false);
                AddColumn<CaseManagementOfficer>(columns, 1, "CMO", "CMO Name");
                AddColumn<CaseManagementOfficer>(columns, 2, "CMOEmail", "Email Address");
                AddActionColumn<CaseManagementOfficer>(columns, 3, "View / Edit Case Management Officer", ViewEditCaseManagementOfficer, DeleteCaseManagementOfficer);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The region makes the inner sequence numbers 0 to 5 local, so callers only supply one
        /// outer number. The onClick Action is wrapped in an EventCallback whose receiver is this
        /// page, so the page re-renders after the click handler returns.
        /// </summary>
        private void AddNewButton(RenderTreeBuilder builder, int sequence, string text, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Icon", "add_circle_outline");
            builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(5, "Style", "width:fit-content");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emitting Filterable only when false leaves sequence 2 unused in the other case. That is
        /// allowed, because sequence numbers only need to increase within the region.
        /// </summary>
        private static void AddColumn<TItem>(RenderTreeBuilder builder, int sequence, string property, string title, bool filterable = true)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<TItem>>(0);
            builder.AddAttribute(1, "Property", property);
            if (!filterable)
            {
                builder.AddAttribute(2, "Filterable", false);
            }
            builder.AddAttribute(3, "Title", title);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a non-sortable column that has no Property and renders two buttons per row.
        /// Sorting is turned off because the column has no bound value to order by.
        /// </summary>
        private void AddActionColumn<TItem>(RenderTreeBuilder builder, int sequence, string title, Action<TItem> view, Func<TItem, Task> delete)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<TItem>>(0);
            builder.AddAttribute(1, "Title", title);
            builder.AddAttribute(2, "Sortable", false);
            builder.AddAttribute(3, "Template", (RenderFragment<TItem>)(item => itemBuilder =>
            {
                // The synchronous view action is adapted to Func<Task> by returning
                // Task.CompletedTask, so both buttons can go through AddIconButton.
                AddIconButton(itemBuilder, 0, "visibility", () => { view(item); return Task.CompletedTask; });
                // The lambda captures the row's item, so each row's delete button acts on its own
                // record.
                AddIconButton(itemBuilder, 1, "delete", () => delete(item));
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The click is created with this page as receiver. For an async handler such as a delete,
        /// the page re-renders again once the returned task completes, which is how the reloaded
        /// lists reach the grids.
        /// </summary>
        private void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Icon", icon);
            builder.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(3, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(4, "Style", "margin-left:10px");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadData();
        }

        /// <summary>
        /// The three calls run one after another. If one throws, the later lists keep their
        /// previous contents and the exception propagates to the caller, such as initialization or
        /// a delete handler.
        /// </summary>
        private async Task LoadData()
        {
            AllPerusers = await _disputeAwardService.GetAllPerusers();
            AllCommissioners = await _disputeAwardService.GetAllCommissioners();
            AllCaseManagementOfficers = await _disputeAwardService.GetAllCaseManagementOfficers();
        }

        private void ShowAddNewPeruserDialog()
        {
            // This calls the captured dialog instance. StateHasChanged then re-renders this page
            // so the dialog's new visible state is drawn.
            addNewPeruser.Show();
            StateHasChanged();
        }

        private void ShowAddNewCommissionerDialog()
        {
            addNewCommissioner.Show();
            StateHasChanged();
        }

        private void ShowAddNewCaseManagementOfficerDialog()
        {
            addNewCaseManagementOfficer.Show();
            StateHasChanged();
        }

        private async Task DeletePeruser(Peruser peruser)
        {

            // Deletes first, then reloads. StateHasChanged here re-renders while the lists still
            // hold the deleted row, and the re-render after the click task finishes shows the
            // reloaded data.
            await _disputeAwardService.DeletePeruser(peruser);
            StateHasChanged();
            await LoadData();
        }

        private async Task DeleteCommissioner(Commissioner commissioner)
        {
            await _disputeAwardService.DeleteCommissioner(commissioner);
            StateHasChanged();
            await LoadData();
        }

        private async Task DeleteCaseManagementOfficer(CaseManagementOfficer caseManagementOfficer)
        {
            await _disputeAwardService.DeleteCaseManagementOfficer(caseManagementOfficer);
            StateHasChanged();
            await LoadData();
        }

        private void ViewEditPeruser(Peruser peruser)
        {
            // The path is relative and is resolved against the app's base URI. Passing false keeps
            // navigation inside the client-side router instead of forcing a full page load.
            NavigationManager.NavigateTo("ViewPeruser/" + peruser.PeruserId.ToString(), false);
        }

        private void ViewEditCommissioner(Commissioner commissioner)
        {
            // The URL uses CommissionerID, the same property that the grid's System Number column
            // shows.
            NavigationManager.NavigateTo("ViewCommissioner/" + commissioner.CommissionerID.ToString(), false);
        }

        private void ViewEditCaseManagementOfficer(CaseManagementOfficer casemanagementofficer)
        {
            // The URL uses Id, the same property that the grid's System Number column shows.
            NavigationManager.NavigateTo("ViewCaseManagementOfficer/" + casemanagementofficer.Id.ToString(), false);
        }
    }
}
