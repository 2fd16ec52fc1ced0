/*
 * Renders the hover card for one roster item, reading everything from the RosterHover.Hover it is
 * given plus the optional Foot and Drag lines. The card is emitted with hidden and aria-hidden
 * set. Its sections come in a fixed order: a head with the title, then an optional sub line and
 * leave badge, then label and value pairs from Rows, then one block per cancelled entry, then an
 * optional key and status word, and last up to two footer lines with Foot before Drag. Nothing is
 * kept between renders; each render rebuilds the whole card from the parameters.
 */
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>
/// The shared card shown on hover over a shift or a leave day, drawn from a
/// <see cref="RosterHover.Hover"/>.
/// </summary>
public class RosterHoverTemplate : ComponentBase
{
    /// <summary>
    /// Every section reads from this, and Rows, Cancelled and Key are enumerated without a null
    /// check, so all three must be set, even if only to empty lists.
    /// </summary>
    [Parameter, EditorRequired] public RosterHover.Hover Hover { get; set; } = default!;

    /// <summary>What the bottom line says. A shift card says when it opens; a cell
    /// on the calendar says what grabbing it will do. Null falls back to the card's
    /// own line; an empty string puts nothing at all.</summary>
    [Parameter] public string? Foot { get; set; }

    /// <summary>
    /// What grabbing the shift's bar would do.
    ///
    /// It sits under <see cref="Foot"/> rather than above it, so a shift that cannot be
    /// moved reads the same as one that can, with that one line missing.
    /// </summary>
    [Parameter] public string? Drag { get; set; }

