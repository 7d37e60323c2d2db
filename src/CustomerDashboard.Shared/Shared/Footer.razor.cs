/*
 * Wraps the caller-supplied Body fragment in a nav element styled as a navbar, fixed to the bottom
 * of the viewport and centered. Nothing else is rendered into it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace CustomerDashboard.Shared.Shared
{
    public class Footer : ComponentBase
    {
        [Inject] private IJSRuntime JsRuntime { get; set; }
        [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; }
        [Parameter] public RenderFragment Body { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "navbar navbar-expand fixed-bottom shadow-invert justify-content-center");
            // Body is rendered in place as child content, so the caller's markup decides every
            // item the footer shows.
            builder.AddContent(2, Body);
            builder.CloseElement();
        }
    }
}
