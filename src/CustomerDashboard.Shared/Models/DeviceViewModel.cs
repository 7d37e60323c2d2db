/*
 * Extends the domain device with display values: an image file name, a readable type name, alert
 * flags and counts, and a Status derived from activity time and machine state. Reading Status has
 * side effects. For Programat devices it rewrites MachineState into a short label and stores the
 * last recognised label in a private field, so each read on an instance depends on the reads
 * before it. HasJobs relies on the mill-type check. GetProperties maps the untyped Properties
 * object onto a chosen type through a JSON round trip.
 */
using CustomerDashboard.Domain.Enums;
using System.Text.Json;

namespace CustomerDashboard.Shared.Models;

public class DeviceViewModel : Domain.Models.Device
{
    /// <summary>
    /// Last recognised Programat label. It starts empty, so an unrecognised first state leaves
    /// MachineState empty, which GetStatus reports as Online when activity is recent.
    /// </summary>
    private string theLastStatusMessage = string.Empty; //Programat thing

    public List<AlertViewModel> Alerts { get; set; }

    public Status Status => GetStatus();

    /// <summary>
    /// Programat images depend on Model, so Model "P710" gives "programat_P710.png". Other known
    /// types use the lowercased enum name, so ProgramMill557 gives "programmill557.jpg".
    /// </summary>
    public string Image
    {
        get
        {
            if (Type == DeviceType.Unknown)
            {
                return "noimage.png";
            }
            else if (Type == DeviceType.Programat)
            {
                return string.IsNullOrWhiteSpace(Model) ? "noimage.png" : $"programat_{Model}.png";
            }
            else
            {
                return $"{Type.ToString().ToLowerInvariant()}.jpg";
            }
        }
    }

    public bool HasToolStatistics
    {
        get { return false; }
    }

    public bool HasAlerts
    {
        get { return Alerts != null && Alerts.Any(); }
    }

    public bool HasJobs
    {
        get
        {
            return IsPrograMill357();
        }
    }

    public int UnacknowledgedAlertsCount
    {
        get
        {
            // A null Alerts list counts as zero unacknowledged alerts.
            return (Alerts?.Count(x => x.Acknowledged == false) ?? 0);
        }
    }

    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? TypeName : Name;

    public string TypeName
    {
        get
        {
            // Programat models are matched after upper-casing, so "p510" gives "P510 G2".
            // Unmatched models come back as stored, and a null Model yields null. Unlisted device
            // types give an empty string.
            return Type switch
            {

                DeviceType.Programat => Model?.ToUpperInvariant() switch
                {
                    "P710" => "P710 G2",
                    "P510" => "P510 G2",
                    "P310" => "P310 G2",
                    "EP5010" => "EP 5010 G2",
                    "EP3010" => "EP 3010 G2",
                    _ => Model
                },
                DeviceType.ProgramatA40T40 => "PrograMill One",
                DeviceType.Unknown => "Unknown",
                DeviceType.ProgramMill357 => "PrograMill PM3",
                DeviceType.ProgramMill557 => "PrograMill PM5",
                DeviceType.ProgramMill757 => "PrograMill PM7",

                _ => ""
            };
        }
    }

    private Status GetStatus()
    {
        //Programat devices do not have statuses pre-defined so define a custom Status string
        if (Type == DeviceType.Programat)
        {
            //Preprocess Programat status
            MachineState = PreprocessProgramatStatus(MachineState ?? string.Empty);

            //If a status was not recognised, use the last statis received if any
            if (MachineState == "UNKNOWN")
                MachineState = theLastStatusMessage;
            else
                theLastStatusMessage = MachineState;
        }

        // Inactivity is checked before the state. A device last active 61 minutes ago shows
        // Offline even if its state contains ERROR.
        if ((DateTimeOffset.UtcNow.Subtract(LastActivityTimestamp).TotalMinutes) > 60)
            return Status.Offline;

        //order matters, checking error first as it affects the other statuses as well
        if (MachineState?.ToUpperInvariant().Contains("ERROR") == true)
            return Status.Error;
        else if (string.IsNullOrWhiteSpace(MachineState))
            return Status.Online;
        else
            return Status.Custom;
    }

    /// <summary>
    /// Known process identifiers are compared case-insensitively and reduced to a short label.
    /// Anything else, including an empty string, returns "UNKNOWN".
    /// </summary>
    private string PreprocessProgramatStatus(string status)
    {
        if (status.Equals("PROCESSID_STANDBY", StringComparison.InvariantCultureIgnoreCase))
            return "STANDBY";
        else if (status.Equals("PROCESSID_BURNPROG", StringComparison.InvariantCultureIgnoreCase))
            return "FIRING";
        else if (new string[] {"PROCESSID_VACCUMTEST", "PROCESSID_HEATINGTEST", "PROCESSID_DEHUMIDIFICATIONPROG", "PROCESSID_CLEANPROG", "PROCESSID_PRESSTEST"}.Any(x => x.Equals(status, StringComparison.InvariantCultureIgnoreCase)))
            return "MAINTENANCE";
        else if(new string[] {"PROCESSID_PRESSPROG_IVAGSTD", "PROCESSID_PRESSPROG_INDSTD", "PROCESSID_PRESSPROG_IVAGTURBONORMAL", "PROCESSID_PRESSPROG_IVAGTURBOSPEED", "PROCESSID_PRESSPROG_EXPRESS"}.Any(x => x.Equals(status, StringComparison.InvariantCultureIgnoreCase)))
            return "PRESSING";
        else if (status.Equals("PROCESSID_CALIB_ATK2", StringComparison.InvariantCultureIgnoreCase))
            return "CALIBRATION";
        else return "UNKNOWN";        
    }

    private bool IsPrograMill357()
    {
        // Returns true for all three mill types, not only the 357.
        return Type == DeviceType.ProgramMill357 || Type == DeviceType.ProgramMill557 || Type == DeviceType.ProgramMill757;
    }

    public T GetProperties<T>()
    {
        // A null Properties returns the default of T, which is null for reference types.
        if (Properties != null)
        {
            // Serialising and then deserialising with case-insensitive names copies whatever shape
            // Properties has onto T. JSON errors propagate to the caller.
            var pmProperties = JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(Properties), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            return pmProperties;
        }
        return default;
    }
}
