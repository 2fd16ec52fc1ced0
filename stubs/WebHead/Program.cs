// The web head: a stand-in for the WPF shell (004), whose WebView2 host runs only on Windows. It
// renders the same root component, EvtaRel.Hybrid.Routes, as interactive server components, with
// the registrations App makes less the Windows classes, and serves the UI's static files.
// ApiSettings:BaseUrl points it at the Raldalio service (stubs/RaldalioApi when tried here).
using WebHead;

var builder = WebApplication.CreateBuilder(args);
// Production maps a referenced project's static web assets only when asked.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddWebHead(builder.Configuration);

var app = builder.Build();
app.UseStaticFiles();
app.UseAntiforgery();
app.MapStaticAssets();
// The pages live in the UI and the login assembly, as Routes names them.
app.MapRazorComponents<HostPage>().AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(EvtaRel.UI.Shell.AppLayout).Assembly, typeof(EvtaRel.UI.Auth.Login).Assembly);
app.Run();
