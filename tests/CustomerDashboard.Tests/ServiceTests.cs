/*
 * Runs the real registered services against the local API through TestApp: a replayed sign-in code
 * must leave the user signed out, and storage removal must tolerate a missing key.
 */
using Bunit;
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Web.Pages;
using Microsoft.AspNetCore.Components;

namespace CustomerDashboard.Tests;

public class ServiceTests
{
    [Fact]
    public async Task A_refused_code_leaves_the_user_signed_out()
    {
        await using var app = await TestApp.StartAsync();
        var code = await app.GetCodeAsync("lab@dental-lab.example");
        // The first exchange uses up the code, so the redirect page below replays a code the API
        // refuses.
        Assert.True(await app.Get<IUserService>().CompleteSignInAsync(code));
        await app.Get<IUserService>().SignOutAsync();

        app.Get<NavigationManager>().NavigateTo($"/redirect?code={code}");
        var page = app.Context.Render<SignInRedirect>();
        // The page completes sign-in asynchronously, so the assertion is retried for up to ten
        // seconds.
        page.WaitForAssertion(() => Assert.Contains("The sign-in failed.", page.Markup), TimeSpan.FromSeconds(10));
        Assert.False(app.Get<IUserService>().IsUserAuthenticated());
        Assert.Null(await app.Get<IUserService>().GetUserAsync());
    }

    [Fact]
    public async Task Storage_removes_an_item_and_ignores_a_missing_one()
    {
        await using var app = await TestApp.StartAsync();
        var storage = app.Get<IStorageService>();
        storage.SetItem("redirect", "/device/1");
        Assert.Equal("/device/1", storage.GetItem("redirect"));
        storage.RemoveFile("redirect");
        // A second removal of the same key must not throw.
        storage.RemoveFile("redirect");
        Assert.Null(storage.GetItem("redirect"));
    }
}
