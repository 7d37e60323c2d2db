/*
 * Maps device addresses onto the DeviceDetails component, passing the route values through
 * unchanged.
 */
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CustomerDashboard.Web.Pages;

/// <summary>
/// For /device/42 only Id is set, to "42", and Navigation and Notification stay null; the two
/// longer routes fill those in order.
/// </summary>
[Route("/device/{Id}")]
[Route("/device/{Id}/{Navigation}")]
[Route("/device/{Id}/{Navigation}/{Notification}")]
public class DevicePage : ComponentBase
{
    [Parameter] public string Id { get; set; } = null!;
    [Parameter] public string? Navigation { get; set; }
    [Parameter] public string? Notification { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DeviceDetails>(0);
        builder.AddAttribute(1, nameof(DeviceDetails.Id), Id);
        builder.AddAttribute(2, nameof(DeviceDetails.Navigation), Navigation);
        builder.AddAttribute(3, nameof(DeviceDetails.Notification), Notification);
        builder.CloseComponent();
    }
}
