/*
 * Draws one PanelPaid value as the hours card, writing the render tree by hand and computing
 * nothing but the split of each mark into words and figure. The title row shows the status chip
 * or, failing that, the no-target note. Then come the headline with its measure, an optional
 * status line, the bar (left out when Rail is set), the target and guarantee marks, and the
 * persistence warning. The Parts and Basis rows are joined into one sequence and handed to
 * HoursRows, which draws the rows section.
 */
using System.Linq;
using EvtaRel.UI.Appointments.Panel;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// <see cref="PanelPaid"/> in its card: headline and measure, status chip or no-target notice, the bar, the target and
/// guarantee marks, the persistence warning, and the parts and basis rows.
/// </summary>
public class HoursPaidCard : ComponentBase
{
    /// <summary>The paid-hours state, drawn as-is.</summary>
    [Parameter, EditorRequired] public PanelPaid Paid { get; set; } = default!;

    /// <summary>The rail build: the card is drawn without its bar.</summary>
    [Parameter] public bool Rail { get; set; }

    /// <summary>
    /// The sequence numbers are fixed literals, and Blazor diffs the tree by them, so each call
    /// site keeps its own constant even inside branches that may not run; reusing or reordering
    /// them breaks the diff.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hp-card");
        builder.AddAttribute(2, "data-t", Paid.Tone);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "hp-ct");
        builder.AddMarkupContent(5, "<b>Paid hours</b>");
        // The chip takes precedence: when both Chip and NoTarget are set, only the chip is drawn.
        if (Paid.Chip is { } chip)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "hp-st");
            builder.AddAttribute(8, "data-t", chip.Tone);
            builder.AddContent(9, chip.Word);
            builder.CloseElement();
        }
        else if (Paid.NoTarget is { } noTarget)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "hp-k hp-why");
            builder.AddContent(12, noTarget);
            builder.CloseElement();
        }
        builder.CloseElement();
        // This literal whitespace keeps the spacing between the title row and the headline.
        builder.AddMarkupContent(13, "\r\n    ");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "hp-big");
        builder.OpenElement(16, "b");
        builder.AddContent(17, Paid.Headline);
        builder.CloseElement();
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "hp-k");
        builder.AddContent(20, Paid.Measure);
        builder.CloseElement();
        builder.CloseElement();

        if (Paid.StatusLine is { } status)
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "hp-k");
            builder.AddContent(23, status);
            builder.CloseElement();
        }

        // In the rail build the bar is left out; every other part of the card is still drawn.
        if (!Rail)
        {
            builder.OpenComponent<HoursBar>(24);
            builder.AddComponentParameter(25, "Bar", Paid.Bar);
            builder.CloseComponent();
        }

        // The guarantee mark is only looked at inside this block, so a guarantee mark without a
        // target mark is not drawn.
        if (Paid.TargetMark is { } target)
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "hp-ml");

            builder.OpenElement(28, "span");
            // The glyph is hidden from assistive technology, so only the words and figure are read
            // aloud.
            builder.AddMarkupContent(29, "<span aria-hidden=\"true\">│ </span>");
            builder.AddContent(30, Words(target));
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "hp-fig");
            builder.AddContent(33, Figure(target));
            builder.CloseElement();
            builder.CloseElement();

            if (Paid.GuaranteedMark is { } guaranteed)
            {
                builder.OpenElement(34, "span");
                builder.AddMarkupContent(35, "<span aria-hidden=\"true\">┆ </span>");
                builder.AddContent(36, Words(guaranteed));
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "hp-fig");
                builder.AddContent(39, Figure(guaranteed));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (Paid.Persistence is { } persistence)
        {
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "hp-k");
            builder.AddAttribute(42, "data-t", "warn");
            builder.AddContent(43, persistence);
            builder.CloseElement();
        }

        builder.OpenComponent<HoursRows>(44);
        // Parts come first, then Basis, in one sequence; Concat is deferred, so the rows are read
        // when HoursRows enumerates them.
        builder.AddComponentParameter(45, "Rows", Paid.Parts.Concat<PanelRow>(Paid.Basis));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Where the figure starts in the mark: its last two words are drawn as the figure, the rest as words.
    /// </summary>
    private static int FigureAt(string mark)
    {
        // Example: "Target 38.0 h" has its last space at 11 and the one before at 6, so the figure
        // starts at 7 ("38.0 h"). With one space ("38 h") or none, or a space only at 0, the
        // result is 0 and the whole mark is the figure.
        var cut = mark.LastIndexOf(' ');
        return cut <= 0 ? 0 : mark.LastIndexOf(' ', cut - 1) + 1;
    }

    /// <summary>
    /// The words keep their trailing space, so words and figure sit together without extra spacing.
    /// </summary>
    private static string Words(string mark) => mark[..FigureAt(mark)];
    private static string Figure(string mark) => mark[FigureAt(mark)..];
}
