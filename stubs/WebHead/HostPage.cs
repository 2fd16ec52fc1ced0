// The host page component for the web head (stubs/WebHead), a stand-in for the WPF shell.
using EvtaRel.Hybrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace WebHead;

/// <summary>The host page: what wwwroot/index.html is to the web view, with Routes rendered as
/// interactive server components.</summary>
public class HostPage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en-NZ");
        builder.OpenElement(3, "head");
        builder.AddMarkupContent(4, "<meta charset=\"utf-8\" /><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />"
            + "<base href=\"/\" /><title>Raldalio</title>"
            + "<link rel=\"stylesheet\" href=\"_content/EvtaRel.UI/app.css\" />");
        builder.OpenComponent<HeadOutlet>(5);
        builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(6, "body");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "id", "app");
        builder.OpenComponent<Routes>(9);
        // As in the WPF web view, the UI renders in the live session only, never prerendered.
        builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(10, "<script src=\"_content/EvtaRel.UI/globals.js\"></script>"
            + "<script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
