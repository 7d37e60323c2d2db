/*
 * Root interactive component. Before its first render it points the storage at this browser's
 * folder. It then routes addresses to pages in this assembly and in the assembly of DeviceList,
 * and shows each page in MainLayout.
 */
using CustomerDashboard.Shared.Services;
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using RouteData = Microsoft.AspNetCore.Components.RouteData;

namespace CustomerDashboard.Web;

public class Routes : ComponentBase
{
    [Inject] private StorageService StorageService { get; set; } = null!;

    /// <summary>
    /// The browser's id, which the app's start hands in, so that each browser keeps its own sign-in.
    /// </summary>
    [Parameter] public string? Browser { get; set; }

    /// <summary>
    /// Runs before the first render. Pages in the same circuit that use the scoped storage
    /// therefore already read and write this browser's folder.
    /// </summary>
    protected override void OnInitialized() => StorageService.UseBrowser(Browser);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddAttribute(1, nameof(Router.AppAssembly), typeof(Routes).Assembly);
        // Pages in the assembly of DeviceList are routable too, not only those of this assembly.
        builder.AddAttribute(2, nameof(Router.AdditionalAssemblies), new[] { typeof(DeviceList).Assembly });
        builder.AddAttribute(3, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(0);
            found.AddAttribute(1, nameof(RouteView.RouteData), routeData);
            // A page that declares no layout of its own gets MainLayout.
            found.AddAttribute(2, nameof(RouteView.DefaultLayout), typeof(MainLayout));
            found.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
