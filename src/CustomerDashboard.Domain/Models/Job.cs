/*
 * A job's state: Id is non-null, Mode and Status default to empty strings rather than null, and
 * every numeric, time and disk field is nullable, so an unset value stays null instead of zero.
 */
namespace CustomerDashboard.Domain.Models;

public class Job
{
    public string Id { get; set; } = null!;

    public string? Name { get; set; }

    public string? Type { get; set; }

    public string Mode { get; set; } = "";

    public string Status { get; set; } = "";

    public string? ToolStatus { get; set; }

    public int? ListPosition { get; set; }

    public int? Progress { get; set; }

    public int? ElapsedTime { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public DateTime? LastUpdateTimestamp { get; set; }

    public string? DiskId { get; set; }

    public string? DiskMaterialType { get; set; }

    public string? DiskHolderType { get; set; }

    public int? DiskSlot { get; set; }
}
