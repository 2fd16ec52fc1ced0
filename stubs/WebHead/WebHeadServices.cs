// The web head's registrations (stand-in for the WPF shell's App, whose web view host runs only on
// Windows): the ones App makes, less the Windows classes. Program calls it, and so does the test
// that signs in through the web head's pages.
using EvtaRel.UI.Services;
using Microsoft.Extensions.Caching.Memory;
using Raldalio.Client;

namespace WebHead;

public static class WebHeadServices
{
    public static IServiceCollection AddWebHead(this IServiceCollection services, IConfiguration configuration)
    {
        // One cache a sign-in: the client's keys ("Permissions:Current", the roles, ...) name no user, so
        // each circuit's CacheService sits on a memory cache of its own, not the process-wide one.
        // Registered first, as AddRaldalioApiClient only TryAdds its own.
        services.AddKeyedScoped<IMemoryCache>(typeof(CacheService), (_, _) => new MemoryCache(new MemoryCacheOptions()));
        services.AddScoped<Raldalio.Core.Interfaces.ICacheService>(sp => new CacheService(
            sp.GetRequiredKeyedService<IMemoryCache>(typeof(CacheService)), sp.GetRequiredService<ILogger<CacheService>>(),
            sp.GetService<ISessionStorage>()));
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
