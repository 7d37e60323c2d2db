/*
 * Declares acknowledging one alert or all alerts of a device, and reading the combined alert list.
 */
using CustomerDashboard.Shared.Models;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface INotificationService
{
	Task SetAcknowledgedAsync(AlertViewModel alert);

    Task SetAcknowledgedAsync(string deviceId);

    List<AlertViewModel> Alerts { get; }
}
