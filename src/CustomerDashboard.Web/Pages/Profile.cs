/*
 * Profile page for an authenticated user: a push-notification toggle kept in storage, a language
 * selector and the software version. The toggle's state is read once on initialization and written
 * back whenever it changes. Unauthenticated visitors are sent to /login and see nothing.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CustomerDashboard.Web.Pages;

[Route("/profile")]
public class Profile : ComponentBase
{
    private const string PushNotificationsKey = "push_notifications";
    private bool authenticated;
    private bool pushNotificationsEnabled;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private IStorageService StorageService { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing until the authentication check in OnInitializedAsync has succeeded.
        if (!authenticated)
        {
            return;
        }

        builder.OpenComponent<ProfileSettings>(0);
        builder.AddAttribute(1, nameof(ProfileSettings.PushNotificationsEnabled), pushNotificationsEnabled);
        // Each change stores the flag as bool.ToString(), that is "True" or "False", the same form
        // the read in OnInitializedAsync compares against.
        builder.AddAttribute(2, nameof(ProfileSettings.PushNotificationsStateChanged),
            EventCallback.Factory.Create<bool>(this, enabled => StorageService.SetItem(PushNotificationsKey, enabled.ToString())));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "text-center p-3");
        builder.OpenComponent<LanguageSelector>(5);
        // Choosing a language forces a full reload of the current address; the chosen value itself
        // is ignored here.
        builder.AddAttribute(6, nameof(LanguageSelector.NewCultureInfoSet),
            new Action<string>(_ => Navigation.NavigateTo(Navigation.Uri, true)));
        builder.CloseComponent();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "mt-3");
        builder.OpenComponent<SoftwareVersion>(9);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        authenticated = await UserService.IsUserAuthenticatedAsync();
        if (!authenticated)
        {
            Navigation.NavigateTo("/login");
            return;
        }

        // Only the exact text "True" counts as enabled, so a missing key (null) or "False" both
        // give false.
        pushNotificationsEnabled = StorageService.GetItem(PushNotificationsKey) == bool.TrueString;
    }
}
