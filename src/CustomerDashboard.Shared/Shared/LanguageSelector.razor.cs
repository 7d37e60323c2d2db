/*
 * Shows a drop-up menu of the supported locales, with the button labelled by the display name of
 * the user's stored culture. That label is looked up through the user service in
 * OnInitializedAsync, and currentLocaleName is assigned nowhere else. Clicking an item runs three
 * steps in order. It sends a "set-language" telemetry event, then stores the chosen code through
 * the user service, then passes the code to the parent through NewCultureInfoSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using CustomerDashboard.Shared.Services.Interfaces;

namespace CustomerDashboard.Shared.Shared
{
    public class LanguageSelector : ComponentBase
    {
        [Inject] NavigationManager Nav { get; set; }
        [Inject] IUserService UserService { get; set; }
        [Inject] private IAppInsightsService AppInsightsService { get; set; }
        [Parameter] public Action<string> NewCultureInfoSet { get; set; }
        
        /// <summary>
        /// Keys are culture codes, matched case-insensitively against the stored culture. Values
        /// are the labels shown in the menu.
        /// </summary>
        private readonly Dictionary<string, string> locales = new()
        {
            { "en-US", "English" },
            { "fr-FR", "Français" },
            { "de-DE", "German" },
            { "it-IT", "Italian" },
            { "es-ES", "Spanish" },
            { "pl-PL", "Polish" },
            { "pt-BR", "Portuguese" }
        };
        
        /// <summary>
        /// This stays null until the awaited culture lookup finishes, so an early render may show
        /// the button with only its icon.
        /// </summary>
        private string currentLocaleName;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "btn-group dropup");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "style", "z-index: 9999;");

            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "btn btn-sm  dropdown-toggle");
            // Bootstrap opens and closes the menu on the client through this attribute, and no
            // component state tracks whether it is open.
            builder.AddAttribute(7, "data-bs-toggle", "dropdown");
            builder.AddAttribute(8, "aria-haspopup", "true");
            builder.AddAttribute(9, "aria-expanded", "false");
            builder.AddMarkupContent(10, "<i class=\"fa-light fa-language\"></i> ");
            builder.AddContent(11, currentLocaleName);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n    ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "dropdown-menu");
            foreach (var (languageCode, languageName) in locales.OrderBy(x => x.Value))
            {
                // These sequence numbers repeat on every loop pass, so the diff matches the menu
                // items by their position in the sorted order.
                builder.OpenElement(15, "a");
                builder.AddAttribute(16, "class", "dropdown-item cursor-pointer");
                builder.AddAttribute(17, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCultureAsync(languageCode)));
                builder.AddContent(18, languageName);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            currentLocaleName = await GetCurrentLocaleName();
        }

        private async Task<string> GetCurrentLocaleName()
        {
            var currentLocale = await UserService.GetCultureAsync();
            // When nothing matches, for example an unknown or null culture, FirstOrDefault returns
            // a default pair whose value is null.
            var (_, value) = locales.FirstOrDefault(x => x.Key.Equals(currentLocale, System.StringComparison.InvariantCultureIgnoreCase));
            // That case shows "English (US)". This label is not one of the dictionary values, so
            // it differs from the "English" shown in the menu.
            return string.IsNullOrWhiteSpace(value) ? "English (US)" : value;
        }

        private async Task SetCultureAsync(string locale)
        {
            // The telemetry call is awaited first. If it throws, the culture is not stored and the
            // parent callback does not run.
            await AppInsightsService.TrackEventAsync("set-language", new Dictionary<string, object>
            {
                { "language", locale }
            });
            await UserService.SetCultureAsync(locale);
            // The callback is optional. Without a handler, the culture is still stored, but
            // nothing else is notified from here.
            NewCultureInfoSet?.Invoke(locale);
        }
    }
}
