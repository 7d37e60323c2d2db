/*
 * Declares online-state tracking: initialize it, then read IsOnline or take StatusChanged
 * callbacks with the new state.
 */
using Microsoft.JSInterop;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface IConnectivityService
{
    Task InitializeAsync();

    Action<bool> StatusChanged { get; set; }

    bool IsOnline { get; }
}
