namespace CustomerDashboard.Domain.Models;

public class ToolStatistics
{
    public string? Name { get; set; }

    /// <summary>Share of the tool's life already used, in percent.</summary>
    public int Usage { get; set; }
}
