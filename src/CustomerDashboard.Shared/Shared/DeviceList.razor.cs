/*
 * Shows every device known to DeviceService as a responsive grid of DeviceCard components, ordered
 * by display name. Until the device list is available it shows a spinner, and it shows NoDevices
 * when the list is empty. It takes the list once in OnInitialized and again on each
 * NewDataReceived event, and Dispose unsubscribes.
 */
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CustomerDashboard.Shared.Shared
{
    public class DeviceList : ComponentBase, IDisposable
    {
        [Inject]
        private IDeviceService DeviceService { get; set; }

        /// <summary>
        /// Null means no data has arrived yet and selects the spinner; an empty list selects
        /// NoDevices.
        /// </summary>
        private List<DeviceViewModel> devices;
        private Action onNewDataReceived;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container content-padding mt-md-5");

            if (devices == null)
            {
                builder.OpenComponent<SpinnerWithText>(2);
                builder.CloseComponent();
            }
            else if (!devices.Any())
            {
                builder.OpenComponent<NoDevices>(3);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "row row-cols-2 row-cols-md-3 row-cols-lg-4 row-cols-xl-5 px-2");
                // Ordering by DisplayName keeps card positions stable across refreshes, whatever
                // order the service returns.
                foreach (var device in devices.OrderBy(x => x.DisplayName))
                {
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "col mb-3 px-2");
                    builder.OpenComponent<DeviceCard>(8);
                    builder.AddAttribute(9, "Model", device);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            devices = DeviceService.Devices;

            // The event may fire off the render thread, so both the field update and
            // StateHasChanged run inside InvokeAsync.
            DeviceService.NewDataReceived += onNewDataReceived = async () =>
            {
                await InvokeAsync(() =>
                {
                    devices = DeviceService.Devices;
                    StateHasChanged();
                });
            };

            base.OnInitialized();
        }

        /// <summary>
        /// Removing the stored delegate stops the service from calling StateHasChanged on this
        /// component after it is gone.
        /// </summary>
        public void Dispose() => DeviceService.NewDataReceived -= onNewDataReceived;
    }
}
