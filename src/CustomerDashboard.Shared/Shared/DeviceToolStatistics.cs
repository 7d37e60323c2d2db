/*
 * Renders a list of tools, each with its name and a progress bar whose width and text come from
 * its Usage percent. A null or empty list shows a single placeholder row instead.
 */
using CustomerDashboard.Domain.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public class DeviceToolStatistics : ComponentBase
{
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [Parameter] public List<ToolStatistics> Tools { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mt-5");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 col-md-5 text-md-end text-left");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "text-info");
        builder.AddContent(6, Loc["Tools"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col-12 col-md-7");
        builder.OpenElement(9, "ul");
        builder.AddAttribute(10, "class", "list-unstyled");
        // Null is checked before Any, so a missing parameter renders the placeholder instead of
        // throwing.
        if (Tools != null && Tools.Any())
        {
            // Items keep the order of the list as it was passed in; nothing sorts them here.
            foreach (var tool in Tools)
            {
                builder.OpenElement(11, "li");
                builder.AddAttribute(12, "class", "py-2 mb-2 px-2 border border-light");
                builder.OpenElement(13, "h6");
                builder.AddAttribute(14, "class", "mb-1");
                builder.AddContent(15, tool.Name);
                builder.CloseElement();
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "progress");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "progress-bar bg-info");
                builder.AddAttribute(20, "role", "progressbar");
                // Usage goes into the style unchanged, so the bar width follows it directly: 40
                // gives width: 40%, and values outside 0 to 100 are written as they are.
                builder.AddAttribute(21, "style", $"width: {tool.Usage}%;");
                // aria-valuenow carries the same number, while min and max are fixed at 0 and 100
                // for assistive technology.
                builder.AddAttribute(22, "aria-valuenow", tool.Usage);
                builder.AddAttribute(23, "aria-valuemin", "0");
                builder.AddAttribute(24, "aria-valuemax", "100");
                // The bar's visible label repeats the percentage, for example 75%.
                builder.AddContent(25, $"{tool.Usage}%");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(26, "li");
            builder.AddAttribute(27, "class", "py-2 mb-2 pe-2");
            builder.AddContent(28, Loc["No tool statistics"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
