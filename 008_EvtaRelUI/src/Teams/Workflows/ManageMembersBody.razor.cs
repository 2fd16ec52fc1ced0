/*
 * Renders the body of the manage-members workflow as one of three panels, chosen by Flow.Step:
 * step 1 searches for people and picks them to add, step 2 marks existing members for removal or
 * moving, and any other step lists the staged changes for confirmation. The component keeps no
 * state of its own. Every value it shows is read from the ManageMembersWorkflow parameter, and
 * every keystroke, click or select change is forwarded to a method on that workflow, so Blazor
 * re-renders from the workflow's updated state after each event. The two segment controls
 * translate between the workflow's boolean terminated filters and the "current"/"terminated"
 * string keys.
 */
using System.Collections.Generic;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// The form that drives a <see cref="ManageMembersWorkflow"/>: adding people, removing or
/// moving members, and reviewing the staged changes.
/// </summary>
public class ManageMembersBody : ComponentBase
{
    /// <summary>
    /// Static and shared by every instance because the add-side filter labels carry no counts; the
    /// keys "current" and "terminated" must match the strings compared in the ValueChanged handler
    /// below.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> AddPeople = new[]
    {
        new DsSegment.Option("current", "Current"),
        new DsSegment.Option("terminated", "Terminated"),
    };

    /// <summary>
    /// A property rather than a field, because the counts come from Flow. It is re-read on each
    /// render, so the segment labels follow Flow.CurrentCount and Flow.TerminatedCount as members
    /// are loaded or filtered. Each access builds a new two-item list.
    /// </summary>
    private IReadOnlyList<DsSegment.Option> RemovePeople =>
    [
        new DsSegment.Option("current", "Current", Flow.CurrentCount),
        new DsSegment.Option("terminated", "Terminated", Flow.TerminatedCount),
    ];

