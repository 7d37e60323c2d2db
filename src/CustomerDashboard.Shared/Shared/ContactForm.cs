/*
 * Renders a contact section for one device: the service hub's address, phone and email on one
 * side, and a form with subject, phone and message on the other. The hub details are fetched once,
 * when the component initializes, and only if the device names a hub. Sending checks that subject
 * and message are filled in, posts the form with the device's serial number, tracks the event and
 * then replaces the form with an empty one.
 */
using CustomerDashboard.Domain.Models;
using CustomerDashboard.Shared.Models;
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public class ContactForm : ComponentBase
{
    /// <summary>
    /// Stays null when the device names no hub or the lookup returns nothing; the address block is
    /// then left out.
    /// </summary>
    private ServiceHub? serviceHub;
    /// <summary>
    /// Replaced with a new instance after a successful send, which resets every field shown on the
    /// next render.
    /// </summary>
    private ContactFormViewModel form = new();
    [Inject] private IDeviceService DeviceService { get; set; } = null!;
    [Inject] private IApiClient ApiClient { get; set; } = null!;
    [Inject] private IToastService ToastService { get; set; } = null!;
    [Inject] private IAppInsightsService AppInsightsService { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [Parameter] public DeviceViewModel Model { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mt-5");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12 col-md-5 text-md-end text-left");
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "text-info");
        builder.AddContent(6, Loc["Contact"].Value);
        builder.CloseElement();
        if (serviceHub != null)
        {
            builder.OpenElement(7, "address");
            builder.OpenElement(8, "strong");
            builder.AddContent(9, serviceHub.Name);
            builder.CloseElement();
            builder.AddMarkupContent(10, "<br>");
            builder.AddContent(11, serviceHub.Address);
            builder.AddMarkupContent(12, "<br>");
            builder.OpenElement(13, "a");
            builder.AddAttribute(14, "href", $"tel:{serviceHub.Phone}");
            builder.AddContent(15, serviceHub.Phone);
            builder.CloseElement();
            builder.AddMarkupContent(16, "<br>");
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "href", $"mailto:{serviceHub.Email}");
            builder.AddContent(19, serviceHub.Email);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-12 col-md-7");
        // Each input sits in its own region because RenderInput restarts its sequence numbers at
        // 0; the region keeps those numbers from clashing with the ones used here.
        builder.OpenRegion(22);
        RenderInput(builder, "subject", Loc["Subject"].Value, form.Subject, value => form.Subject = value);
        builder.CloseRegion();
        builder.OpenRegion(23);
        RenderInput(builder, "phone", Loc["Phone"].Value, form.Phone, value => form.Phone = value);
        builder.CloseRegion();
        builder.OpenRegion(24);
        RenderInput(builder, "message", Loc["Message"].Value, form.Message, value => form.Message = value);
        builder.CloseRegion();
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "btn btn-primary btn-rounded");
        // The callback is bound to this component, so the component re-renders after SendAsync
        // finishes.
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
        builder.AddMarkupContent(29, "<i class=\"fa-light fa-paper-plane\"></i> ");
        builder.AddContent(30, Loc["Send"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderInput(RenderTreeBuilder builder, string id, string label, string? value, Action<string> setter)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "for", id);
        builder.AddAttribute(4, "class", "form-label");
        builder.AddContent(5, label);
        builder.CloseElement();
        // The message field is a textarea; subject and phone are single-line inputs.
        builder.OpenElement(6, id == "message" ? "textarea" : "input");
        builder.AddAttribute(7, "id", id);
        builder.AddAttribute(8, "class", "form-control");
        // Together with the next two lines this is a manual two-way binding. The value attribute
        // shows the current field, the binder passes the changed text to the setter on change, and
        // SetUpdatesAttributeName tells the renderer that the browser updates value itself.
        builder.AddAttribute(9, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // A hub name that is only whitespace counts as no hub and skips the lookup.
        if (!string.IsNullOrWhiteSpace(Model.ServiceHub))
        {
            serviceHub = await DeviceService.GetContactDetailsAsync(Model);
        }
    }

    private async Task SendAsync()
    {
        // Phone may stay empty; only subject and message are required.
        if (string.IsNullOrWhiteSpace(form.Subject) || string.IsNullOrWhiteSpace(form.Message))
        {
            ToastService.ShowWarning(Loc["Subject and message can not be empty."]);
            return;
        }

        // Set just before posting, so the message always carries the device it was sent from.
        form.DeviceId = Model.SerialNumber;
        var result = await ApiClient.PostAsync("api/contact", form);
        // A null result and any non-success status both show the error and keep what was typed.
        if (result?.IsSuccessStatusCode != true)
        {
            ToastService.ShowError(Loc["The message could not be sent."]);
            return;
        }

        await AppInsightsService.TrackEventAsync("contact-sent", new Dictionary<string, object> { { "device", Model.SerialNumber } });
        ToastService.ShowSuccess(Loc["Message sent."]);
        form = new ContactFormViewModel();
    }
}
