using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Radzen;
using Radzen.Blazor;

namespace EvtaZa.Pages
{
    /// <summary>All applications by status, with their notes, history, meetings and outcome files.</summary>
    [Route("/ManageExemptionsAdmin")]
    public class ManageExemptionsAdmin : ExemptionListPage
    {
        /// <summary>
        /// Provides the token, auth provider and Graph client built in OnInitializedAsync.
        /// </summary>
        [Inject] private MSTeamsService msTeamsService { get; set; }

        private ScheduleMeetingDialog scheduleMeetingDialog = new ScheduleMeetingDialog();
        private ViewMeetingsDialog viewMeetingsDialog = new ViewMeetingsDialog();
        private OutcomeFileUploadDialog outcomeFileUploadDialog = new OutcomeFileUploadDialog();

        /// <summary>
        /// Stays null if building the Graph client fails, and is then passed to the meeting and
        /// outcome dialogs as null.
        /// </summary>
        private GraphServiceClient GraphService;

        /// <summary>
        /// Start empty so the grids render before the first load ends.
        /// </summary>
        private ExemptionApplicant[] ExemptionsToReview = new ExemptionApplicant[0];
        private ExemptionApplicant[] ApprovedExemptions = new ExemptionApplicant[0];
        private ExemptionApplicant[] DeclinedExemptions = new ExemptionApplicant[0];
        private ExemptionApplicant[] ScheduledExemptions = new ExemptionApplicant[0];
        private ExemptionApplicant[] HeldExemptions = new ExemptionApplicant[0];

