/*
 * Exercises the view-model and option rules that the dashboard pages rely on: device status, names
 * and images; job timing, colours and disc detection; alert styling; toast queueing and expiry;
 * and the sign-in URL. Each test class builds its object directly with no services, except
 * ToastServiceTests, which supplies a localizer that echoes keys. Expected values are traced from
 * the inputs, so each case documents a rule of the model it tests.
 */
using CustomerDashboard.Domain.Enums;
using CustomerDashboard.Domain.Models;
using CustomerDashboard.Shared.Auth;
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Tests;

public class DeviceViewModelTests
{
    /// <summary>
    /// Builds a device with a fixed serial whose last activity lies minutesAgo minutes in the past.
    /// The default of one minute gives a device that counts as recently active.
    /// </summary>
    private static DeviceViewModel Device(DeviceType type, string? model = null, string? state = null, int minutesAgo = 1) => new()
    {
        SerialNumber = "S-1", Type = type, Model = model, MachineState = state,
        LastActivityTimestamp = DateTimeOffset.UtcNow.AddMinutes(-minutesAgo)
    };

    /// <summary>
    /// A one-minute-old device with no state is Online, with a running state is Custom, and with an
    /// ERROR_ state is Error. The 61-minute row expects Offline despite its error state, so an
    /// activity cutoff between 1 and 61 minutes takes precedence over machine state.
    /// </summary>
    [Theory]
    [InlineData(DeviceType.ProgramMill757, null, 1, Status.Online)]
    [InlineData(DeviceType.ProgramMill757, "MILLING", 1, Status.Custom)]
    [InlineData(DeviceType.ProgramatA40T40, "ERROR_SPINDLE", 1, Status.Error)]
    [InlineData(DeviceType.ProgramMill757, "ERROR_SPINDLE", 61, Status.Offline)]
    [InlineData(DeviceType.Programat, "PROCESSID_BURNPROG", 1, Status.Custom)]
    [InlineData(DeviceType.Programat, null, 1, Status.Online)]
    public void Status_follows_activity_and_machine_state(DeviceType type, string? state, int minutesAgo, Status expected)
    {
        // The model is fixed at "P710" so that only type, state and age vary between cases.
        Assert.Equal(expected, Device(type, "P710", state, minutesAgo).Status);
    }

    [Fact]
    public void Programat_states_are_named_and_an_unknown_one_keeps_the_last()
    {
        // The raw process ID given at construction is expected to read back as the name "FIRING",
        // with status Custom.
        var device = Device(DeviceType.Programat, "P710", "PROCESSID_BURNPROG");
        Assert.Equal(Status.Custom, device.Status);
        Assert.Equal("FIRING", device.MachineState);

        // An unrecognised process ID is expected to leave the previously mapped name in place
        // rather than replace it.
        device.MachineState = "PROCESSID_SOMETHING_NEW";
        Assert.Equal(Status.Custom, device.Status);
        Assert.Equal("FIRING", device.MachineState);
    }

    /// <summary>
    /// Unknown types and empty Programat models fall back to noimage.png. Programat images join a
    /// prefix with the model as given, while the mill type uses a fixed per-type file whatever its
    /// model.
    /// </summary>
    [Theory]
    [InlineData(DeviceType.Unknown, "P710", "noimage.png")]
    [InlineData(DeviceType.Programat, "P710", "programat_P710.png")]
    [InlineData(DeviceType.Programat, "", "noimage.png")]
    [InlineData(DeviceType.ProgramMill357, null, "programmill357.jpg")]
    public void Image_follows_type_and_model(DeviceType type, string? model, string expected)
    {
        Assert.Equal(expected, Device(type, model).Image);
    }

