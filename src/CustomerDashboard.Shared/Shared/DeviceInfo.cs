/*
 * Renders a device's details as a definition list of label and value pairs: type, serial number,
 * last activity in local time and the number of unacknowledged alerts. Each pair is written by
 * RenderLine inside its own region.
 */
using CustomerDashboard.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public class DeviceInfo : ComponentBase
{
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [Parameter] public DeviceViewModel Model { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mt-5");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 col-md-5 text-md-end text-left");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "text-info");
        builder.AddContent(6, Loc["Details"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col-12 col-md-7");
        builder.OpenElement(9, "dl");
        builder.AddAttribute(10, "class", "row");
        // RenderLine numbers its elements from 0 on every call; the regions keep those repeated
        // numbers apart so the renderer can diff each pair.
        builder.OpenRegion(11);
        RenderLine(builder, Loc["Type"].Value, Model.TypeName);
        builder.CloseRegion();
        builder.OpenRegion(12);
        RenderLine(builder, Loc["Serial number"].Value, Model.SerialNumber);
        builder.CloseRegion();
        builder.OpenRegion(13);
        // The offset is converted to the running app's local time and formatted with the current
        // culture's short date and short time patterns.
        RenderLine(builder, Loc["Last activity"].Value,
            $"{Model.LastActivityTimestamp.LocalDateTime.ToShortDateString()} {Model.LastActivityTimestamp.LocalDateTime.ToShortTimeString()}");
        builder.CloseRegion();
        builder.OpenRegion(14);
        // Shows 0 rather than hiding the line when nothing is unacknowledged.
        RenderLine(builder, Loc["Alerts"].Value, Model.UnacknowledgedAlertsCount.ToString());
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static because it only writes to the builder; the label and the value each take half of the
    /// row width.
    /// </summary>
    private static void RenderLine(RenderTreeBuilder builder, string label, string? value)
    {
        builder.OpenElement(0, "dt");
        builder.AddAttribute(1, "class", "col-6 fw-normal text-muted");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenElement(3, "dd");
        builder.AddAttribute(4, "class", "col-6");
        builder.AddContent(5, value);
        builder.CloseElement();
    }
}
