/*
 * Declares a push client that, once started, raises callbacks for one device, for all devices, or
 * for an alert paired with a string.
 */
using CustomerDashboard.Domain.Models;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface IHubClient
{
	Action<string> DeviceUpdated { get; set; }

	Action DevicesUpdated { get; set; }

    Action<string, Alert> AlertReceived { get; set; }

	Task StartAsync();
}
