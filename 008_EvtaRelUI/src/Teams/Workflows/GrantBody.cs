/*
 * Renders the body of a grant workflow as a Blazor render tree, drawing one of four steps chosen
 * by Flow.Step. Each step reads its values from the shared GrantWorkflow object and sends user
 * input back through that object's setter methods: SetSearch and PickViewer in step 1, SetTarget
 * and SetScope in step 2, and SetReason in step 3. The component keeps no state of its own. Each
 * callback is created with this component as receiver, so after the handler runs, ComponentBase
 * re-renders and shows the updated Flow values. Any step value other than 1, 2 or 3 falls through
 * to the review view.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Body of the grant workflow. It lets the user pick the viewing team, then the team it
/// may see and how wide the grant goes, then the reason, and finally review the grant.
/// </summary>
public class GrantBody : ComponentBase
{
    /// <summary>
    /// All state lives in this object, and rendering reads it without null checks, so the parent
    /// must always supply it before the first render.
    /// </summary>
    [Parameter, EditorRequired] public GrantWorkflow Flow { get; set; } = null!;

    /// <summary>
    /// The literal sequence numbers mark source positions that the renderer uses when diffing one
    /// render against the next. They rise through the method, and a loop reuses the same numbers on
    /// every pass. Changing or reordering them changes how old and new trees are matched.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Each step branch ends with a return, so only one step's markup is ever built in a single
        // render.
        if (Flow.Step == 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.AddAttribute(2, "data-fill", "1");
            __builder.OpenElement(3, "label");
            __builder.AddAttribute(4, "class", "wf-srch");
            __builder.AddMarkupContent(5, "<span>⌕</span>\r\n            ");
            __builder.OpenElement(6, "input");
            __builder.AddAttribute(7, "type", "search");
            __builder.AddAttribute(8, "placeholder", "Search teams");
            // The box shows Flow.Search. It sends every keystroke through oninput rather than
            // waiting for onchange, and a null value becomes an empty string, so SetSearch never
            // receives null.
            __builder.AddAttribute(9, "value", Flow.Search);
            __builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                Flow.SetSearch(e.Value?.ToString() ?? string.Empty);
            }));
            __builder.AddAttribute(11, "aria-label", "Search teams");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "wf-list");
            __builder.AddAttribute(15, "data-cards", "1");
            // When no team matches, the hint is shown and the loop below adds no rows. The list
            // container is still opened and closed, so the markup keeps the same structure.
            if (Flow.Shown.Count == 0)
            {
                __builder.AddMarkupContent(16, "<span class=\"wf-hint\" style=\"padding:4px 6px\">No team matches. Keep typing, or clear the search.</span>");
            }
            foreach (var t in Flow.Shown)
            {
                // A row counts as selected when its Id equals ViewerId. This one flag drives both
                // data-on and aria-pressed, so the visual state and the accessible state always
                // agree.
                var sel = Flow.ViewerId == t.Id;
                __builder.OpenElement(17, "button");
                __builder.AddAttribute(18, "type", "button");
                __builder.AddAttribute(19, "class", "wf-prow");
                __builder.AddAttribute(20, "data-on", sel ? "1" : "0");
                __builder.AddAttribute(21, "aria-pressed", sel ? "true" : "false");
                // Each iteration declares its own t, so each row's lambda captures its own team.
                // Clicking a row passes that exact team to PickViewer.
                __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    Flow.PickViewer(t);
                }));
                __builder.AddMarkupContent(23, "<span class=\"wf-chk\" style=\"margin:0\"></span>\r\n                    ");
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "wf-pn");
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "wf-pnm");
                __builder.AddContent(28, t.Name);
                __builder.CloseElement();
                __builder.OpenElement(29, "span");
                __builder.AddAttribute(30, "class", "wf-pmeta");
                __builder.AddContent(31, t.Meta);
                __builder.CloseElement();
                __builder.CloseElement();
                // The Coordination tag is added only for teams flagged IsCoordination. Other rows
                // end after the name and meta spans.
                if (t.IsCoordination)
                {
                    __builder.AddMarkupContent(32, "<span class=\"wf-oc\">Coordination</span>");
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        if (Flow.Step == 2)
        {
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "wf-sc");
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "wf-f");
            __builder.AddMarkupContent(37, "<span>Team it may see</span>\r\n            ");
            __builder.OpenElement(38, "select");
            // With no target chosen, the select value is an empty string, which matches the
            // placeholder option. That option is given a value attribute with no content.
            __builder.AddAttribute(39, "value", Flow.TargetId?.ToString() ?? "");
            __builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                // A value that parses as an int is passed on as the team id, and anything else
                // becomes null. For example, "7" gives SetTarget(7), while the placeholder's empty
                // value gives SetTarget(null).
                Flow.SetTarget(int.TryParse(e.Value?.ToString(), out var p) ? p : (int?)null);
            }));
            __builder.AddAttribute(41, "aria-label", "Team it may see");
            __builder.OpenElement(42, "option");
            __builder.AddAttribute(43, "value");
            __builder.AddMarkupContent(44, "Choose a team…");
            __builder.CloseElement();
            // The viewing team is left out of the choices, so a team is never offered as a target
            // for itself. Each option uses the team Id as its value and shows the team name
            // followed by its CountLine.
            foreach (var t in Flow.Teams.Where(t => t.Id != Flow.ViewerId))
            {
                __builder.OpenElement(45, "option");
                __builder.AddAttribute(46, "value", t.Id);
                __builder.AddContent(47, t.Name);
                __builder.AddMarkupContent(48, " — ");
                __builder.AddContent(49, t.CountLine);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n        ");
            __builder.OpenElement(51, "button");
            __builder.AddAttribute(52, "type", "button");
            __builder.AddAttribute(53, "class", "wf-opt");
            // These two buttons act as a radio pair bound to IncludeDescendants, and the flags on
            // the first are inverted. If IncludeDescendants is true, the first button gets data-on
            // "0" and aria-checked "false", and the second gets "1" and "true". If it is false,
            // the values swap.
            __builder.AddAttribute(54, "data-on", Flow.IncludeDescendants ? "0" : "1");
            __builder.AddAttribute(55, "role", "radio");
            __builder.AddAttribute(56, "aria-checked", !Flow.IncludeDescendants ? "true" : "false");
            __builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Passing false selects the this-team-only scope, and the second button passes
                // true to include descendants.
                Flow.SetScope(false);
            }));
            __builder.OpenElement(58, "span");
            __builder.AddAttribute(59, "class", "wf-optt");
            __builder.AddContent(60, Flow.ScopeThisTeamLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\r\n            ");
            __builder.OpenElement(62, "span");
            __builder.AddAttribute(63, "class", "wf-optk");
            __builder.AddContent(64, Flow.ScopeThisTeamNote);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(65, "\r\n        ");
            __builder.OpenElement(66, "button");
            __builder.AddAttribute(67, "type", "button");
            __builder.AddAttribute(68, "class", "wf-opt");
            __builder.AddAttribute(69, "data-on", Flow.IncludeDescendants ? "1" : "0");
            __builder.AddAttribute(70, "role", "radio");
            __builder.AddAttribute(71, "aria-checked", Flow.IncludeDescendants ? "true" : "false");
            __builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                Flow.SetScope(true);
            }));
            __builder.OpenElement(73, "span");
            __builder.AddAttribute(74, "class", "wf-optt");
            __builder.AddContent(75, Flow.ScopeDescendantsLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(76, "\r\n            ");
            __builder.OpenElement(77, "span");
            __builder.AddAttribute(78, "class", "wf-optk");
            __builder.AddContent(79, Flow.ScopeDescendantsNote);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(80, "\r\n        ");
            __builder.OpenElement(81, "span");
            __builder.AddAttribute(82, "class", "wf-hint");
            // ScopeHint is rendered under both options whichever one is selected, so any wording
            // that depends on the current scope must come from Flow.
            __builder.AddContent(83, Flow.ScopeHint);
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        if (Flow.Step == 3)
        {
            __builder.OpenElement(84, "div");
            __builder.AddAttribute(85, "class", "wf-sc");
            __builder.OpenElement(86, "div");
            __builder.AddAttribute(87, "class", "wf-f");
            // The label marks the reason as Required, but this component only passes each input to
            // SetReason, turning null into an empty string. It does not itself block an empty
            // reason.
            __builder.AddMarkupContent(88, "<span>Reason <span class=\"wf-req\">Required</span></span>\r\n            ");
            __builder.OpenElement(89, "input");
            __builder.AddAttribute(90, "type", "text");
            __builder.AddAttribute(91, "value", Flow.Reason);
            __builder.AddAttribute(92, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                Flow.SetReason(e.Value?.ToString() ?? string.Empty);
            }));
            __builder.AddAttribute(93, "aria-label", "Reason");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(94, "\r\n        ");
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "wf-nots");
            __builder.AddMarkupContent(97, "<span class=\"wf-tk\">For how long</span>\r\n            ");
            __builder.OpenElement(98, "span");
            __builder.AddAttribute(99, "class", "wf-hint");
            // The duration section is fixed text with no input, so nothing in this step sets an
            // end date.
            __builder.AddContent(100, "This grant stays until someone revokes it. An end date is not stored yet, so it cannot be set here.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        // Step 4 - review.
        __builder.OpenElement(101, "div");
        // This view is reached for any Step other than 1, 2 or 3, so a step of 0 or 5 also shows
        // the review.
        __builder.AddAttribute(102, "class", "wf-sc");
        __builder.OpenElement(103, "div");
        __builder.AddAttribute(104, "class", "wf-dchg");
        foreach (var l in Flow.ReviewLines)
        {
            __builder.OpenElement(105, "div");
            __builder.AddAttribute(106, "class", "wf-dline");
            __builder.OpenElement(107, "span");
            // The line kind picks the style. "+" gives wf-plus, and "−" gives wf-minus; this is
            // the Unicode minus sign, not a hyphen. Any other kind, including a plain hyphen,
            // gives wf-eye2. The kind character itself is also shown as text.
            __builder.AddAttribute(108, "class", l.Kind == "+" ? "wf-plus" : l.Kind == "−" ? "wf-minus" : "wf-eye2");
            __builder.AddContent(109, l.Kind);
            __builder.CloseElement();
            __builder.OpenElement(110, "span");
            __builder.AddContent(111, l.Text);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(112, "\r\n        ");
        __builder.OpenElement(113, "div");
        __builder.AddAttribute(114, "class", "wf-warn");
        __builder.AddMarkupContent(115, "<span class=\"wf-tag\">Check</span>");
        __builder.OpenElement(116, "span");
        // CheckLine is shown under a fixed "Check" tag in the warning box.
        __builder.AddContent(117, Flow.CheckLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(118, "\r\n        ");
        __builder.OpenElement(119, "div");
        __builder.AddAttribute(120, "class", "wf-will");
        __builder.AddMarkupContent(121, "<span class=\"wf-wt\">What this grant does not do</span>");
        // Each DoesNotDo entry becomes one row marked with "›". If the list is empty, only the
        // heading is shown.
        foreach (var note in Flow.DoesNotDo)
        {
            __builder.OpenElement(122, "span");
            __builder.AddAttribute(123, "class", "wf-wl");
            __builder.AddMarkupContent(124, "<span>›</span>");
            __builder.OpenElement(125, "span");
            __builder.AddContent(126, note);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // This closes the outer wf-sc container that the review view opened.
        __builder.CloseElement();
    }
}
