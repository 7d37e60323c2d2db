/*
 * Renders one rounded badge span whose colour class and localized text are chosen by the Status
 * parameter. Only the Custom case reads MachineState, which it lowercases to form the localization
 * key. Each branch uses its own sequence numbers, so the renderer sees a different frame when
 * Status changes. A Status value outside the four handled cases throws during rendering.
 */
using System;
using CustomerDashboard.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared
{
    public class DeviceStatus : ComponentBase
    {
        [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; }
        [Parameter] public Status Status { get; set; }
        [Parameter] public string MachineState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            switch (Status)
            {
                // Online shows the "standby" text, not "online", and uses the same success colour
                // as Custom.
                case Status.Online:
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "badge rounded-pill text-bg-success");
                    builder.AddContent(2, Loc["standby"]);
                    builder.CloseElement();
                    break;
                case Status.Custom:
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "badge rounded-pill text-bg-success");
                    // ToLower uses the current culture, so a MachineState of "Printing" looks up
                    // the key "printing". A null MachineState falls back to an empty key.
                    builder.AddContent(5, Loc[MachineState?.ToLower() ?? ""]);
                    builder.CloseElement();
                    break;
                case Status.Offline:
                    builder.OpenElement(6, "span");
                    builder.AddAttribute(7, "class", "badge rounded-pill text-bg-dark");
                    builder.AddContent(8, Loc["offline"]);
                    builder.CloseElement();
                    break;
                case Status.Error:
                    builder.OpenElement(9, "span");
                    builder.AddAttribute(10, "class", "badge rounded-pill text-bg-danger");
                    builder.AddContent(11, Loc["error"]);
                    builder.CloseElement();
                    break;
                // Any other value, such as an integer cast to Status that is not one of the four
                // handled members, ends the render with an exception.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
