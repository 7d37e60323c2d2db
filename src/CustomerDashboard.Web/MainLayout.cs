/*
 * Lays out every page under a top bar with a brand link and a profile link, a toast host, and the
 * page body inside a main element. On initialization it hooks telemetry setup to the user
 * service's authentication event. After the first render it starts connectivity and then loads the
 * user. OnInitialized runs before any render, so the handler is already attached when GetUserAsync
 * is called.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Web;

public class MainLayout : LayoutComponentBase
{
    [Inject] private IConnectivityService ConnectivityService { get; set; } = null!;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private IAppInsightsService AppInsightsService { get; set; } = null!;
    [Inject] private IConfiguration Configuration { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;

    // Created here, with the HubClient it takes, so that both hear UserAuthenticated.
    [Inject] private IDeviceService DeviceService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "navbar navbar-expand bg-light shadow-sm px-3");
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "navbar-brand");
        builder.AddAttribute(4, "href", "");
        builder.AddContent(5, Loc["Devices"].Value);
        builder.CloseElement();
        builder.OpenElement(6, "a");
        builder.AddAttribute(7, "class", "nav-link ms-auto");
        builder.AddAttribute(8, "href", "profile");
        builder.AddContent(9, Loc["Profile"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<Toast>(10);
        builder.CloseComponent();

        builder.OpenElement(11, "main");
        builder.AddContent(12, Body);
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Each time a user is authenticated, telemetry is set up with the configured
        // instrumentation key and that user's id and customer id.
        UserService.UserAuthenticated += async user => await AppInsightsService.InitializeAsync(
            Configuration["ApplicationInsights:InstrumentationKey"]!, user!.Id, user.CustomerId!);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs once per layout instance, so later renders neither re-initialize connectivity nor
        // fetch the user again.
        if (firstRender)
        {
            await ConnectivityService.InitializeAsync();
            await UserService.GetUserAsync();
        }
    }
}
