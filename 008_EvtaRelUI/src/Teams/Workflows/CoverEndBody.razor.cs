/*
 * Shows one existing cover, with its team, coverer and accepted date span, and lets the viewer end
 * it now or after a chosen last day. A DsSegment bound to Flow.EndOnDate switches the mode, and
 * only date mode adds the last-day box. Both controls write back through CoverEndWorkflow methods,
 * and the component re-renders after each handler. The lines below read Flow.EndLine and
 * Flow.CoverFirst, so their wording follows whatever Flow holds after the latest change.
 */
using EvtaRel.UI.Components;
using Raldalio.Client.Teams;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// What the "My cover is ending" drawer shows: one team, the person holding it, and when it ends. Coming back sooner again, or going
/// away longer, is a new ask.
/// </summary>
public class CoverEndBody : ComponentBase
{
    /// <summary>The drawer's state.</summary>
    [Parameter, EditorRequired] public CoverEndWorkflow Flow { get; set; } = default!;

    // The two ways the cover can end; ending after a date opens the date box.
    private static readonly IReadOnlyList<DsSegment.Option> Ends =
    [
        new("now", "End now"),
        new("date", "End after a date")
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-sc");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "wf-three");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "wf-tile");
        builder.AddMarkupContent(6, "<span class=\"wf-tk\">Team</span>");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "wf-tv");
        builder.AddContent(9, Flow.Cover.TeamName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n        ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "wf-tile");
        builder.AddMarkupContent(13, "<span class=\"wf-tk\">Covered by</span>");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "wf-tv");
        builder.AddContent(16, Flow.Cover.CoverName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n        ");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "wf-tile");
        builder.AddMarkupContent(20, "<span class=\"wf-tk\">Accepted for</span>");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "wf-tv");
        // The accepted span comes straight from Flow.Cover and does not change as the end choice
        // changes.
        builder.AddContent(23, LeaveCoverBoard.Compact(Flow.Cover.FromDate, Flow.Cover.ToDate));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\r\n    ");
        builder.OpenComponent<DsSegment>(25);
        builder.AddComponentParameter(26, "Fill", true);
        builder.AddComponentParameter(27, "Options", Ends);
        // The segment works on the strings "now" and "date". Any value other than "date" that
        // comes back sets EndOnDate false, so an unknown option counts as ending now.
        builder.AddComponentParameter(28, "Value", Flow.EndOnDate ? "date" : "now");
        builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this,
            v => Flow.SetEndOnDate(v == "date")));
        builder.AddComponentParameter(30, "AriaLabel", "When it ends");
        builder.CloseComponent();
        // The date box exists only in date mode. Switching back to now removes it from the tree,
        // but this component does not clear Flow.LastDay.
        if (Flow.EndOnDate)
        {
            builder.OpenElement(31, "label");
            builder.AddAttribute(32, "class", "wf-f");
            builder.AddMarkupContent(33, "<span>Last day of cover</span>\r\n            ");
            builder.OpenComponent<DsDateField<string>>(34);
            builder.AddComponentParameter(35, "Value", Flow.LastDay?.ToString("yyyy-MM-dd"));
            // Today is passed as the min bound in the same yyyy-MM-dd form as the value. The
            // parsed day is handed to SetLastDay as it is, so any further limit is Flow's to
            // apply.
            builder.AddComponentParameter(36, "min", Flow.Today.ToString("yyyy-MM-dd"));
            // Empty or unparseable text becomes null. A parsed value keeps only its date part,
            // dropping any time.
            builder.AddComponentParameter(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetLastDay(DateTime.TryParse(e.Value?.ToString(), out var day) ? day.Date : null)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "wf-dchg");
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "wf-dline");
        builder.AddMarkupContent(42, "<span class=\"wf-minus\">−</span>");
        builder.OpenElement(43, "span");
        builder.AddContent(44, Flow.EndLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\r\n        ");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "wf-dline");
        builder.AddMarkupContent(48, "<span class=\"wf-eye2\">↗</span>");
        builder.OpenElement(49, "span");
        // The coverer's name is added as text content, not markup, so Blazor encodes it. This line
        // and the one above do not depend on the chosen end mode.
        builder.AddContent(50, Flow.Cover.CoverName);
        builder.AddContent(51, " sees the new end on the team's Cover line.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\r\n    ");
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "wf-will");
        builder.AddMarkupContent(55, "<span class=\"wf-wt\">When it ends</span>\r\n        ");
        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "wf-wl");
        builder.AddMarkupContent(58, "<span>›</span>");
        builder.OpenElement(59, "span");
        builder.AddContent(60, "Open items ");
        // CoverFirst is placed between fixed words, so only that value changes from one cover to
        // the next.
        builder.AddContent(61, Flow.CoverFirst);
        builder.AddContent(62, " holds for this team come back to your To do list.");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(63, "\r\n        ");
        builder.AddMarkupContent(64, "<span class=\"wf-wl\"><span>›</span><span>Coming back sooner again, or going away longer, is a new ask.</span></span>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
