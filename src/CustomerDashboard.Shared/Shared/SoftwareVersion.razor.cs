/*
 * Shows the entry assembly's version as a badge trimmed to two dot-separated parts. Ten clicks on
 * the badge swap in the full informational version. For a signed-in user whose email ends in one
 * of two hard-coded domains, the same ten clicks also reveal a link to /debug. Initialisation
 * loads the user and both version strings before the click counter is used.
 */
using CustomerDashboard.Shared.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Reflection;

namespace CustomerDashboard.Shared.Shared;

public partial class SoftwareVersion : ComponentBase
{
    private string version = null!;
    private string versionLong = null!;
    [Inject] private IUserService UserService { get; set; } = null!;
    private bool internalUser;
    private int clickNum;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "badge text-bg-light text-monospace user-select-none");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CountClicks));
        builder.AddContent(3, version);
        builder.CloseElement();

        // Both conditions are needed: non-matching users see the long version after ten clicks but
        // never the link.
        if (clickNum >= 10 && internalUser)
        {
            builder.AddMarkupContent(4, "<br>");
            builder.AddMarkupContent(5, "<a class=\"btn btn-small btn-info m-5 rounded shadow\" href=\"/debug\">Debug</a>");
        }
    }

    protected override async Task OnInitializedAsync()
    {
        var user = await UserService.GetUserAsync();
        // A null user counts as non-internal, so the debug link stays hidden for anonymous
        // visitors.
        internalUser = user != null && (user.Email.EndsWith("talmevia.com") || user.Email.EndsWith("selvonex.com"));

        versionLong = $"v{Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion}";
        // Keeps the first two dot-separated parts, e.g. "v1.4.2+abc" splits into "v1", "4",
        // "2+abc" and becomes "v1.4".
        version = string.Join('.', versionLong.Split('.').Take(2));
        base.OnInitialized();
    }

    private void CountClicks()
    {
        clickNum++;
        // Counting continues past ten, so later clicks keep the long version and changing nothing
        // else.
        if (clickNum >= 10)
        {
            version = versionLong;
        }
    }
}
