/*
 * Finishes sign-in from the code query parameter. On success it sends the browser to the address
 * saved under "redirect"; otherwise it shows an error and renders the login redirect. A spinner
 * shows while the exchange is awaited.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Web.Pages;

/// <summary>
/// The page at Auth:RedirectUri: completes the sign-in with the identity provider's code.
/// </summary>
[Route("/redirect")]
public class SignInRedirect : ComponentBase
{
    private bool failed;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private IStorageService StorageService { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [SupplyParameterFromQuery(Name = "code")] public string? Code { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // failed stays false during the await and after success, so the spinner stays visible
        // until the reload takes over.
        if (!failed)
        {
            builder.OpenComponent<SpinnerWithText>(0);
            builder.AddAttribute(1, nameof(SpinnerWithText.Message), Loc["Signing in"].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-center text-danger mt-5");
        builder.AddContent(4, Loc["The sign-in failed."].Value);
        builder.CloseElement();
        builder.OpenComponent<RedirectToLogin>(5);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // A missing or blank code fails without calling the user service.
        if (!string.IsNullOrWhiteSpace(Code) && await UserService.CompleteSignInAsync(Code))
        {
            // With no saved address the target falls back to the root. The key is removed before
            // navigating so a later sign-in cannot reuse it, and forceLoad reloads the app rather
            // than routing within it.
            var target = StorageService.GetItem("redirect") ?? "/";
            StorageService.RemoveFile("redirect");
            Navigation.NavigateTo(target, true);
            return;
        }

        failed = true;
    }
}
