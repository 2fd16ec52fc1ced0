using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

// Brand lockup: the mark + wordmark used on the sign-in screen and the
// AppRail home button (the HomeButton's app name). Mark geometry from the
// brand kit; wordmark takes the app name. Pair with ds-lockup / ds-lockup-mark
// / ds-lockup-text (app.css chrome).
public class DsBrandLockup : ComponentBase
{
    /// <summary>
    /// Resolved lazily in AppName, so the lockup renders without a registered SignInApp; the
    /// subtitle is then just omitted.
    /// </summary>
    [Inject] IServiceProvider Services { get; set; }

    // Wordmark text: brand NEXT by default; when it ends with "NEXT" (eg
    // FlexNEXT), the lead ("Flex") sits bold in lower case and the NEXT
    // tail italic — the app one-word treatment.
    [Parameter] public string Wordmark { get; set; } = "EvtaRel";
    [Parameter] public string Caption { get; set; }
    [Parameter] public bool Stacked { get; set; }

    // App subtitle; defaults to the live SignInApp.Name (null = no subtitle,
    // not the brand "NEXT" — the HomeButton passes the app's Name directly).
    [Parameter] public string App { get; set; }
    /// <summary>
    /// Only null falls through to the service. An empty App string suppresses the subtitle, and so
    /// does a missing SignInApp registration, since GetService returns null.
    /// </summary>
    string AppName => App ?? (Services.GetService(typeof(EvtaRel.UI.Services.SignInApp)) as EvtaRel.UI.Services.SignInApp)?.Name;
    /// <summary>
    /// Ordinal and case-sensitive: "FlexNEXT" gets the split treatment, "FlexNext" renders plain.
    /// </summary>
    bool IsBrand => Wordmark.EndsWith("NEXT", StringComparison.Ordinal);
    /// <summary>
    /// Drops the four-character "NEXT" tail: "FlexNEXT" gives "flex". A bare "NEXT" gives an empty
    /// bold lead.
    /// </summary>
    string Lead  => IsBrand
        ? Wordmark[..^4].ToLowerInvariant()
        : Wordmark;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ds-lockup");
        // bool.ToString yields "True"/"False", so it is lowered to match "true"/"false" CSS
        // attribute selectors.
        __builder.AddAttribute(2, "data-stacked", Stacked.ToString().ToLowerInvariant());
        __builder.AddContent(3, Mark);
        __builder.AddMarkupContent(4, "\r\n\r\n    ");

        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "ds-lockup-text");
        if (IsBrand)
        {
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "ds-lockup-word");
            __builder.OpenElement(9, "b");
            __builder.AddContent(10, Lead);
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "<i>NEXT</i>");
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "ds-lockup-plain");
            __builder.AddContent(14, Wordmark);
            __builder.CloseElement();
        }

        // Read once so the service lookup runs a single time per render.
        var appName = AppName;
        if (!string.IsNullOrEmpty(appName))
        {
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "ds-lockup-app");
            __builder.AddContent(17, appName);
            __builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Caption))
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "ds-lockup-caption");
            __builder.AddContent(20, Caption);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Renders inside the parent's builder, so its sequence numbers start at 21 to stay distinct
    /// from BuildRenderTree's.
    /// </summary>
    RenderFragment Mark => __builder =>
    {
        __builder.OpenElement(21, "svg");
        __builder.AddAttribute(22, "class", "ds-lockup-mark");
        // The view box starts at 96,96 and spans 256 units, framing the shapes drawn between x 115
        // and 341.
        __builder.AddAttribute(23, "viewBox", "96 96 256 256");
        __builder.AddAttribute(24, "role", "img");
        // The wordmark is the mark's accessible name, so the image is announced by the brand text.
        __builder.AddAttribute(25, "aria-label", Wordmark);
        __builder.AddMarkupContent(26,
            "<rect x=\"115\" y=\"185\" width=\"45\" height=\"160\" rx=\"8\" fill=\"currentColor\"></rect>\r\n        " +
            "<circle cx=\"137.5\" cy=\"130\" r=\"30\" fill=\"currentColor\"></circle>\r\n        " +
            "<rect x=\"195\" y=\"115\" width=\"45\" height=\"230\" rx=\"8\" fill=\"currentColor\"></rect>\r\n        " +
            "<rect x=\"296\" y=\"115\" width=\"45\" height=\"230\" rx=\"8\" fill=\"currentColor\"></rect>\r\n        " +
            "<polygon points=\"195,115 240,115 341,310 341,345 296,345 195,150\" fill=\"currentColor\"></polygon>");
        __builder.CloseElement();
    };
}
