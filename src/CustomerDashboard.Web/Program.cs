// The app's start, standing for the phone app's host, which does not build here: it creates the real services and components.
using CustomerDashboard.Shared.Services;
using CustomerDashboard.Web;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
// Serves static web assets from referenced projects outside Development as well.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddCustomerDashboard(builder.Configuration);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();

// Each browser keeps its sign-in and settings in its own storage folder, named by this cookie.
app.Use(async (context, next) =>
{
    var browser = context.Request.Cookies[StorageService.BrowserKey];
    // A missing or non-GUID cookie gets a new id, which starts an empty storage folder.
    if (!Guid.TryParse(browser, out _))
    {
        browser = Guid.NewGuid().ToString();
        // HttpOnly keeps page scripts from reading the id, which lasts a year.
        context.Response.Cookies.Append(StorageService.BrowserKey, browser, new CookieOptions { HttpOnly = true, MaxAge = TimeSpan.FromDays(365) });
    }

    context.Items[StorageService.BrowserKey] = browser;
    await next();
});

// The seven cultures that LanguageSelector offers, starting from the stored one.
var cultures = new[] { "en-US", "fr-FR", "de-DE", "it-IT", "es-ES", "pl-PL", "pt-BR" };
var localization = new RequestLocalizationOptions()
    .SetDefaultCulture(cultures[0])
    .AddSupportedCultures(cultures)
    .AddSupportedUICultures(cultures);
// Inserted first, so the stored culture wins over query string, cookie and Accept-Language. Null
// falls through to those.
localization.RequestCultureProviders.Insert(0, new CustomRequestCultureProvider(async context =>
{
    // This request-scoped instance is separate from the circuit's, so it is pointed at the
    // browser's folder here.
    var storage = context.RequestServices.GetRequiredService<StorageService>();
    storage.UseBrowser(context.Request.Cookies[StorageService.BrowserKey]);
    var culture = await storage.GetCultureAsync();
    return string.IsNullOrWhiteSpace(culture) ? null : new ProviderCultureResult(culture);
}));
app.UseRequestLocalization(localization);

// Bootstrap from npm (README: npm ci), for the classes that the components name.
var bootstrap = Path.Combine(app.Environment.ContentRootPath, "node_modules", "bootstrap", "dist");
// When the npm packages are not installed, Bootstrap is simply not served.
if (Directory.Exists(bootstrap))
{
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(bootstrap), RequestPath = "/lib/bootstrap" });
}

app.UseRouting();
// UseAntiforgery has to come after UseRouting.
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
