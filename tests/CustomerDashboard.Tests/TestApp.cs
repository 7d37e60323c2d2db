/*
 * Starts the API from StandIn on a loopback port, then builds a bunit context whose configuration
 * points every service endpoint at that API and at a temporary storage folder. Tests resolve
 * services through Get, which always reads the current Context; NewContext swaps in a fresh one on
 * the same storage. SignInAsync and PostAsync require the API to be running, and PostAsync also
 * needs a ticket saved by an earlier sign-in.
 */
using System.Net;
using System.Net.Http.Json;
using Bunit;
using CustomerDashboard.Api;
using CustomerDashboard.Shared.Services;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CustomerDashboard.Tests;

/// <summary>
/// The stand-in API on a free loopback port, and a bunit context holding the services as the app registers them.
/// </summary>
public sealed class TestApp : IAsyncDisposable
{
    private readonly WebApplication api;

    private TestApp(WebApplication api, string storage)
    {
        this.api = api;
        // The address is read after start so it holds the port the system actually bound; the
        // trailing slash lets relative paths be appended.
        ApiUri = api.Urls.First().TrimEnd('/') + "/";
        Storage = storage;
        // Authority, logout, profile and telemetry all point at the local API so that no
        // configured call leaves the machine.
        Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Api:BaseUri"] = ApiUri,
            ["Auth:Authority"] = ApiUri.TrimEnd('/'),
            ["Auth:ClientId"] = "customer-dashboard",
            ["Auth:RedirectUri"] = "http://localhost/redirect",
            ["Auth:LogOutUri"] = ApiUri + "logout",
            ["Auth:EditProfileUri"] = ApiUri + "profile",
            ["ApplicationInsights:InstrumentationKey"] = Guid.Empty.ToString(),
            ["ApplicationInsights:IngestionEndpoint"] = ApiUri,
            ["Storage:Path"] = storage
        }).Build();
        Context = NewContext();
    }

    public string ApiUri { get; }

    public string Storage { get; }

    public IConfiguration Configuration { get; }

    public BunitContext Context { get; private set; }

    public Store Store => api.Services.GetRequiredService<Store>();

    public T Get<T>() where T : notnull => Context.Services.GetRequiredService<T>();

    public static async Task<TestApp> StartAsync(string? storage = null)
    {
        // Port 0 asks the system for any free port, so parallel test apps do not collide.
        var api = StandIn.Build(["--urls", "http://127.0.0.1:0"]);
        await api.StartAsync();
        // Without a storage path, a new temporary folder is used; DisposeAsync deletes it.
        return new TestApp(api, storage ?? Directory.CreateTempSubdirectory().FullName);
    }

    /// <summary>
    /// A new context on the same storage, as when the app starts again.
    /// </summary>
    public BunitContext NewContext()
    {
        var context = new BunitContext();
        context.Services.AddSingleton(Configuration);
        context.Services.AddCustomerDashboard(Configuration);
        // The connectivity module is mocked so that its register call succeeds without a browser.
        context.JSInterop.SetupModule("./_content/CustomerDashboard.Shared/connectivity.js").Setup<bool>("register", _ => true).SetResult(true);
        // Assigning Context here makes later Get calls resolve from the new container.
        return Context = context;
    }

    /// <summary>
    /// Signs in as the app does: the stand-in's sign-in form gives a code, which UserService exchanges.
    /// </summary>
    public async Task<bool> SignInAsync(string email = "lab@dental-lab.example")
    {
        Get<IDeviceService>();
        var code = await GetCodeAsync(email);
        return await Get<IUserService>().CompleteSignInAsync(code);
    }

    public async Task<string> GetCodeAsync(string email)
    {
        // Redirects are not followed, so the 302 and its Location header, which carries the code,
        // can be read.
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var response = await client.GetAsync($"{ApiUri}authorize?redirect_uri=http://localhost/redirect&email={email}");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // Everything after the first "code=" in the query is taken as the code.
        return response.Headers.Location!.Query.Split("code=")[1];
    }

    /// <summary>
    /// Calls the stand-in's API with the saved ticket, as a test's own call.
    /// </summary>
    public async Task<HttpResponseMessage> PostAsync(string url, object body)
    {
        using var client = new HttpClient();
        var ticket = await Get<IStorageService>().GetAuthTicketAsync();
        // Throws if no sign-in has saved a ticket.
        client.DefaultRequestHeaders.Authorization = new("Bearer", ticket!.AccessToken);
        return await client.PostAsJsonAsync(ApiUri + url, body);
    }

    public string Uri => Get<NavigationManager>().Uri;

    public async ValueTask DisposeAsync()
    {
        // The context goes before the API it calls, and the storage folder is deleted last, even
        // when the caller supplied it.
        await Context.DisposeAsync();
        await api.DisposeAsync();
        Directory.Delete(Storage, true);
    }
}
