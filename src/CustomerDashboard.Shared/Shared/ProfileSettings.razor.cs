/*
 * Profile panel drawn by a hand-written render tree. For an authenticated user it shows the user's
 * name, buttons to edit the profile and sign out, and a push-notification switch; otherwise only
 * an empty container is emitted. OnInitializedAsync loads the user to build the display name. The
 * parent supplies PushNotificationsEnabled and hears of each toggle through
 * PushNotificationsStateChanged, and every toggle is also sent as an analytics event.
 */
using CustomerDashboard.Domain.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace CustomerDashboard.Shared.Shared;

public partial class ProfileSettings : ComponentBase
{
    /// <summary>
    /// Also assigned locally when the switch changes, so the new value shows until the parent
    /// passes a different one.
    /// </summary>
    [Parameter] public bool PushNotificationsEnabled { get; set; }
    [Parameter] public EventCallback<bool> PushNotificationsStateChanged { get; set; }
    [Inject] private IStorageService StorageService { get; set; } = null!;
    [Inject] private IAppInsightsService AppInsightsService { get; set; } = null!;
    [Inject] private ILogger<ProfileSettings> Logger { get; set; } = null!;
    [Inject] private IUserService UserService { get; set; } = null!;
    [Inject] private IConfiguration Configuration { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;

    private string? displayName;
    private string? editProfileUrl;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "container content-padding my-md-5 px-5");
        // Checked on every render; when it is false, nothing is placed inside the outer div.
        if (UserService.IsUserAuthenticated())
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row mt-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col text-center");
            builder.AddMarkupContent(6, "<i class=\"fa-light fa-circle-user fa-7x\"></i> ");
            builder.OpenElement(7, "h1");
            builder.AddAttribute(8, "class", "text-center mt-3");
            builder.AddContent(9, displayName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row");
            // Each region gives one RenderActionButton call its own sequence-number space, since
            // that helper restarts its numbers at 0.
            builder.OpenRegion(12);
            RenderActionButton(builder, "btn btn-primary btn-rounded btn-block", null, "fa-user-pen",
                Loc["Edit Profile"].Value, EventCallback.Factory.Create<MouseEventArgs>(this, EditProfileAsync));
            builder.CloseRegion();
            builder.OpenRegion(13);
            RenderActionButton(builder, "btn btn-outline-primary btn-rounded btn-block", "#", "fa-arrow-right-from-bracket",
                Loc["Sign out"].Value, EventCallback.Factory.Create<MouseEventArgs>(this, SignOutAsync));
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col text-center p-3");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "form-check form-switch d-flex justify-content-center");
            // The two states use different regions (20 and 21), so a toggle makes the diff replace
            // the input instead of patching the presence of "checked".
            if (PushNotificationsEnabled)
            {
                builder.OpenRegion(20);
                RenderPushSwitch(builder, true);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(21);
                RenderPushSwitch(builder, false);
                builder.CloseRegion();
            }

            builder.OpenElement(22, "label");
            builder.AddAttribute(23, "class", "form-check-label ms-2");
            // Matches the fixed id set in RenderPushSwitch, so clicking the label toggles the
            // switch; the fixed id is only unique while one instance is on the page.
            builder.AddAttribute(24, "for", "pushNotificationsSwitch");
            builder.AddContent(25, Loc["Push Notifications"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Emits a half-width column holding a button with an icon and text. The href attribute is
    /// added only when href is non-null: sign out passes "#", edit profile passes null.
    /// </summary>
    private static void RenderActionButton(RenderTreeBuilder builder, string cssClass, string? href, string icon,
        string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-md-6 px-3 my-2");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", cssClass);
        if (href != null)
        {
            builder.AddAttribute(5, "href", href);
        }

        // The callback was created against this component, so it re-renders after the handler
        // completes.
        builder.AddAttribute(6, "onclick", onClick);
        builder.AddMarkupContent(7, $"<i class=\"fa-light {icon}\"></i> ");
        builder.OpenElement(8, "span");
        builder.AddContent(9, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderPushSwitch(RenderTreeBuilder builder, bool isChecked)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "checkbox");
        builder.AddAttribute(2, "class", "form-check-input");
        builder.AddAttribute(3, "role", "switch");
        builder.AddAttribute(4, "id", "pushNotificationsSwitch");
        if (isChecked)
        {
            builder.AddAttribute(5, "checked");
        }

        // A checkbox's onchange supplies a bool in e.Value, which PushCheckboxClickedAsync casts.
        builder.AddAttribute(6, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => PushCheckboxClickedAsync(e.Value)));
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var user = await UserService.GetUserAsync();
        // With no user, displayName stays null and the heading renders empty.
        if (user == null)
        {
            return;
        }

        displayName = $"{user.FirstName} {user.LastName}";
        await StorageService.GetCultureAsync();
    }

    private async Task EditProfileAsync()
    {
        await UserService.EditProfileAsync();
    }

    private async Task SignOutAsync(MouseEventArgs args)
    {
        await UserService.SignOutAsync();
    }

    private async Task PushCheckboxClickedAsync(object? isChecked)
    {
        // The cast throws if Value is not a bool; checking the box passes true.
        PushNotificationsEnabled = (bool)isChecked!;
        Logger.LogDebug("Push notifications enabled: {isChecked}", isChecked);
        // The parent is notified first; the analytics event then records the same value.
        await PushNotificationsStateChanged.InvokeAsync(PushNotificationsEnabled);
        await AppInsightsService.TrackEventAsync("enable-push-notification",
            new Dictionary<string, object> { { "enabled", PushNotificationsEnabled } });
    }
}
