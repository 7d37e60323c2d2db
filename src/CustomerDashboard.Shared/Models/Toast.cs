/*
 * Defines a toast notification and the enums used with it. A new toast gets a fresh GUID id and
 * the current local time, and its level selects both its CSS colour name and its icon.
 * ToastService drops a toast once IsExpired turns true.
 */
namespace CustomerDashboard.Shared.Models;

public class Toast
{
    public Toast()
    {
        Id = Guid.NewGuid().ToString();
        Timestamp = DateTime.Now;
    }

    public string Id { get; set; }

    public ToastLevel Level { get; set; }

    public bool Autohide { get; set; }

    /// <summary>
    /// Lifetime in seconds; IsExpired multiplies it by 1000.
    /// </summary>
    public int ExpireAfter { get; set; } = 5;

    public string Title { get; set; }

    public string Message { get; set; }

    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Turns true once ExpireAfter seconds have passed since Timestamp, e.g. the default 5 expires
    /// at 5000 ms; Autohide is not consulted here.
    /// </summary>
    public bool IsExpired => DateTime.Now.Subtract(Timestamp).TotalMilliseconds >= (ExpireAfter * 1000);

    public string Css
    {
        get
        {
            // Error maps to "danger"; an undefined level value throws ArgumentOutOfRangeException,
            // and Icon does the same.
            return Level switch
            {
                ToastLevel.Info => "info",
                ToastLevel.Success => "success",
                ToastLevel.Warning => "warning",
                ToastLevel.Error => "danger",
                _ => throw new ArgumentOutOfRangeException(),
            };
        }
    }

    public string Icon
    {
        get
        {
            return Level switch
            {
                ToastLevel.Info => "fa-light fa-circle-info",
                ToastLevel.Success => "fa-light fa-cloud-check",
                ToastLevel.Warning => "fa-light fa-triangle-exclamation",
                ToastLevel.Error => "fa-light fa-shield-exclamation",
                _ => throw new ArgumentOutOfRangeException(),
            };
        }
    }
}

public enum Status
{
    Online,

    Offline,

    Error,

    Custom
}

public enum ToastLevel
{
    Info,

    Success,

    Warning,

    Error
}
