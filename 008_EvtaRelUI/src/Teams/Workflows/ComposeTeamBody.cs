/*
 * Draws the body of one step of a team-composing workflow, choosing among six layouts by asking
 * the Flow parameter which step is current: team picking, clone options, split movers, merge
 * sources, details, and a closing summary that takes any other step. All state lives in Flow. This
 * component reads Flow's properties while rendering and forwards every click, keystroke and
 * selection to a Flow method. Each handler is made with EventCallback.Factory.Create(this, ...),
 * so Blazor re-renders this component after the Flow method returns, and the next BuildRenderTree
 * call shows the new state. Text taken from data goes through AddContent, which HTML-encodes it,
 * while AddMarkupContent carries only fixed markup.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>Renders the body of the current step of a <see cref="ComposeTeamWorkflow"/>.</summary>
public class ComposeTeamBody : ComponentBase
{
    /// <summary>
    /// The workflow whose current step and state are drawn. BuildRenderTree reads it with no null
    /// check on every render, so it must be set before the first render or that render throws a
    /// NullReferenceException.
    /// </summary>
    [Parameter, EditorRequired] public ComposeTeamWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// Choices for the team type segment in the details step, built once and shared by every
    /// instance. The strings "reporting" and "coordination" here must stay in step with the Value
    /// and ValueChanged mapping where the segment is drawn.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> TeamTypes =
    [
        new("reporting", "Reporting"),
        new("coordination", "Coordination")
    ];

    /// <summary>
    /// Builds the whole tree in one if/else chain, so each render emits one step's markup. The
    /// first flag that is true wins: if Flow reports two step flags at once, the earlier branch is
    /// drawn. Sequence numbers are fixed literals that rise in source order and are reused on every
    /// loop pass. Blazor diffs on them, so any new frame needs its own unused literal, not a
    /// computed number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Pick step: a searchable list of teams, one row per entry in Flow.Teams. Rows are picked
        // one at a time or several together, depending on IsMultiPick.
        if (Flow.IsPick)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");
            __builder.AddAttribute(2, "data-fill", "1");

            __builder.OpenElement(3, "label");
            __builder.AddAttribute(4, "class", "wf-srch");
            __builder.AddMarkupContent(5, "<span>⌕</span>\n");
            __builder.OpenElement(6, "input");
            __builder.AddAttribute(7, "type", "search");
            __builder.AddAttribute(8, "placeholder", "Search teams by name or leader");
            // One-way binding. The input's value is rewritten from Flow.TeamSearch on each render,
            // and typed text reaches Flow only through the oninput handler below.
            __builder.AddAttribute(9, "value", Flow.TeamSearch);
            // Fires on every keystroke. A null event value becomes an empty string, so
            // SetTeamSearch never receives null, and the list below draws whatever Flow.Teams then
            // holds.
            __builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetTeamSearch(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(11, "aria-label", "Search teams");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\n");

            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "wf-list");
            __builder.AddAttribute(15, "data-cards", "1");
            // An empty Teams list still renders the list container, holding this fixed hint, so
            // the layout keeps its place. The foreach below then runs zero times.
            if (Flow.Teams.Count == 0)
            {
                __builder.AddMarkupContent(16, "<span class=\"wf-hint\" style=\"padding:4px 6px\">No team matches. Keep typing, or clear the search.</span>");
            }
            foreach (TeamOption t in Flow.Teams)
            {
                // The click lambda below captures this local, so each row's button passes its own
                // team to Flow.Pick.
                TeamOption team = t;
                // The row's on state comes from Flow.IsPicked by id, not from a flag on the
                // TeamOption, and it drives both data-on and aria-checked.
                bool on = Flow.IsPicked(team.Id);
                // type="button" keeps the row from acting as a submit button if this markup ends
                // up inside a form.
                __builder.OpenElement(17, "button");
                __builder.AddAttribute(18, "type", "button");
                __builder.AddAttribute(19, "class", "wf-prow");
                __builder.AddAttribute(20, "data-on", on ? "1" : "0");
                // Multi-pick rows are announced as checkboxes and single-pick rows as radios.
                // aria-checked mirrors the same on value as data-on.
                __builder.AddAttribute(21, "role", Flow.IsMultiPick ? "checkbox" : "radio");
                __builder.AddAttribute(22, "aria-checked", on ? "true" : "false");
                __builder.AddAttribute(23, "onclick", EventCallback.Factory.Create(this, () => Flow.Pick(team)));
                // Multi-pick rows show an empty check span, styled from the row's data-on.
                // Single-pick rows show the team's abbreviation in its place.
                if (Flow.IsMultiPick)
                {
                    __builder.AddMarkupContent(24, "<span class=\"wf-chk\" style=\"margin:0\"></span>");
                }
                else
                {
                    __builder.OpenElement(25, "span");
                    __builder.AddAttribute(26, "class", "wf-av");
                    __builder.AddContent(27, team.Abbr);
                    __builder.CloseElement();
                }
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "wf-pn");
                __builder.OpenElement(30, "span");
                __builder.AddAttribute(31, "class", "wf-pnm");
                __builder.AddContent(32, team.Name);
                __builder.CloseElement();
                __builder.OpenElement(33, "span");
                __builder.AddAttribute(34, "class", "wf-pmeta");
                __builder.AddContent(35, team.Meta);
                __builder.CloseElement();
                __builder.CloseElement();
                // The children chip appears only for a positive count. For example, a ChildCount
                // of 3 renders "3 inside", while 0 shows nothing.
                if (team.ChildCount > 0)
                {
                    __builder.OpenElement(36, "span");
                    __builder.AddAttribute(37, "class", "wf-chip");
                    __builder.AddContent(38, team.ChildCount);
                    __builder.AddContent(39, " inside");
                    __builder.CloseElement();
                }
                // A coordination team gets a fixed chip. It is independent of the children chip,
                // so a row can show both.
                if (team.IsCoordination)
                {
                    __builder.AddMarkupContent(40, "<span class=\"wf-chip\">Coordination</span>");
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The counter shows only in multi-pick mode, and its wording switches at two. A
            // PickedCount of 0 or 1 reads "picked — a merge needs at least two", and 2 or more
            // reads "picked to merge". The text only informs: nothing in this component stops
            // moving on with fewer.
            if (Flow.IsMultiPick)
            {
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "wf-count");
                __builder.OpenElement(43, "span");
                __builder.AddAttribute(44, "class", "wf-cn");
                __builder.AddContent(45, Flow.PickedCount);
                __builder.CloseElement();
                __builder.AddMarkupContent(46, "\n");
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "wf-tk");
                __builder.AddContent(49, Flow.PickedCount < 2 ? "picked — a merge needs at least two" : "picked to merge");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else if (Flow.IsCloneOptions)
        {
            // Clone options step: a scope line, a toggle for copying child teams, a radio group
            // for which members are copied, then a warning and a make-primary toggle, each drawn
            // only when Flow asks for it.
            __builder.OpenElement(50, "div");
            __builder.AddAttribute(51, "class", "wf-sc");
            __builder.AddAttribute(52, "data-fill", "1");
            __builder.OpenElement(53, "span");
            __builder.AddAttribute(54, "class", "wf-hint");
            // CloneScopeLine and CloneChildrenLine come from Flow. The sentence explaining how
            // children are recreated is fixed markup.
            __builder.AddContent(55, Flow.CloneScopeLine);
            __builder.CloseElement();
            __builder.AddMarkupContent(56, "\n");

            __builder.OpenElement(57, "button");
            __builder.AddAttribute(58, "type", "button");
            __builder.AddAttribute(59, "class", "wf-tog");
            __builder.AddAttribute(60, "data-on", Flow.CloneChildren ? "1" : "0");
            // With a bool value, Blazor emits disabled only when the value is true, so the toggle
            // is disabled exactly when CanCloneChildren is false. data-on and aria-pressed still
            // follow CloneChildren either way.
            __builder.AddAttribute(61, "disabled", !Flow.CanCloneChildren);
            __builder.AddAttribute(62, "aria-pressed", Flow.CloneChildren ? "true" : "false");
            // Passes the method group directly. Blazor calls ToggleCloneChildren and then
            // re-renders, which redraws data-on and aria-pressed from the new CloneChildren value.
            __builder.AddAttribute(63, "onclick", EventCallback.Factory.Create(this, Flow.ToggleCloneChildren));
            __builder.AddMarkupContent(64, "<span class=\"wf-chk\"></span>\n");
            __builder.OpenElement(65, "span");
            __builder.AddAttribute(66, "class", "wf-pn");
            __builder.OpenElement(67, "span");
            __builder.AddAttribute(68, "class", "wf-ot");
            __builder.AddContent(69, Flow.CloneChildrenLine);
            __builder.CloseElement();
            __builder.AddMarkupContent(70, "\n");
            __builder.AddMarkupContent(71, "<span class=\"wf-od\">Each one is recreated under the copy with its own name and leader. Their members follow the choice below.</span>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\n");

            // Three buttons act as one radio group over Flow.CopyMembers. Each compares
            // CopyMembers with its own CloneMembers value to set data-on and aria-checked, so at
            // most one shows as on. A click only calls SetCopyMembers with that button's value.
            __builder.OpenElement(73, "div");
            __builder.AddAttribute(74, "class", "wf-f");
            __builder.AddMarkupContent(75, "<span>Members</span>\n");
            __builder.OpenElement(76, "div");
            __builder.AddAttribute(77, "class", "wf-list");
            __builder.AddAttribute(78, "data-cards", "1");
            __builder.AddAttribute(79, "role", "radiogroup");
            __builder.AddAttribute(80, "aria-label", "Which members are copied");

            __builder.OpenElement(81, "button");
            __builder.AddAttribute(82, "type", "button");
            __builder.AddAttribute(83, "class", "wf-opt");
            __builder.AddAttribute(84, "role", "radio");
            __builder.AddAttribute(85, "data-on", Flow.CopyMembers == CloneMembers.None ? "1" : "0");
            __builder.AddAttribute(86, "aria-checked", Flow.CopyMembers == CloneMembers.None ? "true" : "false");
            __builder.AddAttribute(87, "onclick", EventCallback.Factory.Create(this, () => Flow.SetCopyMembers(CloneMembers.None)));
            __builder.AddMarkupContent(88, "<span class=\"wf-optt\">Copy nobody</span>\n");
            __builder.AddMarkupContent(89, "<span class=\"wf-optk\">The shape only. Add people from the new team's own panel.</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\n");

            __builder.OpenElement(91, "button");
            __builder.AddAttribute(92, "type", "button");
            __builder.AddAttribute(93, "class", "wf-opt");
            __builder.AddAttribute(94, "role", "radio");
            __builder.AddAttribute(95, "data-on", Flow.CopyMembers == CloneMembers.Everyone ? "1" : "0");
            __builder.AddAttribute(96, "aria-checked", Flow.CopyMembers == CloneMembers.Everyone ? "true" : "false");
            __builder.AddAttribute(97, "onclick", EventCallback.Factory.Create(this, () => Flow.SetCopyMembers(CloneMembers.Everyone)));
            __builder.OpenElement(98, "span");
            __builder.AddAttribute(99, "class", "wf-optt");
            // The headings of the Everyone and StaffOnly options come from Flow. Every explanation
            // line under the three options is fixed markup.
            __builder.AddContent(100, Flow.CopyEveryoneLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(101, "\n");
            __builder.AddMarkupContent(102, "<span class=\"wf-optk\">Staff and clients alike. Terminated people are never copied.</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(103, "\n");

            __builder.OpenElement(104, "button");
            __builder.AddAttribute(105, "type", "button");
            __builder.AddAttribute(106, "class", "wf-opt");
            __builder.AddAttribute(107, "role", "radio");
            __builder.AddAttribute(108, "data-on", Flow.CopyMembers == CloneMembers.StaffOnly ? "1" : "0");
            __builder.AddAttribute(109, "aria-checked", Flow.CopyMembers == CloneMembers.StaffOnly ? "true" : "false");
            __builder.AddAttribute(110, "onclick", EventCallback.Factory.Create(this, () => Flow.SetCopyMembers(CloneMembers.StaffOnly)));
            __builder.OpenElement(111, "span");
            __builder.AddAttribute(112, "class", "wf-optt");
            __builder.AddContent(113, Flow.CopyStaffLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(114, "\n");
            __builder.AddMarkupContent(115, "<span class=\"wf-optk\">The clients stay where they are. A client's service follows the person, not the team.</span>");
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.CloseElement();

            // The warning block appears only when ShowCopyWarning is true. Its text comes from
            // CopyWarningLine and is HTML-encoded by AddContent.
            if (Flow.ShowCopyWarning)
            {
                __builder.OpenElement(116, "div");
                __builder.AddAttribute(117, "class", "wf-warn");
                __builder.AddMarkupContent(118, "<span class=\"wf-tag\">Check</span>");
                __builder.OpenElement(119, "span");
                __builder.AddContent(120, Flow.CopyWarningLine);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The make-primary toggle is drawn only when ShowMakePrimary is true. Its whole label
            // is fixed markup, and only data-on and aria-pressed depend on MakePrimary.
            if (Flow.ShowMakePrimary)
            {
                __builder.OpenElement(121, "button");
                __builder.AddAttribute(122, "type", "button");
                __builder.AddAttribute(123, "class", "wf-tog");
                __builder.AddAttribute(124, "data-on", Flow.MakePrimary ? "1" : "0");
                __builder.AddAttribute(125, "aria-pressed", Flow.MakePrimary ? "true" : "false");
                __builder.AddAttribute(126, "onclick", EventCallback.Factory.Create(this, Flow.ToggleMakePrimary));
                __builder.AddMarkupContent(127, "<span class=\"wf-chk\"></span>\n");
                __builder.AddMarkupContent(128, "<span class=\"wf-pn\"><span class=\"wf-ot\">Make the copy their primary team</span>\n<span class=\"wf-od\">Their old team stays as it is — they simply report into the copy instead.</span></span>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else if (Flow.IsSplitMovers)
        {
            // Split movers step: bulk move buttons, a member search, a checkbox list of members to
            // move, a running count, and a choice of whether movers leave the source team.
            __builder.OpenElement(129, "div");
            __builder.AddAttribute(130, "class", "wf-sc");
            __builder.AddAttribute(131, "data-fill", "1");

            __builder.OpenElement(132, "div");
            __builder.AddAttribute(133, "class", "wf-bulk");
            __builder.AddMarkupContent(134, "<span class=\"wf-bl\">Move</span>\n");
            __builder.OpenElement(135, "button");
            __builder.AddAttribute(136, "type", "button");
            __builder.AddAttribute(137, "class", "wf-bb");
            // Each bulk button passes a fixed string key, "all", "staff", "clients" or "none", to
            // MoveBulk, so these keys must stay the ones MoveBulk handles. The first three labels
            // come from Flow, while "Nobody" is fixed text.
            __builder.AddAttribute(138, "onclick", EventCallback.Factory.Create(this, () => Flow.MoveBulk("all")));
            __builder.AddContent(139, Flow.MoveAllLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(140, "\n");
            __builder.OpenElement(141, "button");
            __builder.AddAttribute(142, "type", "button");
            __builder.AddAttribute(143, "class", "wf-bb");
            __builder.AddAttribute(144, "onclick", EventCallback.Factory.Create(this, () => Flow.MoveBulk("staff")));
            __builder.AddContent(145, Flow.MoveStaffLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(146, "\n");
            __builder.OpenElement(147, "button");
            __builder.AddAttribute(148, "type", "button");
            __builder.AddAttribute(149, "class", "wf-bb");
            __builder.AddAttribute(150, "onclick", EventCallback.Factory.Create(this, () => Flow.MoveBulk("clients")));
            __builder.AddContent(151, Flow.MoveClientsLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(152, "\n");
            __builder.OpenElement(153, "button");
            __builder.AddAttribute(154, "type", "button");
            __builder.AddAttribute(155, "class", "wf-bb");
            __builder.AddAttribute(156, "onclick", EventCallback.Factory.Create(this, () => Flow.MoveBulk("none")));
            __builder.AddContent(157, "Nobody");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(158, "\n");

            __builder.OpenElement(159, "label");
            __builder.AddAttribute(160, "class", "wf-srch");
            __builder.AddMarkupContent(161, "<span>⌕</span>\n");
            __builder.OpenElement(162, "input");
            __builder.AddAttribute(163, "type", "search");
            __builder.AddAttribute(164, "placeholder", "Search by name or role");
            // One-way bound like the team search. The value comes from MemberSearch, and each
            // keystroke goes through SetMemberSearch with a null value turned into an empty
            // string.
            __builder.AddAttribute(165, "value", Flow.MemberSearch);
            __builder.AddAttribute(166, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetMemberSearch(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(167, "aria-label", "Search this team's members");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(168, "\n");

            __builder.OpenElement(169, "div");
            __builder.AddAttribute(170, "class", "wf-list");
            __builder.AddAttribute(171, "data-cards", "1");
            // Two empty cases are told apart. When MemberTotal is 0 the team itself has nobody.
            // Otherwise the search has filtered every member out: for example, MemberTotal 12 with
            // an empty Members list shows the "Nobody matches" text.
            if (Flow.Members.Count == 0)
            {
                __builder.OpenElement(172, "span");
                __builder.AddAttribute(173, "class", "wf-hint");
                __builder.AddAttribute(174, "style", "padding:4px 6px");
                __builder.AddContent(175, Flow.MemberTotal == 0 ? "This team has nobody in it, so there is nothing to split out." : "Nobody matches. Keep typing, or clear the search.");
                __builder.CloseElement();
            }
            foreach (ComposeMember m in Flow.Members)
            {
                // Captured by the click lambda, so each row toggles its own member. Unlike the
                // pick step, the checked state comes from IsPicked on the member item itself.
                ComposeMember member = m;
                __builder.OpenElement(176, "button");
                __builder.AddAttribute(177, "type", "button");
                __builder.AddAttribute(178, "class", "wf-prow");
                __builder.AddAttribute(179, "data-on", member.IsPicked ? "1" : "0");
                __builder.AddAttribute(180, "role", "checkbox");
                __builder.AddAttribute(181, "aria-checked", member.IsPicked ? "true" : "false");
                // ToggleMover receives the member object. The re-render that follows reads
                // IsPicked again to redraw data-on and aria-checked.
                __builder.AddAttribute(182, "onclick", EventCallback.Factory.Create(this, () => Flow.ToggleMover(member)));
                __builder.AddMarkupContent(183, "<span class=\"wf-chk\" style=\"margin:0\"></span>\n");
                __builder.OpenElement(184, "span");
                __builder.AddAttribute(185, "class", "wf-pn");
                __builder.OpenElement(186, "span");
                __builder.AddAttribute(187, "class", "wf-pnm");
                __builder.AddContent(188, member.Name);
                __builder.CloseElement();
                __builder.OpenElement(189, "span");
                __builder.AddAttribute(190, "class", "wf-pmeta");
                __builder.AddContent(191, member.Role);
                __builder.CloseElement();
                __builder.CloseElement();
                // The primary-team and terminated chips are independent, so a member can show
                // both, one or neither.
                if (member.PrimaryHere)
                {
                    __builder.AddMarkupContent(192, "<span class=\"wf-chip\">Primary team</span>");
                }
                if (member.IsTerminated)
                {
                    __builder.AddMarkupContent(193, "<span class=\"wf-chip\">Terminated</span>");
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(194, "\n");

            __builder.OpenElement(195, "div");
            __builder.AddAttribute(196, "class", "wf-count");
            __builder.OpenElement(197, "span");
            __builder.AddAttribute(198, "class", "wf-cn");
            // MovingCount and MoversLine both come from Flow, and no counting happens here.
            __builder.AddContent(199, Flow.MovingCount);
            __builder.CloseElement();
            __builder.OpenElement(200, "span");
            __builder.AddAttribute(201, "class", "wf-tk");
            __builder.AddContent(202, Flow.MoversLine);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(203, "\n");

            __builder.OpenElement(204, "div");
            __builder.AddAttribute(205, "class", "wf-f");
            __builder.AddMarkupContent(206, "<span>And in the source team</span>\n");
            __builder.OpenElement(207, "div");
            __builder.AddAttribute(208, "class", "wf-list");
            __builder.AddAttribute(209, "data-cards", "1");
            __builder.AddAttribute(210, "role", "radiogroup");
            __builder.AddAttribute(211, "aria-label", "What happens in the source team");

            // Two buttons form a radio group over the single bool MoveOutOfSource. The first is on
            // when it is true and calls SetMoveOut(true). The second is on when it is false and
            // calls SetMoveOut(false). So exactly one shows as on.
            __builder.OpenElement(212, "button");
            __builder.AddAttribute(213, "type", "button");
            __builder.AddAttribute(214, "class", "wf-opt");
            __builder.AddAttribute(215, "role", "radio");
            __builder.AddAttribute(216, "data-on", Flow.MoveOutOfSource ? "1" : "0");
            __builder.AddAttribute(217, "aria-checked", Flow.MoveOutOfSource ? "true" : "false");
            __builder.AddAttribute(218, "onclick", EventCallback.Factory.Create(this, () => Flow.SetMoveOut(true)));
            __builder.AddMarkupContent(219, "<span class=\"wf-optt\">They move out</span>\n");
            __builder.OpenElement(220, "span");
            __builder.AddAttribute(221, "class", "wf-optk");
            __builder.AddContent(222, Flow.MoveOutLine);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(223, "\n");

            __builder.OpenElement(224, "button");
            __builder.AddAttribute(225, "type", "button");
            __builder.AddAttribute(226, "class", "wf-opt");
            __builder.AddAttribute(227, "role", "radio");
            // data-on is inverted here, "0" when MoveOutOfSource is true, to agree with the
            // negated aria-checked on the next line.
            __builder.AddAttribute(228, "data-on", Flow.MoveOutOfSource ? "0" : "1");
            __builder.AddAttribute(229, "aria-checked", !Flow.MoveOutOfSource ? "true" : "false");
            __builder.AddAttribute(230, "onclick", EventCallback.Factory.Create(this, () => Flow.SetMoveOut(false)));
            __builder.AddMarkupContent(231, "<span class=\"wf-optt\">They belong to both</span>\n");
            __builder.OpenElement(232, "span");
            __builder.AddAttribute(233, "class", "wf-optk");
            __builder.AddContent(234, Flow.KeepBothLine);
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (Flow.IsMergeSources)
        {
            // Merge sources step: bulk buttons that set one outcome for every source, then one
            // card per source with a button that cycles that source's outcome, and a fixed hint at
            // the end.
            __builder.OpenElement(235, "div");
            __builder.AddAttribute(236, "class", "wf-sc");
            __builder.AddAttribute(237, "data-fill", "1");

            __builder.OpenElement(238, "div");
            __builder.AddAttribute(239, "class", "wf-bulk");
            __builder.AddMarkupContent(240, "<span class=\"wf-bl\">All of them</span>\n");
            __builder.OpenElement(241, "button");
            __builder.AddAttribute(242, "type", "button");
            __builder.AddAttribute(243, "class", "wf-bb");
            // Each bulk button sets the same SourceOutcome on all sources through SetAllOutcomes.
            // The per-card buttons below change one source at a time.
            __builder.AddAttribute(244, "onclick", EventCallback.Factory.Create(this, () => Flow.SetAllOutcomes(SourceOutcome.Archive)));
            __builder.AddContent(245, "Archive");
            __builder.CloseElement();
            __builder.AddMarkupContent(246, "\n");
            __builder.OpenElement(247, "button");
            __builder.AddAttribute(248, "type", "button");
            __builder.AddAttribute(249, "class", "wf-bb");
            __builder.AddAttribute(250, "onclick", EventCallback.Factory.Create(this, () => Flow.SetAllOutcomes(SourceOutcome.KeepAsEmpty)));
            __builder.AddContent(251, "Keep, empty");
            __builder.CloseElement();
            __builder.AddMarkupContent(252, "\n");
            __builder.OpenElement(253, "button");
            __builder.AddAttribute(254, "type", "button");
            __builder.AddAttribute(255, "class", "wf-bb");
            __builder.AddAttribute(256, "onclick", EventCallback.Factory.Create(this, () => Flow.SetAllOutcomes(SourceOutcome.KeepAsIs)));
            __builder.AddContent(257, "Keep as they are");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(258, "\n");

            __builder.OpenElement(259, "div");
            __builder.AddAttribute(260, "class", "wf-list");
            __builder.AddAttribute(261, "data-cards", "1");
            foreach (ComposeSource s in Flow.Sources)
            {
                // Copied into a local that the CycleOutcome lambda captures, so each card's button
                // acts on its own source.
                ComposeSource source = s;
                __builder.OpenElement(262, "div");
                __builder.AddAttribute(263, "class", "wf-pcell");
                __builder.OpenElement(264, "div");
                __builder.AddAttribute(265, "class", "wf-prow");
                __builder.AddAttribute(266, "data-static", "1");
                __builder.OpenElement(267, "span");
                __builder.AddAttribute(268, "class", "wf-pn");
                __builder.OpenElement(269, "span");
                __builder.AddAttribute(270, "class", "wf-pnm");
                __builder.AddContent(271, source.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(272, "\n");
                __builder.OpenElement(273, "span");
                __builder.AddAttribute(274, "class", "wf-pmeta");
                // Singular only for exactly one: 1 gives "1 member", 0 gives "0 members", and 7
                // gives "7 members".
                __builder.AddContent(275, source.MemberCount == 1 ? "1 member" : $"{source.MemberCount} members");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(276, "\n");
                __builder.OpenElement(277, "button");
                __builder.AddAttribute(278, "type", "button");
                __builder.AddAttribute(279, "class", "wf-mini");
                // CycleOutcome receives the source object itself. The re-render afterwards reads
                // OutcomeWord and OutcomeNote again to redraw the button and the note.
                __builder.AddAttribute(280, "onclick", EventCallback.Factory.Create(this, () => Flow.CycleOutcome(source)));
                // The accessible name joins the source name and its current outcome word, since
                // the visible text is only the word. For example, a source named North whose
                // OutcomeWord is Keep reads "North: Keep. Change it".
                __builder.AddAttribute(281, "aria-label", source.Name + ": " + source.OutcomeWord + ". Change it");
                __builder.AddContent(282, source.OutcomeWord);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(283, "\n");
                __builder.OpenElement(284, "div");
                __builder.AddAttribute(285, "class", "wf-pask");
                __builder.OpenElement(286, "span");
                __builder.AddAttribute(287, "class", "wf-pq");
                __builder.AddContent(288, source.OutcomeNote);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(289, "\n");
            __builder.AddMarkupContent(290, "<span class=\"wf-hint\">Nothing here is written until the last step, and a source is only touched after everyone has landed in the merged team.</span>");
            __builder.CloseElement();
        }
        else if (Flow.IsDetails)
        {
            // Details step: name, description, team type, parent team, and a searchable leader
            // list.
            __builder.OpenElement(291, "div");
            __builder.AddAttribute(292, "class", "wf-sc");
            __builder.AddAttribute(293, "data-fill", "1");

            __builder.OpenElement(294, "div");
            __builder.AddAttribute(295, "class", "wf-f");
            __builder.AddMarkupContent(296, "<span>Team name <span class=\"wf-req\">Required</span></span>\n");
            __builder.OpenElement(297, "input");
            __builder.AddAttribute(298, "type", "text");
            __builder.AddAttribute(299, "placeholder", "e.g. Coastal Night Support");
            // One-way bound. Flow.Name fills the input each render, and SetName receives each
            // keystroke with null turned into an empty string. The Required tag is only a label:
            // nothing in this component checks for an empty name.
            __builder.AddAttribute(300, "value", Flow.Name);
            __builder.AddAttribute(301, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetName(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(302, "aria-label", "Team name");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(303, "\n");

            __builder.OpenElement(304, "div");
            __builder.AddAttribute(305, "class", "wf-f");
            __builder.AddMarkupContent(306, "<span>Description</span>\n");
            __builder.OpenElement(307, "input");
            __builder.AddAttribute(308, "type", "text");
            __builder.AddAttribute(309, "placeholder", "What this team is for");
            // Bound the same way as the name, through SetDescription.
            __builder.AddAttribute(310, "value", Flow.Description);
            __builder.AddAttribute(311, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetDescription(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(312, "aria-label", "Description");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(313, "\n");

            __builder.OpenElement(314, "div");
            __builder.AddAttribute(315, "class", "wf-f");
            __builder.AddMarkupContent(316, "<span>Team type</span>\n");
            // The segment gets the static TeamTypes list. Its selected value is derived from
            // Flow.IsCoordination and is not stored in this component.
            __builder.OpenComponent<DsSegment>(317);
            __builder.AddComponentParameter(318, "Fill", true);
            __builder.AddComponentParameter(319, "Options", TeamTypes);
            __builder.AddComponentParameter(320, "Value", Flow.IsCoordination ? "coordination" : "reporting");
            // Any value other than "coordination", including an unexpected string, maps to
            // TeamType.Reporting, so SetType always gets one of the two types.
            __builder.AddComponentParameter(321, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => Flow.SetType(v == "coordination" ? TeamType.Coordination : TeamType.Reporting)));
            __builder.AddComponentParameter(322, "AriaLabel", "Team type");
            __builder.CloseComponent();
            __builder.AddMarkupContent(323, "\n");
            __builder.OpenElement(324, "span");
            __builder.AddAttribute(325, "class", "wf-hint");
            // TypeConsequence is read on every render, so its text changes as soon as SetType runs
            // and the component redraws.
            __builder.AddContent(326, Flow.TypeConsequence);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(327, "\n");

            __builder.OpenElement(328, "div");
            __builder.AddAttribute(329, "class", "wf-f");
            __builder.AddMarkupContent(330, "<span>Sits under</span>\n");
            __builder.OpenElement(331, "select");
            // A null ParentId is written as an empty string, so the select always receives a
            // string value.
            __builder.AddAttribute(332, "value", Flow.ParentId?.ToString() ?? "");
            // Any value int.TryParse rejects, including null or an empty string, becomes a null
            // parent. For example, "42" gives 42 and "" gives null.
            __builder.AddAttribute(333, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetParent(int.TryParse(e.Value?.ToString(), out var p) ? p : null)));
            __builder.AddAttribute(334, "aria-label", "Sits under");
            __builder.OpenElement(335, "option");
            // Added with no value, so this option carries no team id, unlike the options built in
            // the loop below.
            __builder.AddAttribute(336, "value");
            __builder.AddContent(337, "Top level");
            __builder.CloseElement();
            // One option per entry in Flow.Parents, with the team id as its value. SetParent
            // parses that id back into an int.
            foreach (TeamOption p in Flow.Parents)
            {
                __builder.OpenElement(338, "option");
                __builder.AddAttribute(339, "value", p.Id);
                __builder.AddContent(340, p.Name);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(341, "\n");

            __builder.OpenElement(342, "div");
            __builder.AddAttribute(343, "class", "wf-f");
            __builder.AddMarkupContent(344, "<span>Team leader <span class=\"wf-req\">Required</span></span>\n");
            __builder.OpenElement(345, "label");
            __builder.AddAttribute(346, "class", "wf-srch");
            __builder.AddMarkupContent(347, "<span>⌕</span>\n");
            __builder.OpenElement(348, "input");
            __builder.AddAttribute(349, "type", "search");
            __builder.AddAttribute(350, "placeholder", "Search staff by name or role");
            __builder.AddAttribute(351, "value", Flow.LeaderSearch);
            // Keystrokes go to SetLeaderSearch with null turned into an empty string. The leader
            // list below draws whatever Flow.Leaders holds afterwards.
            __builder.AddAttribute(352, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetLeaderSearch(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(353, "aria-label", "Search staff");
            __builder.CloseElement();
            __builder.CloseElement();
            // Read once into a local, so the LeaderHint getter runs once per render and the empty
            // check and the output use the same value. A null or empty hint draws nothing.
            var leaderHint = Flow.LeaderHint;
            if (!string.IsNullOrEmpty(leaderHint))
            {
                __builder.OpenElement(354, "span");
                __builder.AddAttribute(355, "class", "wf-hint");
                __builder.AddContent(356, leaderHint);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(357, "\n");

            __builder.OpenElement(358, "div");
            __builder.AddAttribute(359, "class", "wf-list");
            // While LeadersLoading is true, a three-line loading placeholder is drawn and the
            // empty hint is skipped. The foreach below sits outside this if/else, so it draws
            // whatever Leaders holds in every case.
            if (Flow.LeadersLoading)
            {
                __builder.OpenComponent<DsStateLoading>(360);
                __builder.AddComponentParameter(361, "Lines", 3);
                __builder.AddComponentParameter(362, "Label", "Loading staff");
                __builder.CloseComponent();
            }
            else if (Flow.Leaders.Count == 0)
            {
                __builder.AddMarkupContent(363, "<span class=\"wf-hint\" style=\"padding:4px 6px\">Nobody matches. Keep typing, or clear the search.</span>");
            }
            foreach (LeaderOption l in Flow.Leaders)
            {
                // Captured by the PickLeader lambda, so each row picks its own leader.
                LeaderOption leader = l;
                // A row is on when its UserId equals the chosen leader's. With no leader chosen,
                // the left side is null.
                bool on = Flow.Leader?.UserId == leader.UserId;
                __builder.OpenElement(364, "button");
                __builder.AddAttribute(365, "type", "button");
                __builder.AddAttribute(366, "class", "wf-prow");
                __builder.AddAttribute(367, "data-on", on ? "1" : "0");
                // Leader rows use aria-pressed as toggle buttons, not the role and aria-checked
                // pair used on team and member rows.
                __builder.AddAttribute(368, "aria-pressed", on ? "true" : "false");
                __builder.AddAttribute(369, "onclick", EventCallback.Factory.Create(this, () => Flow.PickLeader(leader)));
                __builder.OpenElement(370, "span");
                __builder.AddAttribute(371, "class", "wf-av");
                __builder.AddContent(372, leader.Abbr);
                __builder.CloseElement();
                __builder.AddMarkupContent(373, "\n");
                __builder.OpenElement(374, "span");
                __builder.AddAttribute(375, "class", "wf-pn");
                __builder.OpenElement(376, "span");
                __builder.AddAttribute(377, "class", "wf-pnm");
                __builder.AddContent(378, leader.Name);
                __builder.CloseElement();
                __builder.OpenElement(379, "span");
                __builder.AddAttribute(380, "class", "wf-pmeta");
                __builder.AddContent(381, leader.Role);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Summary step, reached when no earlier step flag is true. It draws key/value lines
            // from Flow.Summary, a titled list of what will happen, and up to two notices.
            __builder.OpenElement(382, "div");
            __builder.AddAttribute(383, "class", "wf-sc");

            __builder.OpenElement(384, "div");
            __builder.AddAttribute(385, "class", "wf-sum");
            // Each SummaryLine gives a key and a value drawn side by side. An empty Summary leaves
            // the container empty.
            foreach (SummaryLine line in Flow.Summary)
            {
                __builder.OpenElement(386, "div");
                __builder.AddAttribute(387, "class", "wf-sr");
                __builder.OpenElement(388, "span");
                __builder.AddAttribute(389, "class", "wf-sk");
                __builder.AddContent(390, line.Key);
                __builder.CloseElement();
                __builder.OpenElement(391, "span");
                __builder.AddAttribute(392, "class", "wf-sv");
                __builder.AddContent(393, line.Value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(394, "\n");

            __builder.OpenElement(395, "div");
            __builder.AddAttribute(396, "class", "wf-will");
            __builder.OpenElement(397, "span");
            __builder.AddAttribute(398, "class", "wf-wt");
            __builder.AddContent(399, Flow.WillTitle);
            __builder.CloseElement();
            // Each WillLines string gets a fixed › marker in front, while the string itself is
            // HTML-encoded through AddContent.
            foreach (string line in Flow.WillLines)
            {
                __builder.OpenElement(400, "span");
                __builder.AddAttribute(401, "class", "wf-wl");
                __builder.AddMarkupContent(402, "<span>›</span>");
                __builder.OpenElement(403, "span");
                __builder.AddContent(404, line);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The property pattern matches only a non-null CheckLine and binds it to check. The
            // getter is read once, and the notice is left out when the value is null.
            if (Flow.CheckLine is { } check)
            {
                __builder.OpenElement(405, "div");
                __builder.AddAttribute(406, "class", "wf-warn");
                __builder.AddMarkupContent(407, "<span class=\"wf-tag\">Check</span>");
                __builder.OpenElement(408, "span");
                __builder.AddContent(409, check);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Outcome is handled the same way but tagged "Part done" with the wf-tagE class. It is
            // checked separately from CheckLine, so both notices can show together.
            if (Flow.Outcome is { } outcome)
            {
                __builder.OpenElement(410, "div");
                __builder.AddAttribute(411, "class", "wf-warn");
                __builder.AddMarkupContent(412, "<span class=\"wf-tagE\">Part done</span>");
                __builder.OpenElement(413, "span");
                __builder.AddContent(414, outcome);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
