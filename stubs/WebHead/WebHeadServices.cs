// The web head's registrations (stand-in for the WPF shell's App, whose web view host runs only on
// Windows): the ones App makes, less the Windows classes. Program calls it, and so does the test
// that signs in through the web head's pages.
using EvtaRel.UI.Services;
using Raldalio.Client;

namespace WebHead;

public static class WebHeadServices
{
    public static IServiceCollection AddWebHead(this IServiceCollection services, IConfiguration configuration)
    {
        // Circuit-scoped: one user's sign-in state per browser circuit, as AddEvtaRelUi's comment says a
        // web head needs.
        services.AddRaldalioApiClient(configuration, userAgent: "Raldalio-Web/1.0", stateLifetime: ServiceLifetime.Scoped);
        services.AddSingleton(new ApiEndpoint(configuration["ApiSettings:BaseUrl"] ?? string.Empty));
        // A browser tab has no window the UI can move (004's ShellWindow is the host's IWindowHost).
        services.AddSingleton<IWindowHost, BrowserWindowHost>();
        services.AddScoped<IFileOpener, BrowserFileOpener>();
        services.AddScoped<IContactLauncher, BrowserContactLauncher>();
        services.AddSingleton<IDocumentTextReader, PdfTextLayerReader>();
        services.AddSingleton<EvtaRel.UI.Updates.IUpdateService, EvtaRel.UI.Updates.NoUpdateService>();
        return services.AddEvtaRelUi(ServiceLifetime.Scoped);
    }
}
