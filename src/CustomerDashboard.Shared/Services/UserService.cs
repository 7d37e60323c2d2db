/*
 * Tracks the current user. A user counts as signed in while an auth ticket is stored, and the user
 * record is fetched from the API once and cached as a task. CompleteSignInAsync trades the
 * identity provider's code for a ticket and reloads the user. Sign-out clears the ticket, the
 * credentials and the cache before leaving for the logout page.
 */
using CustomerDashboard.Domain.Auth;
using CustomerDashboard.Domain.Enums;
using CustomerDashboard.Domain.Models;
using CustomerDashboard.Shared.Auth;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CustomerDashboard.Shared.Services;

public class UserService : IUserService
{
    private readonly ILogger<UserService> logger;
    private readonly IApiClient apiClient;
    private readonly IStorageService storageService;
    private readonly NavigationManager navigationManager;
    private readonly AuthOptions authOptions;
    /// <summary>
    /// Cached load shared by all callers; set back to null after a failed load, a new sign-in or a
    /// sign-out.
    /// </summary>
    private Task<User?>? userTask;

    public UserService(
        ILogger<UserService> logger,
        IApiClient apiClient,
        IStorageService storageService,
        NavigationManager navigationManager,
        IOptions<AuthOptions> authOptions)
    {
        this.logger = logger;
        this.apiClient = apiClient;
        this.storageService = storageService;
        this.navigationManager = navigationManager;
        this.authOptions = authOptions.Value;
    }

    public event Action<User?>? UserAuthenticated;

    public event Action<User?>? OnSignOut;

    /// <summary>
    /// Loads the user once and keeps it; UserAuthenticated is raised when it is loaded.
    /// </summary>
    public Task<User?> GetUserAsync()
    {
        if (!IsUserAuthenticated())
        {
            return Task.FromResult<User?>(null);
        }

        // The ??= operator starts a load only when no task is cached, so concurrent callers get
        // the same task.
        return userTask ??= LoadUserAsync();
    }

    private async Task<User?> LoadUserAsync()
    {
        var user = await apiClient.GetAsync<User>("api/users/me");
        if (user == null)
        {
            logger.LogWarning("The user could not be loaded.");
            // Clearing the cache lets a later call retry instead of keeping a null result forever.
            userTask = null;
            return null;
        }

        logger.LogDebug("User loaded {user}", user);
        UserAuthenticated?.Invoke(user);
        return user;
    }

    /// <summary>
    /// Only checks that something is stored under the ticket key; the ticket's expiry is not looked
    /// at.
    /// </summary>
    public bool IsUserAuthenticated() => storageService.GetItem(StorageService.AuthTicketKey) != null;

    public async Task<bool> IsUserAuthenticatedAsync() => await storageService.GetAuthTicketAsync() != null;

    public async Task<string?> GetCultureAsync() => await storageService.GetCultureAsync();

    public async Task SetCultureAsync(string culture)
    {
        storageService.SetItem(StorageService.CultureKey, culture);
    }

    public async Task SignInAsync()
    {
        var culture = await storageService.GetCultureAsync();
        // The second argument forces a full page load, leaving the app for the identity provider's
        // page.
        navigationManager.NavigateTo(authOptions.BuildAuthenticationUrl(culture), true);
    }

    public async Task<bool> CompleteSignInAsync(string code)
    {
        var ticket = await apiClient.ObtainAuthTicket(new AuthTicketRequest
        {
            GrantType = GrantType.authorization_code,
            Code = code
        });
        if (ticket == null)
        {
            logger.LogWarning("The code was refused.");
            return false;
        }

        await storageService.SaveAuthTicketAsync(ticket);
        // Cleared before GetUserAsync, so the user is fetched with the new ticket rather than
        // returned from an older load.
        userTask = null;
        return await GetUserAsync() != null;
    }

    public async Task SignOutAsync()
    {
        // Awaits the cached load so that OnSignOut receives the departing user, or null if none
        // was loaded.
        var user = userTask == null ? null : await userTask;
        storageService.RemoveFile(StorageService.AuthTicketKey);
        apiClient.ClearCredentials();
        userTask = null;
        OnSignOut?.Invoke(user);
        navigationManager.NavigateTo(authOptions.LogOutUri, true);
    }

    public async Task EditProfileAsync()
    {
        navigationManager.NavigateTo(authOptions.EditProfileUri, true);
    }
}
