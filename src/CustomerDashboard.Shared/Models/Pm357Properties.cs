/*
 * Groups lists of domain tool statistics and jobs into one object.
 */
namespace CustomerDashboard.Shared.Models;

public class Pm357Properties
{
    public List<Domain.Models.ToolStatistics> ToolStatistics { get; set; }

    public List<Domain.Models.Job> Jobs { get; set; }
}
