// Stand-in for BlazorPro.Spinkit's SpinLoader and SpinnerType: only the parameters this program
// passes (IsLoading, Spinner); shows a plain CSS wave spinner while IsLoading.
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorPro.Spinkit
{
    /// <summary>
    /// Only Wave is defined here, while the library's SpinnerType has many more spinner kinds.
    /// </summary>
    public enum SpinnerType
    {
        Wave
    }

    public class SpinLoader : ComponentBase
    {
        private const string Bar = "<div style=\"width:6px;height:100%;background:#333;animation:sk-wave 1.2s infinite ease-in-out;animation-delay:{0}s\"></div>";

        [Parameter] public bool IsLoading { get; set; }
        [Parameter] public SpinnerType Spinner { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsLoading)
                return;
            builder.AddMarkupContent(0, "<style>@keyframes sk-wave{0%,40%,100%{transform:scaleY(.4)}20%{transform:scaleY(1)}}</style>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "sk-" + Spinner.ToString().ToLowerInvariant());
            builder.AddAttribute(3, "role", "status");
            builder.AddAttribute(4, "style", "margin:20px auto;width:50px;height:40px;display:flex;justify-content:space-between");
            builder.AddMarkupContent(5, string.Concat(new[] { "-1.2", "-1.1", "-1.0", "-0.9", "-0.8" }.Select(delay => string.Format(Bar, delay))));
            builder.CloseElement();
        }
    }
}
