/*
 * Opens a SignalR connection to the API's notification hub for the signed-in user and turns the
 * hub's messages into plain callbacks. StartAsync runs when the user authenticates and whenever
 * connectivity reports the app is online again. It builds a connection only when none exists or
 * the previous one is disconnected. Device, bulk-device and alert messages are forwarded to the
 * DeviceUpdated, DevicesUpdated and AlertReceived actions. DeviceService subscribes to these to
 * refresh its cache.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using CustomerDashboard.Domain.Events;
using CustomerDashboard.Domain.Models;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.Extensions.Logging;

namespace CustomerDashboard.Shared.Services;

public class HubClient: IHubClient
{
    private readonly ILogger<HubClient> logger;
    private readonly IUserService userService;
    private readonly IConnectivityService connectivityService;
    private readonly string apiUrl;
    private User user = null!;
    private HubConnection? hubConnection;

    public HubClient(ILogger<HubClient> logger, IConfiguration configuration, IUserService userService, IConnectivityService connectivityService)
    {
        this.logger = logger;
        this.userService = userService;
        this.connectivityService = connectivityService;
        apiUrl = configuration.GetSection("Api:BaseUri").Value;
        userService.UserAuthenticated += OnUserAuthenticated;
        this.connectivityService.StatusChanged += async isOnline =>
        {
            await ReConnectAsync(isOnline);
        };
    }

    /// <summary>
    /// Going offline does nothing here. The automatic reconnect or the next online event handles
    /// recovery.
    /// </summary>
    private async Task ReConnectAsync(bool isOnline)
    {
        if (isOnline)
        {
            logger.LogInformation("The app is connected to the internet again.");
            await StartAsync();
        }
    }
    
    private async void OnUserAuthenticated(User? e)
    {
        logger.LogDebug("HubClient start.");
        await StartAsync();
    }


    public Action<string>? DeviceUpdated { get; set; }
    public Action? DevicesUpdated { get; set; }
    public Action<string, Alert>? AlertReceived { get; set; }

    public async Task StartAsync()
    {
        // This guard stops the auth and connectivity events from creating duplicate connections. A
        // failed start leaves the connection Disconnected, so the next call rebuilds it.
        if (hubConnection != null && hubConnection.State != HubConnectionState.Disconnected) return;
        
        logger.LogDebug("********************** Start hub client*************************");
        // The user is fetched once and then kept for later reconnects. If none is returned, no
        // connection is made.
        if (user == null) user = (await userService.GetUserAsync())!;
        if (user == null) return;

        // A trailing slash is trimmed from the base URI so the hub path has a single slash. The
        // email is escaped for the query string, and the customer id and email identify the
        // subscriber.
        hubConnection = new HubConnectionBuilder()
            .WithUrl($"{apiUrl.TrimEnd('/')}/notificationHub?customerId={user.CustomerId}&email={Uri.EscapeDataString(user.Email)}", 
                options =>
                {
                })
            .AddJsonProtocol( options => 
            {
                // Case-insensitive matching lets camelCase payloads bind to the event classes'
                // properties.
                options.PayloadSerializerOptions= new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
            
            })
            .WithAutomaticReconnect().Build();
        
        
        hubConnection.Reconnecting += async e =>
        {
            var connectionState = hubConnection.State;
            await Task.CompletedTask;
        };
        
        hubConnection.On<DeviceUpdated>("device-updated", e =>
        {
            logger.LogDebug("Device update event for {device}", e.Device);
            DeviceUpdated?.Invoke(e.Device);
        });
        
        hubConnection.On<DevicesUpdated>("devices-updated", _ =>
        {
            logger.LogDebug("Devices update event.");
            DevicesUpdated?.Invoke();
        });

        hubConnection.On<AlertCreated>("alert-created", e =>
        {
            logger.LogDebug("Alert received for {device}, {alert}", e.DeviceId, e.Alert?.Code);
            // The alert is passed on with a null-forgiving operator, so handlers receive whatever
            // the payload held.
            AlertReceived?.Invoke(e.DeviceId, e.Alert!);
        });

        hubConnection.On<SubscriptionRemoved>("subscription-removed", _ =>
        {
            logger.LogDebug("Subscription removed for this client");
        });
            
        logger.LogInformation("Start hub listener");
        try
        {
            // Start failures are logged and swallowed, so callers never see an exception from
            // starting.
            await hubConnection.StartAsync();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Can't start the hub connection");
        }
    }
}
