/*
 * Keeps the list of visible toasts and tells listeners through Changed when toasts are added or
 * removed. Each Show method looks up a localized title and adds an auto-hiding toast, then starts
 * a one-shot 300 ms timer. Each tick drops expired toasts and starts the timer again while any
 * toast remains, so expiry is checked about three times a second and stops once the list is empty.
 * Remove drops a toast by id on request.
 */
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.Extensions.Localization;
using System.Timers;

namespace CustomerDashboard.Shared.Services;

public class ToastService : IToastService, IDisposable
{
    public event Action Changed;

    private string infoTitle;

    private string successTitle;

    private string warningTitle;

    private string errorTitle;

    private readonly System.Timers.Timer timer;

    private readonly IStringLocalizer loc;

    public List<Toast> Toasts { get; } = new();

    public ToastService(IStringLocalizer loc)
    {
        this.timer = new System.Timers.Timer { Interval = 300, AutoReset = false };
        this.timer.Elapsed += Timer_Elapsed;

        this.loc = loc;
    }

    /// <summary>
    /// A System.Timers.Timer without a SynchronizingObject raises this on a thread-pool thread, so
    /// Toasts is changed and Changed runs off the caller's thread.
    /// </summary>
    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Changed fires only when at least one toast was removed.
        if (Toasts.RemoveAll(x => x.IsExpired) > 0)
        {
            Changed?.Invoke();
        }

        if (Toasts.Any())
        {
            timer.Start();
        }
    }

    /// <inheritdoc/>
    public void ShowInfo(string message)
    {
        // The title is read from the localizer on each call, not in the constructor.
        infoTitle = loc["Info"];
        AddToast(new Toast
        {
            Message = message,
            Title = infoTitle,
            Autohide = true,
            Level = ToastLevel.Info
        });
    }

    /// <inheritdoc/>
    public void ShowSuccess(string message)
    {
        successTitle = loc["Success"];
        AddToast(new Toast
        {
            Message = message,
            Title = successTitle,
            Autohide = true,
            Level = ToastLevel.Success
        });
    }

    /// <inheritdoc/>
    public void ShowWarning(string message)
    {
        warningTitle = loc["Warning"];
        AddToast(new Toast
        {
            Message = message,
            Title = warningTitle,
            Autohide = true,
            Level = ToastLevel.Warning
        });
    }

    /// <inheritdoc/>
    public void ShowError(string message)
    {
        errorTitle = loc["Error"];
        AddToast(new Toast
        {
            Message = message,
            Title = errorTitle,
            Autohide = true,
            Level = ToastLevel.Error
        });
    }

    /// <inheritdoc/>
    public void Remove(string id)
    {
        // An unknown id returns without raising Changed.
        Toast toastInstance = Toasts.FirstOrDefault(x => x.Id == id);
        if (toastInstance == null)
        {
            return;
        }

        Toasts.Remove(toastInstance);
        Changed?.Invoke();
    }

    private void AddToast(Toast toast)
    {
        Toasts.Add(toast);

        // Starts the expiry timer, which may have stopped after the list last became empty.
        timer.Start();

        Changed?.Invoke();
    }

    public void Dispose()
    {
        // Stops further ticks; the toasts and the Changed subscribers stay as they are.
        this.timer?.Dispose();
    }
}
