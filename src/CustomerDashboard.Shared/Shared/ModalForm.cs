/*
 * Renders a modal dialog with a title, a caller-supplied body and Cancel and Save buttons, but
 * only while the private visible flag is set. The parent opens and closes it through the public
 * ShowModal and HideModal. The close and Cancel buttons hide it, while Save only calls OnSaveClick
 * and leaves closing to the caller.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared;

public class ModalForm : ComponentBase
{
    /// <summary>
    /// False at start, so nothing renders until ShowModal runs.
    /// </summary>
    private bool visible;
    [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; } = null!;
    [Parameter] public string Title { get; set; } = null!;
    [Parameter] public Action OnSaveClick { get; set; } = null!;
    [Parameter] public RenderFragment Body { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element leaves an empty render tree, which removes both the dialog
        // and the backdrop from the page.
        if (!visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        // The show and d-block classes display the dialog directly through CSS, without
        // Bootstrap's JavaScript.
        builder.AddAttribute(1, "class", "modal fade show d-block");
        builder.AddAttribute(2, "tabindex", "-1");
        builder.AddAttribute(3, "role", "dialog");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-dialog modal-dialog-centered");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "modal-content");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-header");
        builder.OpenElement(10, "h5");
        builder.AddAttribute(11, "class", "modal-title");
        builder.AddContent(12, Title);
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "btn-close");
        builder.AddAttribute(16, "aria-label", Loc["Close"].Value);
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideModal));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "modal-body");
        builder.AddContent(20, Body);
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "modal-footer");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "btn btn-outline-primary btn-rounded");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideModal));
        builder.AddContent(27, Loc["Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "btn btn-primary btn-rounded");
        // OnSaveClick is a plain Action, so it runs synchronously, and the ?. skips it when no
        // handler was given.
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSaveClick?.Invoke()));
        builder.AddContent(32, Loc["Save"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The backdrop is a sibling placed after the dialog and is drawn only while the modal
        // shows.
        builder.AddMarkupContent(33, "<div class=\"modal-backdrop fade show\"></div>");
    }

    public async Task ShowModal()
    {
        visible = true;
        // InvokeAsync moves the re-render onto the renderer's dispatcher, so ShowModal and
        // HideModal can be called from outside a UI event, such as from another component's code.
        await InvokeAsync(StateHasChanged);
    }

    public async Task HideModal()
    {
        visible = false;
        await InvokeAsync(StateHasChanged);
    }
}
