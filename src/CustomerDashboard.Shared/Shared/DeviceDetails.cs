/*
 * Renders one device's page as a Blazor component, built by hand on a render tree, and keeps it
 * current with the device service. Until the device view model is loaded it shows a spinner. After
 * that it shows a header with the image, status and editable name, then one sub-view chosen by the
 * Navigation parameter, then a footer of tabs. Initialization checks sign-in, subscribes two
 * device-service events that both reload the model, and loads it once. Jobs and tool statistics
 * are copied out of the model into fields that the sub-views and footer read. Dispose removes the
 * stored handlers again.
 */
#pragma warning disable 1591

namespace CustomerDashboard.Shared.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using Models;
    using CustomerDashboard.Domain.Models;
    using Services.Interfaces;

    /// <summary>
    /// Implements IDisposable so the renderer calls Dispose when the component is removed, which is
    /// where the event subscriptions are undone.
    /// </summary>
    public class DeviceDetails : ComponentBase, IDisposable
    {
        /// <summary>
        /// Starts empty so the jobs view and footer count work before loading; GetModelsAsync
        /// replaces it with an empty list when the model has no job properties.
        /// </summary>
        private List<Job> deviceJobs = new List<Job>();
        private List<ToolStatistics> devToolStatistics = new List<ToolStatistics>();
        /// <summary>
        /// Null means not loaded yet, or the last fetch found no device; BuildRenderTree shows the
        /// spinner in that state.
        /// </summary>
        private DeviceViewModel model;
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it is only usable after the first
        /// render; ShowModal and OnSaveClick both depend on it.
        /// </summary>
        private ModalForm modal;
        /// <summary>
        /// Edit buffer bound to the modal's text input; it is seeded from DisplayName when the
        /// modal opens and copied to the model only on save.
        /// </summary>
        private string deviceName;
        /// <summary>
        /// Set once after the first successful load, for example serial "A1" gives "device/A1", and
        /// the footer appends "/alerts", "/contact", "/jobs" or "/tools"; with no leading slash the
        /// links resolve against the document base URI.
        /// </summary>
        private string baseUrl;
        /// <summary>
        /// The handler delegates are kept in fields so Dispose can remove the exact same instances;
        /// a new lambda written in Dispose would not match and would unsubscribe nothing.
        /// </summary>
        private Action<DeviceViewModel> onDeviceUpdated;
        private Action onNewDataReceived;

        [Inject]
        private IStorageService StorageService { get; set; }

        [Inject]
        private IUserService UserService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IAppInsightsService AppInsightsService { get; set; }

        [Inject]
        private IToastService ToastService { get; set; }

        [Inject]
        private IStringLocalizer<SharedTranslation> Loc { get; set; }

        [Inject]
        private ILogger<Device> Logger { get; set; }

        [Inject]
        private IDeviceService DeviceService { get; set; }

        /// <summary>
        /// Device identifier passed to DeviceService.GetAsync on every load and reload.
        /// </summary>
        [Parameter]
        public string Id { get; set; }

        /// <summary>
        /// Selects the sub-view: null, empty or whitespace gives the info view; "alerts",
        /// "contact", "jobs" and "tools" match in any letter case; any other value shows only the
        /// header and footer.
        /// </summary>
        [Parameter]
        public string Navigation { get; set; }

        /// <summary>
        /// Only forwarded to the alerts view as the alert to open first.
        /// </summary>
        [Parameter]
        public string Notification { get; set; }

        private bool DisplayInfo => string.IsNullOrWhiteSpace(Navigation);

        private bool DisplayAlerts => string.Equals(Navigation, "alerts", StringComparison.InvariantCultureIgnoreCase);

        private bool DisplayContact => string.Equals(Navigation, "contact", StringComparison.InvariantCultureIgnoreCase);

        private bool DisplayJobs => string.Equals(Navigation, "jobs", StringComparison.InvariantCultureIgnoreCase);

        private bool DisplayTools => string.Equals(Navigation, "tools", StringComparison.InvariantCultureIgnoreCase);

        private string ActiveCss(bool active) => active ? "nav-active" : string.Empty;

        /// <summary>
        /// Red text only when there are unacknowledged alerts; a count of zero or below gives no
        /// extra class. It is applied to both the alert icon and its label.
        /// </summary>
        private string AlertCss()
        {
            if (model.UnacknowledgedAlertsCount <= 0)
                return string.Empty;

            return "text-danger";
        }

        /// <summary>
        /// The modal is emitted after both branches, so it exists and its reference is captured
        /// even while the spinner is showing. The integer arguments are sequence numbers that
        /// Blazor's diffing uses to match frames between renders; each source position keeps its
        /// own fixed number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (model == null)
            {
                RenderLoading(builder);
            }
            else
            {
                RenderDevice(builder);
            }

            builder.OpenComponent<ModalForm>(108);
            builder.AddAttribute(109, "Title", (string)Loc["Edit device name"]);
            // ModalForm takes a plain Action here, so the lambda starts the asynchronous save
            // itself instead of returning the task to the modal.
            builder.AddAttribute(110, "OnSaveClick", new Action(async () => await OnSaveClick()));
            // Passed as a delegate rather than prebuilt content, so the input is rebuilt from the
            // current deviceName on each render.
            builder.AddAttribute(111, "Body", (RenderFragment)RenderModalBody);
            builder.AddComponentReferenceCapture(125, value => modal = (ModalForm)value);
            builder.CloseComponent();
        }

        private void RenderLoading(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container content-padding mt-md-5");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row align-items-end");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col p-5");
            builder.OpenComponent<SpinnerWithText>(6);
            builder.AddAttribute(7, "Message", (string)Loc["Loading"]);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Only called with a loaded model. The container opened first stays open through the
        /// header and the selected sub-view and is closed just before the footer, so the footer
        /// sits outside it.
        /// </summary>
        private void RenderDevice(RenderTreeBuilder builder)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container content-padding my-md-5");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "col");
            builder.OpenElement(14, "a");
            builder.AddAttribute(15, "href", "/");
            builder.AddAttribute(16, "class", "btn btn-sm btn-outline-primary btn-rounded m-1");
            // The link's href performs the navigation to "/"; the click handler only records an
            // analytics event, with no properties.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                new Func<MouseEventArgs, Task>(_ => AppInsightsService.TrackEventAsync("device-back", null))));
            builder.AddMarkupContent(18, "<i class=\"fa-light fa-arrow-left me-1\"></i>");
            builder.AddContent(19, Loc["Back"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Whitespace markup keeps the spacing between neighbouring elements.
            builder.AddMarkupContent(20, "\n        ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "row align-items-end");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col-sm-12 col-md-5 px-5 px-md-0 text-center");
            builder.OpenElement(25, "img");
            // The image name from the model is appended as-is to the shared library's static
            // content folder.
            builder.AddAttribute(26, "src", "_content/CustomerDashboard.Shared/images/" + model.Image);
            builder.AddAttribute(27, "class", "card-img-top");
            builder.AddAttribute(28, "alt", model.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n            ");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "col-sm-12 col-md-7 text-center text-md-start");
            builder.OpenComponent<DeviceStatus>(32);
            builder.AddAttribute(33, "Status", model.Status);
            builder.AddAttribute(34, "MachineState", model.MachineState);
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\n                ");
            builder.OpenElement(36, "h4");
            builder.AddAttribute(37, "class", "mb-0 text-center text-md-start py-2");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "border-bottom border-info");
            builder.AddContent(40, model.DisplayName);
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n                    ");
            builder.OpenElement(42, "i");
            builder.AddAttribute(43, "class", "fa-light fa-pen-to-square edit-title");
            // The pencil icon opens the rename modal through ShowModal.
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ShowModal)));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The first matching flag wins; since DisplayInfo needs a blank value and the others
            // each need a specific word, at most one of them can be true.
            if (DisplayInfo)
            {
                builder.OpenComponent<DeviceInfo>(45);
                builder.AddAttribute(46, "Model", model);
                builder.CloseComponent();
            }
            else if (DisplayAlerts)
            {
                builder.OpenComponent<DeviceAlerts>(47);
                // Alerts are identified by the serial number, not by the Id parameter.
                builder.AddAttribute(48, "DeviceId", model.SerialNumber);
                builder.AddAttribute(49, "Models", model.Alerts);
                builder.AddAttribute(50, "InitialAlertId", Notification);
                builder.CloseComponent();
            }
            else if (DisplayContact)
            {
                builder.OpenComponent<ContactForm>(51);
                builder.AddAttribute(52, "Model", model);
                builder.CloseComponent();
            }
            else if (DisplayJobs)
            {
                builder.OpenComponent<DeviceJobs>(53);
                builder.AddAttribute(54, "Jobs", deviceJobs);
                builder.AddAttribute(55, "DeviceId", model.SerialNumber);
                builder.CloseComponent();
            }
            else if (DisplayTools)
            {
                builder.OpenComponent<DeviceToolStatistics>(56);
                builder.AddAttribute(57, "Tools", devToolStatistics);
                builder.CloseComponent();
            }

            builder.CloseElement();

            builder.OpenComponent<Footer>(58);
            builder.AddAttribute(59, "Body", (RenderFragment)RenderFooterNavigation);
            builder.CloseComponent();
        }

        /// <summary>
        /// The Details and Contact tabs are always present, while the Alerts, Jobs and Tools tabs
        /// depend on the model's flags. Each tab is highlighted when its view is the active one.
        /// </summary>
        private void RenderFooterNavigation(RenderTreeBuilder builder)
        {
            builder.OpenElement(60, "table");
            builder.AddAttribute(61, "class", "table table-borderless mb-0");
            builder.OpenElement(62, "tr");

            builder.OpenElement(63, "td");
            builder.AddAttribute(64, "class", "text-center " + ActiveCss(DisplayInfo));
            builder.OpenElement(65, "a");
            builder.AddAttribute(66, "class", "nav-link p-0");
            builder.AddAttribute(67, "href", baseUrl);
            builder.AddMarkupContent(68, "<i class=\"fa-light fa-circle-info fa-2xl d-block m-3\"></i>\n                            ");
            builder.OpenElement(69, "small");
            builder.AddContent(70, Loc["Details"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (model.HasAlerts)
            {
                builder.OpenElement(71, "td");
                builder.AddAttribute(72, "class", "text-center " + ActiveCss(DisplayAlerts) + " ");
                builder.OpenElement(73, "a");
                builder.AddAttribute(74, "class", "nav-link p-0 ps-2");
                builder.AddAttribute(75, "href", baseUrl + "/alerts");
                builder.OpenElement(76, "i");
                builder.AddAttribute(77, "class", "fa-light fa-triangle-exclamation fa-2xl d-block m-3 " + AlertCss());
                builder.CloseElement();
                builder.AddMarkupContent(78, "\n\n                                ");
                builder.OpenElement(79, "small");
                builder.AddAttribute(80, "class", AlertCss());
                builder.AddContent(81, Loc["Alerts"]);
                if (model.UnacknowledgedAlertsCount > 0)
                {
                    // Written as a separate text node right after the label, so three
                    // unacknowledged alerts show as "Alerts(3)" with no space when the translation
                    // is "Alerts".
                    builder.AddContent(82, $"({model.UnacknowledgedAlertsCount})");
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(83, "td");
            builder.AddAttribute(84, "class", "text-center " + ActiveCss(DisplayContact));
            builder.OpenElement(85, "a");
            builder.AddAttribute(86, "class", "nav-link p-0");
            builder.AddAttribute(87, "href", baseUrl + "/contact");
            builder.AddMarkupContent(88, "<i class=\"fa-light fa-address-card fa-2xl d-block m-3\"></i>\n                            ");
            builder.OpenElement(89, "small");
            builder.AddContent(90, Loc["Contact"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // HasJobs is a flag on the model, separate from the list. The tab can therefore appear
            // without a count when deviceJobs is empty.
            if (model.HasJobs)
            {
                builder.OpenElement(91, "td");
                builder.AddAttribute(92, "class", "text-center " + ActiveCss(DisplayJobs));
                builder.OpenElement(93, "a");
                builder.AddAttribute(94, "class", "nav-link p-0");
                builder.AddAttribute(95, "href", baseUrl + "/jobs");
                builder.AddMarkupContent(96, "<i class=\"fa-light fa-list-ul fa-2xl d-block m-3\"></i>\n                                ");
                builder.OpenElement(97, "small");
                builder.AddContent(98, Loc["Jobs"]);
                if (deviceJobs.Count > 0)
                {
                    builder.AddContent(99, $"({deviceJobs.Count})");
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (model.HasToolStatistics)
            {
                builder.OpenElement(100, "td");
                builder.AddAttribute(101, "class", "text-center " + ActiveCss(DisplayTools));
                builder.OpenElement(102, "a");
                builder.AddAttribute(103, "class", "nav-link p-0");
                builder.AddAttribute(104, "href", baseUrl + "/tools");
                builder.AddMarkupContent(105, "<i class=\"fa-light fa-screwdriver-wrench fa-2xl d-block m-3\"></i>\n                                ");
                builder.OpenElement(106, "small");
                builder.AddContent(107, Loc["Tools"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the row and then the table.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the two-way binding by hand: value is formatted from deviceName, and the onchange
        /// binder writes the text back. onchange fires when the edit is committed, such as on blur,
        /// not on each keystroke.
        /// </summary>
        private void RenderModalBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "form-group");
            builder.OpenElement(114, "label");
            builder.AddAttribute(115, "for", "deviceName");
            builder.AddContent(116, Loc["Device name"]);
            builder.CloseElement();
            builder.AddMarkupContent(117, "\n            ");
            builder.OpenElement(118, "input");
            builder.AddAttribute(119, "type", "text");
            builder.AddAttribute(120, "class", "form-control");
            builder.AddAttribute(121, "id", "deviceName");
            builder.AddAttribute(122, "placeholder", (string)Loc["Enter device name"]);
            builder.AddAttribute(123, "value", BindConverter.FormatValue(deviceName));
            builder.AddAttribute(124, "onchange", EventCallback.Factory.CreateBinder(this,
                new Action<string>(value => deviceName = value), deviceName));
            // Marks value as updated by the browser so the renderer keeps its copy in sync and
            // does not overwrite typed text on the next render.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// If the user is not authenticated, the current URI is stored under "redirect" and the
        /// browser goes to /login. Returning at that point means no events are subscribed and no
        /// device is loaded. Otherwise it subscribes the handlers, loads the model, and either
        /// records a page event or goes back to the root when nothing was found.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (await UserService.IsUserAuthenticatedAsync() == false)
            {
                StorageService.SetItem("redirect", NavigationManager.Uri);
                NavigationManager.NavigateTo("/login", false, false);
                return;
            }

            // The assignment both stores the handler and subscribes it; the event's view model
            // argument is ignored and the device is fetched again by Id.
            DeviceService.DeviceUpdated += onDeviceUpdated = async (viewModel) =>
            {
                await GetModelsAsync();
                Logger.LogDebug("Device models refreshed {device}", model);
            };

            DeviceService.NewDataReceived += onNewDataReceived = async () => await GetModelsAsync();

            await GetModelsAsync();
            if (model != null)
            {
                // Only set here, so later reloads through the event handlers leave the footer
                // links unchanged.
                baseUrl = "device/" + model.SerialNumber;
                // Navigation is null on the info view, so child-page can be recorded as null.
                await AppInsightsService.TrackEventAsync("device-page",
                    new Dictionary<string, object>() {{"device", model.SerialNumber}, {"child-page", Navigation}});
            }
            else
            {
                NavigationManager.NavigateTo("/", false, false);
            }
        }

        /// <summary>
        /// Always overwrites model, even with null. Only a non-null result refreshes the cached
        /// lists and requests a render. Missing typed properties fall back to empty lists.
        /// InvokeAsync routes StateHasChanged through the renderer's dispatcher, because event
        /// handlers can run outside it.
        /// </summary>
        private async Task GetModelsAsync()
        {
            model = await DeviceService.GetAsync(Id);
            if (model != null)
            {
                var properties = model.GetProperties<Pm357Properties>();
                deviceJobs = properties?.Jobs ?? new List<Job>();
                devToolStatistics = properties?.ToolStatistics ?? new List<ToolStatistics>();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Seeds the edit buffer with the name that is currently displayed, so the input opens with
        /// it and reopening the modal drops an unsaved edit.
        /// </summary>
        private async Task ShowModal()
        {
            await AppInsightsService.TrackEventAsync("edit-device-name", new Dictionary<string, object>() {{"device", model.SerialNumber}});

            deviceName = model.DisplayName;
            await modal.ShowModal();
        }

        /// <summary>
        /// The modal is hidden before validation, so it closes on both paths. A blank or whitespace
        /// name shows a warning and nothing is saved. Otherwise the new text goes into Name, not
        /// DisplayName, before SaveAsync, and the analytics event carries the saved name.
        /// </summary>
        private async Task OnSaveClick()
        {
            await modal.HideModal();
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                ToastService.ShowWarning(Loc["Device name can not be empty."]);
                return;
            }

            model.Name = deviceName;
            await DeviceService.SaveAsync(model);
            await AppInsightsService.TrackEventAsync("save-device-name",
                new Dictionary<string, object>() {{"device", model.SerialNumber}, {"name", model.Name}});
        }

        /// <summary>
        /// Unsubscribes both handlers so the service no longer calls into a removed component and
        /// refetches on its behalf.
        /// </summary>
        public void Dispose()
        {
            DeviceService.DeviceUpdated -= onDeviceUpdated;
            DeviceService.NewDataReceived -= onNewDataReceived;
        }

        private async Task RecordBackClickAsync()
        {
            await AppInsightsService.TrackEventAsync("click-device-back", new Dictionary<string, object>());
        }
    }
}
