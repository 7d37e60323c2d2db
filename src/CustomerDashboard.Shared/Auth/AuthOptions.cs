/*
 * Holds the sign-in settings and builds the authorization request URL from them. The URL carries
 * Authority, ClientId, an escaped RedirectUri, an authorization-code response type and the openid
 * and dashboard scopes, plus the mobile scope when IsMobile is set.
 */
namespace CustomerDashboard.Shared.Auth
{
    public class AuthOptions
    {
        public string Authority { get; set; }

        public string ClientId { get; set; }

        public string RedirectUri { get; set; }

        public string CallbackUri => RedirectUri?.Replace("redirect", "");

        public string LogOutUri { get; set; }

        public string EditProfileUri { get; set; }

        public bool IsMobile { get; set; }

        public string BuildAuthenticationUrl(string uiLocales)
        {
            var url = $"{Authority}/authorize" +
                  $"?client_id={ClientId}" +
                  $"&response_type=code" +
                  $"&redirect_uri={Uri.EscapeDataString(RedirectUri)}" +
                  $"&scope=openid%20dashboard%20{(IsMobile ? "mobile" : "")}";
            if (string.IsNullOrWhiteSpace(uiLocales) == false)
            {
                url += $"&ui_locales={uiLocales}";
            }

            return url;
        }
    }
}
