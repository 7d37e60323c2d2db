/*
 * Registers the dashboard's shared services for one app, reading the sign-in options from the
 * configuration's Auth section. Nearly every service is scoped, so each circuit gets its own set,
 * while the localizer and the two storage and API interfaces forward to one shared registration.
 */
using CustomerDashboard.Shared.Auth;
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Shared.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Services;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the dashboard's services, one set for each Blazor circuit.
    /// </summary>
    public static IServiceCollection AddCustomerDashboard(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddLocalization();
        // A component that asks for the plain IStringLocalizer gets the localizer of
        // SharedTranslation, so it reads the shared texts.
        services.AddScoped<IStringLocalizer>(sp => sp.GetRequiredService<IStringLocalizer<SharedTranslation>>());
        services.Configure<AuthOptions>(configuration.GetSection("Auth"));
        services.AddHttpClient<ApiClient>();
        // IApiClient resolves the typed ApiClient once per scope, so that scope keeps one
        // HttpClient from the factory.
        services.AddScoped<IApiClient>(sp => sp.GetRequiredService<ApiClient>());
        services.AddScoped<StorageService>();
        // The interface forwards to the one scoped StorageService, so a folder chosen through the
        // concrete class also applies to every user of IStorageService in that scope.
        services.AddScoped<IStorageService>(sp => sp.GetRequiredService<StorageService>());
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IConnectivityService, ConnectivityService>();
        services.AddScoped<IAppInsightsService, AppInsightsService>();
        services.AddScoped<IToastService, ToastService>();
        services.AddScoped<IHubClient, HubClient>();
        services.AddScoped<IDeviceService, DeviceService>();
        services.AddScoped<INotificationService, NotificationService>();
        return services;
    }
}
