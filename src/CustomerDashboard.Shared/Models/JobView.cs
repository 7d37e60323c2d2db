/*
 * Wraps a domain job with display-ready values. The constructor copies the job's fields and then
 * corrects ElapsedTime from the start and end times. Remaining time is extrapolated linearly from
 * elapsed seconds and progress percent. That value feeds EstimatedEndTime and the formatted
 * strings. Material and status are mapped to colour codes and style class names.
 */
namespace CustomerDashboard.Shared.Models;

public class JobView : Domain.Models.Job
{
    public JobView(Domain.Models.Job job)
    {
        this.ElapsedTime = job.ElapsedTime;
        this.EndTime = job.EndTime;
        this.Progress = job.Progress;
        this.DiskId = job.DiskId;
        this.DiskMaterialType = job.DiskMaterialType;
        this.DiskHolderType = job.DiskHolderType;
        this.DiskSlot = job.DiskSlot;
        this.Id = job.Id;
        this.LastUpdateTimestamp = job.LastUpdateTimestamp;
        this.ListPosition = job.ListPosition;
        this.Mode = job.Mode;
        this.Name = job.Name;
        this.StartTime = job.StartTime;
        this.Status = job.Status;
        this.ToolStatus = job.ToolStatus;
        this.Type = job.Type;

        //calculated elapsed time,fix for the wrong time the controller sends
        if (this.StartTime.HasValue)
        {
            //if job is done, calculate the elapsed time
            if (this.EndTime.HasValue)
                this.ElapsedTime = (int)(EndTime.Value.Subtract(this.StartTime.Value).TotalSeconds);
        }
        else
            this.ElapsedTime = 0;
    }

    private string FormatTime(DateTime? time)
    {
        if (time.HasValue == false)
            return "";

        // Both dates are converted to local time and their long date strings compared. A time on
        // today's date shows only the time; any other date shows date and time.
        return time.Value.ToLocalTime().ToString("D") == DateTime.Now.ToLocalTime().ToString("D") ? time.Value.ToLocalTime().ToShortTimeString() : time.Value.ToLocalTime().ToShortDateString() + " " + time.Value.ToLocalTime().ToShortTimeString();
    }

    public string StartTimeFormatted => FormatTime(StartTime);

    public string EndTimeFormatted => FormatTime(EndTime);

    public string ElapsedTimeFormatted
    {
        get
        {
            // The hh format shows only the hours within a day, so 26 hours renders as "02:00".
            return !ElapsedTime.HasValue ? "" : TimeSpan.FromSeconds(ElapsedTime.Value).ToString(@"hh\:mm");
        }
    }

    public string RemainingTimeFormatted
    {
        get
        {
            return RemainingTime.ToString(@"hh\:mm");
        }
    }

    public TimeSpan RemainingTime
    {
        get
        {
            // Missing values or zero progress give zero, which also avoids dividing by zero.
            if (!ElapsedTime.HasValue || !Progress.HasValue || Progress.Value == 0)
                return TimeSpan.Zero;

            // With elapsed 600 seconds and progress 25, the result is 600 / 25 * 75 = 1800
            // seconds, or 30 minutes remaining.
            return TimeSpan.FromSeconds(ElapsedTime.Value / Progress.Value * (100 - Progress.Value));
        }
    }

    public string ActualRemainingTimeFormatted
    {
        get
        {
            // Empty when there is no estimate or the estimated end has already passed.
            return this.EstimatedEndTime.HasValue && this.EstimatedEndTime.Value > DateTime.Now
                ? this.EstimatedEndTime.Value.Subtract(DateTime.Now).ToString(@"hh\:mm")
                : "";
        }
    }

    public string MaterialColor
    {
        get
        {
            // Material names are matched after upper-casing. Unknown or null materials give an
            // empty string.
            switch (DiskMaterialType?.ToUpperInvariant())
            {
                case "ZRO2":
                    return "#faca30";

                case "PMMA":
                    return "#00694c";

                case "COCR":
                    return "#007cb0";

                case "CER":
                    return "#ab273c";

                case "WAX":
                    return "#000000";

                default:
                    return "";
            }
        }
    }

    public DateTime? EstimatedEndTime
    {
        get
        {
            DateTime? estimatedEndTime = null;
            // Local start time plus elapsed plus remaining: start 10:00, elapsed 600 seconds and
            // remaining 1800 seconds give 10:40. A null elapsed time counts as 0.
            if (StartTime.HasValue)
                estimatedEndTime = StartTime.Value.ToLocalTime().AddSeconds(ElapsedTime ?? 0).AddMilliseconds(RemainingTime.TotalMilliseconds);

            return estimatedEndTime;
        }
    }

    public string EstimatedEndTimeFormatted
    {
        get
        {
            return !EstimatedEndTime.HasValue ? "" : EstimatedEndTime.Value.ToShortTimeString();
        }
    }

    public bool IsMilling
    {
        get
        {
            // This comparison ignores case, unlike JobStateColor.
            return (Status.ToUpperInvariant() == "MILLING");
        }
    }

    public string PercentFinished
    {
        get
        {
            // A null Progress renders as "%".
            return $"{Progress}%";
        }
    }

    public string JobStateColor
    {
        get
        {
            // Matched case-sensitively, so only lowercase statuses map to a style, and "Milling"
            // falls back to "light".
            return Status switch
            {
                "queued" => "info",
                "milling" => "success",
                "failed" => "danger text-light",
                _ => "light"
            };
        }
    }

    public bool NoDiskPresent
    {
        get
        {
            // True only when all four disk fields are empty.
            return string.IsNullOrWhiteSpace(this.DiskId) == true
                && string.IsNullOrWhiteSpace(this.DiskHolderType) == true
                && string.IsNullOrWhiteSpace(this.DiskMaterialType) == true
                && this.DiskSlot.HasValue == false;
        }
    }
}
