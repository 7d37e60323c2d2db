/*
 * Keeps each item as a text file named by its key, with the auth ticket stored as JSON. The root
 * folder comes from Storage:Path, or "storage" when that is unset. UseBrowser narrows the folder
 * to one subfolder per browser. Reads and writes made before that call go to the root folder.
 */
using System.Text.Json;
using CustomerDashboard.Domain.Auth;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CustomerDashboard.Shared.Services;

/// <summary>
/// Keeps the app's items as files in the folder that Storage:Path names, one folder for each browser.
/// </summary>
public class StorageService : IStorageService
{
    public const string AuthTicketKey = "auth_ticket";
    public const string CultureKey = "culture";
    public const string BrowserKey = "browser";

    private readonly ILogger<StorageService> logger;
    /// <summary>
    /// Not readonly, because UseBrowser replaces it with the browser's subfolder.
    /// </summary>
    private string path;

    public StorageService(ILogger<StorageService> logger, IConfiguration configuration)
    {
        this.logger = logger;
        path = configuration.GetSection("Storage:Path").Value ?? "storage";
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Keeps the items of the browser with this id, which the start gives each browser, in its own folder.
    /// </summary>
    public void UseBrowser(string? browser)
    {
        // A null or non-GUID id leaves the path as it is, so the items stay in the current folder.
        if (Guid.TryParse(browser, out var id))
        {
            // The parsed GUID is written in its standard lower-case form, so "ABC…" and "abc…"
            // name the same folder.
            path = Path.Combine(path, id.ToString());
            Directory.CreateDirectory(path);
        }
    }

    public async Task<AuthTicket?> GetAuthTicketAsync()
    {
        var file = FileOf(AuthTicketKey);
        if (!File.Exists(file))
        {
            return null;
        }

        // A missing file gives null, so the user counts as not signed in.
        return JsonSerializer.Deserialize<AuthTicket>(await File.ReadAllTextAsync(file));
    }

    public async Task SaveAuthTicketAsync(AuthTicket ticket)
    {
        logger.LogDebug("Save the ticket valid until {time}", ticket.ExpireOn);
        await File.WriteAllTextAsync(FileOf(AuthTicketKey), JsonSerializer.Serialize(ticket));
    }

    public string? GetCulture() => GetItem(CultureKey);

    public async Task<string?> GetCultureAsync()
    {
        var file = FileOf(CultureKey);
        return File.Exists(file) ? await File.ReadAllTextAsync(file) : null;
    }

    public string? GetItem(string key)
    {
        var file = FileOf(key);
        return File.Exists(file) ? File.ReadAllText(file) : null;
    }

    public void SetItem(string key, string value)
    {
        File.WriteAllText(FileOf(key), value);
    }

    public void RemoveFile(string key)
    {
        logger.LogDebug("Remove {key}", key);
        // File.Delete does nothing when the file does not exist, so removing an absent key is
        // harmless.
        File.Delete(FileOf(key));
    }

    /// <summary>
    /// The key is used directly as the file name, so "culture" becomes &lt;folder&gt;/culture.
    /// </summary>
    private string FileOf(string key) => Path.Combine(path, key);
}
