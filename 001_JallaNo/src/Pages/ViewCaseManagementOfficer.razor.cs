namespace JallaNo.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using JallaNo.Data.GeneratedModels;
    using JallaNo.Data.Services;
    using Radzen.Blazor;
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>Shows one case management officer for editing and stores the changes.</summary>
    [Route("/ViewCaseManagementOfficer/{Id:int}")]
    public class ViewCaseManagementOfficer : ComponentBase
    {
        [Parameter]
        public int Id { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private DisputeAwardService _disputeAwardService { get; set; }

        private CaseManagementOfficer formModel { get; set; } = new CaseManagementOfficer();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h2");
            builder.AddContent(1, "View/Update Case Management Officer - ");
            builder.AddContent(2, this.formModel.CMO);
            builder.CloseElement();

            builder.OpenComponent<RadzenCard>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<EditForm>(5);
                cardBuilder.AddAttribute(6, "Model", this.formModel);
                cardBuilder.AddAttribute(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, this.HandleValidSubmit));
                cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                    formBuilder.CloseComponent();
                    this.BuildTextField(formBuilder, 10, "CMO", "CMO Name: ", "Enter CMO Name",
                        this.formModel.CMO, value => this.formModel.CMO = value, () => this.formModel.CMO);
                    this.BuildTextField(formBuilder, 11, "CMOEmail", "Email Address: ", "Enter Email Address",
                        this.formModel.CMOEmail, value => this.formModel.CMOEmail = value, () => this.formModel.CMOEmail);
                    formBuilder.AddMarkupContent(12, "<button type=\"submit\" class=\"btn btn-primary\">Update Case Management Officer</button>");
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            this.formModel = await this._disputeAwardService.GetCaseManagementOfficerFromId(this.Id);
        }

        private async Task HandleValidSubmit()
        {
            await this._disputeAwardService.UpdateCaseManagementOfficer(this.formModel);
            this.NavigationManager.NavigateTo("UserManagement", false);
        }

        /// <summary>Renders a labelled text input with its validation message.</summary>
        private void BuildTextField(RenderTreeBuilder builder, int sequence, string id, string label, string placeholder,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.AddMarkupContent(2, $"<label for=\"{id}\">{label}</label>");
            builder.OpenComponent<InputText>(3);
            builder.AddAttribute(4, "id", id);
            builder.AddAttribute(5, "class", "form-control");
            builder.AddAttribute(6, "placeholder", placeholder);
            builder.AddAttribute(7, "Value", value);
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(9, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(10);
            builder.AddAttribute(11, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
