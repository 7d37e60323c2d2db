/*
 * Renders one device as a card that links to device/ followed by its serial number. The card shows
 * the device image, a DeviceStatus component given the status and machine state, the display name,
 * and a badge with the alert count.
 */
using CustomerDashboard.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public class DeviceCard : ComponentBase
{
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [Parameter] public DeviceViewModel Model { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", $"device/{Model.SerialNumber}");
        builder.AddAttribute(2, "class", "card h-100 shadow-sm text-decoration-none text-reset");

        builder.OpenElement(3, "img");
        // Model.Image is appended as is to the shared images folder of this library's static
        // content; a null Image leaves just the folder path.
        builder.AddAttribute(4, "src", "_content/CustomerDashboard.Shared/images/" + Model.Image);
        builder.AddAttribute(5, "class", "card-img-top");
        builder.AddAttribute(6, "alt", Model.DisplayName);
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card-body p-2 text-center");
        // Status and MachineState are passed as component parameters by name, so they must match
        // the parameter names on DeviceStatus.
        builder.OpenComponent<DeviceStatus>(9);
        builder.AddAttribute(10, "Status", Model.Status);
        builder.AddAttribute(11, "MachineState", Model.MachineState);
        builder.CloseComponent();
        builder.OpenElement(12, "h6");
        builder.AddAttribute(13, "class", "card-title mt-2 mb-0");
        builder.AddContent(14, Model.DisplayName);
        builder.CloseElement();

        // The badge appears only for a positive count; zero or a negative count shows nothing.
        if (Model.UnacknowledgedAlertsCount > 0)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "badge rounded-pill text-bg-danger mt-2");
            builder.AddMarkupContent(17, "<i class=\"fa-light fa-triangle-exclamation\"></i> ");
            // With three unacknowledged alerts the badge reads 3, followed by the localized word
            // for Alerts.
            builder.AddContent(18, $"{Model.UnacknowledgedAlertsCount} {Loc["Alerts"].Value}");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
