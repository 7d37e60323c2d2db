/*
 * Renders a Bootstrap spinner with a caption beneath it, both coloured by the Css parameter, which
 * defaults to text-primary.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CustomerDashboard.Shared.Shared;

public class SpinnerWithText : ComponentBase
{
    [Parameter] public string Message { get; set; } = null!;
    [Parameter] public string Css { get; set; } = "text-primary";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column align-items-center");

        builder.OpenElement(2, "div");
        // The same Css value goes on the spinner and the caption, so one class styles both.
        builder.AddAttribute(3, "class", $"spinner-border {Css}");
        builder.AddAttribute(4, "role", "status");
        // Visually hidden text gives screen readers something to announce for the status role.
        builder.AddMarkupContent(5, "<span class=\"visually-hidden\">Loading...</span>");
        builder.CloseElement();

        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", $"ps-2 mb-0 text-center {Css}");
        builder.AddContent(8, Message);
        builder.CloseElement();

        builder.CloseElement();
    }
}
