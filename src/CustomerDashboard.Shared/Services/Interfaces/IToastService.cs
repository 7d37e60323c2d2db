using CustomerDashboard.Shared.Models;
using Microsoft.Extensions.Localization;
using System.Timers;

namespace CustomerDashboard.Shared.Services.Interfaces;

/// <summary>
/// Provides a service for queuing toast events to be displayed
/// </summary>
public interface IToastService
{
    /// <summary>
    /// Raised whenever there are changes to queued toasts
    /// </summary>
    event Action Changed;

    /// <summary>
    /// Info toast level
    /// </summary>
    /// <param name="message">toast message</param>
    void ShowInfo(string message);

    /// <summary>
    /// Success toast level
    /// </summary>
    /// <param name="message">toast message</param>
    void ShowSuccess(string message);

    /// <summary>
    /// Warning toast level
    /// </summary>
    /// <param name="message">toast message</param>
    void ShowWarning(string message);

    /// <summary>
    /// Error toast level
    /// </summary>
    /// <param name="message">toast message</param>
    void ShowError(string message);

    /// <summary>
    /// Removes a specific toast from the queue, if visible
    /// </summary>
    /// <param name="id">Toast Id</param>
    void Remove(string id);

    /// <summary>
    /// Queued toasts
    /// </summary>
    List<Toast> Toasts { get; }
}
