// The web head: a stand-in for the WPF shell (004), whose WebView2 host runs only on Windows. It
// renders the same root component, EvtaRel.Hybrid.Routes, as interactive server components, with
// the registrations App makes less the Windows classes, and serves the UI's static files.
// ApiSettings:BaseUrl points it at the Raldalio service (stubs/RaldalioApi when tried here).
using EvtaRel.UI.Services;
using Raldalio.Client;
using WebHead;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// Circuit-scoped: one user's sign-in state per browser circuit, as AddEvtaRelUi's comment says a
// web head needs.
builder.Services.AddRaldalioApiClient(builder.Configuration, userAgent: "Raldalio-Web/1.0", stateLifetime: ServiceLifetime.Scoped);
builder.Services.AddSingleton(new ApiEndpoint(builder.Configuration["ApiSettings:BaseUrl"] ?? string.Empty));
// A browser tab has no window the UI can move (004's ShellWindow is the host's IWindowHost).
builder.Services.AddSingleton<IWindowHost, BrowserWindowHost>();
builder.Services.AddScoped<IFileOpener, BrowserFileOpener>();
builder.Services.AddScoped<IContactLauncher, BrowserContactLauncher>();
builder.Services.AddSingleton<IDocumentTextReader, PdfTextLayerReader>();
builder.Services.AddSingleton<EvtaRel.UI.Updates.IUpdateService, EvtaRel.UI.Updates.NoUpdateService>();
builder.Services.AddEvtaRelUi(ServiceLifetime.Scoped);

var app = builder.Build();
app.UseStaticFiles();
app.UseAntiforgery();
app.MapStaticAssets();
// The pages live in the UI and the login assembly, as Routes names them.
app.MapRazorComponents<HostPage>().AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(EvtaRel.UI.Shell.AppLayout).Assembly, typeof(EvtaRel.UI.Auth.Login).Assembly);
app.Run();
