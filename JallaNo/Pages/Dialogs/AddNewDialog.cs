/*
 * Base for the add dialogs: draws a Bootstrap modal with the subclass's icon and title, and an
 * EditForm over formModel that holds data-annotation validation, the subclass's fields and a
 * submit button. Show swaps in a new model and makes the dialog visible. A submit that passes
 * validation awaits Create, tells the parent through RefreshData and hides the dialog.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JallaNo.Data.Services;
using Radzen.Blazor;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>
    /// Modal form over a new TModel; nothing is rendered while it is hidden. A valid submit stores
    /// the model, invokes RefreshData and closes. The add dialogs give the title, icon, fields and
    /// how the model is stored.
    /// </summary>
    public abstract class AddNewDialog<TModel> : ComponentBase where TModel : new()
    {
        [Parameter]
        public EventCallback<bool> RefreshData { get; set; }
        [Inject]
        protected DisputeAwardService _disputeAwardService { get; set; }

        private bool ShowDialog;
        /// <summary>
        /// Replaced by Show on every opening, so the fields never carry the previous entry; Close
        /// leaves it as it is.
        /// </summary>
        protected TModel formModel = new TModel();

        /// <summary>What is added, as in "Add New {Title}".</summary>
        protected abstract string Title { get; }
        protected abstract string Icon { get; }
        protected abstract void BuildFields(RenderTreeBuilder builder);
        protected abstract Task Create(TModel model);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ShowDialog)
            {
                return;
            }

            builder.OpenElement(0, "div");
            // The show and d-block classes make the modal visible from markup alone, without
            // Bootstrap's script.
            builder.AddAttribute(1, "class", "modal fade show d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog modal-l");
            builder.AddAttribute(6, "role", "document");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");

            // header
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-header");
            builder.OpenElement(11, "h5");
            builder.AddAttribute(12, "class", "modal-title m-0 d-flex align-items-center");
            builder.OpenComponent<RadzenIcon>(13);
            builder.AddAttribute(14, "Icon", Icon);
            builder.CloseComponent();
            builder.AddContent(15, " Add New " + Title);
            builder.CloseElement();
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "close");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(20, "aria-label", "Close");
            builder.AddMarkupContent(21, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();

            // body
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "modal-body");
            builder.OpenComponent<EditForm>(24);
            builder.AddAttribute(25, "Model", formModel);
            // Fires only after the DataAnnotationsValidator finds every attribute on formModel
            // satisfied.
            builder.AddAttribute(26, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddAttribute(27, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(0);
                formBuilder.CloseComponent();
                // The region lets subclasses number their fields from 0 without clashing with the
                // validator at 0 and the button at 2 around it.
                formBuilder.OpenRegion(1);
                BuildFields(formBuilder);
                formBuilder.CloseRegion();
                formBuilder.AddMarkupContent(2, $"<button type=\"submit\" class=\"btn btn-primary\">Add {Title}</button>");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public virtual void Show()
        {
            // A new model instance makes EditForm build a fresh EditContext, which also drops the
            // old validation messages.
            formModel = new TModel();
            ShowDialog = true;
            StateHasChanged();
        }

        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        /// <summary>
        /// If Create throws, RefreshData and Close are skipped and the dialog stays open with the
        /// entry. With no handler bound, RefreshData does nothing.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            await Create(formModel);
            await RefreshData.InvokeAsync(true);
            Close();
        }
    }
}
