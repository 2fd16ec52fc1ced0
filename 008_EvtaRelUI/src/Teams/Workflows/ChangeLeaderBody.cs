/*
 * Renders the two steps of the change-leader workflow from the `ChangeLeaderWorkflow` passed as
 * `Flow`. Step 1 shows the current leader, then clickable rows for staff in the team and for staff
 * found by a search elsewhere. Each row sends its candidate to `Flow.Pick`, and the search box
 * sends text to `Flow.SetSearch`. Any other step assumes a candidate has been chosen. It draws the
 * current leader beside the pick, then three diff lines and any warnings the workflow provides.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// The body of Change the leader.
///
/// Two steps. In the first you pick one person, either from this team or from
/// anyone else in the organisation. The second shows the pick against the
/// current leader, with the change as <c>+</c>/<c>=</c>/<c>−</c> lines.
/// </summary>
public class ChangeLeaderBody : ComponentBase
{
    /// <summary>
    /// Required, and read at the start of every render, so rendering without a workflow throws.
    /// </summary>
    [Parameter, EditorRequired] public ChangeLeaderWorkflow Flow { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Only step 1 is checked. Every other step value renders the comparison, which relies on
        // `Chosen` being set.
        if (Flow.Step == 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.AddAttribute(2, "data-fill", "1");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "wf-was");
            __builder.AddMarkupContent(5, "<span class=\"wf-glab\">Leads today</span>\r\n            ");
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "wf-av");
            // The current leader is shown above the lists for reference and is not itself a
            // clickable row.
            __builder.AddContent(8, Flow.CurrentLeaderAbbr);
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n            ");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "style", "flex:1;min-width:0;display:grid;gap:1px");
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "wf-pnm");
            __builder.AddContent(14, Flow.CurrentLeaderName);
            __builder.CloseElement();
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "wf-pmeta");
            __builder.AddContent(17, Flow.CurrentLeaderMeta);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n\r\n        ");
            __builder.AddMarkupContent(19, "<span class=\"wf-glab\">In this team</span>\r\n        ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "wf-list");
            __builder.AddAttribute(22, "data-grow", "0");
            // The message and the loop cannot both produce output: the message shows only when the
            // list is empty.
            if (Flow.InTeam.Count == 0)
                __builder.AddMarkupContent(23, "<span class=\"wf-hint\" style=\"padding:4px 6px\">Nobody else on the team is staff.</span>");
            foreach (var c in Flow.InTeam)
            {
                // `Row` returns a fragment per candidate, so the in-team and elsewhere lists share
                // one layout and one click handler.
                __builder.AddContent(24, Row(c));
            }
__builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n\r\n        ");
            __builder.AddMarkupContent(26, "<span class=\"wf-glab\">Anyone else</span>\r\n        ");
            __builder.OpenElement(27, "label");
            __builder.AddAttribute(28, "class", "wf-srch");
            __builder.AddMarkupContent(29, "<span>⌕</span>\r\n            ");
            __builder.OpenElement(30, "input");
            __builder.AddAttribute(31, "type", "search");
            __builder.AddAttribute(32, "placeholder", "Search staff across your organisation");
            // Bound to `Flow.Search` so the typed text survives the re-render that each keystroke
            // triggers.
            __builder.AddAttribute(33, "value", Flow.Search);
            __builder.AddAttribute(34, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
            {
                // Every keystroke goes to `SetSearch`. Refreshing `Elsewhere` and setting
                // `ElsewhereLoading` are left to the workflow.
                Flow.SetSearch(e.Value?.ToString() ?? string.Empty);
                return;
            }
            ));
            __builder.AddAttribute(35, "aria-label", "Search staff across your organisation");
__builder.CloseElement();
__builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n        ");
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "wf-list");
            // A three-line placeholder replaces the empty-result message while staff are loading.
            // The rows loop below sits outside this if/else.
            if (Flow.ElsewhereLoading)
            {
                __builder.OpenComponent<DsStateLoading>(39);
                __builder.AddComponentParameter(40, "Lines", 3);
                __builder.AddComponentParameter(41, "Label", "Loading staff");
                __builder.CloseComponent();
            }
            else if (Flow.Elsewhere.Count == 0)
            {
                __builder.OpenElement(42, "span");
                __builder.AddAttribute(43, "class", "wf-hint");
                __builder.AddAttribute(44, "style", "padding:4px 6px");
                // Search text is trimmed before the check. A search of only spaces counts as empty
                // and gets "Nobody else is available."
                __builder.AddContent(45, Flow.Search.Trim().Length > 0 ? "Nobody matches. Keep typing, or clear the search." : "Nobody else is available.");
__builder.CloseElement();
            }
            foreach (var c in Flow.Elsewhere)
            {
                __builder.AddContent(46, Row(c));
            }
            {
                // A non-null line adds a note after the rows.
                var more = Flow.ElsewhereMoreLine;
                if (more is not null)
                {
                    __builder.OpenElement(47, "span");
                    __builder.AddAttribute(48, "class", "wf-hint");
                    __builder.AddAttribute(49, "style", "padding:4px 6px");
                    __builder.AddContent(50, more);
__builder.CloseElement();
                }
            }
__builder.CloseElement();
__builder.CloseElement();
            return;
        }

        // The null-forgiving operator only silences the compiler. If step 2 is reached with no
        // pick, the first read of `chosen` throws.
        var chosen = Flow.Chosen!;

        // Step 2: the pick, against what is there now.
        __builder.OpenElement(51, "div");
        __builder.AddAttribute(52, "class", "wf-sc");
        __builder.OpenElement(53, "div");
        __builder.AddAttribute(54, "class", "wf-was");
        __builder.OpenElement(55, "span");
        __builder.AddAttribute(56, "class", "wf-av");
        // The current leader's details are shown on the left of the arrow, with the same
        // abbreviation and name as in step 1. Its meta line is replaced by a fixed "Leads today".
        __builder.AddContent(57, Flow.CurrentLeaderAbbr);
        __builder.CloseElement();
        __builder.AddMarkupContent(58, "\r\n            ");
        __builder.OpenElement(59, "span");
        __builder.AddAttribute(60, "style", "min-width:0;display:grid;gap:1px");
        __builder.OpenElement(61, "span");
        __builder.AddAttribute(62, "class", "wf-pnm");
        __builder.AddContent(63, Flow.CurrentLeaderName);
        __builder.CloseElement();
        __builder.AddMarkupContent(64, "<span class=\"wf-pmeta\">Leads today</span>");
        __builder.CloseElement();
        __builder.AddMarkupContent(65, "\r\n            ");
        __builder.AddMarkupContent(66, "<span class=\"wf-arrow\">→</span>\r\n            ");
        __builder.OpenElement(67, "span");
        __builder.AddAttribute(68, "class", "wf-av");
        __builder.AddContent(69, chosen.Abbr);
        __builder.CloseElement();
        __builder.AddMarkupContent(70, "\r\n            ");
        __builder.OpenElement(71, "span");
        __builder.AddAttribute(72, "style", "min-width:0;display:grid;gap:1px");
        __builder.OpenElement(73, "span");
        __builder.AddAttribute(74, "class", "wf-pnm");
        __builder.AddContent(75, chosen.Name);
        __builder.CloseElement();
        __builder.OpenElement(76, "span");
        __builder.AddAttribute(77, "class", "wf-pmeta");
        __builder.AddContent(78, chosen.Role);
__builder.CloseElement();
__builder.CloseElement();
__builder.CloseElement();
        __builder.AddMarkupContent(79, "\r\n        ");
        // The change, as +/=/− lines.
        __builder.OpenElement(80, "div");
        __builder.AddAttribute(81, "class", "wf-dchg");
        __builder.OpenElement(82, "div");
        __builder.AddAttribute(83, "class", "wf-dline");
        __builder.AddMarkupContent(84, "<span class=\"wf-plus\">+</span>");
        __builder.OpenElement(85, "span");
        // All three diff lines are always shown, and their texts come from the workflow. The
        // markers are fixed: plus for the new leader, equals for what stays, and the minus sign
        // for what stops.
        __builder.AddContent(86, Flow.DiffLeads);
__builder.CloseElement();
__builder.CloseElement();
        __builder.AddMarkupContent(87, "\r\n            ");
        __builder.OpenElement(88, "div");
        __builder.AddAttribute(89, "class", "wf-dline");
        __builder.AddMarkupContent(90, "<span class=\"wf-eq\">=</span>");
        __builder.OpenElement(91, "span");
        __builder.AddContent(92, Flow.DiffStays);
__builder.CloseElement();
__builder.CloseElement();
        __builder.AddMarkupContent(93, "\r\n            ");
        __builder.OpenElement(94, "div");
        __builder.AddAttribute(95, "class", "wf-dline");
        __builder.AddMarkupContent(96, "<span class=\"wf-minus\">−</span>");
        __builder.OpenElement(97, "span");
        __builder.AddContent(98, Flow.DiffStops);
__builder.CloseElement();
__builder.CloseElement();
__builder.CloseElement();
        {
            // `CheckLine` and `JoinsLine` are each optional. Either, both or neither warning may
            // appear above the fixed on-save summary.
            var check = Flow.CheckLine;
            if (check is not null)
            {
                __builder.OpenElement(99, "div");
                __builder.AddAttribute(100, "class", "wf-warn");
                __builder.AddMarkupContent(101, "<span class=\"wf-tag\">Check</span>");
                __builder.OpenElement(102, "span");
                __builder.AddContent(103, check);
__builder.CloseElement();
__builder.CloseElement();
            }

            var joins = Flow.JoinsLine;
            if (joins is not null)
            {
                __builder.OpenElement(104, "div");
                __builder.AddAttribute(105, "class", "wf-warn");
                __builder.AddMarkupContent(106, "<span class=\"wf-tag\">Joins</span>");
                __builder.OpenElement(107, "span");
                __builder.AddContent(108, joins);
__builder.CloseElement();
__builder.CloseElement();
            }

            // Fixed text, the same whichever candidate was picked.
            __builder.AddMarkupContent(109, "<div class=\"wf-will\"><span class=\"wf-wt\">On save</span>\r\n            <span class=\"wf-wl\"><span>›</span><span>The team's leader changes and the activity log records both names.</span></span>\r\n            <span class=\"wf-wl\"><span>›</span><span>Nobody's primary team changes.</span></span>\r\n            <span class=\"wf-wl\"><span>›</span><span>Nobody joins or leaves, except a leader who was not yet a member.</span></span></div>");
__builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds one candidate row as a toggle-style button. It is used for both the in-team and the
    /// elsewhere lists.
    /// </summary>
    private Microsoft.AspNetCore.Components.RenderFragment Row(LeaderCandidate c) => __builder =>
    {
        // The selected row is found by `UserId`, not by object identity. So a person shown in both
        // lists, or rebuilt by a new search, still shows as picked.
        var on = Flow.Chosen?.UserId == c.UserId;
        __builder.OpenElement(110, "button");
        __builder.AddAttribute(111, "type", "button");
        __builder.AddAttribute(112, "class", "wf-prow");
        // `data-on` drives the styling and `aria-pressed` tells assistive tech the same state.
        // Both come from the same `on` flag.
        __builder.AddAttribute(113, "data-on", on ? "1" : "0");
        __builder.AddAttribute(114, "aria-pressed", on ? "true" : "false");
        // Clicking any row, including the one already picked, calls `Pick` with that candidate.
        // What a repeat click does is up to the workflow.
        __builder.AddAttribute(115, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
            Flow.Pick(c);
            return;
        }
        ));
        __builder.OpenElement(116, "span");
        __builder.AddAttribute(117, "class", "wf-av");
        __builder.AddContent(118, c.Abbr);
__builder.CloseElement();
        __builder.AddMarkupContent(119, "\r\n            ");
        __builder.OpenElement(120, "span");
        __builder.AddAttribute(121, "class", "wf-pn");
        __builder.OpenElement(122, "span");
        __builder.AddAttribute(123, "class", "wf-pnm");
        __builder.AddContent(124, c.Name);
__builder.CloseElement();
        __builder.OpenElement(125, "span");
        __builder.AddAttribute(126, "class", "wf-pmeta");
        __builder.AddContent(127, c.Role);
__builder.CloseElement();
__builder.CloseElement();
        {
            // The tag badge is optional and appears only when the candidate carries one.
            var tag = c.Tag;
            if (tag is not null)
            {
                __builder.OpenElement(128, "span");
                __builder.AddAttribute(129, "class", "wf-oc");
                __builder.AddContent(130, tag);
__builder.CloseElement();
            }
        }
__builder.CloseElement();
    }
    ;

}
