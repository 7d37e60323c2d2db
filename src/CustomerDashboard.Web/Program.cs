// The app's start, standing for the phone app's host, which does not build here: it creates the real services and components.
using CustomerDashboard.Shared.Services;
using CustomerDashboard.Shared.Services.Interfaces;
using CustomerDashboard.Web;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddCustomerDashboard(builder.Configuration);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();

// The seven cultures that LanguageSelector offers, starting from the stored one.
var cultures = new[] { "en-US", "fr-FR", "de-DE", "it-IT", "es-ES", "pl-PL", "pt-BR" };
var localization = new RequestLocalizationOptions()
    .SetDefaultCulture(cultures[0])
    .AddSupportedCultures(cultures)
    .AddSupportedUICultures(cultures);
localization.RequestCultureProviders.Insert(0, new CustomRequestCultureProvider(async context =>
{
    var culture = await context.RequestServices.GetRequiredService<IStorageService>().GetCultureAsync();
    return string.IsNullOrWhiteSpace(culture) ? null : new ProviderCultureResult(culture);
}));
app.UseRequestLocalization(localization);

// Bootstrap from npm (README: npm ci), for the classes that the components name.
var bootstrap = Path.Combine(app.Environment.ContentRootPath, "node_modules", "bootstrap", "dist");
if (Directory.Exists(bootstrap))
{
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(bootstrap), RequestPath = "/lib/bootstrap" });
}

app.UseRouting();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
