/*
 * Start page that shows the device list only to an authenticated user and sends anyone else to the
 * login page.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CustomerDashboard.Web.Pages;

[Route("/")]
public class Index : ComponentBase
{
    private bool authenticated;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // authenticated starts false, so nothing renders while the check is awaited, nor after a
        // redirect.
        if (authenticated)
        {
            builder.OpenComponent<DeviceList>(0);
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        authenticated = await UserService.IsUserAuthenticatedAsync();
        if (!authenticated)
        {
            Navigation.NavigateTo("/login");
        }
    }
}
