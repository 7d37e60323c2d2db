// Stand-in for the dashboard's backend, which can't be had here: its REST API, its SignalR hub,
// the identity provider's sign-in, log-out and profile pages, and the telemetry ingestion.
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using CustomerDashboard.Domain.Auth;
using CustomerDashboard.Domain.Enums;
using CustomerDashboard.Domain.Events;
using CustomerDashboard.Domain.Models;
using Microsoft.AspNetCore.SignalR;

namespace CustomerDashboard.Api;

public static class StandIn
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();
        var hub = app.Services.GetRequiredService<IHubContext<NotificationHub>>();
        var logger = app.Logger;

        // Every api/ route needs a bearer token that the stand-in issued.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/api"))
            {
                var token = context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
                lock (store)
                {
                    if (!store.AccessTokens.TryGetValue(token, out var grant) || grant.ExpireOn < DateTimeOffset.UtcNow)
                    {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }

                    context.Items["user"] = store.Users.First(x => x.Id == grant.UserId);
                }
            }

            await next();
        });

        app.MapGet("/authorize", (string redirect_uri, string? email) =>
        {
            var message = "";
            if (!string.IsNullOrWhiteSpace(email))
            {
                var user = store.Users.FirstOrDefault(x => x.Email.Equals(email.Trim(), StringComparison.OrdinalIgnoreCase));
                if (user != null)
                {
                    var code = Guid.NewGuid().ToString("N");
                    lock (store) store.Codes[code] = user.Id;
                    return Results.Redirect($"{redirect_uri}?code={code}");
                }

                message = $"<p>No user has the e-mail {WebUtility.HtmlEncode(email)}.</p>";
            }

            return Results.Content($"""
                <!DOCTYPE html><html><body><h1>Sign in (identity provider stand-in)</h1>{message}
                <form method="get" action="/authorize">
                <input type="hidden" name="redirect_uri" value="{WebUtility.HtmlEncode(redirect_uri)}">
                <label>E-mail <input type="email" name="email" autofocus></label> <button type="submit">Sign in</button>
                </form></body></html>
                """, "text/html");
        });

        app.MapGet("/logout", (string? post_logout_redirect_uri) =>
            string.IsNullOrWhiteSpace(post_logout_redirect_uri) ? Results.Text("Signed out.") : Results.Redirect(post_logout_redirect_uri));

        app.MapGet("/profile", () => Results.Content(
            "<!DOCTYPE html><html><body><h1>Profile (identity provider stand-in)</h1><p>The identity provider's profile editor stands here.</p></body></html>",
            "text/html"));

        app.MapPost("/token", (AuthTicketRequest request) =>
        {
            lock (store)
            {
                string? userId;
                if (request.GrantType == GrantType.authorization_code && request.Code != null && store.Codes.Remove(request.Code, out userId) ||
                    request.GrantType == GrantType.access_token && request.RefreshToken != null && store.RefreshTokens.Remove(request.RefreshToken, out userId))
                {
                    if (request.AccessToken != null) store.AccessTokens.Remove(request.AccessToken);
                    return Results.Ok(store.Issue(userId));
                }
            }

            return Results.BadRequest();
        });

        var api = app.MapGroup("/api");
        api.MapGet("/users/me", (HttpContext context) => (User)context.Items["user"]!);

        api.MapGet("/devices", (HttpContext context) => Devices(context));

        api.MapGet("/devices/{id}", (HttpContext context, string id) =>
            Devices(context).FirstOrDefault(x => x.SerialNumber == id) is { } device ? Results.Ok(device) : Results.NotFound());

        api.MapPut("/devices/{id}", async (HttpContext context, string id, Device change) =>
        {
            var device = Devices(context).FirstOrDefault(x => x.SerialNumber == id);
            if (device == null) return Results.NotFound();
            device.Name = change.Name;
            await hub.Clients.Group(device.CustomerId).SendAsync("device-updated", new DeviceUpdated(id));
            return Results.Ok();
        });

        api.MapPut("/devices/acknowledge-alert/{id}", (HttpContext context, string id, Alert alert) =>
            AcknowledgeAsync(context, id, new List<string> { alert.Id }));

        api.MapPut("/devices/acknowledge-alerts/{id}", (HttpContext context, string id, List<string> alerts) =>
            AcknowledgeAsync(context, id, alerts));

        api.MapGet("/contact/{hubId}", (string hubId) =>
            store.ServiceHubs.FirstOrDefault(x => x.Id == hubId) is { } serviceHub ? Results.Ok(serviceHub) : Results.NotFound());

        api.MapPost("/contact", (ContactMessage message) =>
        {
            logger.LogInformation("Contact message for {device}: {subject}", message.DeviceId, message.Subject);
            lock (store) store.Messages.Add(message);
            return Results.Ok();
        });

        // To try live updates by hand.
        api.MapPost("/devices/{id}/alerts", async (HttpContext context, string id, StoredAlert alert) =>
        {
            var device = Devices(context).FirstOrDefault(x => x.SerialNumber == id);
            if (device == null) return Results.NotFound();
            alert.Id = Guid.NewGuid().ToString("N");
            alert.Timestamp = DateTimeOffset.UtcNow;
            alert.Acknowledged = false;
            lock (store) device.Alerts.Add(alert);
            await hub.Clients.Group(device.CustomerId).SendAsync("alert-created", new AlertCreated(id, alert));
            return Results.Ok(alert);
        });

        api.MapPost("/devices", async (HttpContext context, StoredDevice device) =>
        {
            device.CustomerId = ((User)context.Items["user"]!).CustomerId!;
            device.LastActivityTimestamp = DateTimeOffset.UtcNow;
            lock (store) store.Devices.Add(device);
            await hub.Clients.Group(device.CustomerId).SendAsync("devices-updated", new DevicesUpdated());
            return Results.Ok(device);
        });

        app.MapPost("/v2/track", Track);
        app.MapPost("/v2.1/track", Track);

        app.MapHub<NotificationHub>("/notificationHub");
        return app;

        List<StoredDevice> Devices(HttpContext context)
        {
            var user = (User)context.Items["user"]!;
            lock (store) return store.Devices.Where(x => x.CustomerId == user.CustomerId).ToList();
        }

        async Task<IResult> AcknowledgeAsync(HttpContext context, string id, List<string> alerts)
        {
            var device = Devices(context).FirstOrDefault(x => x.SerialNumber == id);
            if (device == null) return Results.NotFound();
            lock (store) device.Alerts.Where(x => alerts.Contains(x.Id)).ToList().ForEach(x => x.Acknowledged = true);
            await hub.Clients.Group(device.CustomerId).SendAsync("device-updated", new DeviceUpdated(id));
            return Results.Ok();
        }

        async Task<IResult> Track(HttpRequest request)
        {
            var body = request.Headers.ContentEncoding.ToString().Contains("gzip")
                ? new GZipStream(request.Body, CompressionMode.Decompress)
                : request.Body;
            var lines = (await new StreamReader(body).ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var data = JsonDocument.Parse(line).RootElement.GetProperty("data").GetProperty("baseData");
                var name = data.TryGetProperty("name", out var value) ? value.GetString() : data.TryGetProperty("message", out value) ? value.GetString() : "?";
                logger.LogInformation("Telemetry: {name}", name);
                lock (store) store.Telemetry.Add(name!);
            }

            return Results.Ok(new { itemsReceived = lines.Length, itemsAccepted = lines.Length, errors = Array.Empty<object>() });
        }
    }
}

/// <summary>
/// Stand-in for the backend's notification hub: each connection joins its customer's group.
/// </summary>
public class NotificationHub : Hub
{
    public override async Task OnConnectedAsync()
    {
        var customerId = Context.GetHttpContext()?.Request.Query["customerId"].ToString();
        if (!string.IsNullOrWhiteSpace(customerId))
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, customerId);
        }

        await base.OnConnectedAsync();
    }
}