        protected override string RowButtonStyle => "margin:5px";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>Manage Exemption Applications</h2>\r\n\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            builder.AddAttribute(2, "Roles", "Admin");
            // The authentication state is not used; only the Admin role gates the content.
            builder.AddAttribute(3, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorizedContent));
            builder.CloseComponent();
        }

        private void RenderAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabs>(0);
            // Client mode renders every tab at once, so all five grids are built on each render.
            builder.AddAttribute(1, "RenderMode", TabRenderMode.Client);
            builder.AddAttribute(2, "Tabs", (RenderFragment)(tabs =>
            {
                // For example, id 7 with no affidavit gives "ExemptionForm/7/0/1/1". The user page
                // opens the same form with "/0/0".
                AddTab(tabs, 0, "To Review", tab => RenderExemptionGrid(tab, 0, ExemptionsToReview, (exemption, cell) =>
                    AddRowButton(cell, 0, "Review", "rate_review", () => NavigationManager.NavigateTo($"ExemptionForm/{exemption.ExemptionId}/{exemption.ExemptionAffidavitID ?? 0}/1/1", false))));
                AddTab(tabs, 1, "Approved", tab =>
                {
                    // These two buttons act on the whole tab, not on one row, so they sit above
                    // the grid.
                    AddRowButton(tab, 0, "Schedule a Microsoft Teams Meeting", "event", ShowScheduleMeetingDialog);
                    AddRowButton(tab, 1, "View Meetings", "groups", ShowMeetingsDialog);
                    RenderExemptionGrid(tab, 2, ApprovedExemptions, (exemption, cell) =>
                        AddRowButton(cell, 0, "View", "visibility", () => NavigationManager.NavigateTo($"ViewApprovedExemptionsDialog/{exemption.ExemptionId}/1", false)));
                });
                // No extra actions, so rows get only Notes and History.
                AddTab(tabs, 2, "Declined", tab => RenderExemptionGrid(tab, 0, DeclinedExemptions, null));
                AddTab(tabs, 3, "Meeting Scheduled", tab => RenderExemptionGrid(tab, 0, ScheduledExemptions, (exemption, cell) =>
                    AddRowButton(cell, 0, "Outcome Files", "upload_file", () => ShowOutcomeFileDialog(exemption))));
                AddTab(tabs, 4, "Meeting Held", tab => RenderExemptionGrid(tab, 0, HeldExemptions, (exemption, cell) =>
                    AddRowButton(cell, 0, "Outcome Files", "upload_file", () => ShowOutcomeFileDialog(exemption))));
            }));
            builder.CloseComponent();

            // Sequence 3 sits between the tabs (0–2) and the meeting dialogs (8 onward), and the
            // region keeps the dialogs' own numbers apart.
            RenderNotesAndHistoryDialogs(builder, 3);

            builder.OpenComponent<ScheduleMeetingDialog>(8);
            builder.AddAttribute(9, "graphService", GraphService);
            // Passes the array current at render time. LoadData assigns new arrays, so the dialog
            // sees the reloaded list only on the next render.
            builder.AddAttribute(10, "ApprovedExemptions", ApprovedExemptions);
            builder.AddComponentReferenceCapture(11, value => scheduleMeetingDialog = (ScheduleMeetingDialog)value);
            builder.CloseComponent();

            builder.OpenComponent<ViewMeetingsDialog>(12);
            builder.AddAttribute(13, "graphService", GraphService);
            builder.AddComponentReferenceCapture(14, value => viewMeetingsDialog = (ViewMeetingsDialog)value);
            builder.CloseComponent();

            builder.OpenComponent<OutcomeFileUploadDialog>(15);
            builder.AddAttribute(16, "graphService", GraphService);
            builder.AddComponentReferenceCapture(17, value => outcomeFileUploadDialog = (OutcomeFileUploadDialog)value);
            builder.CloseComponent();
        }

        private static void AddTab(RenderTreeBuilder builder, int sequence, string text, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenTabsItem>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>A grid of applications whose rows end with the given buttons, then Notes and History.</summary>
        private void RenderExemptionGrid(RenderTreeBuilder builder, int sequence, ExemptionApplicant[] exemptions, Action<ExemptionApplicant, RenderTreeBuilder> actions)
        {
            // The region lets each grid use the same numbers 0–13, whichever tab it sits in.
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGrid<ExemptionApplicant>>(0);
            builder.AddAttribute(1, "AllowSorting", true);
            builder.AddAttribute(2, "AllowPaging", true);
            builder.AddAttribute(3, "PageSize", 10);
            builder.AddAttribute(4, "Style", "margin-top:20px");
            builder.AddAttribute(5, "Data", exemptions);
            builder.AddAttribute(6, "Columns", (RenderFragment)(columns =>
            {
                AddColumn(columns, 0, "NameOfApplicant", "Name of Applicant");
                AddColumn(columns, 1, "Email", "Email");
                AddColumn(columns, 2, "DateOfCreation", "Date Created", "{0:yyyy-MM-dd}");
                AddColumn(columns, 3, "ExemptionStartDate", "Start Date", "{0:yyyy-MM-dd}");
                AddColumn(columns, 4, "ExemptionEndDate", "End Date", "{0:yyyy-MM-dd}");
                columns.OpenComponent<RadzenDataGridColumn<ExemptionApplicant>>(5);
                columns.AddAttribute(6, "Title", "Status");
                columns.AddAttribute(7, "Sortable", false);
                // Not sortable, because the name comes from the status cache rather than a
                // property of the row.
                columns.AddAttribute(8, "Template", (RenderFragment<ExemptionApplicant>)(exemption => cell =>
                    cell.AddContent(0, StatusName(exemption))));
                columns.CloseComponent();
                columns.OpenComponent<RadzenDataGridColumn<ExemptionApplicant>>(9);
                columns.AddAttribute(10, "Title", "Actions");
                columns.AddAttribute(11, "Sortable", false);
                columns.AddAttribute(12, "Width", "340px");
                columns.AddAttribute(13, "Template", (RenderFragment<ExemptionApplicant>)(exemption => cell =>
                {
                    // The caller's buttons get their own region, so any count of them cannot clash
                    // with Notes (1) and History (2).
                    cell.OpenRegion(0);
                    // A null action list leaves only Notes and History.
                    actions?.Invoke(exemption, cell);
                    cell.CloseRegion();
                    AddRowButton(cell, 1, "Notes", "notes", () => ShowNotes(exemption));
                    AddRowButton(cell, 2, "History", "history", () => ShowHistory(exemption));
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Separate try blocks let the lists still load when the Graph client cannot be built.
            try
            {
                var token = await msTeamsService.GetToken();
                GraphService = await msTeamsService.GetGraphService(await msTeamsService.GetAuthProvider(token));
            }
            catch (Exception ex)
            {
                Notify(ex);
            }

            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                Notify(ex);
            }
        }

        /// <summary>Reloads every list and the names of the statuses they hold.</summary>
        protected override async Task LoadData()
        {
            // The five lists load one after another. Any failure stops the rest and goes to the
            // caller.
            ExemptionsToReview = await exemptionService.GetAllExemptionsToReview();
            ApprovedExemptions = await exemptionService.GetAllApprovedExemptions();
            DeclinedExemptions = await exemptionService.GetAllDeclinedExemptions();
            ScheduledExemptions = await exemptionService.GetAllExemptionsWithScheduledMeetings();
            HeldExemptions = await exemptionService.GetAllExemptionsWithOutcomes();
            // One pass over all five lists; an application that appears in more than one list is
            // looked up once.
            await LoadStatusNames(ExemptionsToReview.Concat(ApprovedExemptions).Concat(DeclinedExemptions).Concat(ScheduledExemptions).Concat(HeldExemptions));
        }

        private void ShowScheduleMeetingDialog()
        {
            scheduleMeetingDialog.Show();
        }

        private void ShowMeetingsDialog()
        {
            viewMeetingsDialog.Show();
        }

        private void ShowOutcomeFileDialog(ExemptionApplicant exemption)
        {
            // The id and name are set before Show so the dialog opens for this application.
            outcomeFileUploadDialog.ExemptionId = exemption.ExemptionId;
            outcomeFileUploadDialog.NameOfApplicant = exemption.NameOfApplicant;
            outcomeFileUploadDialog.Show();
        }
    }
}
