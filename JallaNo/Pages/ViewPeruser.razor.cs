/*
 * Shows and edits one peruser record, chosen by the integer in the route. The record is loaded
 * through the injected service when the component initializes, and the edit form is built by hand
 * with the render tree builder. The four text inputs write straight into the shared formModel, and
 * a data annotations validator decides whether a submit counts as valid. On a valid submit the
 * model is sent back to the service, then the page navigates to the user management route and
 * raises RefreshData.
 */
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

    /// <summary>
    /// The int constraint means a non-numeric segment does not match this route, so Id is always a
    /// parsed integer here.
    /// </summary>
    [Route("/ViewPeruser/{Id:int}")]
    public class ViewPeruser : ComponentBase
    {
        /// <summary>Gets or sets The peruser Id to retrieve.</summary>
        [Parameter]
        public int Id { get; set; }

        /// <summary>Gets or sets an <see cref="EventCallback"/> for when this component needs to refresh the data quickly.</summary>
        public EventCallback<bool> RefreshData { get; set; }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h2");
            builder.AddContent(1, "View/Update Peruser - ");
            // On the first render this reads the empty placeholder model, so the heading shows no
            // name until loading finishes and the component re-renders.
            builder.AddContent(2, this.formModel.PeruserFirstname);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenComponent<RadzenCard>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<EditForm>(6);
                cardBuilder.AddAttribute(7, "Model", this.formModel);
                // EditForm calls this only after every validator on the EditContext reports no
                // errors, so HandleValidSubmit never sees a model that failed its data
                // annotations.
                cardBuilder.AddAttribute(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, this.HandleValidSubmit));
                cardBuilder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(10);
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(11, "\r\n        ");

                    // Each field gets its own even outer sequence number (12, 14, 16, 18), and the
                    // odd numbers in between go to the whitespace, so all sequence numbers stay
                    // fixed for each call site across renders.
                    this.BuildTextField(
                        formBuilder,
                        12,
                        "PeruserFirstname",
                        "First Name: ",
                        "Enter First Name",
                        this.formModel.PeruserFirstname,
                        value => this.formModel.PeruserFirstname = value,
                        () => this.formModel.PeruserFirstname);
                    formBuilder.AddMarkupContent(13, "\r\n        ");

                    this.BuildTextField(
                        formBuilder,
                        14,
                        "PeruserSurname",
                        "Surname: ",
                        "Enter Surname",
                        this.formModel.PeruserSurname,
                        value => this.formModel.PeruserSurname = value,
                        () => this.formModel.PeruserSurname);
                    formBuilder.AddMarkupContent(15, "\r\n        ");

                    this.BuildTextField(
                        formBuilder,
                        16,
                        "PeruserEmail",
                        "Email: ",
                        "Enter Email",
                        this.formModel.PeruserEmail,
                        value => this.formModel.PeruserEmail = value,
                        () => this.formModel.PeruserEmail);
                    formBuilder.AddMarkupContent(17, "\r\n        ");

                    this.BuildTextField(
                        formBuilder,
                        18,
                        "PeruserTitle",
                        "Title: ",
                        "Enter Title",
                        this.formModel.PeruserTitle,
                        value => this.formModel.PeruserTitle = value,
                        () => this.formModel.PeruserTitle);
                    formBuilder.AddMarkupContent(19, "\r\n        ");

                    formBuilder.AddMarkupContent(20, "<button type=\"submit\" class=\"btn btn-primary\">Update Peruser</button>");
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <inheritdoc/>
        protected override async Task OnInitializedAsync()
        {
            // Awaiting here lets the component render once with the empty model first. Assigning a
            // new instance then gives EditForm a different Model, so its EditContext is rebuilt
            // around the loaded record.
            this.formModel = await this._disputeAwardService.GetPeruserFromId(this.Id);
        }

        /// <summary>Handles when there is a valid submit to the form.</summary>
        private async Task HandleValidSubmit()
        {
            this.StateHasChanged();
            // The update runs only after the re-render request, so the form still shows the
            // submitted values while the save is in progress.
            await this._disputeAwardService.UpdatePeruser(this.formModel);

            // Passing false keeps this as client-side navigation within the app rather than a full
            // page reload.
            this.NavigationManager.NavigateTo("UserManagement", false);
            // Listeners are told to refresh only after the update has been awaited and navigation
            // has started.
            await this.RefreshData.InvokeAsync(true);
        }

        /// <summary>Renders a labelled text input with its validation message.</summary>
        private void BuildTextField(
            RenderTreeBuilder builder,
            int sequence,
            string id,
            string label,
            string placeholder,
            string value,
            Action<string> setValue,
            Expression<Func<string>> valueExpression)
        {
            // A region starts its own numbering, which lets the fixed sequence numbers 0 to 12
            // below be reused by every call without clashing with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            // The label's for value matches the input's id attribute set just below, which ties
            // the label to that input.
            builder.AddMarkupContent(2, $"<label for=\"{id}\">{label}</label>\r\n            ");
            builder.OpenComponent<InputText>(3);
            builder.AddAttribute(4, "id", id);
            builder.AddAttribute(5, "class", "form-control");
            builder.AddAttribute(6, "placeholder", placeholder);
            // Value, ValueChanged and ValueExpression together form the same binding that
            // bind-Value produces. The expression tells InputText which model field it edits, so
            // EditContext can track and validate it.
            builder.AddAttribute(7, "Value", value);
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(9, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n            ");
            builder.OpenComponent<ValidationMessage<string>>(11);
            // Reusing the input's expression makes this message show only the errors for that same
            // field.
            builder.AddAttribute(12, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>Gets or sets manager for navigating.</summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>Gets or sets service for DisputeAward entities.</summary>
        [Inject]
        private DisputeAwardService _disputeAwardService { get; set; }

        /// <summary>Gets or sets the form model to show the record information in.</summary>
        private Peruser formModel { get; set; } = new Peruser();
    }
}
