/*
 * Renders the body of the archive-team workflow from the state held in the `ArchiveTeamWorkflow`
 * passed as `Flow`. Each render shows exactly one view, chosen by checks in a fixed order: a
 * loading placeholder, a blocked message, the reassignment picker, the summary with the optional
 * bulk move, or the final confirmation. The component keeps no state of its own. Every select and
 * input sends its value back through a `Flow` setter (`SetBulkTarget`, `SetDestination`,
 * `SetMoveAll`, `SetReason`) or through `ApplyBulk`, and the next render reads the updated values
 * from `Flow`.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// The body of Archive a team.
///
/// Three conditional parts, in order. (1) If members have this team as their
/// primary team, give each of them a new one first. This is shown only when
/// <see cref="ArchiveTeamWorkflow.HasReassign"/> is true. (2) What archiving
/// touches, with the bulk people-move when the team has members. (3) Are you
/// sure, with the reason.
/// </summary>
public class ArchiveTeamBody : ComponentBase
{
    /// <summary>
    /// Required, and every branch of the render reads it at once, so rendering without a workflow
    /// throws rather than showing an empty body.
    /// </summary>
    [Parameter, EditorRequired] public ArchiveTeamWorkflow Flow { get; set; } = null!;

    /// <summary>
    /// The checks run from most to least blocking, and each branch returns after closing its outer
    /// div. So a loading or blocked workflow never shows step controls, whatever `Step` holds.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // While the workflow is still reading the team, only a four-line loading placeholder is
        // shown.
        if (Flow.Loading)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.OpenComponent<DsStateLoading>(2);
            __builder.AddComponentParameter(3, "Lines", 4);
            __builder.AddComponentParameter(4, "Label", "Reading what archiving this team would do");
            __builder.CloseComponent();
__builder.CloseElement();
            return;
        }

        // Read once into a local so the null check and the displayed text use the same value. Any
        // non-null text stops the workflow here, with no controls at all.
        var blocked = Flow.BlockedLine;
        if (blocked is not null)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "wf-sc");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "wf-stop");
            __builder.AddMarkupContent(9, "<span class=\"wf-tagE\">Blocked</span>");
            __builder.OpenElement(10, "span");
            __builder.AddContent(11, blocked);
            __builder.CloseElement();
__builder.CloseElement();
__builder.CloseElement();
            return;
        }

        // The reassignment picker takes over step 1 only when members need a new primary team.
        // Without it, step 1 falls through to the summary branch below, as long as `TotalSteps` is
        // greater than 1.
        if (Flow.HasReassign && Flow.Step == 1)
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "wf-sc");
            __builder.AddAttribute(14, "data-fill", "1");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "wf-stop");
            __builder.AddMarkupContent(17, "<span class=\"wf-tagE\">Blocked</span>");
            __builder.OpenElement(18, "span");
            // `ReassignBlockedLine` is shown as the reason the archive cannot go ahead until each
            // listed person has a destination.
            __builder.AddContent(19, Flow.ReassignBlockedLine);
            __builder.CloseElement();
__builder.CloseElement();
            __builder.AddMarkupContent(20, "\r\n        ");
            // The one-pick path, and the safe one: every parked person → one place.
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "wf-bulk");
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "wf-bl");
            // The label counts the people waiting to be moved. With one entry it reads "Move them
            // to", and with three it reads "Move all 3 to".
            __builder.AddContent(25, Flow.Reassignments.Count == 1 ? "Move them to" : $"Move all {Flow.Reassignments.Count} to");
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\r\n            ");
            __builder.OpenElement(27, "select");
            __builder.AddAttribute(28, "class", "wf-bsel");
            __builder.AddAttribute(29, "aria-label", "One team for everyone");
            // The bulk select has no bound value, so it shows whatever the browser last had
            // selected rather than `BulkTargetId`.
            __builder.AddAttribute(30, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
            {
                // The placeholder option, or any value that does not parse as an int, gives a null
                // target, which clears the bulk choice.
                int? target = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
                Flow.SetBulkTarget(target);
            }
            ));
            __builder.OpenElement(31, "option");
            __builder.AddAttribute(32, "value");
            __builder.AddMarkupContent(33, "Choose one team…");
            __builder.CloseElement();
            // The same `PrimaryTargets` list feeds this select and every per-person select, so the
            // bulk choice and single choices draw on the same teams.
            foreach (var t in Flow.PrimaryTargets)
            {
                __builder.OpenElement(34, "option");
                __builder.AddAttribute(35, "value", t.Id);
                __builder.AddContent(36, t.Name);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n            ");
            __builder.OpenElement(38, "button");
            __builder.AddAttribute(39, "type", "button");
            __builder.AddAttribute(40, "class", "wf-bb");
            // "Apply to all" stays disabled until a bulk target has been chosen, so `ApplyBulk` is
            // only reachable with a team id set.
            __builder.AddAttribute(41, "disabled", !Flow.BulkTargetId.HasValue);
            // `ApplyBulk` is passed as the handler directly. What it changes in the per-person
            // rows is up to the workflow, and the next render shows the result.
            __builder.AddAttribute(42, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Flow.ApplyBulk));
            __builder.AddContent(43, "Apply to all");
            __builder.CloseElement();
__builder.CloseElement();
            __builder.AddMarkupContent(44, "\r\n        ");
            // CARDS variant: the list is its own bordered card.
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "wf-list");
            __builder.AddAttribute(47, "data-cards", "1");
            // One row per person needing a new primary team, in the order `Reassignments` gives
            // them.
            foreach (var r in Flow.Reassignments)
            {
                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "wf-prow");
                __builder.AddAttribute(50, "data-static", "1");
                __builder.OpenElement(51, "span");
                __builder.AddAttribute(52, "class", "wf-av");
                __builder.AddContent(53, r.Abbr);
                __builder.CloseElement();
                __builder.AddMarkupContent(54, "\r\n                    ");
                __builder.OpenElement(55, "span");
                __builder.AddAttribute(56, "class", "wf-pn");
                __builder.OpenElement(57, "span");
                __builder.AddAttribute(58, "class", "wf-pnm");
                __builder.AddContent(59, r.Name);
                __builder.CloseElement();
                __builder.OpenElement(60, "span");
                __builder.AddAttribute(61, "class", "wf-pmeta");
                __builder.AddContent(62, r.Role);
                __builder.CloseElement();
__builder.CloseElement();
                // Leaders get an extra badge. They are reassigned the same way as everyone else.
                if (r.IsLeader)
                    __builder.AddMarkupContent(63, "<span class=\"wf-oc\">Leader</span>");
                __builder.OpenElement(64, "select");
                __builder.AddAttribute(65, "class", "wf-bsel");
                __builder.AddAttribute(66, "aria-label", "New primary team for " + r.Name);
                // The select reflects the destination the workflow holds for this person. An empty
                // string matches the placeholder option when none is set yet.
                __builder.AddAttribute(67, "value", r.Destination?.Id.ToString() ?? "");
                // Each row's handler captures its own `r`, because a C# foreach variable is new on
                // each pass. A change in one row's select only updates that person.
                __builder.AddAttribute(68, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
                {
                    // As with the bulk select, the placeholder or an unparsable value sends null,
                    // which clears that person's destination.
                    int? destination = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
                    Flow.SetDestination(r, destination);
                }
                ));
                __builder.OpenElement(69, "option");
                __builder.AddAttribute(70, "value");
                __builder.AddMarkupContent(71, "Choose a team…");
                __builder.CloseElement();
                foreach (var t in Flow.PrimaryTargets)
                {
                    __builder.OpenElement(72, "option");
                    __builder.AddAttribute(73, "value", t.Id);
                    __builder.AddContent(74, t.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
__builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(75, "\r\n        ");
            __builder.AddMarkupContent(76, "<span class=\"wf-hint\">Coordination teams are not offered — they cannot be a primary team.</span>");
            __builder.CloseElement();
            return;
        }

        // Every step before the last that is not taken by the picker shows the summary. For
        // example, with `HasReassign` true and `TotalSteps` at 3, step 1 is the picker, step 2 is
        // this summary and step 3 is the confirmation.
        if (Flow.Step < Flow.TotalSteps)
        {
            __builder.OpenElement(77, "div");
            __builder.AddAttribute(78, "class", "wf-sc");
            // wf-two: the summary tiles, two per row.
            __builder.OpenElement(79, "div");
            __builder.AddAttribute(80, "class", "wf-two");
            // Each tile shows a key, a value and a note. The note reuses the key's style.
            foreach (var ti in Flow.Tiles)
            {
                __builder.OpenElement(81, "span");
                __builder.AddAttribute(82, "class", "wf-tile");
                __builder.OpenElement(83, "span");
                __builder.AddAttribute(84, "class", "wf-tk");
                __builder.AddContent(85, ti.Key);
__builder.CloseElement();
                __builder.OpenElement(86, "span");
                __builder.AddAttribute(87, "class", "wf-tv");
                __builder.AddContent(88, ti.Value);
__builder.CloseElement();
                __builder.OpenElement(89, "span");
                __builder.AddAttribute(90, "class", "wf-tk");
                __builder.AddContent(91, ti.Note);
__builder.CloseElement();
__builder.CloseElement();
            }
__builder.CloseElement();
            __builder.AddMarkupContent(92, "\r\n        ");
            // This list is fixed text. It does not change with the team or the tiles.
            __builder.AddMarkupContent(93, "<div class=\"wf-will\"><span class=\"wf-wt\">What archiving does</span>\r\n            <span class=\"wf-wl\"><span>›</span><span>The team stops appearing in lists, filters and the hierarchy.</span></span>\r\n            <span class=\"wf-wl\"><span>›</span><span>Members keep their records and their other teams.</span></span>\r\n            <span class=\"wf-wl\"><span>›</span><span>History stays readable, and the team can be restored.</span></span>\r\n            <span class=\"wf-wl\"><span>›</span><span>Nothing is deleted.</span></span></div>");
            // The bulk people-move appears only when the workflow says archiving would move
            // people.
            if (Flow.MovesPeople)
            {
                __builder.OpenElement(94, "div");
                __builder.AddAttribute(95, "class", "wf-bulk");
                __builder.AddMarkupContent(96, "<span class=\"wf-bl\">Before archiving</span>\r\n                ");
                __builder.OpenElement(97, "select");
                __builder.AddAttribute(98, "class", "wf-bsel");
                __builder.AddAttribute(99, "aria-label", "Move all members to");
                // Unlike the bulk select in the picker, this one is bound to the current
                // `MoveAllTarget`, so it redisplays the choice after each render.
                __builder.AddAttribute(100, "value", Flow.MoveAllTarget?.Id.ToString() ?? "");
                __builder.AddAttribute(101, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
                {
                    // The placeholder or an unparsable value clears the move-all target.
                    int? target = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
                    Flow.SetMoveAll(target);
                }
                ));
                __builder.OpenElement(102, "option");
                __builder.AddAttribute(103, "value");
                __builder.AddMarkupContent(104, "Move all members to…");
                __builder.CloseElement();
                // Move-all destinations come from `MoveAllTargets`, which is a separate list from
                // the `PrimaryTargets` used in the reassignment picker.
                foreach (var m in Flow.MoveAllTargets)
                {
                    __builder.OpenElement(105, "option");
                    __builder.AddAttribute(106, "value", m.Id);
                    __builder.AddContent(107, m.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
__builder.CloseElement();
                __builder.AddMarkupContent(108, "\r\n            ");
                __builder.OpenElement(109, "span");
                __builder.AddAttribute(110, "class", "wf-hint");
                // `MoveAllLine` gives the text under the select, so it can follow the current
                // target.
                __builder.AddContent(111, Flow.MoveAllLine);
__builder.CloseElement();
            }
__builder.CloseElement();
            return;
        }

        // Last step: Are you sure.
        __builder.OpenElement(112, "div");
        __builder.AddAttribute(113, "class", "wf-sc");
        __builder.OpenElement(114, "div");
        __builder.AddAttribute(115, "class", "wf-f");
        __builder.AddMarkupContent(116, "<span>Why is this team being archived?</span>\r\n            ");
        __builder.OpenElement(117, "input");
        __builder.AddAttribute(118, "type", "text");
        __builder.AddAttribute(119, "placeholder", "e.g. Merged into Harbour Services Team");
        // The input is bound to `Flow.Reason`, so the text survives re-renders and moving back and
        // forth between steps.
        __builder.AddAttribute(120, "value", Flow.Reason);
        // `oninput` sends the reason on every keystroke, not only on blur. A null event value
        // becomes an empty string.
        __builder.AddAttribute(121, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
        {
            Flow.SetReason(e.Value?.ToString() ?? string.Empty);
            return;
        }
        ));
        __builder.AddAttribute(122, "aria-label", "Reason for archiving");
__builder.CloseElement();
        __builder.AddMarkupContent(123, "\r\n            ");
        __builder.AddMarkupContent(124, "<span class=\"wf-hint\">Recorded verbatim against the team and shown to anyone who restores it later.</span>");
__builder.CloseElement();
        __builder.AddMarkupContent(125, "\r\n        ");
        // wf-dchg: the added/stops/remains lines.
        __builder.OpenElement(126, "div");
        __builder.AddAttribute(127, "class", "wf-dchg");
        // Each confirm line is styled by its `Kind`. "+" maps to plus, the minus sign "−" maps to
        // minus, and any other kind, including a plain hyphen, gets the equals style.
        foreach (var l in Flow.ConfirmLines)
        {
            __builder.OpenElement(128, "div");
            __builder.AddAttribute(129, "class", "wf-dline");
            __builder.OpenElement(130, "span");
            __builder.AddAttribute(131, "class", l.Kind == "+" ? "wf-plus" : l.Kind == "−" ? "wf-minus" : "wf-eq");
            __builder.AddContent(132, l.Kind);
__builder.CloseElement();
            __builder.OpenElement(133, "span");
            __builder.AddContent(134, l.Text);
__builder.CloseElement();
__builder.CloseElement();
        }
__builder.CloseElement();
        __builder.AddMarkupContent(135, "\r\n        ");
        __builder.OpenElement(136, "div");
        __builder.AddAttribute(137, "class", "wf-stop");
        __builder.AddMarkupContent(138, "<span class=\"wf-tagE\">Last step</span>");
        __builder.OpenElement(139, "span");
        // The closing warning text comes from the workflow, so it can name the team or the people
        // it affects.
        __builder.AddContent(140, Flow.LastStepLine);
__builder.CloseElement();
__builder.CloseElement();
__builder.CloseElement();
    }
}
