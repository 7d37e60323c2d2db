/*
 * Renders a fixed empty-state panel: a centred plug icon, a heading and a muted hint, both texts
 * looked up through the shared localizer. It takes no parameters and keeps no state, so every
 * render produces the same tree apart from the current translations.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public class NoDevices : ComponentBase
{
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "text-center p-5 m-5");
        // Raw markup is emitted as-is and not escaped, so the icon tag must stay well-formed HTML.
        builder.AddMarkupContent(2, "<i class=\"fa-light fa-plug-circle-xmark fa-4x text-muted\"></i>");
        builder.OpenElement(3, "h4");
        builder.AddAttribute(4, "class", "mt-3");
        builder.AddContent(5, Loc["No devices are connected yet."].Value);
        builder.CloseElement();
        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "text-muted");
        builder.AddContent(8, Loc["Connect a machine to see it here."].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
}
