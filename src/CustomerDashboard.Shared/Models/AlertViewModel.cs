/*
 * Extends the domain alert with the device it belongs to and an acknowledged flag. It turns
 * severity, acknowledgement and timestamp into display text and CSS class lists for the view.
 */
using CustomerDashboard.Domain.Enums;
using CustomerDashboard.Domain.Models;

namespace CustomerDashboard.Shared.Models;

public class AlertViewModel : Alert
{
    public bool Acknowledged { get; set; }

    public string DeviceId { get; set; }

    public string DeviceName { get; set; }

    /// <summary>
    /// Falls back to Code when Message is null, empty or whitespace.
    /// </summary>
    public string MessageFormatted => string.IsNullOrWhiteSpace(Message) ? Code : Message;

    /// <summary>
    /// Shows the timestamp in local time as short date then short time, and the result ends with a
    /// trailing space.
    /// </summary>
    public string TimestampFormatted => $"{Timestamp.LocalDateTime.ToShortDateString()} {Timestamp.LocalDateTime.ToShortTimeString()} ";

    public string SeverityIconCss
    {
        get
        {
            return Severity switch
            {
                AlertSeverity.Critical => "fa-light fa-triangle-exclamation fa-xl text-danger",
                AlertSeverity.Major => "fa-light fa-triangle-exclamation fa-xl text-warning",
                AlertSeverity.Minor => "fa-light fa-triangle-exclamation fa-xl",
                AlertSeverity.Info => "fa-light fa-circle-info fa-xl text-info",
                _ => "",
            };
        }
    }

    public string SeverityCss
    {
        get
        {
            // Critical and Major both map to "danger", so only the icon tells them apart; any
            // other value gives an empty string.
            return Severity switch
            {
                AlertSeverity.Critical => "danger",
                AlertSeverity.Major => "danger",
                AlertSeverity.Minor => "warning",
                AlertSeverity.Info => "info",
                _ => "",
            };
        }
    }

    public string AcknowledgedCss
    {
        get
        {
            // Unacknowledged alerts get bold text.
            return Acknowledged == false ? "fw-bolder" : "";
        }
    }

    public string AcknowledgedBkgCss
    {
        get
        {
            // Unacknowledged alerts get a light background.
            return Acknowledged == false ? "bg-light" : "";
        }
    }

    public override string ToString()
    {
        // Joins Id, DeviceId and Code with commas, e.g. Id 7, DeviceId "SN1" and Code "E12" give
        // "7,SN1,E12".
        return $"{Id},{DeviceId},{Code}";
    }
}
