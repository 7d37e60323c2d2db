using System.Globalization;
using System.Resources;
using Bunit;
using CustomerDashboard.Domain.Models;
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services;
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Shared.Shared;
using CustomerDashboard.Web;
using CustomerDashboard.Web.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Toast = CustomerDashboard.Shared.Shared.Toast;

namespace CustomerDashboard.Tests;

/// <summary>
/// One test a job of the app, through the app's components and services against the stand-in.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Upper bound for every wait on a rerender that follows an API or hub call.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The navigation argument names the tab to open (alerts, contact, jobs or tools in these
    /// tests), and the notification argument names an alert id.
    /// </summary>
    private static IRenderedComponent<DevicePage> OpenDevice(TestApp app, string id, string? navigation = null, string? notification = null) =>
        app.Context.Render<DevicePage>(p => p.Add(x => x.Id, id).Add(x => x.Navigation, navigation).Add(x => x.Notification, notification));

    // Inside the renderer's dispatcher, so that no background render comes between the find and the event.
    private static Task Click(IRenderedComponent<IComponent> cut, string text) =>
        cut.InvokeAsync(() => cut.FindAll("button, a").First(x => x.TextContent.Trim() == text).Click());

    [Fact]
    public async Task Sign_in_returns_to_the_saved_page_and_the_ticket_survives_a_restart()
    {
        await using var app = await TestApp.StartAsync();
        app.Get<IDeviceService>();
        User? authenticated = null;
        app.Get<IUserService>().UserAuthenticated += user => authenticated = user;
        // The stored culture fr-FR must come back as ui_locales=fr-FR on the authorize address.
        await app.Get<IUserService>().SetCultureAsync("fr-FR");

        var login = app.Context.Render<Login>();
        login.Find("button").Click();
        login.WaitForAssertion(() => Assert.StartsWith(app.ApiUri + "authorize?client_id=customer-dashboard", app.Uri), Wait);
        Assert.EndsWith("ui_locales=fr-FR", app.Uri);

        // The sign-in redirect returns to this saved address once the code is exchanged.
        app.Get<IStorageService>().SetItem("redirect", "http://localhost/device/PM7-0001");
        // Gets an authorization code for the seeded user and opens the redirect page with it, as
        // the identity provider would.
        app.Get<NavigationManager>().NavigateTo($"/redirect?code={await app.GetCodeAsync("lab@dental-lab.example")}");
        var page = app.Context.Render<SignInRedirect>();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/device/PM7-0001", app.Uri), Wait);
        // The return to the saved page forces a full load.
        Assert.True(app.Get<Bunit.TestDoubles.BunitNavigationManager>().History.First().Options.ForceLoad);
        Assert.Equal("Anna", authenticated?.FirstName);

        // A new context still finds the saved ticket in storage, so the user stays signed in, as
        // after a restart.
        app.NewContext();
        Assert.True(await app.Get<IUserService>().IsUserAuthenticatedAsync());
        Assert.Equal("Keller", (await app.Get<IUserService>().GetUserAsync())?.LastName);

        // Rendering Routes with a fresh browser id switches storage to an empty folder, so no
        // ticket is found there.
        app.NewContext().Render<Routes>(p => p.Add(x => x.Browser, Guid.NewGuid().ToString()));
        Assert.False(await app.Get<IUserService>().IsUserAuthenticatedAsync());
    }

    [Fact]
    public async Task Device_list_shows_a_card_per_device_once_signed_in()
    {
        await using var app = await TestApp.StartAsync();
        app.Context.Render<CustomerDashboard.Web.Pages.Index>();
        // Before sign-in, the device list sends the user to /login.
        Assert.Equal("http://localhost/login", app.Uri);

        await app.SignInAsync();
        var page = app.Context.Render<CustomerDashboard.Web.Pages.Index>();
        // The signed-in customer has five seeded devices, so five cards appear.
        page.WaitForAssertion(() => Assert.Equal(5, page.FindComponents<DeviceCard>().Count), Wait);
        var card = page.FindComponents<DeviceCard>().Single(x => x.Instance.Model.SerialNumber == "PM7-0001");
        Assert.Equal("device/PM7-0001", card.Find("a").GetAttribute("href"));
        Assert.Equal("_content/CustomerDashboard.Shared/images/programmill757.jpg", card.Find("img").GetAttribute("src"));
        Assert.Contains("Mill room PM7", card.Markup);
        Assert.Contains("3 Alerts", card.Markup);
    }

    [Fact]
    public async Task No_devices_shows_NoDevices()
    {
        await using var app = await TestApp.StartAsync();
        // With the store's devices cleared before sign-in, the list comes back empty.
        app.Store.Devices.Clear();
        await app.SignInAsync();
        var page = app.Context.Render<CustomerDashboard.Web.Pages.Index>();
        page.WaitForAssertion(() => Assert.Contains("No devices are connected yet.", page.Markup), Wait);
    }

    [Fact]
    public async Task Device_page_shows_the_device_and_an_unknown_one_goes_back()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var page = OpenDevice(app, "PM7-0001");
        page.WaitForAssertion(() => Assert.Contains("PM7-0001", page.FindComponent<DeviceInfo>().Markup), Wait);
        Assert.Contains("PrograMill PM7", page.Markup);
        Assert.Contains("Alerts(3)", page.Find("nav.fixed-bottom").TextContent);
        Assert.Contains("Jobs(5)", page.Find("nav.fixed-bottom").TextContent);

        OpenDevice(app, "NO-SUCH-DEVICE");
        // An unknown serial gets a 404 from the API, and the page sends the user home.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", app.Uri), Wait);
    }

    [Fact]
    public async Task Rename_saves_the_name_and_warns_when_empty_or_offline()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var toasts = app.Get<IToastService>().Toasts;
        var page = OpenDevice(app, "PM3-0002");

        // Opens the edit dialog, types the name and saves. Each step waits for its element and
        // then runs on the renderer's dispatcher.
        async Task Rename(string name)
        {
            page.WaitForElement(".edit-title", Wait);
            await page.InvokeAsync(() => page.Find(".edit-title").Click());
            page.WaitForElement("#deviceName", Wait);
            await page.InvokeAsync(() => page.Find("#deviceName").Change(name));
            await page.InvokeAsync(() => page.Find(".modal-footer .btn-primary").Click());
        }

        await Rename("Back room PM3");
        // The changed store shows that the PUT reached the API.
        page.WaitForAssertion(() => Assert.Equal("Back room PM3", app.Store.Devices.Single(x => x.SerialNumber == "PM3-0002").Name), Wait);
        page.WaitForAssertion(() => Assert.Equal("Device successfully updated.", toasts.Last().Message), Wait);
        Assert.Empty(page.FindAll(".modal"));

        await Rename(" ");
        page.WaitForAssertion(() => Assert.Equal("Device name can not be empty.", toasts.Last().Message), Wait);

        ((ConnectivityService)app.Get<IConnectivityService>()).OnStatusChanged(false);
        await Rename("Offline name");
        page.WaitForAssertion(() => Assert.Equal("The app is offline.", toasts.Last().Message), Wait);
        Assert.Equal(ToastLevel.Warning, toasts.Last().Level);
        Assert.Equal("Back room PM3", app.Store.Devices.Single(x => x.SerialNumber == "PM3-0002").Name);
    }

    [Fact]
    public async Task Alerts_open_the_notification_and_acknowledge_one_and_all()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var alerts = app.Store.Devices.Single(x => x.SerialNumber == "PM7-0001").Alerts;
        // Opens the alerts tab with alert A-2 as the notification. A-2 is listed first and in
        // bold.
        var page = OpenDevice(app, "PM7-0001", "alerts", "A-2");
        page.WaitForAssertion(() => Assert.Contains("Code: W-2001", page.Markup), Wait);
        Assert.Contains("Spindle temperature too high", page.FindAll("li")[0].TextContent);
        Assert.Contains("fw-bolder", page.FindAll("li")[0].InnerHtml);

        await Click(page, "Acknowledge");
        page.WaitForAssertion(() => Assert.True(alerts.Single(x => x.Id == "A-2").Acknowledged), Wait);
        // Acknowledging one of the three alerts lowers the tab count to two.
        page.WaitForAssertion(() => Assert.Contains("Alerts(2)", page.Find("nav.fixed-bottom").TextContent), Wait);

        await Click(page, "Acknowledge all");
        page.WaitForAssertion(() => Assert.All(alerts, x => Assert.True(x.Acknowledged)), Wait);
        // With every alert acknowledged, the tab shows no count at all.
        page.WaitForAssertion(() => Assert.DoesNotContain("Alerts(", page.Find("nav.fixed-bottom").TextContent), Wait);
    }

    [Fact]
    public async Task Contact_shows_the_service_hub_and_sends_the_form()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var toasts = app.Get<IToastService>().Toasts;
        var page = OpenDevice(app, "PM7-0001", "contact");
        page.WaitForAssertion(() => Assert.Contains("Service Hub Central Europe", page.Markup), Wait);

        // Sending with subject and message empty shows a toast and stores no message.
        await Click(page, "Send");
        page.WaitForAssertion(() => Assert.Equal("Subject and message can not be empty.", toasts.Last().Message), Wait);
        Assert.Empty(app.Store.Messages);

        await page.InvokeAsync(() => page.Find("#subject").Change("Spindle noise"));
        await page.InvokeAsync(() => page.Find("#message").Change("The spindle is loud."));
        await Click(page, "Send");
        page.WaitForAssertion(() => Assert.Equal("Message sent.", toasts.Last().Message), Wait);
        var message = Assert.Single(app.Store.Messages);
        Assert.Equal(("PM7-0001", "Spindle noise"), (message.DeviceId, message.Subject));
    }

    [Fact]
    public async Task Jobs_show_the_queue_with_colours_progress_and_no_disc()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var page = OpenDevice(app, "PM7-0001", "jobs");
        page.WaitForAssertion(() => Assert.Equal(5, page.FindComponent<DeviceJobs>().FindAll("li").Count), Wait);
        var jobs = page.FindComponent<DeviceJobs>().FindAll("li");
        Assert.Contains("#faca30", jobs[0].GetAttribute("style"));
        Assert.Contains("40%", jobs[0].TextContent);
        // The remaining time may read 29 or 30 minutes, because the seed's times are set relative
        // to the moment the store loads.
        Assert.Matches(@"-00:(29|30) h", jobs[0].TextContent);
        Assert.Contains("no_disc", jobs[2].TextContent);
        Assert.Contains("text-bg-danger text-light", jobs[4].InnerHtml);

        app.Context.Render<CustomerDashboard.Web.Pages.Index>();
        // Disposing every component must leave no handlers on the device service's events, so
        // pages unsubscribe when they are disposed.
        await app.Context.DisposeComponentsAsync();
        Assert.Null(app.Get<IDeviceService>().DeviceUpdated);
        Assert.Null(app.Get<IDeviceService>().NewDataReceived);
    }

    [Fact]
    public async Task Tools_show_the_tool_statistics()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var page = OpenDevice(app, "PM7-0001", "tools");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindComponent<DeviceToolStatistics>().FindAll("li").Count), Wait);
        Assert.Contains("Ball cutter 0.5 mm", page.Markup);
        // The third bar's width is that tool's Usage percent, 94.
        Assert.Equal("width: 94%;", page.FindAll(".progress-bar")[2].GetAttribute("style"));
    }

    [Fact]
    public async Task An_alert_from_the_hub_updates_the_open_page()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        app.NewContext();
        // In a fresh context, refreshing one device fills the device list with just that device.
        await app.Get<IDeviceService>().RefreshDeviceAsync("P710-0003");
        Assert.Equal("P710-0003", Assert.Single(app.Get<IDeviceService>().Devices!).SerialNumber);

        var page = OpenDevice(app, "P710-0003");
        page.WaitForAssertion(() => Assert.Contains("Alerts(1)", page.Find("nav.fixed-bottom").TextContent), Wait);
        // Lets the page's hub connection start before the alert is posted. A message sent earlier
        // would not reach it.
        await Task.Delay(1000);

        (await app.PostAsync("api/devices/P710-0003/alerts", new { code = "E-9", message = "Door open", severity = 0 })).EnsureSuccessStatusCode();
        page.WaitForAssertion(() => Assert.Contains("Alerts(2)", page.Find("nav.fixed-bottom").TextContent), Wait);
    }

    [Fact]
    public async Task A_ticket_due_for_renewal_is_renewed_before_the_call()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var storage = app.Get<IStorageService>();
        var ticket = (await storage.GetAuthTicketAsync())!;
        // Expiring the ticket now makes it due for renewal. The next API call must first trade the
        // refresh token for a new ticket, which the API then removes.
        ticket.ExpireOn = DateTimeOffset.UtcNow;
        await storage.SaveAuthTicketAsync(ticket);

        Assert.Equal("user-1", (await app.Get<IApiClient>().GetAsync<User>("api/users/me"))?.Id);
        var renewed = (await storage.GetAuthTicketAsync())!;
        Assert.NotEqual(ticket.AccessToken, renewed.AccessToken);
        Assert.False(renewed.ShouldRenew);
        Assert.DoesNotContain(ticket.RefreshToken, app.Store.RefreshTokens.Keys);
    }

    [Fact]
    public async Task Profile_keeps_the_switch_edits_and_signs_out()
    {
        await using var app = await TestApp.StartAsync();
        await app.SignInAsync();
        var page = app.Context.Render<Profile>();
        page.WaitForAssertion(() => Assert.Contains("Anna Keller", page.Markup), Wait);
        await page.InvokeAsync(() => page.Find("#pushNotificationsSwitch").Change(true));
        var again = app.Context.Render<Profile>();
        // A newly rendered profile shows the switch still on, so its state is kept beyond the
        // component.
        again.WaitForAssertion(() => Assert.True(again.Find("#pushNotificationsSwitch").HasAttribute("checked")), Wait);

        await Click(page, "Edit Profile");
        Assert.Equal(app.ApiUri + "profile", app.Uri);

        var signedOut = false;
        app.Get<IUserService>().OnSignOut += _ => signedOut = true;
        // Signing out raises OnSignOut, deletes the stored ticket, empties the device list and
        // navigates to the logout address.
        await Click(page, "Sign out");
        page.WaitForAssertion(() => Assert.Equal(app.ApiUri + "logout", app.Uri), Wait);
        Assert.True(signedOut);
        Assert.Null(await app.Get<IStorageService>().GetAuthTicketAsync());
        Assert.Empty(app.Get<IDeviceService>().Devices!);
    }

    [Fact]
    public async Task Language_is_stored_sent_as_locale_and_translated()
    {
        await using var app = await TestApp.StartAsync();
        var locales = new List<string>();
        // Every HttpClient gets the recorder, so the locale header of each request is captured.
        app.Context.Services.ConfigureHttpClientDefaults(x => x.AddHttpMessageHandler(() => new LocaleRecorder(locales)));
        await app.SignInAsync();
        string? reload = null;
        var selector = app.Context.Render<LanguageSelector>(p => p.Add(x => x.NewCultureInfoSet, culture => reload = culture));
        selector.FindAll("a").First(x => x.TextContent == "German").Click();
        selector.WaitForAssertion(() => Assert.Equal("de-DE", reload), Wait);
        Assert.Equal("de-DE", await app.Get<IUserService>().GetCultureAsync());

        await app.Get<IApiClient>().GetAsync<User>("api/users/me");
        // Requests sent before the switch carry en-US, and those sent after it carry de-DE.
        Assert.Equal(["en-US", "de-DE"], locales.Distinct());

        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        // The 404 page renders its German text once the UI culture is de-DE.
        Assert.Contains("Fehler", app.Context.Render<Error404>().Markup);
    }

    [Fact]
    public void Every_culture_has_every_text()
    {
        var resources = new ResourceManager("CustomerDashboard.Shared.Shared.SharedTranslation", typeof(SharedTranslation).Assembly);
        // Uses the neutral resource file's keys as the full list of texts.
        var keys = resources.GetResourceSet(CultureInfo.InvariantCulture, true, false)!.Cast<System.Collections.DictionaryEntry>().Select(x => x.Key).ToList();
        Assert.Contains("no_disc", keys);
        foreach (var culture in new[] { "fr-FR", "de-DE", "it-IT", "es-ES", "pl-PL", "pt-BR" })
        {
            // tryParents is false, so a text missing from a culture's file is not filled in from
            // the neutral file and the check fails.
            var set = resources.GetResourceSet(new CultureInfo(culture), true, false)!;
            Assert.All(keys, key => Assert.False(string.IsNullOrWhiteSpace(set.GetString((string)key)), $"{culture}: {key}"));
        }
    }

    /// <summary>
    /// Each row gives an e-mail and whether the debug link is expected for that user.
    /// </summary>
    [Theory]
    [InlineData("support@talmevia.com", true)]
    [InlineData("lab@dental-lab.example", false)]
    public async Task Version_shows_the_long_version_after_ten_clicks_and_debug_to_internal_users(string email, bool debug)
    {
        await using var app = await TestApp.StartAsync();
        // Before sign-in, the version shows only major and minor.
        Assert.Matches(@"^v\d+\.\d+$", app.Context.Render<SoftwareVersion>().Find("span").TextContent);
        await app.SignInAsync(email);
        var version = app.Context.Render<SoftwareVersion>();
        version.WaitForAssertion(() => Assert.Matches(@"^v\d+\.\d+$", version.Find("span").TextContent), Wait);
        var shortVersion = version.Find("span").TextContent;
        // Ten clicks switch to the long version, which begins with the short one followed by a
        // dot.
        for (var i = 0; i < 10; i++)
        {
            version.Find("span").Click();
        }

        Assert.StartsWith(shortVersion + ".", version.Find("span").TextContent);
        Assert.Equal(debug, version.FindAll("a[href='/debug']").Any());
    }

    [Fact]
    public async Task Toast_shows_and_closes_on_click()
    {
        await using var app = await TestApp.StartAsync();
        var toast = app.Context.Render<Toast>();
        app.Get<IToastService>().ShowInfo("Hello");
        toast.WaitForAssertion(() => Assert.Contains("Hello", toast.Markup), Wait);
        toast.Find(".btn-close").Click();
        // Closing a toast removes it from both the service's list and the markup.
        Assert.Empty(app.Get<IToastService>().Toasts);
        Assert.DoesNotContain("Hello", toast.Markup);
    }

    [Fact]
    public async Task Any_other_address_shows_Error404()
    {
        await using var app = await TestApp.StartAsync();
        app.Get<NavigationManager>().NavigateTo("/debug");
        var routes = app.Context.Render<Routes>();
        routes.WaitForAssertion(() => Assert.Contains("Error 404", routes.Markup), Wait);
    }

    [Fact]
    public async Task Telemetry_starts_once_the_user_is_known_and_reaches_the_ingestion()
    {
        await using var app = await TestApp.StartAsync();
        var insights = app.Get<IAppInsightsService>();
        // Tracked before initialization, this event never reaches the ingestion, as the final
        // assertion checks.
        await insights.TrackEventAsync("too-early");
        app.Context.Render<MainLayout>();
        await app.SignInAsync();
        // Rendering MainLayout and then signing in is what initializes telemetry.
        Assert.True(insights.IsInitialized());

        app.Context.Render<LanguageSelector>().FindAll("a").First(x => x.TextContent == "Polish").Click();
        // Polls up to 100 times at 100 ms, about ten seconds, for the batch to reach the
        // ingestion.
        var waited = 0;
        while (!app.Store.Telemetry.Contains("set-language") && waited++ < 100)
        {
            await Task.Delay(100);
        }

        Assert.Equal(["set-language"], app.Store.Telemetry);
    }

    /// <summary>
    /// Records the value of each outgoing request's locale header. Single throws if the header
    /// holds more than one value.
    /// </summary>
    private sealed class LocaleRecorder(List<string> locales) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Headers.TryGetValues("locale", out var values))
            {
                locales.Add(values.Single());
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
