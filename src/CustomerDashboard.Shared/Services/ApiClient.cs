/*
 * Sends versioned, bearer-authenticated JSON requests to a REST API through one shared HttpClient.
 * The constructor reads Api:Version, defaulting to "1.0", and the optional Api:BaseUri. Before
 * each GET, POST or PUT, SetHeadersAsync reloads the ticket from storage and renews it through
 * ObtainAuthTicket when it reports ShouldRenew. If no ticket is left, it throws
 * UnauthorizedAccessException, which the public methods catch and turn into default or null.
 * Headers go on DefaultRequestHeaders, so they apply to every later request on this HttpClient,
 * and failures other than auth are logged and, for POST and PUT, shown as an error toast.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using CustomerDashboard.Domain.Auth;
using CustomerDashboard.Domain.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace CustomerDashboard.Shared.Services;

/// <summary>
/// Rest API client
/// </summary>
public class ApiClient : IApiClient
{
    private readonly ILogger<ApiClient> logger;
    private readonly IStorageService storageService;
    private readonly IToastService toastService;
    private readonly HttpClient httpClient;
    private readonly string version;
    private AuthTicket? authTicket;
    /// <summary>
    /// Guards against re-entry: a caller that arrives while a refresh is awaiting skips the refresh
    /// and goes on with the ticket it has just loaded.
    /// </summary>
    private bool refreshInProgress;

    public ApiClient(
        HttpClient httpClient,
        ILogger<ApiClient> logger,
        IConfiguration configuration,
        IStorageService storageService,
        IToastService toastService)
    {
        this.httpClient = httpClient;
        this.logger = logger;
        this.storageService = storageService;
        this.toastService = toastService;

        version = configuration.GetSection("Api:Version")?.Value ?? "1.0";

        var baseUri = configuration.GetSection("Api:BaseUri")?.Value;

        // A blank setting leaves BaseAddress as the injected client already had it, and the
        // relative urls below resolve against that.
        if(!string.IsNullOrWhiteSpace(baseUri)){
            this.httpClient.BaseAddress = new Uri(baseUri);
        }

        this.logger.LogDebug("API version: {v}, base uri: {uri}", version, baseUri);
    }

    public async Task<T?> GetAsync<T>(string url)
    {
        try
        {
            await SetHeadersAsync();
            logger.LogInformation("GET Base url {base}, {url}",  httpClient.BaseAddress, url);
            // The url must not carry its own query string, because "?api-version=" is appended
            // directly; for example, "orders" with version 1.0 becomes "orders?api-version=1.0".
            var result = await httpClient.GetAsync($"{url}?api-version={version}");
            if (!result.IsSuccessStatusCode)
            {
                // A non-success status returns default without logging, the same result as a
                // missing ticket or a thrown exception.
                return default;
            }

            var json = await result.Content.ReadAsStringAsync();
            // Case-insensitive matching lets camelCase JSON bind to PascalCase properties.
            var data = JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            return data;
        }
        catch (UnauthorizedAccessException ex)
        {
            logger.LogWarning("base: {base}, fragment: {url}, exception: {message}", httpClient.BaseAddress, url, ex.Message);
            return default;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(GetAsync));
            return default;
        }
    }

    public async Task<HttpResponseMessage?> PostAsync(string url, object data, string? queryParameters = null)
    {
        try
        {
            var json = JsonSerializer.Serialize(data);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            await SetHeadersAsync();
            if (!string.IsNullOrWhiteSpace(queryParameters))
            {
                // Normalizes extra parameters to start with exactly one "&": both "a=1" and "&a=1"
                // give "orders?api-version=1.0&a=1".
                queryParameters = $"&{queryParameters.TrimStart('&')}";
            }

            logger.LogInformation("POST Base url {base}, {url}", httpClient.BaseAddress, url);

            // The response is returned whatever its status, so the caller must check it.
            return await httpClient.PostAsync($"{url}?api-version={version}{queryParameters}", content);
        }
        catch (UnauthorizedAccessException ex)
        {
            logger.LogWarning(ex.Message);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(PostAsync));
            toastService.ShowError(ex.Message);
            return null;
        }
    }

    public async Task<HttpResponseMessage?> PutAsync(string url, object data)
    {
        try
        {
            var json = JsonSerializer.Serialize(data);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            await SetHeadersAsync();
            // Unlike PostAsync, no extra query parameters are accepted and the url is not logged.
            return await httpClient.PutAsync($"{url}?api-version={version}", content);
        }
        catch (UnauthorizedAccessException ex)
        {
            logger.LogWarning(ex.Message);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(PutAsync));
            toastService.ShowError(ex.Message);
            return null;
        }
    }

    /// <summary>
    /// AuthTicketRequest
    /// </summary>
    public async Task<AuthTicket?> ObtainAuthTicket(AuthTicketRequest ticketRequest)
    {
        try
        {
            var data = JsonSerializer.Serialize(ticketRequest);
            var content = new StringContent(data, Encoding.UTF8, "application/json");
            // Does not call SetHeadersAsync, so it needs no stored ticket and can run from
            // RefreshTicketAsync without recursing.
            var result = await httpClient.PostAsync($"token?api-version={version}", content);
            if (!result.IsSuccessStatusCode)
            {
                return null;
            }

            var json = await result.Content.ReadAsStringAsync();
            var ticket = JsonSerializer.Deserialize<AuthTicket>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            return ticket;
        }
        catch (Exception ex)
        {
            // Any failure, including bad JSON, returns null, which RefreshTicketAsync treats as
            // "no new ticket".
            logger.LogWarning(ex, nameof(ObtainAuthTicket));
            return null;
        }
    }

    /// <summary>
    /// Exchanges the stored access and refresh tokens for a new ticket. On success it saves the
    /// ticket to storage and the field; otherwise the old ticket stays in place.
    /// </summary>
    private async Task RefreshTicketAsync()
    {
        if (refreshInProgress)
        {
            return;
        }

        refreshInProgress = true;
        try
        {
            logger.LogDebug("#refresh ticket");
            // The null-forgiving use below throws inside the try if storage returns no ticket, and
            // that is only logged.
            authTicket = await storageService.GetAuthTicketAsync();
            var ticketRequest = new AuthTicketRequest
            {
                GrantType = GrantType.access_token,
                RefreshToken = authTicket!.RefreshToken,
                AccessToken = authTicket.AccessToken
            };

            var newTicket = await ObtainAuthTicket(ticketRequest);
            if (newTicket != null)
            {
                logger.LogDebug("Ticket refreshed. Valid until {time}", newTicket.ExpireOn.ToString(CultureInfo.InvariantCulture));
                await storageService.SaveAuthTicketAsync(newTicket);
                authTicket = newTicket;
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex.Message);
        }

        // Placed after the catch so the flag resets after success and after a caught exception
        // alike.
        refreshInProgress = false;
    }

    private async Task SetHeadersAsync()
    {
        authTicket = await storageService.GetAuthTicketAsync();
        if (authTicket is { ShouldRenew: true })
        {
            await RefreshTicketAsync();
        }

        if (authTicket == null)
        {
            throw new UnauthorizedAccessException();
        }

        // Clearing first keeps Add from duplicating the locale header set by an earlier call.
        httpClient.DefaultRequestHeaders.Clear();
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authTicket.AccessToken);
        var culture = storageService.GetCulture();
        httpClient.DefaultRequestHeaders.Add("locale", string.IsNullOrWhiteSpace(culture) ? "en-US" : culture!);
    }

    /// <summary>
    /// Clear the credentials
    /// </summary>
    public void ClearCredentials()
    {
        // Only the in-memory field is cleared; SetHeadersAsync reads the ticket from storage again
        // on the next request.
        authTicket = null;
    }
}
