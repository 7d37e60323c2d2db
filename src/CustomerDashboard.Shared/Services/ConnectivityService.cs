/*
 * Tracks whether the browser is online by importing a JavaScript module, registering this object
 * with it and taking the first status from that call. Later changes come back through
 * OnStatusChanged, which updates IsOnline and then raises StatusChanged.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace CustomerDashboard.Shared.Services;

/// <summary>
/// Follows the browser's connection through wwwroot/connectivity.js.
/// </summary>
public class ConnectivityService : IConnectivityService
{
    private readonly ILogger<ConnectivityService> logger;
    private readonly IJSRuntime jsRuntime;
    private DotNetObjectReference<ConnectivityService>? reference;

    public ConnectivityService(ILogger<ConnectivityService> logger, IJSRuntime jsRuntime)
    {
        this.logger = logger;
        this.jsRuntime = jsRuntime;
    }

    public Action<bool>? StatusChanged { get; set; }

    /// <summary>
    /// Assumed online until InitializeAsync reads the real state.
    /// </summary>
    public bool IsOnline { get; private set; } = true;

    public async Task InitializeAsync()
    {
        // The reference doubles as a flag, so only the first call imports and registers.
        if (reference != null)
        {
            return;
        }

        reference = DotNetObjectReference.Create(this);
        var module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/CustomerDashboard.Shared/connectivity.js");
        IsOnline = await module.InvokeAsync<bool>("register", reference);
        logger.LogDebug("Online: {online}", IsOnline);
    }

    [JSInvokable]
    public void OnStatusChanged(bool isOnline)
    {
        logger.LogInformation("Online: {online}", isOnline);
        IsOnline = isOnline;
        // Subscribers get the new value only after IsOnline already holds it.
        StatusChanged?.Invoke(isOnline);
    }
}
