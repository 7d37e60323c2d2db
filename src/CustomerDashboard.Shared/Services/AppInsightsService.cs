/*
 * Sends events, traces and exceptions to Application Insights through a TelemetryClient that
 * exists only after InitializeAsync; before that, every Track method returns at once and the data
 * is lost. Each call flushes right after recording, and property values are turned into strings
 * first.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CustomerDashboard.Shared.Services;

/// <summary>
/// Sends the app's telemetry through Application Insights' TelemetryClient once InitializeAsync has set it up.
/// </summary>
public class AppInsightsService : IAppInsightsService
{
    private readonly ILogger<AppInsightsService> logger;
    /// <summary>
    /// Read once in the constructor; a missing value leaves an empty IngestionEndpoint part in the
    /// connection string.
    /// </summary>
    private readonly string? ingestionEndpoint;
    private TelemetryClient? telemetryClient;

    public AppInsightsService(ILogger<AppInsightsService> logger, IConfiguration configuration)
    {
        this.logger = logger;
        ingestionEndpoint = configuration.GetSection("ApplicationInsights:IngestionEndpoint").Value;
    }

    /// <summary>
    /// Calling it again replaces the client; nothing is awaited, so the task completes
    /// synchronously.
    /// </summary>
    public async Task InitializeAsync(string instrumentationKey, string user, string customer)
    {
        var configuration = new TelemetryConfiguration
        {
            ConnectionString = $"InstrumentationKey={instrumentationKey};IngestionEndpoint={ingestionEndpoint}"
        };
        telemetryClient = new TelemetryClient(configuration);
        // Tags every later item with the user and the customer account.
        telemetryClient.Context.User.AuthenticatedUserId = user;
        telemetryClient.Context.User.AccountId = customer;
        logger.LogDebug("Telemetry initialized for {user}", user);
    }

    public async Task TrackEventAsync(string name, Dictionary<string, object> properties = null)
    {
        if (telemetryClient == null)
        {
            return;
        }

        telemetryClient.TrackEvent(name, ToStrings(properties));
        // Flushing on each call sends each item at once instead of waiting for the next batch.
        await telemetryClient.FlushAsync(CancellationToken.None);
    }

    public async Task TrackTraceAsync(LogLevel logLevel, string source, string message, Dictionary<string, object> properties = null)
    {
        if (telemetryClient == null)
        {
            return;
        }

        var values = ToStrings(properties);
        // Set after the copied properties, so it overwrites any caller property named source.
        values["source"] = source;
        // Debug, Trace and None all fall through to Verbose.
        telemetryClient.TrackTrace(message, logLevel switch
        {
            LogLevel.Critical => SeverityLevel.Critical,
            LogLevel.Error => SeverityLevel.Error,
            LogLevel.Warning => SeverityLevel.Warning,
            LogLevel.Information => SeverityLevel.Information,
            _ => SeverityLevel.Verbose
        }, values);
        await telemetryClient.FlushAsync(CancellationToken.None);
    }

    public async Task TrackExceptionAsync(Exception ex, string message)
    {
        if (telemetryClient == null)
        {
            return;
        }

        telemetryClient.TrackException(ex, new Dictionary<string, string> { { "message", message } });
        await telemetryClient.FlushAsync(CancellationToken.None);
    }

    public bool IsInitialized() => telemetryClient != null;

    /// <summary>
    /// Null values become empty strings and a null dictionary yields an empty one, so
    /// TrackTraceAsync can always add to the result.
    /// </summary>
    private static Dictionary<string, string> ToStrings(Dictionary<string, object>? properties) =>
        properties?.ToDictionary(x => x.Key, x => x.Value?.ToString() ?? "") ?? new Dictionary<string, string>();
}
