using CustomerDashboard.Domain.Models;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface IUserService
{
    event Action<User?> UserAuthenticated;

    event Action<User?> OnSignOut;

    Task<User?> GetUserAsync();

    bool IsUserAuthenticated();

    Task<bool> IsUserAuthenticatedAsync();

    Task<string?> GetCultureAsync();

    Task SetCultureAsync(string culture);

    Task SignInAsync();

    /// <summary>
    /// Completes the sign-in with the code that the identity provider sent back to Auth:RedirectUri.
    /// </summary>
    Task<bool> CompleteSignInAsync(string code);

    Task SignOutAsync();

    Task EditProfileAsync();
}
