/*
 * Renders a person's leave balances beside the leave request sheet, built entirely from the
 * Preview and Failure on the Leave parameter. When the preview is complete and names the balance
 * the leave is paid from, that balance gets a detailed block. The block holds what remains after
 * the leave, a meter bar, ledger lines, a holiday keep-back note, and a compact list of every
 * other balance. Otherwise, each balance gets its own row of remaining amount, note, bar and
 * pending words. Wording, meter pieces and widths all come from PfLeaveRules, and Bar turns the
 * pieces into a bar with an optional key.
 */
using Raldalio.Application.DTOs.Leave;
using EvtaRel.UI.Forms.Phone;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Someone's balances next to the sheet the leave is asked on: one bar each, and, for the
/// balance the leave is paid from, what the leave being asked would leave behind.
/// </summary>
public class FormLeaveSide : ComponentBase
{
    /// <summary>The leave being asked, with the preview of its balances</summary>
    [Parameter, EditorRequired] public PfLeave Leave { get; set; } = new(null, false, null, null, false, false);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "fm-lv-side");
        // The heading text doubles as the aside's accessible name, and it falls back to "Your
        // leave" until a preview arrives.
        builder.AddAttribute(2, "aria-label", Whose);
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "fm-lv-sh");
        builder.OpenElement(5, "b");
        builder.AddContent(6, Whose);
        builder.CloseElement();
        builder.CloseElement();

        var preview = Leave.Preview;
        // Without a preview, a failure changes the message from "reading" to "could not be read".
        // No balances are drawn in either case.
        if (preview is null)
        {
            if (Leave.Failure is null)
                builder.AddMarkupContent(7, "<span class=\"fm-k\" role=\"status\">Reading the balances…</span>");
            else
                builder.AddMarkupContent(8, "<span class=\"fm-k\">The balances could not be read.</span>");
        }
        else
        {
            // The detailed view needs a complete preview and a paid-from balance. If either is
            // missing, the plain per-balance list below is used instead.
            if (!preview.Incomplete && preview.Balance is { } balance)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "fm-lv-sbal");
                builder.AddAttribute(11, "data-on", "1");
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "fm-lv-sbt");
                builder.OpenElement(14, "b");
                builder.AddContent(15, balance.Name);
                builder.CloseElement();
                builder.AddMarkupContent(16, "\n");
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "fm-lv-big");
                // A null value makes Blazor leave the attribute out, so data-short exists only
                // when the leave exceeds the balance.
                builder.AddAttribute(19, "data-short", balance.Short ? "1" : null);
                builder.AddContent(20, PfLeaveRules.AfterWords(balance));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(21, "\n");
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "fm-k");
                builder.AddContent(24, balance.Short ? "This leave is more than there is to use on the start date." : "After this leave.");
                builder.CloseElement();
                builder.AddMarkupContent(25, "\n");
                // The bar's label for the "this" piece changes when the balance falls short,
                // naming what is taken from the balance rather than the whole leave.
                builder.AddContent(26, Bar(PfLeaveRules.Meter(balance), balance.Short ? "Paid from the balance" : "This leave"));
                if (balance.Ledger.Count > 0)
                {
                    builder.OpenElement(27, "dl");
                    builder.AddAttribute(28, "class", "fm-lv-led");
                    foreach (var line in balance.Ledger)
                    {
                        // Only lines of kind Total are flagged. The same flag sits on both the
                        // term and its amount so they can be styled as a pair.
                        var total = line.Kind == LedgerKind.Total ? "1" : null;
                        builder.OpenElement(29, "dt");
                        builder.AddAttribute(30, "data-total", total);
                        builder.AddContent(31, line.Label);
                        builder.CloseElement();
                        builder.AddMarkupContent(32, "\n");
                        builder.OpenElement(33, "dd");
                        builder.AddAttribute(34, "data-total", total);
                        // Only a negative total is marked bad. For example, a total of -2.5 gets
                        // data-bad="1", while an ordinary line of -2.5 does not.
                        builder.AddAttribute(35, "data-bad", total is not null && line.Amount < 0d ? "1" : null);
                        builder.AddContent(36, PfLeaveRules.LedgerAmount(line, balance.Type));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // The text about how the leave is paid appears only when the balance falls short
                // and the text is not empty.
                if (balance.Short && balance.PaidTo is { Length: > 0 } paidTo)
                {
                    builder.OpenElement(37, "span");
                    builder.AddAttribute(38, "class", "fm-k");
                    builder.AddContent(39, paidTo);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The keep-back note is limited to holiday balances with a positive number of
                // weeks. Zero or a null value shows nothing.
                if (balance.KeepBackWeeks is { } weeks
                    && balance.Type == Raldalio.Core.Payroll.LeaveBalanceType.Holiday && weeks > 0d)
                {
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "fm-lv-snote");
                    builder.AddMarkupContent(42, "<b>Leave still building up</b>\n");
                    builder.OpenElement(43, "span");
                    builder.AddContent(44, KeptBackWords(weeks));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The comparison is by type, so every balance sharing the paid-from balance's type
                // is left out of the compact list, not just that one entry.
                var others = preview.Balances.Where(x => x.Type != balance.Type).ToList();
                if (others.Count > 0)
                {
                    builder.OpenElement(45, "dl");
                    builder.AddAttribute(46, "class", "fm-lv-smini");
                    foreach (var other in others)
                    {
                        builder.OpenElement(47, "dt");
                        builder.AddContent(48, other.Name);
                        builder.CloseElement();
                        builder.AddMarkupContent(49, "\n");
                        builder.OpenElement(50, "dd");
                        builder.AddContent(51, PfLeaveRules.LeftWords(other));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            else
            {
                foreach (var each in preview.Balances)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "fm-lv-sbal");
                    builder.OpenElement(54, "span");
                    builder.AddAttribute(55, "class", "fm-lv-sbt");
                    builder.OpenElement(56, "b");
                    builder.AddContent(57, each.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(58, "\n");
                    builder.OpenElement(59, "span");
                    builder.AddAttribute(60, "class", "fm-lv-big");
                    builder.AddContent(61, PfLeaveRules.LeftWords(each));
                    builder.CloseElement();
                    builder.CloseElement();
                    if (each.Note is { Length: > 0 } note)
                    {
                        builder.OpenElement(62, "span");
                        builder.AddAttribute(63, "class", "fm-k");
                        builder.AddContent(64, note);
                        builder.CloseElement();
                    }
                    builder.AddContent(65, Bar(PfLeaveRules.Meter(each), null));
                    if (each.PendingWords is { Length: > 0 } pending)
                    {
                        builder.OpenElement(66, "span");
                        builder.AddAttribute(67, "class", "fm-k");
                        builder.AddContent(68, pending);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // The empty message and the "no balance" message exclude each other. SaysNoBalance
                // is consulted only when at least one balance exists.
                if (preview.Balances.Count == 0)
                {
                    builder.AddMarkupContent(69, "<span class=\"fm-k\">No leave balances are held yet.</span>");
                }
                else if (PfLeaveRules.SaysNoBalance(preview))
                {
                    builder.OpenElement(70, "span");
                    builder.AddAttribute(71, "class", "fm-k");
                    builder.AddContent(72, "This type of leave does not use a leave balance.");
                    builder.CloseElement();
                }
            }
            // This closing line is shown for every loaded preview, in both views.
            builder.AddMarkupContent(73, "<span class=\"fm-k\">Nothing comes off a balance until the pay run pays the leave.</span>");
        }
        builder.CloseElement();
    }

    string Whose
    {
        get
        {
            var dto = Leave.Preview;
            return dto is null ? "Your leave" : PfLeaveRules.WhoseWords(dto);
        }
    }

    /// <summary>One bar for a balance - what is left behind it, booked inside it, and could not be</summary>
    static RenderFragment Bar(IReadOnlyList<PfLeaveRules.MeterPiece> pieces, string? thisWords) => b =>
    {
        // With no pieces, the fragment renders nothing, neither bar nor key.
        if (pieces.Count == 0) return;
        b.OpenElement(74, "span");
        b.AddAttribute(75, "class", "fm-lv-meter");
        // The bar is hidden from screen readers because the same amounts are already given in the
        // text around it.
        b.AddAttribute(76, "aria-hidden", "true");
        foreach (var p in pieces)
        {
            b.OpenElement(77, "i");
            b.AddAttribute(78, "data-k", p.Kind);
            // Each piece's width comes from PfLeaveRules.Width, so the bar's proportions are set
            // there rather than here.
            b.AddAttribute(79, "style", $"width:{PfLeaveRules.Width(p)}");
            b.CloseElement();
        }
        b.CloseElement();
        // With two or more pieces, each gets a key entry in the same order and with the same
        // data-k as its segment, so the key lines up with the bar.
        if (pieces.Count <= 1) return; // a single piece needs no key
        b.OpenElement(80, "span");
        b.AddAttribute(81, "class", "fm-lv-key");
        b.AddAttribute(82, "aria-hidden", "true");
        foreach (var p in pieces)
        {
            b.OpenElement(83, "span");
            b.AddAttribute(84, "data-k", p.Kind);
            // Any kind other than booked, this or short is labelled "Left". A null label for
            // "this" falls back to "This leave".
            b.AddContent(85, p.Kind switch { "booked" => "Asked for or approved", "this" => thisWords ?? "This leave", "short" => "Unpaid", _ => "Left" });
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>What is still building up is kept back on the start date</summary>
    static string KeptBackWords(double weeks)
    {
        // BalanceWords formats the weeks as a holiday amount. The fixed sentence is then added
        // after it.
        var words = Raldalio.Core.Roster.LeaveRequestRules.BalanceWords(
            Raldalio.Core.Payroll.LeaveBalanceType.Holiday, weeks);
        return words + " of the leave still building up is kept back on the start date. " +
               "Only payroll can let it be used, once the manager agrees.";
    }
}
