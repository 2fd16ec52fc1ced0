/*
 * Renders a claims summary as hand-built markup with ARIA table roles. It opens with a lead line
 * made of a toned dot, a bold lead and a sub line. A list follows whose header row carries the
 * heading and the total, then a fixed column-label row and one row per claim in Claims.Shown. Each
 * row ends in a link built from ClientId and the claim id that opens that claim on the Funding
 * tab. A foot line is added only when Claims.Foot is not null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>The Profile Overview's overspend-claims list: a lead line, a table with its header and one row
/// per shown claim, each linking to the claim on the Funding tab, and an optional foot line.</summary>
public class OverspendClaimsList : ComponentBase
{
    /// <summary>
    /// Supplies tone, lead texts, heading, total, the shown rows and the optional foot; only Foot
    /// is checked for null before use.
    /// </summary>
    [Parameter, EditorRequired] public Raldalio.Client.Profile.OverspendClaims Claims { get; set; } = default!;

    /// <summary>The client whose Funding tab the Open links target.</summary>
    [Parameter] public int ClientId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ovs");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ovs-lead");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "ovs-dot");
        // The tone passes straight into a data attribute for styling, and the dot is aria-hidden
        // because the lead text beside it carries the meaning.
        builder.AddAttribute(6, "data-tone", Claims.Tone);
        builder.AddAttribute(7, "aria-hidden", "true");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n        ");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "ovs-lt");
        builder.OpenElement(11, "b");
        builder.AddContent(12, Claims.Lead);
        builder.CloseElement();
        builder.OpenElement(13, "span");
        builder.AddContent(14, Claims.LeadSub);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    ");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "ovs-list");
        builder.AddAttribute(18, "role", "table");
        // Claims.Head serves twice, as the table's accessible label and as the header row's column
        // heading.
        builder.AddAttribute(19, "aria-label", Claims.Head);
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "ovs-head");
        builder.AddAttribute(22, "role", "row");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "role", "columnheader");
        builder.AddContent(25, Claims.Head);
        builder.CloseElement();
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "ovs-total");
        builder.AddContent(28, Claims.Total);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n        ");
        // The column labels are static markup marked aria-hidden, so assistive tech reads each
        // row's cells without this extra label row.
        builder.AddMarkupContent(30, "<div class=\"ovs-row ovs-cols\" role=\"row\" aria-hidden=\"true\"><span>Claim</span><span>Dates</span><span>Amount</span><span>Status</span><span></span></div>");
        // Each claim reuses sequences 31 to 59; when Shown is empty, only the lead, header and
        // label rows appear.
        foreach (var claim in Claims.Shown)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "ovs-row");
            builder.AddAttribute(33, "role", "row");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "role", "cell");
            builder.OpenElement(36, "b");
            builder.AddContent(37, claim.Reference);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n                ");
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "role", "cell");
            builder.AddAttribute(41, "class", "ovs-k");
            builder.AddContent(42, claim.Dates);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n                ");
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "role", "cell");
            builder.AddAttribute(46, "class", "ovs-amt");
            builder.AddContent(47, claim.Amount);
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n                ");
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "role", "cell");
            builder.AddAttribute(51, "class", "ovs-k");
            builder.AddContent(52, claim.Status);
            builder.CloseElement();
            builder.AddMarkupContent(53, "\n                ");
            builder.OpenElement(54, "a");
            builder.AddAttribute(55, "role", "cell");
            builder.AddAttribute(56, "class", "ovs-open");
            // With ClientId 42 and claim.Id 7 the link is
            // "/people/42?tab=funding&open=view:claim:7"; if ClientId is left unset it stays 0 and
            // every link points at /people/0.
            builder.AddAttribute(57, "href", $"/people/{ClientId}?tab=funding&open=view:claim:{claim.Id}");
            // The tooltip names the claim reference so each Open link is told apart from its
            // neighbours.
            builder.AddAttribute(58, "title", "Open " + claim.Reference + " on the Funding tab");
            builder.AddMarkupContent(59, "Open ›");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Only null suppresses the foot; an empty string still renders an empty span.
        var foot = Claims.Foot;
        if (foot != null)
        {
            builder.OpenElement(60, "span");
            builder.AddAttribute(61, "class", "ovs-k");
            builder.AddContent(62, foot);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
