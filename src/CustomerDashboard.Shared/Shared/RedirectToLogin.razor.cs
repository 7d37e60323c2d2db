/*
 * Renders a centred sign-in button that, when clicked, flips the component into a spinner telling
 * the user they are about to be redirected to the identity provider, then delegates the actual
 * sign-in to the injected user service.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public partial class RedirectToLogin : ComponentBase
{
    /// <summary>
    /// Switches the render tree from the button to the spinner; it is only ever set to true, so the
    /// button does not return for the life of this component instance.
    /// </summary>
    private bool spinner;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The two branches use disjoint sequence numbers (0–1 versus 2–10) so the renderer's diff
        // treats the spinner and the button markup as different content.
        if (spinner)
        {
            builder.OpenComponent<SpinnerWithText>(0);
            builder.AddAttribute(1, nameof(SpinnerWithText.Message),
                Loc["You are about to be redirected to our identity provider."].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-center m-5");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-grid gap-2 col-6 mx-auto");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "btn btn-primary btn-rounded");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignInAsync));
        builder.AddMarkupContent(9, "<i class=\"fa-light fa-user-circle\"></i> ");
        builder.AddContent(10, Loc["Sign In"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task SignInAsync()
    {
        // Set before the await so that, if the sign-in call yields, the re-render Blazor performs
        // at that point already shows the spinner.
        spinner = true;
        await UserService.SignInAsync();
    }
}
