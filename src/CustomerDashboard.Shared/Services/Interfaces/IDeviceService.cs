/*
 * Declares the device store that NotificationService reads from. It offers a cached Devices list,
 * refresh, get and save, acknowledging one alert or a set of alert ids, a contact lookup, and
 * callbacks for new data and single-device updates.
 */
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Domain.Models;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface IDeviceService
{
	Action NewDataReceived { get; set; }

	Action<DeviceViewModel> DeviceUpdated { get; set; }

	List<DeviceViewModel> Devices { get; }

	Task RefreshDevicesAsync(bool forced = false);

	Task RefreshDeviceAsync(string id);

	Task<DeviceViewModel> GetAsync(string id);

	Task SaveAsync(DeviceViewModel device);

	Task SetAcknowledgedAsync(AlertViewModel model);

    /// <summary>
    /// NotificationService passes one device id with the ids of that device's unacknowledged
    /// alerts.
    /// </summary>
    Task SetAcknowledgedAsync(string deviceId, List<string> alerts);

    Task<ServiceHub> GetContactDetailsAsync(DeviceViewModel device);
	bool IsInitialized { get; }
}