    /// <summary>
    /// For Programat a known model code maps to its display text, an unknown code ("P999") passes
    /// through and a null model gives null. Mill types get a fixed name without a model.
    /// DisplayName equals TypeName until Name is set, after which Name wins.
    /// </summary>
    [Theory]
    [InlineData(DeviceType.Programat, "ep5010", "EP 5010 G2")]
    [InlineData(DeviceType.Programat, "P999", "P999")]
    [InlineData(DeviceType.Programat, null, null)]
    [InlineData(DeviceType.ProgramatA40T40, null, "PrograMill One")]
    [InlineData(DeviceType.ProgramMill557, null, "PrograMill PM5")]
    public void Type_name_is_the_display_name_without_a_name(DeviceType type, string? model, string? expected)
    {
        var device = Device(type, model);
        Assert.Equal(expected, device.TypeName);
        Assert.Equal(expected, device.DisplayName);
        device.Name = "Mill room";
        Assert.Equal("Mill room", device.DisplayName);
    }

    [Fact]
    public void Only_unacknowledged_alerts_are_counted()
    {
        var device = Device(DeviceType.ProgramMill757);
        Assert.Equal(0, device.UnacknowledgedAlertsCount);
        // Three alerts with one acknowledged give 2; before any are set the count is 0.
        device.Alerts = new() { new() { Id = "1" }, new() { Id = "2", Acknowledged = true }, new() { Id = "3" } };
        Assert.Equal(2, device.UnacknowledgedAlertsCount);
    }
}

public class JobViewTests
{
    [Fact]
    public void Elapsed_time_comes_from_start_and_end_and_is_zero_without_a_start()
    {
        var start = DateTime.UtcNow.AddHours(-2);
        // Start to end is 90 minutes, so elapsed is 5400 seconds and the stored ElapsedTime of 5
        // is ignored. At 50% progress the remaining time equals the elapsed time, and the
        // estimated end is start plus 180 minutes, shown in local time.
        var done = new JobView(new Job { Id = "1", StartTime = start, EndTime = start.AddMinutes(90), ElapsedTime = 5, Progress = 50 });
        Assert.Equal(5400, done.ElapsedTime);
        Assert.Equal("01:30", done.ElapsedTimeFormatted);
        Assert.Equal("01:30", done.RemainingTimeFormatted);
        Assert.Equal(start.AddMinutes(180).ToLocalTime(), done.EstimatedEndTime);

        // Without a start time, elapsed is 0 even though ElapsedTime is 300, the start text is
        // empty and the remaining time is zero.
        var queued = new JobView(new Job { Id = "2", ElapsedTime = 300 });
        Assert.Equal(0, queued.ElapsedTime);
        Assert.Equal("", queued.StartTimeFormatted);
        Assert.Equal(TimeSpan.Zero, queued.RemainingTime);
    }

    /// <summary>
    /// Material codes map to fixed hex colours and a null material gives an empty colour. The
    /// status maps to a contextual class, with "failed" adding light text.
    /// </summary>
    [Theory]
    [InlineData("ZrO2", "milling", "#faca30", "success")]
    [InlineData("PMMA", "queued", "#00694c", "info")]
    [InlineData("CER", "failed", "#ab273c", "danger text-light")]
    [InlineData(null, "finished", "", "light")]
    public void Colours_follow_material_and_status(string? material, string status, string materialColor, string stateColor)
    {
        var job = new JobView(new Job { Id = "1", DiskMaterialType = material, Status = status });
        Assert.Equal(materialColor, job.MaterialColor);
        Assert.Equal(stateColor, job.JobStateColor);
    }

    [Fact]
    public void No_disc_only_without_any_disc_detail()
    {
        // Only a job with neither a slot nor a material counts as having no disc; either detail
        // alone is enough.
        Assert.True(new JobView(new Job { Id = "1" }).NoDiskPresent);
        Assert.False(new JobView(new Job { Id = "1", DiskSlot = 2 }).NoDiskPresent);
        Assert.False(new JobView(new Job { Id = "1", DiskMaterialType = "WAX" }).NoDiskPresent);
    }
}

