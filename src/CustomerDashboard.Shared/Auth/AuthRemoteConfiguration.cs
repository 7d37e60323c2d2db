/*
 * Carries three endpoint addresses, for authorization, token and user info, as plain settable
 * strings with no checks.
 */
namespace CustomerDashboard.Shared.Auth
{
    public class AuthRemoteConfiguration
    {
        public string AuthorizationEndpoint { get; set; }

        public string TokenEndpoint { get; set; }

        public string UserInfoEndpoint { get; set; }
    }
}
