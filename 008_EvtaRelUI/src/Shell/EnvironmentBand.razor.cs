/*
 * Draws a warning band only when the injected endpoint says it is not production; in production
 * the render tree stays empty, so nothing is drawn. The band shows a fixed "Not live" word, the
 * endpoint's host and a fixed sentence, and its status role lets assistive technology announce it.
 */
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Shell;

/// <summary>The line across the foot of a non-production window (item 27, slice two).</summary>
public class EnvironmentBand : ComponentBase
{
    [Inject]
    private ApiEndpoint Endpoint { get; set; } = null!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (!Endpoint.IsProduction) {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "mx-band");
            __builder.AddAttribute(2, "data-tone", "warning");
            __builder.AddAttribute(3, "role", "status");
            __builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n        ");
            __builder.AddMarkupContent(5, "<span class=\"mx-band-word\">Not live</span>\r\n        ");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "mx-band-lead");
            // Host goes in as text content, so it is escaped rather than parsed as markup, unlike
            // the fixed spans around it.
            __builder.AddContent(8, Endpoint.Host);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n        ");
            __builder.AddMarkupContent(10, "<span class=\"mx-band-verb\">Changes here do not reach the live database.</span>\r\n        <span class=\"mx-band-gap\"></span>");
            __builder.CloseElement();
        }
    }
}
