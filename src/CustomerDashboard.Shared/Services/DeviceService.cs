/*
 * Keeps an in-memory cache of the signed-in customer's devices, keyed by serial number, and keeps
 * it current from three sources. A 5-second timer, the hub's bulk-update signal and user sign-in
 * all call RefreshDevicesAsync, which throttles the full list fetch to one every 30 seconds.
 * Per-device hub events and alerts refetch a single device through RefreshDeviceAsync. Saves and
 * alert acknowledgements change the cache locally, raise DeviceUpdated, and then call the API.
 * GetAsync also loads service-hub contact details into a second cache, which
 * GetContactDetailsAsync only reads from.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using CustomerDashboard.Domain.Events;
using CustomerDashboard.Domain.Models;
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Timer = System.Timers.Timer;

namespace CustomerDashboard.Shared.Services;

public class DeviceService : IDeviceService
{
    private readonly ILogger<DeviceService> logger;
    private readonly IApiClient apiClient;
    private readonly IToastService toastService;
    private readonly IStringLocalizer loc;
    private readonly IStorageService storageService;
    private readonly IConnectivityService connectivityService;
    private readonly IUserService userService;

    /// <summary>
    /// Contact details keyed by the device's ServiceHub value. Entries are only added in GetAsync
    /// and are never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, ServiceHub> hubCache = new();
    
    /// <summary>
    /// Stays null until the first refresh or device fetch finishes. It is rebuilt wholesale by
    /// UpdateCache and patched per device elsewhere.
    /// </summary>
    private ConcurrentDictionary<string, DeviceViewModel>? deviceCache;
    private bool refreshInProgress;
    /// <summary>
    /// Starting at MinValue makes the first authenticated refresh pass the 30-second gate.
    /// </summary>
    private DateTime lastRefreshTime = DateTime.MinValue;
    private string cachedDevicesKey = "devices_key";
    public DeviceService(ILogger<DeviceService> logger, 
       IApiClient apiClient, 
       IHubClient hubClient, 
       IToastService toastService, 
       IStringLocalizer loc, 
       IStorageService storageService,
       IConnectivityService connectivityService,
       IUserService userService)
    {
        this.logger = logger;
        this.apiClient = apiClient;
        this.toastService = toastService;
        this.loc = loc;
        this.storageService = storageService;
        this.connectivityService = connectivityService;
        this.userService = userService;
        // The hub raises these actions, and they feed the refresh methods below.
        hubClient.AlertReceived += OnHubClientAlertReceived;
        hubClient.DeviceUpdated += OnHubClientDeviceUpdated;
        hubClient.DevicesUpdated += OnHubClientDevicesUpdated;

        // The timer fires every 5 s, but the 30-second gate in RefreshDevicesAsync means a network
        // fetch happens at most about once every 30 s.
        var timer = new Timer { Interval = 5000, AutoReset = true};
        timer.Elapsed += RefreshDevicesAsync;
        timer.Start();

        this.userService.UserAuthenticated += async user =>
        {
            logger.LogDebug("User authenticated {user}", user);
            // The key uses CustomerId, or falls back to the user Id when CustomerId is blank, so
            // each customer or user gets its own storage entry. For example, CustomerId "c7" gives
            // "devices_c7".
            cachedDevicesKey = $"devices_{ (string.IsNullOrWhiteSpace(user?.CustomerId) ? user?.Id : user?.CustomerId) }";
            await RefreshDevicesAsync();
        };

        this.userService.OnSignOut += user =>
        {
            // Setting IsInitialized to false lets consumers tell that the cache must be reloaded
            // for the next user.
            deviceCache?.Clear();
            IsInitialized = false;
            storageService.RemoveFile(cachedDevicesKey);
        };
    }

    private async void RefreshDevicesAsync(object? o, System.Timers.ElapsedEventArgs elapsedEventArgs)
    {
        logger.LogDebug("TIMER ELAPSED, refresh devices");
        await RefreshDevicesAsync();
    }

    private async void OnHubClientDevicesUpdated()
    {
        logger.LogDebug("HubClient updated");
        await RefreshDevicesAsync();
    }

    /// <summary>
    /// forced only skips the in-progress check. It does not bypass the authentication or 30-second
    /// checks.
    /// </summary>
    public async Task RefreshDevicesAsync(bool forced = false)
    {
        if (refreshInProgress && forced == false) return;
        refreshInProgress = true;
        var sw = Stopwatch.StartNew();
        try
        {
            var isAuth = userService.IsUserAuthenticated();
            var secondsElapsed = DateTime.Now.Subtract(lastRefreshTime).TotalSeconds;
            if (!isAuth)
            {
                logger.LogTrace("#refresh > False. User authenticated: {auth}", isAuth);
                // This backdates the last refresh to 28 s ago, so the 30-second gate opens about 2
                // s later and the next timer tick retries once the user signs in.
                lastRefreshTime = DateTime.Now.AddSeconds(-28);
                refreshInProgress = false;
                sw.Stop();
                return;
            }

            if (secondsElapsed < 30)
            {
                logger.LogTrace("#refresh > False. Seconds elapsed: {sec}", secondsElapsed);
                refreshInProgress = false;
                sw.Stop();
                return;
            }
            var devices = await apiClient.GetAsync<List<DeviceViewModel>>("api/devices");
            // An empty or null response leaves the old cache and lastRefreshTime untouched, so the
            // next timer tick fetches again. NewDataReceived is still raised.
            if (devices != null && devices.Any())
            {
                lastRefreshTime = DateTime.Now;
                UpdateCache(devices);
            }
            NewDataReceived?.Invoke();
        }
        catch (Exception e)
        {
            // Don't retry for 500 ms
            lastRefreshTime = DateTime.Now.AddMilliseconds(-29_500);
            logger.LogWarning(e, "#refresh > ");
        }
        finally
        {
            refreshInProgress = false;
            // This is set even when the refresh was skipped or failed, so it means an attempt has
            // finished, not that data arrived.
            IsInitialized = true;

            logger.LogDebug("#refresh devices end in {ms}", sw.ElapsedMilliseconds);
            sw.Stop();
            // Every path through the try guarantees a non-null cache here. Only the early
            // in-progress return can leave it null.
            deviceCache ??= new ConcurrentDictionary<string, DeviceViewModel>();
        }
    }

    /// <summary>
    /// The cache is replaced instead of merged, so devices missing from the latest list drop out.
    /// </summary>
    private void UpdateCache(List<DeviceViewModel> devices)
    {
        if (deviceCache == null)
        {
            deviceCache = new ConcurrentDictionary<string, DeviceViewModel>();
        }
        else
        {
            deviceCache?.Clear();
        }
        
        // Save in cache    
        foreach (var device in devices)
        {
            // TryAdd keeps the first device when two share a serial number.
            deviceCache?.TryAdd(device.SerialNumber, device);
        }    
    }

    private async void OnHubClientDeviceUpdated(string deviceId)
    {
        await RefreshDeviceAsync(deviceId);
    }
    
    private async void OnHubClientAlertReceived(string deviceId, Alert alert)
    {
        logger.LogDebug("Hub received an alert {alert}", alert);
        await RefreshDeviceAsync(deviceId);
    }
    
    public Action<DeviceViewModel?>? DeviceUpdated { get; set; }
    public Action? NewDataReceived { get; set; }

    /// <summary>
    /// The device is stored under the id passed in, not its SerialNumber. It bypasses the 30-second
    /// throttle.
    /// </summary>
    public async Task RefreshDeviceAsync(string id)
    {
        if (!connectivityService.IsOnline)
        {
            logger.LogTrace("Can't refresh device, the app is offline.");
            return;
        }
        var device = await apiClient.GetAsync<DeviceViewModel>($"api/devices/{id}");
        if (device == null) return;

        (deviceCache ??= new ConcurrentDictionary<string, DeviceViewModel>())[id] = device;
        // The log shows the newest alert by Timestamp.
        logger.LogDebug("Device updated {device}, last alert: {alert}", device, device?.Alerts?.OrderByDescending(x => x.Timestamp).FirstOrDefault());
        DeviceUpdated?.Invoke(device);
        NewDataReceived?.Invoke();
    }

    
    public List<DeviceViewModel>? Devices => deviceCache?.Values.ToList();

    public bool IsInitialized { get; private set; }

    public async Task<DeviceViewModel?> GetAsync(string id)
    {
        try
        {
            // An empty cache triggers a full refresh. That refresh may be skipped by the
            // in-progress or 30-second checks, so the lookup below can still miss.
            if (deviceCache == null || deviceCache.Any() == false)
            {
                logger.LogDebug("Nothing in the cache for {id}", id);
                await RefreshDevicesAsync();
            }
            if (deviceCache == null) return null;
            
            deviceCache.TryGetValue(id, out var device);
            // Contact details are fetched only once per distinct ServiceHub value. Whatever the
            // API returns is stored, and later lookups reuse it.
            if (string.IsNullOrWhiteSpace(device?.ServiceHub) == false && hubCache.TryGetValue(device.ServiceHub, out _) == false)
            {
                var serviceHub = await apiClient.GetAsync<ServiceHub>($"api/contact/{device.ServiceHub}");
                hubCache.TryAdd(device.ServiceHub, serviceHub);
            }
            return await Task.FromResult(device);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Device {id}", id);
            return await Task.FromResult<DeviceViewModel?>(null);
        }
    }

    public async Task SaveAsync(DeviceViewModel device)
    {
        if (connectivityService.IsOnline == false)
        {
            logger.LogTrace("Can't save device, the app is offline.");
            toastService.ShowWarning(loc["The app is offline."]);
            return;
        }
        var result = await apiClient.PutAsync($"api/devices/{device.SerialNumber}", device);
        // A null response goes to the success branch, as does a successful status.
        if (result != null && result.IsSuccessStatusCode == false)
        {
            var error = await result.Content.ReadAsStringAsync();
            toastService.ShowError(error);
        }
        else
        {
            // This assumes the cache already exists, which holds after any completed refresh.
            deviceCache![device.SerialNumber] = device;
            DeviceUpdated?.Invoke(device);
            toastService.ShowSuccess(loc["Device successfully updated."]);
        }
    }

    public async Task SetAcknowledgedAsync(AlertViewModel model)
    {
        // Already-acknowledged alerts are ignored, so no duplicate API call is made.
        if (model.Acknowledged) return;
            
        logger.LogDebug("SetAcknowledgedAsync {alert}", model);

        var device = await GetAsync(model.DeviceId);
        if (device == null) return;
        var alert = device.Alerts?.FirstOrDefault(x => x.Id == model.Id);
        if (alert != null)
        {
            // The cached alert is changed and DeviceUpdated raised before the server call, so the
            // UI reflects the acknowledgement immediately.
            alert.Acknowledged = true;
            deviceCache![model.DeviceId] = device;
        }

        DeviceUpdated?.Invoke(device);

        await apiClient.PutAsync($"api/devices/acknowledge-alert/{model.DeviceId}", model);
    }

    public async Task SetAcknowledgedAsync(string deviceId, List<string> alerts)
    {
        logger.LogDebug("SetAcknowledgedAsync device: {device}, alerts: {alert}", deviceId, alerts.Count);
            
        var device = await GetAsync(deviceId);
        if (device == null) return;
        // Ids with no matching alert are skipped. DeviceUpdated and the API call still run even if
        // none matched.
        alerts.ForEach(alertId =>
        {
            var alert = device.Alerts?.FirstOrDefault(x => x.Id == alertId);
            if (alert == null) return;
            alert.Acknowledged = true;
            deviceCache![deviceId] = device;
        });

        DeviceUpdated?.Invoke(device);
            
        await apiClient.PutAsync($"api/devices/acknowledge-alerts/{deviceId}", alerts);
    }

    public async Task<ServiceHub?> GetContactDetailsAsync(DeviceViewModel device)
    {
        // This returns null until GetAsync has loaded the hub for this device's ServiceHub.
        hubCache.TryGetValue(device.ServiceHub, out var val);
        return await Task.FromResult(val); 
    }
}
