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
    public class ManageExemptionsUser : ComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private NotificationService notificationService { get; set; }
        [Inject] private UserManager<IdentityUser> UserManager { get; set; }
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] private ExemptionService exemptionService { get; set; }

        private ViewNotesDialog viewNotesDialog = new ViewNotesDialog();
        private ViewExemptionHistoryDialog viewExemptionHistoryDialog = new ViewExemptionHistoryDialog();

        private IdentityUser user = new IdentityUser();
        private ExemptionApplicant[] UserExemptions = new ExemptionApplicant[0];
        private Dictionary<int, string> StatusNames = new Dictionary<int, string>();
        private Dictionary<int, int> UnreadNotes = new Dictionary<int, int>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h2>My Exemption Applications</h2>\r\n\r\n");
            builder.OpenComponent<AuthorizeView>(1);
            builder.AddAttribute(2, "Roles", "User");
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
            builder.AddAttribute(10, "Data", (IEnumerable<ExemptionApplicant>)UserExemptions);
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

            builder.OpenComponent<ViewNotesDialog>(12);
            builder.AddAttribute(13, "ReloadExemptionGrid", EventCallback.Factory.Create(this, LoadData));
            builder.AddComponentReferenceCapture(14, value => viewNotesDialog = (ViewNotesDialog)value);
            builder.CloseComponent();

            builder.OpenComponent<ViewExemptionHistoryDialog>(15);
            builder.AddComponentReferenceCapture(16, value => viewExemptionHistoryDialog = (ViewExemptionHistoryDialog)value);
            builder.CloseComponent();
        }

        private static void AddColumn(RenderTreeBuilder builder, int sequence, string property, string title, string format = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<ExemptionApplicant>>(0);
            builder.AddAttribute(1, "Property", property);
            builder.AddAttribute(2, "Title", title);
            if (format != null)
            {
                builder.AddAttribute(3, "FormatString", format);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddTemplateColumn(RenderTreeBuilder builder, int sequence, string title, string width, Action<ExemptionApplicant, RenderTreeBuilder> cell)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<ExemptionApplicant>>(0);
            builder.AddAttribute(1, "Title", title);
            builder.AddAttribute(2, "Sortable", false);
            builder.AddAttribute(3, "Width", width);
            builder.AddAttribute(4, "Template", (RenderFragment<ExemptionApplicant>)(item => cellBuilder => cell(item, cellBuilder)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddRowButton(RenderTreeBuilder builder, int sequence, string text, string icon, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Icon", icon);
            builder.AddAttribute(3, "Size", ButtonSize.Small);
            builder.AddAttribute(4, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddAttribute(5, "Style", "margin-left:5px");
            builder.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private string StatusName(ExemptionApplicant exemption) =>
            exemption.ExemptionStatusId.HasValue ? StatusNames.GetValueOrDefault(exemption.ExemptionStatusId.Value) : null;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
                user = await UserManager.FindByNameAsync(authState.User.Identity.Name);
                await LoadData();
            }
            catch (Exception ex)
            {
                notificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }

        /// <summary>Reloads the user's applications, their status names and unread note counts.</summary>
        private async Task LoadData()
        {
            UserExemptions = await exemptionService.GetUserExemptions(user.Id);
            foreach (var exemption in UserExemptions)
            {
                if (exemption.ExemptionStatusId.HasValue && !StatusNames.ContainsKey(exemption.ExemptionStatusId.Value))
                {
                    StatusNames[exemption.ExemptionStatusId.Value] = (await exemptionService.GetExemptionStatus(exemption.ExemptionStatusId.Value))?.Name;
                }
                UnreadNotes[exemption.ExemptionId] = (await exemptionService.GetUnReadExemptionNotes(exemption.ExemptionId)).Length;
            }
        }

        private void EditExemption(ExemptionApplicant exemption)
        {
            NavigationManager.NavigateTo($"ExemptionForm/{exemption.ExemptionId}/{exemption.ExemptionAffidavitID ?? 0}/0/0", false);
        }

        private void ShowNotes(ExemptionApplicant exemption)
        {
            viewNotesDialog.ExemptionId = exemption.ExemptionId;
            viewNotesDialog.Show();
        }

        private void ShowHistory(ExemptionApplicant exemption)
        {
            viewExemptionHistoryDialog.ExemptionId = exemption.ExemptionId;
            viewExemptionHistoryDialog.Show();
        }

        private async void DeleteExemption(ExemptionApplicant exemption)
        {
            try
            {
                await exemptionService.DeleteExemption(exemption.ExemptionId);
                await LoadData();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                notificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }
    }
}
