/*
 * Shows the 404 component for any unmatched address.
 */
using CustomerDashboard.Shared.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CustomerDashboard.Web.Pages;

/// <summary>
/// Any address that no other page takes.
/// </summary>
[Route("/{*path}")]
public class NotFound : ComponentBase
{
    /// <summary>
    /// Receives the unmatched rest of the address, for example "a/b" for /a/b.
    /// </summary>
    [Parameter] public string? Path { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Error404>(0);
        builder.CloseComponent();
    }
}
