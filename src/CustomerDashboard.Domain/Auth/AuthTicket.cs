/*
 * Holds the tokens of a signed-in session with the access token's expiry, and the request that
 * asks for such a ticket either by code or by token, as GrantType picks.
 */
using CustomerDashboard.Domain.Enums;

namespace CustomerDashboard.Domain.Auth;

public class AuthTicket
{
    public string AccessToken { get; set; } = null!;

    public string RefreshToken { get; set; } = null!;

    public DateTimeOffset ExpireOn { get; set; }

    /// <summary>True from five minutes before the access token expires.</summary>
    public bool ShouldRenew => DateTimeOffset.UtcNow.AddMinutes(5) >= ExpireOn;
}

public class AuthTicketRequest
{
    public GrantType GrantType { get; set; }

    public string? Code { get; set; }

    public string? AccessToken { get; set; }

    public string? RefreshToken { get; set; }
}
