/*
 * Renders one labelled text input together with its validation message inside a region. Each call
 * therefore takes a single sequence number, and its inner numbers cannot clash with the caller's.
 */
using System;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace JallaNo.Pages
{
    /// <summary>Form parts that the add dialogs and the view pages render alike.</summary>
    public static class FormFields
    {
        /// <summary>Renders a labelled text input with its validation message; edits go to setValue on the receiver.</summary>
        public static void TextField(RenderTreeBuilder builder, object receiver, int sequence, string id, string label, string placeholder,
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
            // Tying the callback to receiver makes that component re-render after setValue has
            // stored the edit.
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(receiver, setValue));
            // The expression names the field in the form's EditContext. Passing the same
            // expression to ValidationMessage shows that field's messages under this input.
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
