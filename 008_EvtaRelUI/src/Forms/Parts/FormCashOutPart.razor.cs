/*
 * Renders the preview of a leave cash-out from one PfCashOut value. A waiting message wins
 * outright. Without a preview, the part shows the failure or a first-reading message. With a
 * preview, a re-reading or failure notice sits above the existing lines instead of replacing them.
 * Those lines are followed by either the problem alert or the PfCashOutRules.MaxLine summary, then
 * any note.
 */
using EvtaRel.UI.Forms.Phone;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Parts;

/// <summary>
/// <para>The part that cashes leave out. It shows the balance now and after the cash-out,
/// and why the cash-out cannot go ahead where it cannot.</para></summary>
public class FormCashOutPart : ComponentBase
{
    /// <summary>The balance as it stands, in any state of its reading.</summary>
    [Parameter, EditorRequired] public PfCashOut CashOut { get; set; } = new(null, false, null, null);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-lv");

        var waiting = CashOut.Waiting;
        var preview = CashOut.Preview;
        // Waiting text hides everything else, including any preview already held.
        if (waiting != null)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "fm-k");
            builder.AddContent(4, waiting);
            builder.CloseElement();
        }
        else if (preview is null)
        {
            var failure = CashOut.Failure;
            if (failure != null)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "fm-lv-bad");
                builder.AddAttribute(7, "role", "alert");
                builder.AddContent(8, failure);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(9, "<span class=\"fm-k\" role=\"status\">Reading the balance…</span>");
            }
        }
        else
        {
            // Loading is checked before Failure, so a failure is only shown once re-reading has
            // stopped. The old figures stay listed either way.
            if (CashOut.Loading)
            {
                builder.AddMarkupContent(10, "<span class=\"fm-k\" role=\"status\">Reading the balance again…</span>");
            }
            else if (CashOut.Failure is { } failure)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "fm-lv-bad");
                builder.AddAttribute(13, "role", "alert");
                builder.AddContent(14, failure);
                builder.CloseElement();
            }

            builder.OpenElement(15, "ul");
            builder.AddAttribute(16, "class", "fm-lv-list");
            builder.AddAttribute(17, "aria-label", preview.Name + " now and after this cash-out");
            foreach (var line in preview.Lines)
            {
                builder.OpenElement(18, "li");
                builder.AddAttribute(19, "class", "fm-lv-row");
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "fm-lv-when");
                builder.AddContent(22, line.Label);
                builder.CloseElement();
                builder.AddMarkupContent(23, " ");
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "fm-lv-end");
                builder.OpenElement(26, "b");
                // The figure text for each line comes from PfCashOutRules.Figure.
                builder.AddContent(27, PfCashOutRules.Figure(line));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // A null or empty problem counts as none. A problem replaces the summary line, because
            // the maximum does not apply while the cash-out cannot go ahead.
            if (preview.Problem is { Length: > 0 } problem)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "fm-lv-call");
                builder.AddAttribute(30, "data-tone", "bad");
                builder.AddAttribute(31, "role", "alert");
                builder.AddMarkupContent(32, "<b>This cash-out cannot go ahead as it stands</b> ");
                builder.OpenElement(33, "span");
                builder.AddContent(34, problem);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "fm-lv-sum");
                // Polite live text lets screen readers announce the summary when it changes
                // without cutting in.
                builder.AddAttribute(37, "aria-live", "polite");
                builder.AddContent(38, PfCashOutRules.MaxLine(preview));
                builder.CloseElement();
            }

            // The note shows whether or not there is a problem, and only when it has text.
            if (preview.Note is { Length: > 0 } note)
            {
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "fm-k");
                builder.AddContent(41, note);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }
}