    /// <summary>
    /// Each builder call has a fixed sequence number, and a number inside a loop repeats for every
    /// item. A new section needs numbers of its own, never ones already used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        string? str;
        string? foot;
        string? str1;
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "rgd-hv");
        __builder.AddAttribute(2, "hidden");
        __builder.AddAttribute(3, "aria-hidden", "true");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "rgd-hc-hd");
        __builder.OpenElement(6, "b");
        __builder.AddContent(7, this.Hover.Head);
        __builder.CloseElement();
        // The second span appears when either part is present. Sub "Tue 3 Jun" with Leave "Annual
        // leave" reads "Tue 3 Jun · Annual leave". With Sub null it shows only the leave badge,
        // with no separator.
        if (this.Hover.Sub != null || this.Hover.Leave != null)
        {
            __builder.OpenElement(8, "span");
            __builder.AddContent(9, this.Hover.Sub);
            __builder.AddContent(10, (this.Hover.Sub != null ? this.Hover.Leave != null : false) ? " · " : "");
            if (this.Hover.Leave != null)
            {
                __builder.OpenElement(11, "b");
                __builder.AddAttribute(12, "class", "rgd-hc-lv");
                // Blazor drops an attribute whose value is null, so data-ph is written only for a
                // holiday and data-up only for unpaid leave.
                __builder.AddAttribute(13, "data-ph", this.Hover.Holiday ? "1" : null);
                __builder.AddAttribute(14, "data-up", this.Hover.LeaveUnpaid ? "1" : null);
                __builder.AddContent(15, this.Hover.Leave);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(16, "\r\n    ");
        __builder.OpenElement(17, "span");
        __builder.AddAttribute(18, "class", "rgd-hc-dl");
        // Rows are laid out flat as alternating label and value spans inside one container, with
        // no wrapper per row. An empty Rows list still leaves the empty container.
        foreach (RosterHover.Row row in this.Hover.Rows)
        {
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "rgd-hc-dt");
            __builder.AddContent(21, row.Label);
            __builder.CloseElement();
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "rgd-hc-dd");
            __builder.AddContent(24, row.Value);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // Each cancelled entry gets its own block after the pairs. Struck picks a struck-through
        // name over a bold one, and both keep the same class.
        foreach (RosterHover.Gone gone in this.Hover.Cancelled)
        {
            __builder.OpenElement(25, "span");
            __builder.AddAttribute(26, "class", "rgd-hc-gn");
            __builder.OpenElement(27, "span");
            __builder.AddAttribute(28, "class", "rgd-hc-gh");
            __builder.AddContent(29, gone.Heading);
            __builder.CloseElement();
            if (gone.Struck)
            {
                __builder.OpenElement(30, "s");
                __builder.AddAttribute(31, "class", "rgd-hc-gw");
                __builder.AddContent(32, gone.Name);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(33, "b");
                __builder.AddAttribute(34, "class", "rgd-hc-gw");
                __builder.AddContent(35, gone.Name);
                __builder.CloseElement();
            }
            __builder.OpenElement(36, "span");
            __builder.AddContent(37, gone.Time);
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n            ");
            __builder.OpenElement(39, "span");
            __builder.AddContent(40, gone.What);
            RenderTreeBuilder renderTreeBuilder = __builder;
            int sequence = 41;
            string money = gone.Money;
            // Money is added after What only when it is not null. What "Cover" with Money "40.00"
            // reads "Cover · 40.00".
            renderTreeBuilder.AddContent(sequence, money != null ? " · " + money : "");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The key block, with its fixed "Key" label first, is written only when there is at least
        // one line.
        if (this.Hover.Key.Count > 0)
        {
            __builder.OpenElement(42, "span");
            __builder.AddAttribute(43, "class", "rgd-hc-ky");
            __builder.AddMarkupContent(44, "<span class=\"rgd-hc-dt\">Key</span>");
            foreach (RosterKey.Line line in this.Hover.Key)
            {
                string coloured = line.Coloured;
                // A line with coloured text renders as two spans, the plain Text tagged data-look
                // plain and then the coloured text tagged colour. A line without one renders once,
                // with no data-look.
                if (coloured != null)
                {
                    __builder.OpenElement(45, "span");
                    __builder.AddAttribute(46, "class", "rgd-hc-kl");
                    __builder.AddAttribute(47, "data-look", "plain");
                    __builder.AddContent(48, line.Text);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(49, "\r\n                    ");
                    __builder.OpenElement(50, "span");
                    __builder.AddAttribute(51, "class", "rgd-hc-kl");
                    __builder.AddAttribute(52, "data-look", "colour");
                    __builder.AddContent(53, coloured);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(54, "span");
                    __builder.AddAttribute(55, "class", "rgd-hc-kl");
                    __builder.AddContent(56, line.Text);
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        str = this.Hover.Word;
        // The status word shows only when it is non-empty. Its WordKey goes on data-t only when
        // that is non-empty too, and is left off otherwise.
        if (str != null && str.Length > 0)
        {
            __builder.OpenElement(57, "span");
            __builder.AddAttribute(58, "class", "rgd-hc-st");
            RenderTreeBuilder renderTreeBuilder1 = __builder;
            int num = 59;
            string str2 = "data-t";
            string wordKey = this.Hover.WordKey;
            renderTreeBuilder1.AddAttribute(num, str2, wordKey != null && wordKey.Length > 0 ? wordKey : null);
            __builder.AddContent(60, str);
            __builder.CloseElement();
        }
        // A null Foot falls back to "Click to open it" when there is no leave or the day is a
        // holiday, and to "Click to open the shift" otherwise. Leave "Sick" with Holiday false
        // gives the second. An empty Foot passes the ?? and then fails the length check, so no
        // footer is drawn.
        foot = this.Foot ?? (this.Hover.Leave == null || this.Hover.Holiday ? "Click to open it" : "Click to open the shift");
        if (foot != null && foot.Length > 0)
        {
            __builder.OpenElement(61, "span");
            __builder.AddAttribute(62, "class", "rgd-hc-ft");
            __builder.AddContent(63, foot);
            __builder.CloseElement();
        }
        str1 = this.Drag;
        // Drag shares the footer class, is marked data-dg, and is written only when non-empty,
        // always after Foot.
        if (str1 != null && str1.Length > 0)
        {
            __builder.OpenElement(64, "span");
            __builder.AddAttribute(65, "class", "rgd-hc-ft");
            __builder.AddAttribute(66, "data-dg", "1");
            __builder.AddContent(67, str1);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
