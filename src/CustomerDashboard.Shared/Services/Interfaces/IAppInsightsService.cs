/*
 * Declares the telemetry calls. Callers initialize it with a key, a user and a customer, then
 * track events, traces with a log level and source, and exceptions; IsInitialized lets them check
 * its state first.
 */
using Microsoft.Extensions.Logging;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface IAppInsightsService
{
    Task InitializeAsync(string instrumentationKey, string user, string customer);

    Task TrackEventAsync(string name, Dictionary<string, object> properties = null);

    Task TrackTraceAsync(LogLevel logLevel, string source, string message, Dictionary<string, object> properties = null);

    Task TrackExceptionAsync(Exception ex, string message);

    bool IsInitialized();
}
