/*
 * Renders a letterhead header as a Blazor component from a letterhead DTO and an optional logo
 * URL, picking one of three markup layouts from the DTO's layout value. Each layout wraps its
 * content in a div carrying the layout name and an accent CSS custom property, and shows either
 * the logo or the organisation name. The static Source helper turns a print DTO's base64 logo into
 * a data URI, and that string can be passed in as LogoSrc.
 */
using Raldalio.Core.Comms;
using Raldalio.Client.Comms;
using Raldalio.Application.DTOs.Comms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Comms;

public class CommsLetterheadBlock : ComponentBase
{
    /// <summary>
    /// Case-insensitive allowlist that Source checks, so "IMAGE/PNG" is accepted, while any other
    /// content type, such as "image/bmp", yields no logo.
    /// </summary>
    private static readonly HashSet<string> Pictures = new(StringComparer.OrdinalIgnoreCase)
    {
        "image/png", "image/jpeg", "image/svg+xml", "image/gif", "image/webp"
    };

    /// <summary>
    /// Every derived property and render branch reads Head without a null check, so it must be set
    /// before rendering.
    /// </summary>
    [Parameter, EditorRequired] public CommsLetterheadDto Head { get; set; } = default!;

    [Parameter] public string? LogoSrc { get; set; }

    /// <summary>
    /// A null or empty name falls back to a placeholder, which also serves as the logo's alt text.
    /// </summary>
    private string OrgName => string.IsNullOrEmpty(Head.OrganisationName) ? "Your organisation" : Head.OrganisationName;

    /// <summary>
    /// The style attribute gets the DTO accent only when it passes the hex-colour check; otherwise,
    /// including when it is null, it gets the fixed default.
    /// </summary>
    private string AccentStyle => "--lh-accent:" + (CommsRules.IsHexColour(Head.Accent) ? Head.Accent : "#0f5c63");

    /// <summary>
    /// Each branch uses its own fixed range of sequence numbers (0–13, 14–31, 32–48), so Blazor's
    /// diff sees the layouts as different elements when Layout changes and can match nodes in place
    /// between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Centre and Band have their own branches, and every other layout value renders the left
        // layout.
        switch (Head.Layout)
        {
            case LetterheadLayout.Centre:
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "clp-head");
                builder.AddAttribute(2, "data-l", "centre");
                builder.AddAttribute(3, "style", AccentStyle);
                // In the centre layout, a logo replaces the name text rather than appearing beside
                // it.
                if (LogoSrc is { } logo)
                {
                    builder.OpenElement(4, "img");
                    builder.AddAttribute(5, "class", "clp-logo");
                    builder.AddAttribute(6, "src", logo);
                    builder.AddAttribute(7, "alt", OrgName);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(8, "span");
                    builder.AddAttribute(9, "class", "clp-org");
                    builder.AddContent(10, OrgName);
                    builder.CloseElement();
                }

                // Only the centre layout uses the compact details line, and it leaves out the span
                // when that line is empty.
                var line = CommsLetterRules.DetailsLine(Head);
                if (!string.IsNullOrEmpty(line))
                {
                    builder.OpenElement(11, "span");
                    builder.AddAttribute(12, "class", "clp-line");
                    builder.AddContent(13, line);
                    builder.CloseElement();
                }

                builder.CloseElement();
                return;
            }
            case LetterheadLayout.Band:
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "clp-head");
                builder.AddAttribute(16, "data-l", "band");
                builder.AddAttribute(17, "style", AccentStyle);
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "clp-band-name");
                // The band layout places the logo, when present, in its own span before the name,
                // and always shows the name.
                if (LogoSrc is { } logo)
                {
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "clp-band-logo");
                    builder.OpenElement(22, "img");
                    builder.AddAttribute(23, "src", logo);
                    builder.AddAttribute(24, "alt", OrgName);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "clp-org");
                builder.AddContent(27, OrgName);
                builder.CloseElement();
                builder.CloseElement();
                // Adds a whitespace text node between the name group and the details span.
                builder.AddMarkupContent(28, "\r\n            ");
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "clp-details");
                // Unlike the centre layout, this details span is rendered even when its content is
                // empty.
                builder.AddContent(31, CommsLetterRules.Details(Head));
                builder.CloseElement();
                builder.CloseElement();
                return;
            }
            default:
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "clp-head");
                builder.AddAttribute(34, "data-l", "left");
                builder.AddAttribute(35, "style", AccentStyle);
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "clp-brand");
                if (LogoSrc is { } logo)
                {
                    builder.OpenElement(38, "img");
                    builder.AddAttribute(39, "class", "clp-logo");
                    builder.AddAttribute(40, "src", logo);
                    builder.AddAttribute(41, "alt", OrgName);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(42, "span");
                    builder.AddAttribute(43, "class", "clp-org");
                    builder.AddContent(44, OrgName);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.AddMarkupContent(45, "\r\n            ");
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "clp-details");
                builder.AddContent(48, CommsLetterRules.Details(Head));
                builder.CloseElement();
                builder.CloseElement();
                return;
            }
        }
    }

    /// <summary>
    /// Returns null when the DTO is null, the base64 text is empty, or the content type is missing
    /// or not allowlisted; for example, type "image/png" with data "AAA" gives
    /// "data:image/png;base64,AAA".
    /// </summary>
    public static string? Source(CommsPrintLetterheadDto? print)
    {
        if (print is not null
            && !string.IsNullOrEmpty(print.LogoBase64)
            && print.LogoContentType is { } type
            && Pictures.Contains(type))
        {
            return "data:" + type + ";base64," + print.LogoBase64;
        }

        return null;
    }
}
