/*
 * Declares the HTTP client contract: a typed GET, POST with optional query parameters and PUT
 * returning raw responses, getting an auth ticket, and clearing credentials.
 */
using CustomerDashboard.Domain.Auth;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface IApiClient
{
    Task<T> GetAsync<T>(string url);

    Task<HttpResponseMessage> PostAsync(string url, object data, string queryParameters = null);

    Task<HttpResponseMessage> PutAsync(string url, object data);

    Task<AuthTicket> ObtainAuthTicket(AuthTicketRequest ticketRequest);

    void ClearCredentials();
}
