/*
 * One alert with its code, message, severity and timestamp; Id is declared non-null, while the
 * other text fields may be null.
 */
using CustomerDashboard.Domain.Enums;

namespace CustomerDashboard.Domain.Models;

public class Alert
{
    public string Id { get; set; } = null!;

    public string? Code { get; set; }

    public string? Message { get; set; }

    public AlertSeverity Severity { get; set; }

    public DateTimeOffset Timestamp { get; set; }
}
