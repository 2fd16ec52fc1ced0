/*
 * Draws the life-domain bloom from leaf data it is given. It renders an SVG of guide rings, target
 * outlines and leaf paths, then overlays HTML rating digits and label buttons positioned by
 * percentage. Every shape, digit and label position comes from the DashboardLeaf list; the
 * component only converts 380-unit coordinates into percentage strings. Clicking a label raises
 * OnOpen with that leaf's LifeDomainId. The SVG's accessible name is the Summary text, which lists
 * each rated domain.
 */
using System.Globalization;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

public class DashBloom : ComponentBase
{
    /// <summary>
    /// The bloom's leaves; this component only draws them.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<DashboardLeaf> Leaves { get; set; } = Array.Empty<DashboardLeaf>();

    /// <summary>Raised with the life domain a leaf was opened to.</summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // ── The bloom ──
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "bwrap");
        __builder.AddMarkupContent(2, "<span class=\"db-note\" style=\"justify-self:start;align-self:start;padding:6px 0 0\">\r\n        Number is the rating · each ring is one point · dashed outline is the target\r\n    </span>\r\n    ");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "bloom");
        __builder.OpenElement(5, "svg");
        __builder.AddAttribute(6, "class", "bsvg");
        __builder.AddAttribute(7, "viewBox", "0 0 380 380");
        __builder.AddAttribute(8, "role", "img");
        // The SVG is announced as one image, so this label carries the ratings that the
        // aria-hidden digits below only show visually.
        __builder.AddAttribute(9, "aria-label", Summary);

        // Guide rings, outward from the centre.
        foreach (var (radius, index) in ClientPlanRules.GuideRings.Select((r, i) => (r, i)))
        {
            __builder.OpenElement(10, "circle");
            // Only the outermost ring, the last entry in GuideRings, gets the extra pg5 class; an
            // empty GuideRings draws no rings at all.
            __builder.AddAttribute(11, "class", index == ClientPlanRules.GuideRings.Count - 1 ? "pg pg5" : "pg");
            __builder.AddAttribute(12, "cx", "190");
            __builder.AddAttribute(13, "cy", "190");
            __builder.AddAttribute(14, "r", Num(radius));
            __builder.CloseElement();
        }

        // Target outlines, drawn behind so they never hide a leaf.
        foreach (var leaf in Leaves.Where(l => l.TargetPath is not null))
        {
            __builder.OpenElement(15, "path");
            __builder.AddAttribute(16, "class", "pl-t");
            __builder.AddAttribute(17, "d", leaf.TargetPath!);
            __builder.CloseElement();
        }

        foreach (var leaf in Leaves)
        {
            // Ghost leaves get the soft pl-g class and no data-d, so only rated leaves carry their
            // domain key for styling.
            if (leaf.IsGhost)
            {
                // A soft outline for a domain not yet rated.
                __builder.OpenElement(18, "path");
                __builder.AddAttribute(19, "class", "pl-g");
                __builder.AddAttribute(20, "d", leaf.Path);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(21, "path");
                __builder.AddAttribute(22, "class", "pl");
                __builder.AddAttribute(23, "data-d", leaf.DomainKey);
                __builder.AddAttribute(24, "d", leaf.Path);
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();

        __builder.AddMarkupContent(25, "\r\n\r\n        <span class=\"hub\"></span>");

        // The answers sit inside the leaves.
        foreach (var leaf in Leaves.Where(l => !l.IsGhost))
        {
            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "pd");
            // Example: DigitX 190 gives 190 / 380 × 100 = 50, so left:50%, which is the bloom's
            // centre where the rings' cx and cy sit.
            __builder.AddAttribute(28, "style", "left:" + Pct(leaf.DigitX / 380.0 * 100) + ";top:" + Pct(leaf.DigitY / 380.0 * 100));
            __builder.AddAttribute(29, "aria-hidden", "true");
            __builder.AddContent(30, leaf.Rating);
            __builder.CloseElement();
        }

        // The labels, each opening the domain in its own words.
        foreach (var leaf in Leaves)
        {
            __builder.OpenElement(31, "button");
            __builder.AddAttribute(32, "class", "rl");
            __builder.AddAttribute(33, "type", "button");
            // A null value makes Blazor omit the attribute, so data-ew appears only on east–west
            // labels.
            __builder.AddAttribute(34, "data-ew", leaf.IsEastWest ? "1" : null);
            __builder.AddAttribute(35, "style", "--dc:var(--domain-" + leaf.DomainKey + ");left:" + Pct(leaf.LabelLeft) + ";top:" + Pct(leaf.LabelTop));
            __builder.AddAttribute(36, "aria-label", RingLabel(leaf));
            __builder.AddAttribute<MouseEventArgs>(37, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // The lambda captures this iteration's leaf, so each button reports its own domain
                // id.
                return OnOpen.InvokeAsync(leaf.LifeDomainId);
            }));
            __builder.OpenElement(38, "b");
            __builder.AddContent(39, leaf.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n                ");
            __builder.OpenElement(41, "i");
            // Ghosts read "Not rated"; rated leaves show StageWord, and when that is null the text
            // falls back to the rating, e.g. rating 3 gives "Rated 3".
            __builder.AddContent(42, leaf.IsGhost ? "Not rated" : leaf.StageWord ?? $"Rated {leaf.Rating}");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Closes the bloom div, then the outer bwrap div.
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Percent strings for the label and digit positions. Shared leaf geometry is
    /// authored in 380-viewBox units; HTML labels must use percentages or they
    /// drift away from the SVG path they name.
    /// </summary>
    private static string Pct(double value)
    {
        return Num(value) + "%";
    }

    /// <summary>
    /// "0.##" keeps at most two decimals and drops trailing zeros (33.3333 becomes "33.33", 50.0
    /// becomes "50"); InvariantCulture keeps a dot as the decimal separator under any user culture,
    /// as SVG and CSS need.
    /// </summary>
    private static string Num(double value)
    {
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    private static string RingLabel(DashboardLeaf leaf)
    {
        // Ghosts get "Name, not rated"; otherwise JoinMeta combines the rated text with the stage
        // word, and if it returns null the label falls back to the bare name.
        return leaf.IsGhost
            ? leaf.Name + ", not rated"
            : ProfileFormat.JoinMeta($"{leaf.Name}, rated {leaf.Rating}", leaf.StageWord) ?? leaf.Name;
    }

    private string Summary
    {
        get
        {
            // Only rated leaves are listed, e.g. "Life domain ratings: Sleep 4, Work 2"; with none
            // rated, the text says so instead of ending in an empty list.
            var rated = Leaves.Where(l => !l.IsGhost).ToList();
            if (rated.Count == 0)
            {
                return "Life domain ratings: none recorded";
            }
            return "Life domain ratings: " + string.Join(", ", rated.Select(l => $"{l.Name} {l.Rating}"));
        }
    }
}