public class AlertViewModelTests
{
    /// <summary>
    /// Unacknowledged alerts get bold text on a light background and acknowledged ones get neither.
    /// The icon is checked with EndsWith because only the class suffix is fixed per severity.
    /// MessageFormatted is expected to equal Code when nothing else is set.
    /// </summary>
    [Theory]
    [InlineData(AlertSeverity.Critical, false, "danger", "text-danger", "fw-bolder", "bg-light")]
    [InlineData(AlertSeverity.Major, true, "danger", "text-warning", "", "")]
    [InlineData(AlertSeverity.Minor, true, "warning", "fa-triangle-exclamation fa-xl", "", "")]
    [InlineData(AlertSeverity.Info, false, "info", "fa-circle-info fa-xl text-info", "fw-bolder", "bg-light")]
    public void Styles_follow_severity_and_acknowledgement(AlertSeverity severity, bool acknowledged, string css, string icon, string text, string background)
    {
        var alert = new AlertViewModel { Severity = severity, Acknowledged = acknowledged, Code = "E-1" };
        Assert.Equal(css, alert.SeverityCss);
        Assert.EndsWith(icon, alert.SeverityIconCss);
        Assert.Equal(text, alert.AcknowledgedCss);
        Assert.Equal(background, alert.AcknowledgedBkgCss);
        Assert.Equal("E-1", alert.MessageFormatted);
    }
}

public class ToastServiceTests
{
    /// <summary>
    /// Returns each key as its own value, so toast titles read as the resource keys "Warning" and
    /// "Error".
    /// </summary>
    private sealed class Keys : IStringLocalizer
    {
        public LocalizedString this[string name] => new(name, name);
        public LocalizedString this[string name, params object[] arguments] => this[name];
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
    }

    [Fact]
    public async Task Toasts_queue_close_and_expire()
    {
        using var service = new ToastService(new Keys());
        var changes = 0;
        service.Changed += () => changes++;

        // Adding to the list directly raises no Changed, so the counter tracks only the calls
        // below. ExpireAfter 0 makes this toast the one expected to expire during the wait.
        service.Toasts.Add(new Toast { Level = ToastLevel.Info, ExpireAfter = 0 });
        service.ShowWarning("Careful");
        service.ShowError("Broken");
        // Skip(1) passes over the untitled toast added first. The Show methods append in call
        // order and take their titles from the localizer.
        Assert.Equal(new[] { "Warning", "Error" }, service.Toasts.Skip(1).Select(x => x.Title));

        service.Remove(service.Toasts.Last().Id);
        // Removing an unknown id raises no Changed: two shows plus one real removal give 3.
        service.Remove("no such toast");
        Assert.Equal(3, changes);

        var waited = 0;
        // Polls for the expiry notification for about four seconds (40 rounds of 100 ms).
        while (changes < 4 && waited++ < 40)
        {
            await Task.Delay(100);
        }

        // After expiry only the warning remains, so its default lifetime outlasts the wait.
        Assert.Equal("Careful", Assert.Single(service.Toasts).Message);
        Assert.Equal(4, changes);
    }
}

public class AuthOptionsTests
{
    [Fact]
    public void Authentication_url_carries_the_client_redirect_and_culture()
    {
        var options = new AuthOptions { Authority = "http://id.test", ClientId = "dash", RedirectUri = "http://app.test/redirect", IsMobile = true };
        // The query carries the client, response_type=code, the URL-encoded redirect, a scope with
        // "mobile" appended when IsMobile is set, and the culture as ui_locales.
        Assert.Equal("http://id.test/authorize?client_id=dash&response_type=code&redirect_uri=http%3A%2F%2Fapp.test%2Fredirect&scope=openid%20dashboard%20mobile&ui_locales=de-DE",
            options.BuildAuthenticationUrl("de-DE"));

        options.IsMobile = false;
        // With IsMobile off and no culture, the scope keeps its trailing encoded space and no
        // ui_locales parameter follows.
        Assert.EndsWith("scope=openid%20dashboard%20", options.BuildAuthenticationUrl(null!));
    }
}
