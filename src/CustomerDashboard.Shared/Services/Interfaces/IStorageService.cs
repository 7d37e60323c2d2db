/*
 * Storage for the auth ticket, the culture and raw string items by key; the culture can be read
 * synchronously or asynchronously.
 */
using CustomerDashboard.Domain.Auth;

namespace CustomerDashboard.Shared.Services.Interfaces;

public interface IStorageService
{
    Task<AuthTicket?> GetAuthTicketAsync();

    Task SaveAuthTicketAsync(AuthTicket ticket);

    string? GetCulture();

    Task<string?> GetCultureAsync();

    string? GetItem(string key);

    void SetItem(string key, string value);

    void RemoveFile(string key);
}
