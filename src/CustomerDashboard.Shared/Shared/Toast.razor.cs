/*
 * Shows the toasts held by the toast service in a stacked container, one block per entry, and
 * renders nothing when the list is empty. The component subscribes to the service's Changed event
 * so that adding or removing a toast re-renders it. Each close button records an analytics event
 * for its toast and then removes that toast from the service by Id, which raises the refresh in
 * turn.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using CustomerDashboard.Shared.Services.Interfaces;
using ToastMessage = CustomerDashboard.Shared.Models.Toast;

namespace CustomerDashboard.Shared.Shared;

public partial class Toast : ComponentBase
{
    [Inject] private IAppInsightsService AppInsightsService { get; set; } = null!;
    [Inject] private ILogger<Toast> Logger { get; set; } = null!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private IToastService ToastService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returns before opening any element, so an empty list leaves no wrapper in the DOM.
        if (!ToastService.Toasts.Any())
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "aria-live", "polite");
        builder.AddAttribute(2, "aria-atomic", "true");
        builder.AddAttribute(3, "class", "position-relative");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "toast-container top-0 end-0 p-3");
        foreach (var toast in ToastService.Toasts)
        {
            // The region restarts RenderToast's sequence numbers for each toast, so every entry
            // reuses the same numbers safely.
            builder.OpenRegion(6);
            RenderToast(builder, toast);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderToast(RenderTreeBuilder builder, ToastMessage toast)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "alert");
        builder.AddAttribute(2, "aria-live", "assertive");
        builder.AddAttribute(3, "aria-atomic", "true");
        builder.AddAttribute(4, "style", "z-index: 99999;");
        builder.AddAttribute(5, "class", "toast fade-in show");
        builder.AddAttribute(6, "data-autohide", "false");

        builder.OpenElement(7, "div");
        // Css is a colour suffix: "danger" becomes "text-danger".
        builder.AddAttribute(8, "class", $"toast-header text-{toast.Css}");
        builder.OpenElement(9, "i");
        builder.AddAttribute(10, "class", $"iv {toast.Icon} mr-2");
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");
        builder.OpenElement(12, "strong");
        builder.AddAttribute(13, "class", "mr-auto ms-2");
        builder.AddContent(14, toast.Title);
        builder.CloseElement();
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex flex-fill flex-row-reverse");
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "ms-2 mb-1 btn-close");
        builder.AddAttribute(20, "data-dismiss", "toast");
        builder.AddAttribute(21, "aria-label", "Close");
        // The lambda captures this toast's Id, so each button closes only its own toast.
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseToast(toast.Id)));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", $"toast-body text-{toast.Css}");
        builder.AddContent(25, toast.Message);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Changed may fire outside the renderer's context; InvokeAsync runs StateHasChanged on the
        // component's dispatcher.
        ToastService.Changed += async () => await InvokeAsync(() => StateHasChanged());
        base.OnInitialized();
    }

    private void CloseToast(string toastId)
    {
        // The lookup runs before Remove, so the tracked event still finds the toast object.
        AppInsightsService.TrackEventAsync("toast-closed", new Dictionary<string, object> { { "toast", ToastService.Toasts.FirstOrDefault(x => x.Id == toastId) } });
        ToastService.Remove(toastId);
    }
}
