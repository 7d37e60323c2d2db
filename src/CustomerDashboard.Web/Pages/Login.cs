/*
 * Serves /login by rendering RedirectToLogin and nothing else.
 */
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CustomerDashboard.Web.Pages;

[Route("/login")]
public class Login : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RedirectToLogin>(0);
        builder.CloseComponent();
    }
}
