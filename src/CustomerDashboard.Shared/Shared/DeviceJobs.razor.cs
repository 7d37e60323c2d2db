/*
 * Renders one device's job queue as a Bootstrap list: a heading, then one card per job ordered by
 * Id, or a "No current jobs" entry when there are none. Each Job is wrapped in a JobView, which
 * supplies the colours, formatted times and percentages shown. OnInitialized starts a repeating
 * 10-second timer and subscribes to DeviceService.DeviceUpdated. Each timer tick and each update
 * for this device re-renders the list. When a job is milling at 95% or more, the timer also asks
 * the service to refresh the device. Dispose stops the timer and removes the handler that
 * OnInitialized added.
 */
using System.Collections.Generic;
using System.Linq;
using CustomerDashboard.Domain.Models;
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace CustomerDashboard.Shared.Shared
{
    public class DeviceJobs : ComponentBase, IDisposable
    {
        [Inject] private IDeviceService DeviceService { get; set; }
        [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; }
        [Parameter] public List<Job> Jobs { get; set; }
        [Parameter] public string DeviceId { get; set; }
        private Random rnd = new Random();
        private Timer timer;
        /// <summary>
        /// Keeps the exact delegate added to DeviceUpdated so that Dispose can remove the same
        /// instance; a new lambda there would not match and would leave the handler attached.
        /// </summary>
        private Action<DeviceViewModel> onDeviceUpdated;

        /// <summary>
        /// Sequence numbers are fixed per source position, not per item, so the loop reuses 12–70
        /// for every job and Blazor's diff can match elements across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row mt-5");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12 col-md-5 text-md-end text-left");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "text-info");
            builder.AddContent(6, Loc["Job Queue"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n    ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-12 col-md-7");
            builder.OpenElement(10, "ul");
            builder.AddAttribute(11, "class", "list-unstyled");

            // A null list and an empty list are treated alike and both fall through to the single
            // "No current jobs" entry.
            if (Jobs != null && Jobs.Any())
            {
                // Sorting by Id gives a stable order no matter how the caller's list is arranged.
                // A new JobView is built on every render, so its values are recomputed each time.
                foreach (var item in Jobs.OrderBy(x => x.Id))
                {
                    var job = new JobView(item);
                    // Progress details need both conditions. A milling job at Progress 0 shows its
                    // start time and the " - " separator, but no end estimate and no bar.
                    var hasProgress = job.IsMilling && job.Progress > 0;

                    builder.OpenElement(12, "li");
                    builder.AddAttribute(13, "class", "media py-2 mb-2 pe-2 border border-light");
                    // The material colour is drawn as a thick left border, and !important lets it
                    // override the border-light class.
                    builder.AddAttribute(14, "style", $"border-left: 10px solid {job.MaterialColor} !important;");

                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "media-body ps-2");

                    builder.OpenElement(17, "h6");
                    builder.AddAttribute(18, "class", "mt-0 mb-1");
                    builder.AddContent(19, job.Name);
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "text-muted small");
                    builder.AddContent(22, " [");
                    builder.AddContent(23, job.Id);
                    builder.AddContent(24, "]");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(25, "\n                            ");

                    builder.OpenElement(26, "div");
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "badge text-bg-light");
                    // Mode and status are lowercased before lookup, so "Milling" and "milling"
                    // resolve to the same localization key.
                    builder.AddContent(29, Loc[job.Mode.ToLowerInvariant()]);
                    builder.CloseElement();
                    builder.AddMarkupContent(30, "\n                                ");
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "badge text-bg-" + job.JobStateColor);
                    builder.AddContent(33, Loc[job.Status.ToLowerInvariant()]);
                    builder.CloseElement();

                    if (job.NoDiskPresent)
                    {
                        builder.OpenElement(34, "span");
                        builder.AddAttribute(35, "class", "text-capitalize badge text-bg-danger ms-2 ");
                        builder.AddContent(36, Loc["no_disc"]);
                        builder.CloseElement();
                    }

                    if (job.StartTime.HasValue)
                    {
                        builder.OpenElement(37, "span");
                        builder.AddAttribute(38, "class", "badge text-bg-light ms-1");
                        builder.AddContent(39, job.StartTimeFormatted);
                        builder.CloseElement();
                        builder.AddMarkupContent(40, "\n                                        ");
                        builder.AddMarkupContent(41, "<span> - </span>");
                    }

                    // A finished job (not milling) shows its actual end time. A milling job with
                    // progress shows the estimated end instead, in green. The two branches never
                    // both apply.
                    if (!job.IsMilling && job.EndTime.HasValue)
                    {
                        builder.OpenElement(42, "span");
                        builder.AddAttribute(43, "class", "badge text-bg-light ms-1");
                        builder.AddContent(44, job.EndTimeFormatted);
                        builder.CloseElement();
                    }
                    else if (hasProgress)
                    {
                        builder.OpenElement(45, "span");
                        builder.AddAttribute(46, "class", "badge text-bg-success ms-1");
                        builder.AddContent(47, job.EstimatedEndTimeFormatted);
                        builder.CloseElement();
                    }
                    // Closes the badge row opened at sequence 26.
                    builder.CloseElement();

                    if (hasProgress)
                    {
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "mt-2");
                        builder.OpenElement(50, "div");
                        builder.AddAttribute(51, "class", "progress");
                        builder.OpenElement(52, "div");
                        builder.AddAttribute(53, "class", "progress-bar bg-info");
                        builder.AddAttribute(54, "role", "progressbar");
                        // PercentFinished is used directly as the CSS width and the label, while
                        // aria-valuenow takes the raw Progress number on the 0–100 scale.
                        builder.AddAttribute(55, "style", $"width: {job.PercentFinished};");
                        builder.AddAttribute(56, "aria-valuenow", job.Progress);
                        builder.AddAttribute(57, "aria-valuemin", "0");
                        builder.AddAttribute(58, "aria-valuemax", "100");
                        builder.AddContent(59, job.PercentFinished);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(60, "\n                                        ");
                        builder.OpenElement(61, "span");
                        builder.AddAttribute(62, "class", "small text-info");
                        builder.AddContent(63, job.ElapsedTimeFormatted);
                        builder.AddContent(64, " h");
                        builder.CloseElement();
                        builder.AddMarkupContent(65, "\n                                        ");
                        builder.OpenElement(66, "span");
                        builder.AddAttribute(67, "class", "small text-success float-end");
                        builder.AddContent(68, "-");
                        // The remaining time is prefixed with "-" to read as a countdown, shown
                        // opposite the elapsed time by float-end.
                        builder.AddContent(69, job.ActualRemainingTimeFormatted);
                        builder.AddContent(70, " h ");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // Closes the media-body div, then the job's li.
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(71, "li");
                builder.AddAttribute(72, "class", "media py-2 mb-2 pe-2");
                builder.AddContent(73, Loc["No current jobs"]);
                builder.CloseElement();
            }

            // Closes, in order, the ul, the right-hand column and the outer row.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Interval is in milliseconds, so 10000 means every 10 seconds. AutoReset keeps it
            // firing until Dispose.
            timer = new Timer(10000);
            timer.AutoReset = true;
            // Elapsed runs on a thread-pool thread, so rendering must go through InvokeAsync to
            // reach the component's synchronization context.
            timer.Elapsed += async (sender, args) =>
            {
                // Only near-complete milling jobs (status "milling", Progress ≥ 95) trigger a
                // device refresh. With Progress 94 the tick only re-renders.
                var runningJob = Jobs?.FirstOrDefault(x => x.Status == "milling" && x.Progress >= 95);
                if (runningJob != null) await DeviceService.RefreshDeviceAsync(DeviceId);

                await InvokeAsync(() => { base.StateHasChanged(); });
            };
            timer.Start();

            // DeviceUpdated is raised for every device, so the handler filters by serial number
            // before re-rendering.
            DeviceService.DeviceUpdated += onDeviceUpdated = async model =>
            {
                // The serial number comparison ignores case, so "ab12" matches a DeviceId of
                // "AB12".
                if (string.Equals(model.SerialNumber, DeviceId,
                        System.StringComparison.InvariantCultureIgnoreCase) == false) return;

                await InvokeAsync(() => { base.StateHasChanged(); });
            };
        }

        public void Dispose()
        {
            // Disposing the timer stops further ticks. The null check covers disposal before
            // OnInitialized ran.
            timer?.Dispose();
            DeviceService.DeviceUpdated -= onDeviceUpdated;
        }

        private string GetToolImage(Job job) => job.DiskMaterialType ?? "";

        /// <summary>
        /// Uses the last non-empty "/"-separated segment of DiskMaterialType, trimmed. For example,
        /// "disc/zirconia/ " gives "images/jobs/zirconia".
        /// </summary>
        private string GetImagePath(Job job) => $"images/jobs/{job.DiskMaterialType?.Split("/", StringSplitOptions.RemoveEmptyEntries).Last().Trim()}";
    }
}
