/*
 * Renders a heading, then an EditForm over formModel with data-annotation validation, the
 * subclass's fields and a submit button. On initialization it replaces formModel with the record
 * that Load returns for the route Id. A valid submit passes that same object to Update and then
 * navigates to UserManagement.
 */
namespace JallaNo.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using JallaNo.Data.Services;
    using Radzen.Blazor;
    using System.Threading.Tasks;

    /// <summary>
    /// Shows one record for editing, stores the changes and returns to UserManagement. The view
    /// pages give the title, the record's name, its fields and how it is loaded and updated.
    /// </summary>
    public abstract class ViewRecordPage<TRecord> : ComponentBase where TRecord : new()
    {
        [Parameter]
        public int Id { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        protected DisputeAwardService _disputeAwardService { get; set; }

        /// <summary>
        /// Starts as a blank record because the first render happens before Load completes, and
        /// EditForm needs a non-null Model.
        /// </summary>
        protected TRecord formModel { get; set; } = new TRecord();

        /// <summary>What is shown, as in "View/Update {Title} - {RecordName}".</summary>
        protected abstract string Title { get; }
        protected abstract string RecordName { get; }
        protected abstract void BuildFields(RenderTreeBuilder builder);
        protected abstract Task<TRecord> Load(int id);
        protected abstract Task Update(TRecord record);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h2");
            builder.AddContent(1, $"View/Update {this.Title} - ");
            builder.AddContent(2, this.RecordName);
            builder.CloseElement();

            builder.OpenComponent<RadzenCard>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<EditForm>(5);
                // After the load, formModel is a different object, so the form receives a new
                // Model and builds a fresh EditContext for it.
                cardBuilder.AddAttribute(6, "Model", this.formModel);
                cardBuilder.AddAttribute(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, this.HandleValidSubmit));
                cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                    formBuilder.CloseComponent();
                    // The region lets subclasses number their fields from 0 without clashing with
                    // the numbers 9 and 11 around it.
                    formBuilder.OpenRegion(10);
                    this.BuildFields(formBuilder);
                    formBuilder.CloseRegion();
                    formBuilder.AddMarkupContent(11, $"<button type=\"submit\" class=\"btn btn-primary\">Update {this.Title}</button>");
                }));
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Id comes from the route: /ViewCommissioner/7 loads record 7.
            this.formModel = await this.Load(this.Id);
        }

        private async Task HandleValidSubmit()
        {
            await this.Update(this.formModel);
            // This runs only once Update has completed. If Update throws, this navigation does not
            // happen.
            this.NavigationManager.NavigateTo("UserManagement", false);
        }
    }
}