    /// <summary>
    /// Required and dereferenced at the top of BuildRenderTree, so rendering before a workflow is
    /// supplied throws; default! only silences the nullable warning.
    /// </summary>
    [Parameter, EditorRequired] public ManageMembersWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// Each sequence number is a fixed constant tied to its position in this method, not to a data
    /// item. Rows produced inside the foreach loops reuse the same numbers on every iteration, and
    /// with no keys set Blazor matches those rows to the previous render by their order in the
    /// list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Only 1 and 2 are tested explicitly; every other Step value, including 0 or anything
        // above 2, falls through to the confirmation panel at the end.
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
            __builder.AddAttribute(8, "placeholder", "Search everyone in your organisation: staff and clients");
            // One-way binding: the displayed text comes from Flow.AddSearch, and oninput sends
            // each keystroke back. A null event value becomes an empty string, so SetAddSearch
            // never receives null.
            __builder.AddAttribute(9, "value", BindConverter.FormatValue(Flow.AddSearch));
            __builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetAddSearch(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(11, "aria-label", "Search everyone in your organisation");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenComponent<DsSegment>(13);
            __builder.AddComponentParameter(14, "Fill", true);
            __builder.AddComponentParameter(15, "Options", AddPeople);
            // Maps the workflow's boolean back to a segment key so the highlighted option always
            // reflects Flow.AddShowTerminated.
            __builder.AddComponentParameter(16, "Value", Flow.AddShowTerminated ? "terminated" : "current");
            // Only the exact key "terminated" yields true; any other value, including an
            // unexpected one, selects the current-people view. The lambda passes on whatever
            // SetAddFilterAsync returns to the callback.
            __builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => Flow.SetAddFilterAsync(v == "terminated")));
            __builder.AddComponentParameter(18, "AriaLabel", "Which people");
            __builder.CloseComponent();
            __builder.AddMarkupContent(19, "\r\n        ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "wf-list");
            __builder.AddAttribute(22, "data-cards", "1");
            // Loading takes priority over the empty message. The foreach below runs in every case,
            // so any rows already in Flow.Candidates still render beneath the loading placeholder.
            if (Flow.CandidatesLoading)
            {
                __builder.OpenComponent<DsStateLoading>(23);
                __builder.AddComponentParameter(24, "Lines", 4);
                __builder.AddComponentParameter(25, "Label", "Loading people");
                __builder.CloseComponent();
            }
            else if (Flow.Candidates.Count == 0)
            {
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "wf-hint");
                __builder.AddAttribute(28, "style", "padding:4px 6px");
                // Trimming makes a whitespace-only search count as no search: "  " shows "Nobody
                // is available to add." while "zz" with no hits shows the keep-typing message.
                __builder.AddContent(29, Flow.AddSearch.Trim().Length > 0 ? "Nobody matches. Keep typing, or clear the search." : "Nobody is available to add.");
                __builder.CloseElement();
            }
            foreach (MemberPick p in Flow.Candidates)
            {
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "wf-pcell");
                // Flags the cell when its follow-up question is open, so styling can treat the row
                // and its ask panel as one block.
                __builder.AddAttribute(32, "data-dec", p.ShowAsk ? "1" : "0");
                __builder.OpenElement(33, "button");
                __builder.AddAttribute(34, "type", "button");
                __builder.AddAttribute(35, "class", "wf-prow");
                __builder.AddAttribute(36, "data-on", p.IsPicked ? "1" : "0");
                __builder.AddAttribute(37, "aria-pressed", p.IsPicked ? "true" : "false");
                // C# gives each foreach iteration its own p, so every button's lambda toggles the
                // row it was rendered for, not the last one in the list.
                __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.TogglePick(p)));
                __builder.AddMarkupContent(39, "<span class=\"wf-chk\" style=\"margin:0\"></span>\r\n                        ");
                __builder.OpenElement(40, "span");
                __builder.AddAttribute(41, "class", "wf-pn");
                __builder.OpenElement(42, "span");
                __builder.AddAttribute(43, "class", "wf-pnm");
                __builder.AddContent(44, p.Name);
                __builder.CloseElement();
                __builder.OpenElement(45, "span");
                __builder.AddAttribute(46, "class", "wf-pmeta");
                __builder.AddContent(47, p.Role);
                __builder.CloseElement();
                __builder.CloseElement();
                // Chip precedence: "No team yet" shows only for non-terminated people. Otherwise a
                // context chip shows when TeamCount is above zero. A terminated person with no
                // team and a TeamCount of 0 gets only the Terminated chip added below.
                if (p.NoTeamYet && !p.IsTerminated)
                {
                    __builder.AddMarkupContent(48, "<span class=\"wf-one\">No team yet</span>");
                }
                else if (p.TeamCount > 0)
                {
                    __builder.OpenElement(49, "span");
                    __builder.AddAttribute(50, "class", "wf-chip");
                    __builder.AddContent(51, p.ContextTag);
                    __builder.CloseElement();
                }
                if (p.IsTerminated)
                {
                    __builder.AddMarkupContent(52, "<span class=\"wf-chip\">Terminated</span>");
                }
                __builder.CloseElement();
                // The ask panel offers two mutually exclusive answers. Their data-on flags are
                // opposite readings of p.RemoveFromOthers, so exactly one of the two buttons is
                // lit: keep when it is false, remove when it is true.
                if (p.ShowAsk)
                {
                    __builder.OpenElement(53, "div");
                    __builder.AddAttribute(54, "class", "wf-pask");
                    __builder.OpenElement(55, "span");
                    __builder.AddAttribute(56, "class", "wf-pq");
                    __builder.AddContent(57, p.AskLine);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(58, "\r\n                            ");
                    __builder.OpenElement(59, "button");
                    __builder.AddAttribute(60, "type", "button");
                    __builder.AddAttribute(61, "class", "wf-bb");
                    __builder.AddAttribute(62, "data-on", p.RemoveFromOthers ? "0" : "1");
                    // Each answer calls its own workflow method, KeepOthers or DropOthers, with
                    // the row, instead of toggling one flag, so clicking the already-lit answer
                    // calls that same method again.
                    __builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.KeepOthers(p)));
                    __builder.AddContent(64, p.KeepLabel);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(65, "\r\n                            ");
                    __builder.OpenElement(66, "button");
                    __builder.AddAttribute(67, "type", "button");
                    __builder.AddAttribute(68, "class", "wf-bb");
                    __builder.AddAttribute(69, "data-on", p.RemoveFromOthers ? "1" : "0");
                    __builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.DropOthers(p)));
                    __builder.AddContent(71, p.RemoveLabel);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\r\n        ");
            __builder.OpenElement(73, "div");
            __builder.AddAttribute(74, "class", "wf-count");
            __builder.OpenElement(75, "span");
            __builder.AddAttribute(76, "class", "wf-cn");
            // Example: with three people picked and one of them moving, this shows "3" followed by
            // "selected to add · 1 moving out of another team"; with none moving, only "selected
            // to add".
            __builder.AddContent(77, Flow.PickedCount);
            __builder.CloseElement();
            __builder.OpenElement(78, "span");
            __builder.AddAttribute(79, "class", "wf-tk");
            __builder.AddContent(80, Flow.PickedMovingCount > 0 ? $"selected to add · {Flow.PickedMovingCount} moving out of another team" : "selected to add");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\r\n        ");
            __builder.OpenElement(82, "span");
            __builder.AddAttribute(83, "class", "wf-hint");
            // Guidance text is produced by the workflow, so it can follow the pick state without
            // this component knowing the rules.
            __builder.AddContent(84, Flow.AddHint);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (Flow.Step == 2)
        {
            __builder.OpenElement(85, "div");
            __builder.AddAttribute(86, "class", "wf-sc");
            __builder.AddAttribute(87, "data-fill", "1");
            __builder.OpenElement(88, "div");
            __builder.AddAttribute(89, "class", "wf-bulk");
            __builder.AddMarkupContent(90, "<span class=\"wf-bl\">Remove</span>");
            // The bulk buttons depend on the remove filter. In the current view there are separate
            // staff and client buttons, whose first MarkAll argument is false for "All staff" and
            // true for "All clients". In the terminated view a single button makes both calls in
            // that order.
            if (!Flow.RemoveShowTerminated)
            {
                __builder.OpenElement(91, "button");
                __builder.AddAttribute(92, "type", "button");
                __builder.AddAttribute(93, "class", "wf-bb");
                __builder.AddAttribute(94, "data-danger", "1");
                __builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.MarkAll(false, true)));
                __builder.AddContent(96, "All staff");
                __builder.CloseElement();
                __builder.AddMarkupContent(97, "\r\n                ");
                __builder.OpenElement(98, "button");
                __builder.AddAttribute(99, "type", "button");
                __builder.AddAttribute(100, "class", "wf-bb");
                __builder.AddAttribute(101, "data-danger", "1");
                __builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.MarkAll(true, true)));
                __builder.AddContent(103, "All clients");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(104, "button");
                __builder.AddAttribute(105, "type", "button");
                __builder.AddAttribute(106, "class", "wf-bb");
                __builder.AddAttribute(107, "data-danger", "1");
                __builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Flow.MarkAll(false, true); Flow.MarkAll(true, true); }));
                __builder.AddContent(109, "Every terminated person");
                __builder.CloseElement();
            }
            __builder.OpenElement(110, "button");
            __builder.AddAttribute(111, "type", "button");
            __builder.AddAttribute(112, "class", "wf-bb");
            // Passed as a method group rather than a lambda; the factory wraps it the same way.
            __builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Flow.KeepEveryone));
            __builder.AddContent(114, "Keep everyone");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(115, "\r\n        ");
            __builder.OpenElement(116, "label");
            __builder.AddAttribute(117, "class", "wf-srch");
            __builder.AddMarkupContent(118, "<span>⌕</span>\r\n            ");
            __builder.OpenElement(119, "input");
            __builder.AddAttribute(120, "type", "search");
            __builder.AddAttribute(121, "placeholder", "Search by name or role");
            // Same one-way binding as the add search, but it writes to RemoveSearch, so the two
            // steps keep independent search text.
            __builder.AddAttribute(122, "value", BindConverter.FormatValue(Flow.RemoveSearch));
            __builder.AddAttribute(123, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetRemoveSearch(e.Value?.ToString() ?? string.Empty)));
            __builder.AddAttribute(124, "aria-label", "Search the team's members");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(125, "\r\n        ");
            __builder.OpenComponent<DsSegment>(126);
            __builder.AddComponentParameter(127, "Fill", true);
            // RemovePeople is evaluated here on each render, so the counts in the labels match the
            // workflow at this moment.
            __builder.AddComponentParameter(128, "Options", RemovePeople);
            __builder.AddComponentParameter(129, "Value", Flow.RemoveShowTerminated ? "terminated" : "current");
            __builder.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => Flow.SetRemoveFilter(v == "terminated")));
            __builder.AddComponentParameter(131, "AriaLabel", "Which members");
            __builder.CloseComponent();
            __builder.AddMarkupContent(132, "\r\n        ");
            __builder.OpenElement(133, "div");
            __builder.AddAttribute(134, "class", "wf-list");
            __builder.AddAttribute(135, "data-cards", "1");
            // The empty message is chosen in order: a non-blank search gives the no-match text;
            // otherwise the terminated filter gives its own wording; otherwise the team is
            // reported empty.
            if (Flow.Members.Count == 0)
            {
                __builder.OpenElement(136, "span");
                __builder.AddAttribute(137, "class", "wf-hint");
                __builder.AddAttribute(138, "style", "padding:4px 6px");
                __builder.AddContent(139, Flow.RemoveSearch.Trim().Length > 0 ? "Nobody matches. Keep typing, or clear the search." : Flow.RemoveShowTerminated ? "No terminated people are on this team." : "Nobody is on this team.");
                __builder.CloseElement();
            }
            foreach (MemberRemove m in Flow.Members)
            {
                __builder.OpenElement(140, "div");
                __builder.AddAttribute(141, "class", "wf-pcell");
                // A row counts as decided while its move question is open or a move is staged; a
                // leader row is flagged separately through data-blk.
                __builder.AddAttribute(142, "data-dec", m.IsAsking || m.IsMoving ? "1" : "0");
                __builder.AddAttribute(143, "data-blk", m.State == RemoveRowState.Leader ? "1" : "0");
                __builder.OpenElement(144, "div");
                __builder.AddAttribute(145, "class", "wf-prow");
                __builder.AddAttribute(146, "data-static", "1");
                // The row is dimmed for either kind of staged change, marked for removal or
                // moving, which is why the footer below adds the two counts together.
                __builder.AddAttribute(147, "data-off", m.IsMarked || m.IsMoving ? "1" : "0");
                __builder.OpenElement(148, "span");
                __builder.AddAttribute(149, "class", "wf-av");
                __builder.AddContent(150, m.Abbr);
                __builder.CloseElement();
                __builder.AddMarkupContent(151, "\r\n                        ");
                __builder.OpenElement(152, "span");
                __builder.AddAttribute(153, "class", "wf-pn");
                __builder.OpenElement(154, "span");
                __builder.AddAttribute(155, "class", "wf-pnm");
                __builder.AddContent(156, m.Name);
                __builder.CloseElement();
                __builder.OpenElement(157, "span");
                __builder.AddAttribute(158, "class", "wf-pmeta");
                __builder.AddContent(159, m.Role);
                __builder.CloseElement();
                __builder.CloseElement();
                // Only the first matching chip shows. A leader gets "Leads this team". A movable
                // member not yet moving gets "Only team". Otherwise CountChip shows if it is
                // non-null; the { } pattern skips a null.
                if (m.State == RemoveRowState.Leader)
                {
                    __builder.AddMarkupContent(160, "<span class=\"wf-oc\">Leads this team</span>");
                }
                else if (m.ShowMove && !m.IsMoving)
                {
                    __builder.AddMarkupContent(161, "<span class=\"wf-one\">Only team</span>");
                }
                else if (m.CountChip is { } countChip)
                {
                    __builder.OpenElement(162, "span");
                    __builder.AddAttribute(163, "class", "wf-chip");
                    __builder.AddContent(164, countChip);
                    __builder.CloseElement();
                }
                if (m.IsTerminated)
                {
                    __builder.AddMarkupContent(165, "<span class=\"wf-chip\">Terminated</span>");
                }
                // The remove toggle wins over the move button when both flags are set, and a row
                // with neither flag gets no action button at all.
                if (m.ShowRemoveToggle)
                {
                    __builder.OpenElement(166, "button");
                    __builder.AddAttribute(167, "type", "button");
                    __builder.AddAttribute(168, "class", "wf-mini");
                    __builder.AddAttribute(169, "data-on", m.IsMarked ? "1" : "0");
                    __builder.AddAttribute(170, "aria-pressed", m.IsMarked ? "true" : "false");
                    __builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.ToggleMark(m)));
                    __builder.AddContent(172, m.ButtonLabel);
                    __builder.CloseElement();
                }
                else if (m.ShowMove)
                {
                    __builder.OpenElement(173, "button");
                    __builder.AddAttribute(174, "type", "button");
                    __builder.AddAttribute(175, "class", "wf-mini");
                    __builder.AddAttribute(176, "data-move", m.IsMoving ? "1" : "0");
                    // One button has two jobs. While a move is staged it clears the move;
                    // otherwise it opens or closes the question that asks where the person goes.
                    __builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { if (m.IsMoving) Flow.ClearMove(m); else Flow.ToggleAsk(m); }));
                    __builder.AddContent(178, m.ButtonLabel);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // The leader explanation is shown whenever the workflow supplies one, independent
                // of the ask and move panels.
                if (m.LeaderLine is { } leaderLine)
                {
                    __builder.OpenElement(179, "div");
                    __builder.AddAttribute(180, "class", "wf-pask");
                    __builder.OpenElement(181, "span");
                    __builder.AddAttribute(182, "class", "wf-pq");
                    __builder.AddContent(183, leaderLine);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The question panel shows only before a move is chosen; once IsMoving is true,
                // the move summary below replaces it.
                if (m.IsAsking && !m.IsMoving)
                {
                    __builder.OpenElement(184, "div");
                    __builder.AddAttribute(185, "class", "wf-pask");
                    __builder.OpenElement(186, "span");
                    __builder.AddAttribute(187, "class", "wf-pq");
                    __builder.AddContent(188, m.AskLine);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(189, "\r\n                            ");
                    __builder.OpenElement(190, "select");
                    __builder.AddAttribute(191, "class", "wf-bsel");
                    __builder.AddAttribute(192, "aria-label", "Team they move to");
                    __builder.AddAttribute(193, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        e => Flow.SetMove(m, int.TryParse(e.Value?.ToString(), out int target) ? target : null)));
                    __builder.OpenElement(194, "option");
                    // The placeholder option carries an empty value, so re-choosing it sends text
                    // that int.TryParse rejects.
                    __builder.AddAttribute(195, "value");
                    __builder.AddMarkupContent(196, "Choose a team…");
                    __builder.CloseElement();
                    foreach (TeamOption t in Flow.MoveTargets)
                    {
                        __builder.OpenElement(197, "option");
                        // The text form of t.Id is what the onchange handler parses back into an
                        // int, so ids must round-trip through int.TryParse to be usable.
                        __builder.AddAttribute(198, "value", t.Id);
                        __builder.AddContent(199, t.Name);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(200, "\r\n                            ");
                    __builder.OpenElement(201, "button");
                    __builder.AddAttribute(202, "type", "button");
                    __builder.AddAttribute(203, "class", "wf-bb");
                    __builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.ToggleAsk(m)));
                    __builder.AddContent(205, "Cancel");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // A staged move replaces the question with its summary; Undo calls ClearMove, the
                // same call the row's move button makes while moving.
                if (m.IsMoving)
                {
                    __builder.OpenElement(206, "div");
                    __builder.AddAttribute(207, "class", "wf-pask");
                    __builder.OpenElement(208, "span");
                    __builder.AddAttribute(209, "class", "wf-pq");
                    __builder.AddContent(210, m.MoveLine);
                    __builder.CloseElement();
                    __builder.OpenElement(211, "button");
                    __builder.AddAttribute(212, "type", "button");
                    __builder.AddAttribute(213, "class", "wf-bb");
                    __builder.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.ClearMove(m)));
                    __builder.AddContent(215, "Undo");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(216, "\r\n        ");
            __builder.OpenElement(217, "div");
            __builder.AddAttribute(218, "class", "wf-count");
            __builder.OpenElement(219, "span");
            __builder.AddAttribute(220, "class", "wf-cn");
            // Example: with two members marked and one moving, this shows "3" followed by "marked
            // to remove · 1 moving to another team".
            __builder.AddContent(221, Flow.MarkedCount + Flow.MovingCount);
            __builder.CloseElement();
            __builder.OpenElement(222, "span");
            __builder.AddAttribute(223, "class", "wf-tk");
            __builder.AddContent(224, Flow.MovingCount > 0 ? $"marked to remove · {Flow.MovingCount} moving to another team" : "marked to remove");
            __builder.CloseElement();
            __builder.CloseElement();
            // This note appears only under the terminated filter, where removal takes the team off
            // a record rather than removing an active member.
            if (Flow.RemoveShowTerminated)
            {
                __builder.AddMarkupContent(225, "<span class=\"wf-hint\">Terminated people keep their team so their history reads correctly. Removing one here does not delete the record — it only takes the team off it.</span>");
            }
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(226, "div");
            __builder.AddAttribute(227, "class", "wf-sc");
            // The confirmation panel has two states: with no staged lines it shows only the hint,
            // and the change list and reinstate warning are skipped.
            if (Flow.ConfirmLines.Count == 0)
            {
                __builder.AddMarkupContent(228, "<span class=\"wf-hint\">Nothing is staged. Go back to add, move or remove someone — or close without saving.</span>");
            }
            else
            {
                __builder.OpenElement(229, "span");
                __builder.AddAttribute(230, "class", "wf-hint");
                // Singular and plural are chosen by count: 1 gives "One change", 4 gives "4
                // changes", followed by the team name.
                __builder.AddContent(231, Flow.ConfirmLines.Count == 1 ? "One change" : $"{Flow.ConfirmLines.Count} changes");
                __builder.AddContent(232, " to ");
                __builder.AddContent(233, Flow.TeamName);
                __builder.AddContent(234, ". Each one is written to the team activity log with your name against it.");
                __builder.CloseElement();
                __builder.AddMarkupContent(235, "\r\n            ");
                __builder.OpenElement(236, "div");
                __builder.AddAttribute(237, "class", "wf-dchg");
                foreach (ConfirmLine cl in Flow.ConfirmLines)
                {
                    __builder.OpenElement(238, "div");
                    __builder.AddAttribute(239, "class", "wf-dline");
                    __builder.OpenElement(240, "span");
                    // Kind turns the line's symbol into a CSS class, and the same symbol is also
                    // printed as text. "+" and "−" must match the switch exactly; any other
                    // string, including a differently encoded dash, is styled as wf-eq.
                    __builder.AddAttribute(241, "class", Kind(cl.Kind));
                    __builder.AddContent(242, cl.Kind);
                    __builder.CloseElement();
                    __builder.OpenElement(243, "span");
                    __builder.AddContent(244, cl.Text);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // The reinstate warning appears only when the workflow supplies a non-null line,
                // and only alongside a non-empty change list.
                if (Flow.ReinstateLine is { } reinstate)
                {
                    __builder.OpenElement(245, "div");
                    __builder.AddAttribute(246, "class", "wf-warn");
                    __builder.AddMarkupContent(247, "<span class=\"wf-tag\">Check</span>");
                    __builder.OpenElement(248, "span");
                    __builder.AddContent(249, reinstate);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
    }

    /// <summary>The mark for a line's kind — one place, so the wording never forks from the colour.</summary>
    private static string Kind(string k) => k switch
    {
        "+" => "wf-plus",
        "−" => "wf-minus",
        _ => "wf-eq",
    };
}
