/*
 * Renders a centered not-found block with two parts. The first is a red heading made of the
 * localized word "Error" followed by a literal " 404". The second is a link button back to the
 * site root with localized text. It takes no parameters, so the output changes only with the
 * localizer's culture.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CustomerDashboard.Shared.Shared
{
    public class Error404 : ComponentBase
    {
        [Inject] private IStringLocalizer<SharedTranslation> Loc { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-center p-5 m-5");
            builder.OpenElement(2, "h1");
            builder.AddAttribute(3, "class", "text-danger");
            builder.AddContent(4, Loc["Error"]);
            // Only the word is translated. The code number stays fixed, and its leading space
            // separates it from the translated text.
            builder.AddContent(5, " 404");
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n    ");
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "href", "/");
            builder.AddAttribute(9, "class", "btn btn-sm btn-outline-primary btn-rounded m-1 shadow-sm");
            builder.AddContent(10, Loc["Go Back to the home page."]);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
