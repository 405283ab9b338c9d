using EvtaZa.Data.FormModels;
using EvtaZa.Data.GeneratedModels;
using EvtaZa.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EvtaZa.Pages
{
    /// <summary>
    /// Modal dialog in which an administrator adds a note (title and description) to an
    /// exemption application.
    /// </summary>
    public class AddNoteDialog : ComponentBase
    {
        [Parameter]
        public bool ShowDialog { get; set; }

        [Parameter]
        public int ExcemptionId { get; set; }

        [Inject]
        private NotificationService notificationService { get; set; }

        [Inject]
        private ExemptionService excemptionService { get; set; }

        private AddNoteFormModel addNoteFormModel = new AddNoteFormModel();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ShowDialog)
            {
                return;
            }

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

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "modal-header");
            builder.OpenElement(12, "h5");
            builder.AddAttribute(13, "class", "modal-title m-0 d-flex align-items-center");
            builder.AddAttribute(14, "id", "titleLabel");
            builder.OpenComponent<RadzenIcon>(15);
            builder.AddAttribute(16, "Icon", "note_add");
            builder.CloseComponent();
            builder.AddContent(17, " Add Note");
            builder.CloseElement();
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "close");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(22, "data-dismiss", "modal");
            builder.AddAttribute(23, "aria-label", "Close");
            builder.AddMarkupContent(24, "<span aria-hidden=\"true\">×</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "modal-body");
            builder.OpenComponent<EditForm>(27);
            builder.AddAttribute(28, "Model", addNoteFormModel);
            builder.AddAttribute(29, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(31);
                form.CloseComponent();

                form.OpenElement(32, "div");
                form.AddAttribute(33, "class", "form-group");
                form.AddMarkupContent(34, "<label for=\"NoteTitle\">Note Title: </label>");
                form.OpenComponent<InputText>(35);
                form.AddAttribute(36, "id", "NoteTitle");
                form.AddAttribute(37, "class", "form-control");
                form.AddAttribute(38, "placeholder", "Enter note title");
                form.AddAttribute(39, "Value", addNoteFormModel.Title);
                form.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => addNoteFormModel.Title = value));
                form.AddAttribute(41, "ValueExpression", (Expression<Func<string>>)(() => addNoteFormModel.Title));
                form.CloseComponent();
                form.OpenComponent<ValidationMessage<string>>(42);
                form.AddAttribute(43, "For", (Expression<Func<string>>)(() => addNoteFormModel.Title));
                form.CloseComponent();
                form.CloseElement();

                form.OpenElement(44, "div");
                form.AddAttribute(45, "class", "form-group");
                form.AddMarkupContent(46, "<label for=\"NoteDescription\">Note Description: </label>");
                form.OpenComponent<InputTextArea>(47);
                form.AddAttribute(48, "id", "NoteDescription");
                form.AddAttribute(49, "class", "form-control");
                form.AddAttribute(50, "rows", "10");
                form.AddAttribute(51, "placeholder", "Enter note description");
                form.AddAttribute(52, "Value", addNoteFormModel.Description);
                form.AddAttribute(53, "ValueChanged", EventCallback.Factory.Create<string>(this, value => addNoteFormModel.Description = value));
                form.AddAttribute(54, "ValueExpression", (Expression<Func<string>>)(() => addNoteFormModel.Description));
                form.CloseComponent();
                form.OpenComponent<ValidationMessage<string>>(55);
                form.AddAttribute(56, "For", (Expression<Func<string>>)(() => addNoteFormModel.Description));
                form.CloseComponent();
                form.CloseElement();

                form.OpenElement(57, "button");
                form.AddAttribute(58, "type", "submit");
                form.AddAttribute(59, "class", "btn btn-primary");
                form.AddContent(60, "Add Note");
                form.CloseElement();
                form.OpenElement(61, "a");
                form.AddAttribute(62, "class", "btn btn-outline-primary");
                form.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                form.AddContent(64, "Close");
                form.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Opens the dialog with an empty form; the parent sets ExcemptionId first.
        /// </summary>
        public void Show()
        {
            addNoteFormModel = new AddNoteFormModel();
            ShowDialog = true;
            StateHasChanged();
        }

        public void Close()
        {
            ShowDialog = false;
            StateHasChanged();
        }

        private async Task HandleValidSubmit()
        {
            try
            {
                await excemptionService.CreateExemptionNote(new ExemptionNote
                {
                    ExemptionID = ExcemptionId,
                    ExemptionNoteTitle = addNoteFormModel.Title,
                    ExemptionNoteDescription = addNoteFormModel.Description,
                    CreateDate = DateTime.Now,
                    IsRead = false,
                    IsDeleted = false
                });
                Close();
            }
            catch (Exception ex)
            {
                notificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Oops!", Detail = ex.Message, Duration = 5000 });
            }
        }
    }
}
