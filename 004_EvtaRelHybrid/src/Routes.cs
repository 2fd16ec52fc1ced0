/*
 * Builds the client's Blazor router in code: routes are found in the shell's assembly and the
 * login page's assembly, a matched address renders inside MainLayout and then moves focus to the
 * page's first h1, and an unmatched address shows an alert paragraph in the same layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace EvtaRel.Hybrid;

/// <summary>The Blazor routing for the pages this client hosts.</summary>
public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        // The login page sits in a separate assembly, so without AdditionalAssemblies its routes
        // would never match.
        builder.AddComponentParameter(1, "AppAssembly", typeof(EvtaRel.UI.Shell.AppLayout).Assembly);
        builder.AddComponentParameter(2, "AdditionalAssemblies", new[] { typeof(EvtaRel.UI.Auth.Login).Assembly });
        builder.AddAttribute(3, "Found", (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(4);
            found.AddComponentParameter(5, "RouteData", routeData);
            found.AddComponentParameter(6, "DefaultLayout", typeof(EvtaRel.UI.Shell.MainLayout));
            found.CloseComponent();
            // Placed after the RouteView, so that on each navigation focus lands on the new page's
            // "h1".
            found.OpenComponent<FocusOnNavigate>(8);
            found.AddComponentParameter(9, "RouteData", routeData);
            found.AddComponentParameter(10, "Selector", "h1");
            found.CloseComponent();
        }));
        builder.AddAttribute(11, "NotFound", (RenderFragment)(notFound =>
        {
            notFound.OpenComponent<LayoutView>(12);
            notFound.AddComponentParameter(13, "Layout", typeof(EvtaRel.UI.Shell.MainLayout));
            // LayoutView renders this fragment as the layout's body.
            notFound.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(15, "<p role=\"alert\">No page at this address.</p>")));
            notFound.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
