/*
 * Renders the whole HTML document: the head and the router. Both run interactively on the server.
 * The lang attribute comes from the current UI culture, which request localization set for this
 * request. The browser id reaches Routes as a parameter from the request's items.
 */
using System.Globalization;
using CustomerDashboard.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CustomerDashboard.Web;

/// <summary>
/// The document shell: the head and the router, interactive on the server without prerendering.
/// </summary>
public class App : ComponentBase
{
    /// <summary>
    /// A single shared instance. With prerendering off, the head outlet and the routes render only
    /// once the circuit is running, not during the first HTTP response.
    /// </summary>
    private static readonly IComponentRenderMode RenderMode = new InteractiveServerRenderMode(prerender: false);

    /// <summary>
    /// Cascaded only while this shell renders for the HTTP request, so it can be null.
    /// </summary>
    [CascadingParameter] private HttpContext? HttpContext { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", CultureInfo.CurrentUICulture.Name);
        builder.OpenElement(3, "head");
        builder.AddMarkupContent(4, """
            <meta charset="utf-8" />
            <meta name="viewport" content="width=device-width, initial-scale=1.0" />
            <base href="/" />
            <title>Customer Dashboard</title>
            <link rel="stylesheet" href="lib/bootstrap/css/bootstrap.min.css" />
            <link rel="stylesheet" href="app.css" />
            """);
        builder.OpenComponent<HeadOutlet>(5);
        builder.AddComponentRenderMode(RenderMode);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(6, "body");
        builder.OpenComponent<Routes>(7);
        // Interactive components have no HttpContext. The browser id that the start stored in the
        // request items is therefore handed to Routes here. A missing item gives null.
        builder.AddAttribute(8, nameof(Routes.Browser), (string?)HttpContext?.Items[StorageService.BrowserKey]);
        builder.AddComponentRenderMode(RenderMode);
        builder.CloseComponent();
        builder.AddMarkupContent(9, """
            <script src="lib/bootstrap/js/bootstrap.bundle.min.js"></script>
            <script src="_framework/blazor.web.js"></script>
            """);
        builder.CloseElement();
        builder.CloseElement();
    }
}
