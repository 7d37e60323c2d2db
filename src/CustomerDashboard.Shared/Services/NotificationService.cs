/*
 * Builds a flat alert list from the devices held by the device service and passes acknowledgements
 * back to it. Alerts is rebuilt on every read, and each alert is stamped with its device's serial
 * number and display name. Acknowledging by device matches on those stamped serial numbers.
 */
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace CustomerDashboard.Shared.Services;

public class NotificationService : INotificationService
{
    private readonly ILogger<NotificationService> logger;
    private readonly IDeviceService deviceService;

    public NotificationService(
		ILogger<NotificationService> logger,
		IDeviceService deviceService)
	{
		this.logger = logger;
		this.deviceService = deviceService;
	}

	public async Task SetAcknowledgedAsync(AlertViewModel alert)
	{
		await deviceService.SetAcknowledgedAsync(alert);
	}

    public async Task SetAcknowledgedAsync(string deviceId)
    {
		// An empty or whitespace deviceId selects the unacknowledged alerts of every device.
		var alerts = Alerts.Where(x => x.Acknowledged == false && (string.IsNullOrWhiteSpace(deviceId) == true || x.DeviceId == deviceId)).ToList();
		// Without a deviceId the device list comes from the alerts with no Distinct, so a device
		// with two pending alerts gets two calls, each with both ids. With a deviceId, a device
		// with no pending alerts still gets one call with an empty list.
		var devices = string.IsNullOrWhiteSpace(deviceId) == false ? new List<string> { deviceId } : alerts.Select(x => x.DeviceId);

        foreach (var device in devices)
            await deviceService.SetAcknowledgedAsync(device, alerts.Where(x => x.DeviceId == device).Select(x => x.Id).ToList());
    }

    public List<AlertViewModel> Alerts
    {
		get {
			var alerts = new List<AlertViewModel>();

			if (deviceService.Devices == null)
				return alerts;

			deviceService.Devices.Where(device => device.Alerts != null).ToList().ForEach(device =>
			{
				// Writes DeviceId and DeviceName onto the alert objects held by the device service
				// itself, not onto copies made here.
				device.Alerts.ForEach(x => { x.DeviceId = device.SerialNumber; x.DeviceName = device.DisplayName; alerts.Add(x); });
			});
			logger.LogDebug("======> Total alerts {c}, Last alert {alert}", alerts.Count, alerts?.OrderByDescending(x => x.Timestamp).FirstOrDefault());
			// Newest first; the log line sorts on its own only to pick the latest alert.
			return alerts.OrderByDescending(x => x.Timestamp).ToList();
		}
    }
}
