using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JallaNo.Data.FormModels;
using JallaNo.Data.Services;
using Radzen.Blazor;

namespace JallaNo.Pages.Dialogs
{
    /// <summary>Modal form that adds a commissioner; nothing is rendered while it is hidden.</summary>
    public class AddNewCommissioner : ComponentBase
    {
        [Parameter]
        public EventCallback<bool> RefreshData { get; set; }
        [Inject]
        DisputeAwardService _disputeAwardService { get; set; }

        private bool ShowDialog;
        private AddNewCommissionerFormModel formModel = new AddNewCommissionerFormModel();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ShowDialog)
            {
                return;
            }

            builder.OpenElement(0, "div");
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
            builder.AddAttribute(14, "Icon", "person_add");
            builder.CloseComponent();
            builder.AddContent(15, " Add New Commissioner");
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
            builder.AddAttribute(26, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddAttribute(27, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(0);
                formBuilder.CloseComponent();
                BuildTextField(formBuilder, 1, "Name", "Commissioner Name: ", "Enter Commissioner Name",
                    formModel.Name, value => formModel.Name = value, () => formModel.Name);
                BuildTextField(formBuilder, 2, "ContactNo", "Contact No: ", "Enter Contact No",
                    formModel.ContactNo, value => formModel.ContactNo = value, () => formModel.ContactNo);
                BuildTextField(formBuilder, 3, "EmailAddress", "Email Address: ", "Enter Email Address",
                    formModel.EmailAddress, value => formModel.EmailAddress = value, () => formModel.EmailAddress);
                formBuilder.AddMarkupContent(4, "<button type=\"submit\" class=\"btn btn-primary\">Add Commissioner</button>");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Show()
        {
            formModel = new AddNewCommissionerFormModel();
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
            await _disputeAwardService.CreateCommissioner(formModel);
            await RefreshData.InvokeAsync(true);
            Close();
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
