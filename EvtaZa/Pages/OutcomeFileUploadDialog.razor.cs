/*
 * Shows a modal dialog for one exemption application's Outcomes folder, with an upload control and
 * a paged table of the files already in that folder. The markup is built by hand in
 * BuildRenderTree and only while ShowDialog is true, so Show and Close work by flipping that flag
 * and re-rendering. Show starts ReloadOutcomeFileTable, which makes sure the folder exists, lists
 * its files and fetches a download URL for each into downloadUrls before handing the list to the
 * table. Row delete buttons call DeleteOutcomeFile, which removes the file and reloads. Failures
 * surface as Radzen error notifications, and each notification is also logged in events.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Graph;
using EvtaZa.Data.FormModels;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvtaZa.Pages
{
    public class OutcomeFileUploadDialog : ComponentBase
    {
        /// <summary>
        /// Bound to the grid's Data. It stays null until the first reload finishes and keeps its
        /// previous list if a later reload fails.
        /// </summary>
        private DriveItem[] OutcomeFiles;

        /// <summary>
        /// Emits nothing while ShowDialog is false, so closing removes the whole dialog from the
        /// page. The sequence numbers are fixed constants so Blazor's diff can match each node
        /// across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ShowDialog)
            {
                return;
            }

            // Adding "show" and "d-block" makes the Bootstrap modal visible from markup alone,
            // with no Bootstrap script call.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "id", "AddNoteDialog");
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
            builder.AddAttribute(16, "Icon", "note_add");
            builder.CloseComponent();
            builder.AddContent(17, " Upload Outcomes");
            builder.CloseElement();
            builder.AddMarkupContent(18, " ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "close");
            // Close sets ShowDialog to false, so the next render returns early and drops the
            // dialog.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(23, "data-dismiss", "modal");
            builder.AddAttribute(24, "aria-label", "Close");
            builder.AddMarkupContent(25, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(26, " ");

            // Body with the upload control and the file table
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "modal-body");
            builder.OpenComponent<FileUpload>(29);
            builder.AddAttribute(30, "GraphService", graphService);
            // The folder path is rebuilt on each render from the current NameOfApplicant and
            // ExemptionId parameters.
            builder.AddAttribute(31, "FolderPath", CreateOutcomesFolderP());
            // ReloadOutcomeFileTable is passed as the ReloadFiles callback, which is how the
            // upload control can refresh the table.
            builder.AddAttribute(32, "ReloadFiles", EventCallback.Factory.Create(this, ReloadOutcomeFileTable));
            builder.CloseComponent();
            builder.AddMarkupContent(33, " ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "style", "margin-top:20px");
            builder.OpenComponent<RadzenGrid<DriveItem>>(36);
            builder.AddAttribute(37, "AllowSorting", true);
            builder.AddAttribute(38, "AllowFiltering", true);
            builder.AddAttribute(39, "AllowPaging", true);
            // With five rows per page, a folder of 12 files shows as three pages: 5, 5 and 2 rows.
            builder.AddAttribute(40, "PageSize", 5);
            builder.AddAttribute(41, "Data", OutcomeFiles);
            builder.AddAttribute(42, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenGridColumn<DriveItem>>(43);
                columns.AddAttribute(44, "Property", "Name");
                columns.AddAttribute(45, "Title", "File Name");
                columns.AddAttribute(46, "Type", "string");
                columns.CloseComponent();
                columns.AddMarkupContent(47, " ");

                columns.OpenComponent<RadzenGridColumn<DriveItem>>(48);
                columns.AddAttribute(49, "Property", "CreatedDateTime");
                columns.AddAttribute(50, "Title", "Upload Date");
                // The upload date is declared as a string column, which sets how the grid filters
                // and sorts it.
                columns.AddAttribute(51, "Type", "string");
                columns.CloseComponent();
                columns.AddMarkupContent(52, " ");

                columns.OpenComponent<RadzenGridColumn<DriveItem>>(53);
                columns.AddAttribute(54, "Title", "Actions");
                columns.AddAttribute(55, "Sortable", false);
                // Runs once per row, and the row's DriveItem is captured as file for both action
                // buttons.
                columns.AddAttribute(56, "Template", (RenderFragment<DriveItem>)(file => actions =>
                {
                    actions.OpenElement(57, "a");
                    actions.AddAttribute(58, "class", "btn btn-primary btn-sm");
                    actions.AddAttribute(59, "style", "margin-left:10px");
                    // Looked up for each file when the table was reloaded.
                    actions.AddAttribute(60, "href", downloadUrls.GetValueOrDefault(file.Name, ""));
                    actions.OpenComponent<RadzenIcon>(61);
                    actions.AddAttribute(62, "Icon", "file_download");
                    actions.CloseComponent();
                    actions.CloseElement();
                    actions.AddMarkupContent(63, " ");

                    actions.OpenElement(64, "button");
                    actions.AddAttribute(65, "class", "btn btn-primary btn-sm");
                    actions.AddAttribute(66, "style", "margin-left:10px");
                    // The lambda captures this row's file name, so each button deletes only its
                    // own file.
                    actions.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteOutcomeFile(file.Name)));
                    actions.OpenComponent<RadzenIcon>(68);
                    actions.AddAttribute(69, "Icon", "clear");
                    actions.CloseComponent();
                    actions.CloseElement();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Closes, in order, the modal body, the content, the dialog and the outer div opened
            // at the top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter]
        public bool ShowDialog { get; set; }

        [Parameter]
        public int ExemptionId { get; set; }

        [Parameter]
        public string NameOfApplicant { get; set; }

        [Parameter]
        public GraphServiceClient graphService { get; set; }

        private AddNoteFormModel addNoteFormModel = new AddNoteFormModel();

        public void Show()
        {
            // Runs before the flag is set so the next render starts from a fresh form model.
            ResetDialog();
            ShowDialog = true;
            // The reload is not awaited. The render below shows whatever OutcomeFiles already
            // holds, and the reload re-renders itself once its files and URLs are ready.
            ReloadOutcomeFileTable(); 
            StateHasChanged();
        }      
        
        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        private void ResetDialog()
        {
            addNoteFormModel = new AddNoteFormModel();
        }

        private string CreateOutcomesFolderP()
        {
            // For example, NameOfApplicant "Applicant" and ExemptionId 42 give
            // "/ExemptionSystem/ExemptionApplicantFiles/Applicant-42/Outcomes". A null name
            // formats as empty, giving "-42".
            string outcomesFolderPath = string.Format("/ExemptionSystem/ExemptionApplicantFiles/{0}-{1}/Outcomes", NameOfApplicant, ExemptionId);

            return outcomesFolderPath;
        }

        private string CreateOutcomesFileP(string FileName)
        {
            // Must keep the same folder format as CreateOutcomesFolderP, so that download and
            // delete calls reach the files the folder listing returned.
            string outcomesFilePath = string.Format("/ExemptionSystem/ExemptionApplicantFiles/{0}-{1}/Outcomes/{2}", NameOfApplicant, ExemptionId, FileName);

            return outcomesFilePath;
        }

        /// <summary>
        /// Declared async void, so callers can't await it, and every exception is handled inside.
        /// The steps run strictly in order: folder, listing, one URL per file, then assignment.
        /// </summary>
        private async void ReloadOutcomeFileTable()
        {
            try
            {
                // An application has no Outcomes folder until it is made here.
                await msTeamsService.CreateUserFolder(graphService, CreateOutcomesFolderP());
                var files = await msTeamsService.GetFolderFiles(graphService, CreateOutcomesFolderP());
                foreach (var file in files)
                {
                    // Each URL is fetched one at a time. A failed lookup becomes "" rather than an
                    // exception, so one bad file does not stop the table from loading. Entries are
                    // keyed by name and overwritten on each reload.
                    downloadUrls[file.Name] = await GetOutcomeFileDownloadUrl(file.Name);
                }
                // Assigned only after every URL is stored, so no row renders before its download
                // link is known.
                OutcomeFiles = files;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await ShowNotification(new Radzen.NotificationMessage { Severity = Radzen.NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }

        }

        /// <summary>
        /// Maps file name to download URL. The reload fills it and the row template reads it.
        /// </summary>
        private Dictionary<string, string> downloadUrls = new Dictionary<string, string>();
        /// <summary>
        /// Any failure gives an empty URL.
        /// </summary>
        private async Task<string> GetOutcomeFileDownloadUrl(string FileName)
        {
            try
            {
                return await msTeamsService.GetFileDownloadUrl(graphService, CreateOutcomesFileP(FileName));
            }
            catch (Exception)
            {
                return "";
            }

        }

        private async void DeleteOutcomeFile(string FileName)
        {
            try
            {
                // ReloadOutcomeFileTable runs only after this delete succeeds. If the delete
                // throws, the table is left as it was and the error is shown instead.
                await msTeamsService.DeleteFile(graphService, CreateOutcomesFileP(FileName));
                // Not awaited, and its own failures are reported from inside it, so this catch
                // only sees errors from the delete.
                ReloadOutcomeFileTable();
            }
            catch (Exception ex)
            {                
                await ShowNotification(new Radzen.NotificationMessage { Severity = Radzen.NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }

        }

        [Inject]
        private Radzen.NotificationService notificationService { get; set; }

        [Inject]
        private Microsoft.AspNetCore.Identity.UserManager<Microsoft.AspNetCore.Identity.IdentityUser> UserManager { get; set; }

        [Inject]
        private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private EvtaZa.Services.MSTeamsService msTeamsService { get; set; }

        [Inject]
        private EvtaZa.Services.ExemptionService excemptionService { get; set; }

        private Microsoft.AspNetCore.Identity.IdentityUser user = new Microsoft.AspNetCore.Identity.IdentityUser();

        /// <summary>
        /// Maps the time each notification was shown to its severity label.
        /// </summary>
        private Dictionary<DateTime, string> events = new Dictionary<DateTime, string>();
        /// <summary>
        /// Also records a timestamped entry in events. Two notifications with the same DateTime.Now
        /// key share one entry.
        /// </summary>
        private async Task ShowNotification(Radzen.NotificationMessage message)
        {
            notificationService.Notify(message);

            // DateTime.Now is taken after Notify, so the key records when the message was shown.
            events[DateTime.Now] = $"{message.Severity} notification";

            // Called after awaits, so the re-render is marshalled onto the component's dispatcher
            // through InvokeAsync.
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }

    }
}
