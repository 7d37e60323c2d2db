/*
 * Lists a device's alerts newest first, with buttons to acknowledge one alert or all of them.
 * Clicking an alert opens it by storing its Id in openAlertId. An open alert shows its code and,
 * if it is still unacknowledged, an Acknowledge button, and only one alert is open at a time. Each
 * acknowledgement goes through the notification service and is then recorded as a telemetry event.
 */
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public class DeviceAlerts : ComponentBase
{
    /// <summary>
    /// Starts at InitialAlertId, then follows the last clicked alert; an open alert closes only
    /// when another one is opened.
    /// </summary>
    private string? openAlertId;
    [Inject] private INotificationService NotificationService { get; set; } = null!;
    [Inject] private IAppInsightsService AppInsightsService { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [Parameter] public string DeviceId { get; set; } = null!;
    [Parameter] public List<AlertViewModel> Models { get; set; } = null!;
    [Parameter] public string? InitialAlertId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A sorted copy is made on every render, so the parameter list keeps its own order; a null
        // Models renders as an empty list.
        var alerts = Models?.OrderByDescending(x => x.Timestamp).ToList() ?? new List<AlertViewModel>();

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mt-5");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 col-md-5 text-md-end text-left");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "text-info");
        builder.AddContent(6, Loc["Alerts"].Value);
        builder.CloseElement();
        // The Acknowledge all button shows only while at least one alert is unacknowledged.
        if (alerts.Any(x => x.Acknowledged == false))
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "btn btn-sm btn-outline-primary btn-rounded mb-2");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcknowledgeAllAsync));
            builder.AddContent(11, Loc["Acknowledge all"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-12 col-md-7");
        builder.OpenElement(14, "ul");
        builder.AddAttribute(15, "class", "list-unstyled");
        foreach (var alert in alerts)
        {
            builder.OpenElement(16, "li");
            builder.AddAttribute(17, "class", $"py-2 mb-2 px-2 border border-{alert.SeverityCss} cursor-pointer {alert.AcknowledgedBkgCss}");
            // The lambda captures this iteration's alert, so each row opens its own alert, and the
            // callback re-renders to show the details.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => openAlertId = alert.Id));
            builder.OpenElement(19, "i");
            builder.AddAttribute(20, "class", alert.SeverityIconCss);
            builder.CloseElement();
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", $"ms-2 {alert.AcknowledgedCss}");
            builder.AddContent(23, alert.MessageFormatted);
            builder.CloseElement();
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "small text-muted");
            builder.AddContent(26, alert.TimestampFormatted);
            builder.CloseElement();

            // Ids are compared as strings, so alerts that share an Id would all open together.
            if (alert.Id == openAlertId)
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "small mt-2");
                builder.AddContent(29, $"{Loc["Code"].Value}: {alert.Code}");
                builder.CloseElement();
                if (alert.Acknowledged == false)
                {
                    builder.OpenElement(30, "button");
                    builder.AddAttribute(31, "type", "button");
                    builder.AddAttribute(32, "class", "btn btn-sm btn-primary btn-rounded mt-2");
                    builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcknowledgeAsync(alert)));
                    // Stops the click from also reaching the row's own onclick handler.
                    builder.AddEventStopPropagationAttribute(34, "onclick", true);
                    builder.AddContent(35, Loc["Acknowledge"].Value);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        // A placeholder row inside the same list when there are no alerts.
        if (!alerts.Any())
        {
            builder.OpenElement(36, "li");
            builder.AddAttribute(37, "class", "py-2 mb-2 pe-2");
            builder.AddContent(38, Loc["No alerts"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Read only once, at initialization, so later changes to InitialAlertId don't move the
        // open alert.
        openAlertId = InitialAlertId;
    }

    private async Task AcknowledgeAsync(AlertViewModel alert)
    {
        // The alerts that DeviceDetails hands in come from the device and carry no DeviceId.
        alert.DeviceId ??= DeviceId;
        // Telemetry is sent only after this call returns; an exception here skips it.
        await NotificationService.SetAcknowledgedAsync(alert);
        await AppInsightsService.TrackEventAsync("acknowledge-alert",
            new Dictionary<string, object> { { "device", DeviceId }, { "alert", alert.Id } });
    }

    private async Task AcknowledgeAllAsync()
    {
        // Passes only the device Id, unlike AcknowledgeAsync, which passes the alert object.
        await NotificationService.SetAcknowledgedAsync(DeviceId);
        await AppInsightsService.TrackEventAsync("acknowledge-alerts", new Dictionary<string, object> { { "device", DeviceId } });
    }
}
