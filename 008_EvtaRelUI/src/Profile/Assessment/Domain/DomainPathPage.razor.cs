/*
 * Renders one goal's path as numbered step cards and turns each click or keystroke into a change
 * on the shared goal object. The goal is looked up again on every render from the session's
 * current place, and each handler that changes it ends with Touch, which records the edit on saved
 * goals and marks the session changed. Two pieces of state live only in this component: _aids
 * holds each row's open Adjust or Grammar panel and its undo text, and _editing holds the rows
 * switched into reword mode. The Was, AidButtons, AidPanel and RungMoves fragments are built per
 * row. Each one closes over that row object and a setter lambda, so text accepted in a panel or
 * put back is written straight into the row's field.
 */
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The path of a goal, on its own page: milestones, milestone groups and marker
/// ladders, in the order staff are offered them. Steps can be moved, reworded and
/// put back to their earlier wording, and each row can be adjusted or checked for
/// grammar before the new version is used.
/// </summary>
public class DomainPathPage : ComponentBase
{
    /// <summary>
    /// Per-row aid state. Mode is "adj", "gram" or null, and a single field means a row has at most
    /// one panel open. Undo holds the wording from before the last accepted version, and is null
    /// when there is nothing to undo.
    /// </summary>
    private sealed class RowAid
    {
        /// <summary>
        /// Set only by ToggleAid, cleared by CloseAid and UseAid, and read by AidButtons and
        /// AidPanel to choose what to draw.
        /// </summary>
        public string Mode;
        /// <summary>
        /// An empty string here still counts as something to undo. Only null hides the Undo button.
        /// </summary>
        public string Undo;
    }

    /// <summary>
    /// Options for the weekly consistency picker. OnToggle parses the chosen string with int.Parse,
    /// so each entry must be an integer string. The same list is passed as the Disabled set when
    /// the page is view-only, which disables every chip.
    /// </summary>
    private static readonly List<string> Targets = new() { "1", "2", "3", "4", "5", "6", "7" };

    /// <summary>
    /// Keyed by object identity rather than Equals, so two rows with the same text still get
    /// separate entries. A row that is replaced by a new instance starts with no aid state.
    /// </summary>
    private readonly Dictionary<object, RowAid> _aids = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Rows in reword mode, also compared by identity. Membership is flipped only by ToggleEdit,
    /// and it affects rendering only while the page is editable.
    /// </summary>
    private readonly HashSet<object> _editing = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// Supplies the current place, the goal lookup, the view-only flag, navigation, flow requests
    /// and change marking. The render method uses it without a null check.
    /// </summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A null result means the goal at ItemKey is no longer on the assessment, and the else
        // branch at the end shows that message instead of the page.
        var o = Session.Objective(Session.Place.ItemKey);
        if (o is not null)
        {
            // The view-only flag is read once per render, and every branch below gates its inputs
            // and buttons on this one value.
            var ro = Session.IsViewOnly;
            var state = DomainVocab.StateWord(o);
            // The order of this list is the display order, and step numbers are its positions
            // counted from one.
            var steps = PlanPath.Steps(o);
            // The integer first argument of each builder call identifies that call site to the
            // renderer's diff. It must stay fixed for its call and distinct within the method, or
            // the diff pairs up the wrong elements.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "colw path-page");
            __builder.AddAttribute(2, "data-sub", "1");
            __builder.OpenComponent<DomainSubHead>(3);
            __builder.AddComponentParameter(4, "Word", "The path");
            __builder.AddComponentParameter(5, "Of", "Goal");
            __builder.AddComponentParameter(6, "BackTo", "the goal");
            // Back navigation goes through BackToGoal, which changes the session's place rather
            // than this component's state.
            __builder.AddComponentParameter(7, "OnBack", EventCallback.Factory.Create(this, BackToGoal));
            // A blank or whitespace-only statement shows "New goal", so the header never renders
            // empty.
            __builder.AddComponentParameter(8, "Title", string.IsNullOrWhiteSpace(o.Statement) ? "New goal" : o.Statement);
            __builder.AddComponentParameter(9, "Badge", state);
            __builder.AddComponentParameter(10, "BadgeTone", DomainVocab.StateTone(state));
            __builder.AddComponentParameter(11, "GroupLabel", "The path");
            // The header's right slot holds only the Draft button, which calls Draft without a
            // brief, and it stays empty in view-only mode.
            __builder.AddAttribute(12, "Right", (RenderFragment)(right =>
            {
                if (!ro)
                {
                    right.OpenElement(13, "button");
                    right.AddAttribute(14, "type", "button");
                    right.AddAttribute(15, "class", "ob");
                    right.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Draft(o)));
                    right.AddAttribute(17, "title", "Draft the path with Raldalio: read the pinned journals, the last review and the write-up, and propose steps");
                    right.OpenComponent<DomainGlyph>(18);
                    right.AddComponentParameter(19, "Kind", "sparkle");
                    right.AddComponentParameter(20, "Size", "12px");
                    right.CloseComponent();
                    right.AddMarkupContent(21, "Draft\r\n                    ");
                    right.CloseElement();
                }
            }));
            __builder.AddAttribute(22, "Under", (RenderFragment)(under =>
            {
                under.OpenElement(23, "span");
                under.AddAttribute(24, "class", "as-um");
                // The property pattern skips the span both when CountLine returns null and when it
                // returns an empty string.
                if (DomainPathSummary.CountLine(o) is { Length: > 0 } count)
                {
                    under.OpenElement(25, "span");
                    under.AddContent(26, count);
                    under.CloseElement();
                }
                under.AddMarkupContent(27, "<span>Staff are offered one step at a time, in this order</span>\r\n                    ");
                under.OpenElement(28, "span");
                under.AddContent(29, "Progress comes from journals or a manager's tick");
                under.CloseElement();
                under.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(30, "\r\n\r\n        ");

            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "col");
            // With no steps, the loop below draws nothing and this message stands in. The add
            // buttons further down still appear when the page is editable.
            if (steps.Count == 0)
            {
                __builder.AddMarkupContent(33, "<div class=\"c\"><div class=\"cb\"><span class=\"emp\">No steps on this goal yet.</span></div></div>");
            }
            for (int i = 0; i < steps.Count; i++)
            {
                var step = steps[i];
                var n = i + 1;
                // A draft step in an editable page always gets inputs and a Remove button,
                // whatever reword mode says.
                var draft = step.IsDraft && !ro;
                // The move buttons are offered only where PlanPath.Movable allows it for this row.
                // Whether each direction is possible is checked separately below.
                var movable = !ro && PlanPath.Movable(o, step.Row);
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", "c");
                // Keys the card on the row object, so when Move reorders steps each card keeps its
                // own DOM and focused input and moves with its row instead of staying with its
                // position.
                __builder.SetKey(step.Row);
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "ch");
                __builder.OpenElement(38, "span");
                __builder.AddAttribute(39, "class", "cnt");
                __builder.AddContent(40, "Step ");
                __builder.AddContent(41, n);
                __builder.CloseElement();
                switch (step.Kind)
                {
                    case PlanPath.StepKind.Milestone:
                        __builder.AddMarkupContent(42, "<h3>Milestone</h3>");
                        break;
                    case PlanPath.StepKind.Group:
                        // The group name becomes an input for draft groups, or for any group
                        // switched into reword mode on an editable page. Otherwise a heading shows
                        // it, with a placeholder text when it is blank.
                        if (draft || (!ro && Editing(step.Row)))
                        {
                            __builder.OpenElement(43, "input");
                            __builder.AddAttribute(44, "class", "in ladder-title");
                            __builder.AddAttribute(45, "aria-label", $"Step {n} group name");
                            __builder.AddAttribute(46, "placeholder", "Name the group");
                            __builder.AddAttribute(47, "maxlength", 200);
                            __builder.AddAttribute(48, "value", step.Group.GroupTitle);
                            // Writes the typed text straight into the DTO, so a cleared value from
                            // the event becomes null. Typed then drops any pending aid undo and
                            // marks the change.
                            __builder.AddAttribute(49, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { step.Group.GroupTitle = e.Value?.ToString(); Typed(o, step.Group); }));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(50, "\r\n                                ");
                            __builder.OpenElement(51, "span");
                            __builder.AddAttribute(52, "class", "mso");
                            // The same group object is the key passed to AidPanel further down, so
                            // these buttons and that panel share one RowAid entry.
                            __builder.AddContent(53, AidButtons(o, step.Group, step.Group.GroupTitle, $"Step {n} group name", t => step.Group.GroupTitle = t));
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(54, "h3");
                            __builder.AddContent(55, string.IsNullOrWhiteSpace(step.Group.GroupTitle) ? "Group not named yet" : step.Group.GroupTitle);
                            __builder.CloseElement();
                        }
                        // Drawn only when the group has milestones. For example, three milestones
                        // with one completed read "1 of 3 done".
                        if (step.Group.Milestones.Count > 0)
                        {
                            __builder.OpenElement(56, "span");
                            __builder.AddAttribute(57, "class", "cnt");
                            __builder.AddContent(58, step.Group.Milestones.Count(m => m.IsCompleted));
                            __builder.AddContent(59, " of ");
                            __builder.AddContent(60, step.Group.Milestones.Count);
                            __builder.AddContent(61, " done");
                            __builder.CloseElement();
                        }
                        break;
                    default:
                        // Any kind other than milestone or group is drawn as a marker ladder.
                        var ladder = step.Ladder;
                        if (draft || (!ro && Editing(step.Row)))
                        {
                            __builder.OpenElement(62, "input");
                            __builder.AddAttribute(63, "class", "in ladder-title");
                            __builder.AddAttribute(64, "aria-label", $"Step {n} ladder name");
                            __builder.AddAttribute(65, "placeholder", "What the ladder builds to");
                            __builder.AddAttribute(66, "maxlength", 200);
                            __builder.AddAttribute(67, "value", ladder.GroupTitle);
                            // The ladder name has no aid buttons, so there is no undo to drop and
                            // this calls Touch directly instead of Typed.
                            __builder.AddAttribute(68, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { ladder.GroupTitle = e.Value?.ToString(); Touch(o); }));
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(69, "h3");
                            __builder.AddContent(70, string.IsNullOrWhiteSpace(ladder.GroupTitle) ? "Ladder not named yet" : ladder.GroupTitle);
                            __builder.CloseElement();
                        }
                        __builder.OpenElement(71, "span");
                        __builder.AddAttribute(72, "class", "cnt");
                        // For example, four markers with two counted as reached by
                        // PlanStepTickRules give "2 of 4 rungs reached · ", and a single marker
                        // uses "rung". With no markers the prefix is empty and only the target
                        // line follows.
                        __builder.AddContent(73, ladder.Markers.Count is > 0 ? $"{ladder.Markers.Count(PlanStepTickRules.Reached)} of {ladder.Markers.Count} {(ladder.Markers.Count == 1 ? "rung" : "rungs")} reached · " : "");
                        // A stored target of zero or less is shown as 1, the same floor the picker
                        // applies when showing and setting the value.
                        __builder.AddContent(74, DomainPathSummary.TargetLine(Math.Max(1, ladder.ConsistencyTarget)));
                        __builder.CloseElement();
                        break;
                }
                __builder.AddMarkupContent(75, "<span class=\"grow\"></span>");
                if (movable)
                {
                    __builder.OpenElement(76, "button");
                    __builder.AddAttribute(77, "type", "button");
                    __builder.AddAttribute(78, "class", "asmt-lk");
                    // Each direction is disabled on its own when PlanPath.CanMove refuses it, such
                    // as moving the first step earlier.
                    __builder.AddAttribute(79, "disabled", !PlanPath.CanMove(o, step.Row, -1));
                    __builder.AddAttribute(80, "aria-label", $"Move step {n} earlier");
                    __builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(o, step.Row, -1)));
                    __builder.OpenComponent<DomainGlyph>(82);
                    __builder.AddComponentParameter(83, "Kind", "up");
                    __builder.AddComponentParameter(84, "Size", "12px");
                    __builder.AddComponentParameter(85, "Stroke", "2");
                    __builder.CloseComponent();
                    __builder.AddContent(86, "Earlier");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(87, "\r\n                        ");
                    __builder.OpenElement(88, "button");
                    __builder.AddAttribute(89, "type", "button");
                    __builder.AddAttribute(90, "class", "asmt-lk");
                    __builder.AddAttribute(91, "disabled", !PlanPath.CanMove(o, step.Row, 1));
                    __builder.AddAttribute(92, "aria-label", $"Move step {n} later");
                    __builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(o, step.Row, 1)));
                    __builder.OpenComponent<DomainGlyph>(94);
                    __builder.AddComponentParameter(95, "Kind", "down");
                    __builder.AddComponentParameter(96, "Size", "12px");
                    __builder.AddComponentParameter(97, "Stroke", "2");
                    __builder.CloseComponent();
                    __builder.AddContent(98, "Later");
                    __builder.CloseElement();
                }
                // The Edit toggle appears only where PlanPath.CanEdit allows the step. Its label,
                // title and aria-pressed all follow the row's membership in _editing.
                if (!ro && PlanPath.CanEdit(step))
                {
                    var editing = Editing(step.Row);
                    // Picks the noun used in the tooltip, and any kind other than milestone or
                    // group is called a ladder, matching the header switch.
                    var what = step.Kind switch { PlanPath.StepKind.Milestone => "milestone", PlanPath.StepKind.Group => "group", _ => "ladder" };
                    __builder.OpenElement(99, "button");
                    __builder.AddAttribute(100, "type", "button");
                    __builder.AddAttribute(101, "class", "asmt-lk");
                    __builder.AddAttribute(102, "aria-pressed", editing ? "true" : "false");
                    __builder.AddAttribute(103, "title", editing ? "Stop rewording this " + what : "Reword this " + what + ". Nothing is deleted, and its journals stay with it.");
                    __builder.AddAttribute(104, "aria-label", editing ? $"Done rewording step {n}" : $"Reword step {n}");
                    __builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleEdit(step.Row)));
                    __builder.AddContent(106, editing ? "Done" : "Edit");
                    __builder.CloseElement();
                }
                // Only draft steps can be taken back out. For a group, both the label and the aria
                // text say its milestones are kept.
                if (draft)
                {
                    __builder.OpenElement(107, "button");
                    __builder.AddAttribute(108, "type", "button");
                    __builder.AddAttribute(109, "class", "asmt-lk");
                    __builder.AddAttribute(110, "aria-label", step.Kind == PlanPath.StepKind.Group ? $"Remove group {n}, keeping its milestones" : $"Take step {n} back out");
                    __builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(o, step.Row)));
                    __builder.AddContent(112, step.Kind == PlanPath.StepKind.Group ? "Remove group" : "Remove");
                    __builder.CloseElement();
                }
                // Needs a non-blank ladder name, because SuggestRest quotes the trimmed name
                // inside the brief it sends.
                if (!ro && step.Kind == PlanPath.StepKind.Ladder && !string.IsNullOrWhiteSpace(step.Ladder.GroupTitle))
                {
                    __builder.OpenElement(113, "button");
                    __builder.AddAttribute(114, "type", "button");
                    __builder.AddAttribute(115, "class", "asmt-lk");
                    __builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SuggestRest(o, step.Ladder)));
                    __builder.OpenComponent<DomainGlyph>(117);
                    __builder.AddComponentParameter(118, "Kind", "sparkle");
                    __builder.AddComponentParameter(119, "Size", "12px");
                    __builder.CloseComponent();
                    __builder.AddContent(120, "Suggest the rest of the ladder");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(121, "\r\n                ");

                __builder.OpenElement(122, "div");
                __builder.AddAttribute(123, "class", "cb");
                switch (step.Kind)
                {
                    case PlanPath.StepKind.Milestone:
                        var m = step.Milestone;
                        // A single milestone is editable when it is a draft, or when it is in
                        // reword mode and PlanPath.Rewordable accepts it. Otherwise it is drawn
                        // read-only as a ticked rung.
                        if (draft || (!ro && Editing(step.Row) && PlanPath.Rewordable(m)))
                        {
                            __builder.OpenElement(124, "div");
                            __builder.AddAttribute(125, "class", "rung");
                            __builder.AddAttribute(126, "data-new", "1");
                            // The data-new flag marks this row as editable for styling.
                            __builder.AddMarkupContent(127, "<span class=\"k\" aria-hidden=\"true\"></span>\r\n                                    ");
                            __builder.OpenElement(128, "input");
                            __builder.AddAttribute(129, "class", "in");
                            __builder.AddAttribute(130, "aria-label", $"Step {n} milestone");
                            __builder.AddAttribute(131, "placeholder", "What has to happen");
                            __builder.AddAttribute(132, "maxlength", 300);
                            __builder.AddAttribute(133, "value", m.Description);
                            __builder.AddAttribute(134, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { m.Description = e.Value?.ToString(); Typed(o, m); }));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(135, "\r\n                                    ");
                            __builder.OpenElement(136, "span");
                            __builder.AddAttribute(137, "class", "mso");
                            __builder.AddContent(138, AidButtons(o, m, m.Description, $"Step {n} milestone", t => m.Description = t));
                            __builder.CloseElement();
                            __builder.CloseElement();
                            // The aid panel is placed after the input row rather than inside it,
                            // and it draws nothing unless the row's Mode is set.
                            __builder.AddContent(139, AidPanel(o, m, m.Description, $"Step {n} milestone", t => m.Description = t));
                        }
                        else
                        {
                            __builder.OpenComponent<DomainRung>(140);
                            __builder.AddComponentParameter(141, "Filled", m.IsCompleted);
                            __builder.AddComponentParameter(142, "IsTick", true);
                            __builder.AddComponentParameter(143, "Text", m.Description);
                            __builder.AddComponentParameter(144, "Note", DomainPathSummary.MilestoneNote(m));
                            __builder.CloseComponent();
                        }
                        // Added for every milestone, editable or not. Was draws nothing unless the
                        // wording differs from the live wording.
                        __builder.AddContent(145, Was(o, m.Description, m.LiveDescription, t => m.Description = t));
                        break;

                    case PlanPath.StepKind.Group:
                        var grp = step.Group;
                        // Decides both whether the group name panel is shown and whether non-draft
                        // milestones in the group can open an input.
                        var labelled = draft || (!ro && Editing(step.Row));
                        if (labelled)
                        {
                            __builder.AddContent(146, AidPanel(o, grp, grp.GroupTitle, $"Step {n} group name", t => grp.GroupTitle = t));
                        }
                        __builder.AddContent(147, Was(o, grp.GroupTitle, grp.LiveGroupTitle, t => grp.GroupTitle = t));
                        int gm = 0;
                        // Milestones are listed by SortOrder, and gm counts their position from
                        // one for the input labels.
                        foreach (var gmilestone in grp.Milestones.OrderBy(x => x.SortOrder).ToList())
                        {
                            gm++;
                            // A milestone with no live id that is also marked new was added on
                            // this page, so it may be edited whenever the group is, even if
                            // PlanPath.Rewordable would not accept it.
                            var resident = gmilestone.LiveMilestoneId is null && gmilestone.IsNew;
                            // Draft groups open every milestone for editing. Otherwise a milestone
                            // opens only when the group is labelled and the milestone is either
                            // resident or rewordable.
                            var room = draft || (labelled && (resident || PlanPath.Rewordable(gmilestone)));
                            var label = $"Step {n} group milestone {gm}";
                            if (room)
                            {
                                __builder.OpenElement(148, "div");
                                __builder.AddAttribute(149, "class", "rung");
                                __builder.AddAttribute(150, "data-new", "1");
                                // Keys each milestone row on its object, so removing one does not
                                // shift another row's input into its place.
                                __builder.SetKey(gmilestone);
                                __builder.AddMarkupContent(151, "<span class=\"k\" aria-hidden=\"true\"></span>\r\n                                        ");
                                __builder.OpenElement(152, "input");
                                __builder.AddAttribute(153, "class", "in");
                                __builder.AddAttribute(154, "aria-label", label);
                                __builder.AddAttribute(155, "placeholder", "One thing to get done");
                                __builder.AddAttribute(156, "maxlength", 300);
                                __builder.AddAttribute(157, "value", gmilestone.Description);
                                __builder.AddAttribute(158, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { gmilestone.Description = e.Value?.ToString(); Typed(o, gmilestone); }));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(159, "\r\n                                        ");
                                __builder.OpenElement(160, "span");
                                __builder.AddAttribute(161, "class", "mso");
                                __builder.AddContent(162, AidButtons(o, gmilestone, gmilestone.Description, label, t => gmilestone.Description = t));
                                // The take-out button needs more than one milestone in the group,
                                // so the last one cannot be removed here. For example, a group
                                // holding one new milestone shows no button.
                                if (grp.Milestones.Count > 1 && resident)
                                {
                                    __builder.OpenElement(163, "button");
                                    __builder.AddAttribute(164, "type", "button");
                                    __builder.AddAttribute(165, "title", "Take this milestone out of the group");
                                    __builder.AddAttribute(166, "aria-label", "Take " + label + " out of the group");
                                    __builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFromGroup(o, grp, gmilestone)));
                                    __builder.OpenComponent<DomainGlyph>(168);
                                    __builder.AddComponentParameter(169, "Kind", "x");
                                    __builder.AddComponentParameter(170, "Size", "14px");
                                    __builder.AddComponentParameter(171, "Stroke", "1.8");
                                    __builder.CloseComponent();
                                    __builder.CloseElement();
                                }
                                __builder.CloseElement();
                                __builder.CloseElement();
                                // This panel shares the milestone's RowAid with the buttons above,
                                // so switching mode there opens or closes it here.
                                __builder.AddContent(172, AidPanel(o, gmilestone, gmilestone.Description, label, t => gmilestone.Description = t));
                            }
                            else
                            {
                                __builder.OpenComponent<DomainRung>(173);
                                __builder.AddComponentParameter(174, "Filled", gmilestone.IsCompleted);
                                __builder.AddComponentParameter(175, "IsTick", true);
                                __builder.AddComponentParameter(176, "Text", gmilestone.Description);
                                __builder.AddComponentParameter(177, "Note", DomainPathSummary.MilestoneNote(gmilestone));
                                __builder.CloseComponent();
                            }
                            __builder.AddContent(178, Was(o, gmilestone.Description, gmilestone.LiveDescription, t => gmilestone.Description = t));
                        }
                        // Only draft groups can gain milestones on this page. The note beside the
                        // button states the rule that a group needs a worded milestone.
                        if (draft)
                        {
                            __builder.OpenElement(179, "span");
                            __builder.AddAttribute(180, "class", "dfb");
                            __builder.OpenElement(181, "button");
                            __builder.AddAttribute(182, "type", "button");
                            __builder.AddAttribute(183, "class", "asmt-lk");
                            __builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddToGroup(o, grp)));
                            __builder.OpenComponent<DomainGlyph>(185);
                            __builder.AddComponentParameter(186, "Kind", "plus");
                            __builder.AddComponentParameter(187, "Size", "12px");
                            __builder.AddComponentParameter(188, "Stroke", "1.8");
                            __builder.CloseComponent();
                            __builder.AddContent(189, "Add a milestone to the group");
                            __builder.CloseElement();
                            __builder.AddMarkupContent(190, "\r\n                                    ");
                            __builder.AddMarkupContent(191, "<span class=\"mut\">A group needs at least one worded milestone.</span>");
                            __builder.CloseElement();
                        }
                        break;

                    default:
                        var ladder = step.Ladder;
                        // The order from PlanPath.Rungs sets the rung numbers r shown below and
                        // used in labels.
                        var rungs = PlanPath.Rungs(ladder);
                        // Already false in view-only mode, so the input test below needs no
                        // separate view-only check for reworded rungs.
                        var editing = !ro && Editing(step.Row);
                        __builder.AddContent(192, Was(o, ladder.GroupTitle, ladder.LiveGroupTitle, t => ladder.GroupTitle = t));
                        __builder.OpenElement(193, "div");
                        __builder.AddAttribute(194, "class", "fld");
                        __builder.AddAttribute(195, "data-fill", "0");
                        __builder.AddMarkupContent(196, "<span class=\"lbl\">How many times a week it has to happen</span>\r\n                                ");
                        __builder.OpenComponent<AsmtChipPicker>(197);
                        __builder.AddComponentParameter(198, "Options", (IReadOnlyList<string>)Targets);
                        __builder.AddComponentParameter(199, "Single", true);
                        __builder.AddComponentParameter(200, "Label", "How many times a week it has to happen");
                        // The stored target is clamped to at least 1 before it is turned into the
                        // selected chip.
                        __builder.AddComponentParameter(201, "Selected", DomainVocab.One(Math.Max(1, ladder.ConsistencyTarget).ToString()));
                        // All chips are disabled when the page is view-only, and none when it is
                        // editable.
                        __builder.AddComponentParameter(202, "Disabled", (IReadOnlyCollection<string>)(ro ? Targets : null));
                        // The picker is single-select, so k is one option string. It is parsed and
                        // clamped to at least 1 before it is stored and the change is marked.
                        __builder.AddComponentParameter(203, "OnToggle", EventCallback.Factory.Create<string>(this, k => { ladder.ConsistencyTarget = Math.Max(1, int.Parse(k)); Touch(o); }));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        int r = 0;
                        foreach (var k in rungs)
                        {
                            r++;
                            // Keeps this rung's number from one for the RungMoves labels, which
                            // are built from it.
                            var rung = r;
                            // Whether PlanPath lets this rung move. Editable rows then get move
                            // buttons, and read-only rows show them through Actions.
                            var writable = !ro && PlanPath.RungMovable(ladder, k);
                            // A rung with no live id that is marked new was added on this page.
                            var placing = k.LiveMarkerId is null && k.IsNew;
                            // Rungs added on this page are editable whenever the page is. Other
                            // rungs need reword mode and PlanPath.Rewordable.
                            if ((placing && !ro) || (editing && PlanPath.Rewordable(k)))
                            {
                                var rlabel = $"Rung {r}";
                                __builder.OpenElement(204, "div");
                                __builder.AddAttribute(205, "class", "rung");
                                __builder.AddAttribute(206, "data-new", "1");
                                __builder.SetKey(k);
                                __builder.OpenElement(207, "span");
                                __builder.AddAttribute(208, "class", "k");
                                __builder.AddAttribute(209, "aria-hidden", "true");
                                __builder.AddContent(210, r);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(211, "\r\n                                        ");
                                __builder.OpenElement(212, "input");
                                __builder.AddAttribute(213, "class", "in");
                                __builder.AddAttribute(214, "aria-label", rlabel);
                                __builder.AddAttribute(215, "placeholder", "What they do at this rung");
                                __builder.AddAttribute(216, "maxlength", 500);
                                __builder.AddAttribute(217, "value", k.Description);
                                __builder.AddAttribute(218, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { k.Description = e.Value?.ToString(); Typed(o, k); }));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(219, "\r\n                                        ");
                                __builder.OpenElement(220, "span");
                                __builder.AddAttribute(221, "class", "mso");
                                __builder.AddContent(222, AidButtons(o, k, k.Description, rlabel, t => k.Description = t));
                                if (writable)
                                {
                                    __builder.AddContent(223, RungMoves(o, ladder, k, rung));
                                }
                                if (placing)
                                {
                                    // A draft ladder keeps its only rung, so no remove button
                                    // shows when it has one rung. On a non-draft ladder, a new
                                    // rung can be removed even when it is the only one.
                                    if (!draft || rungs.Count != 1)
                                    {
                                        __builder.OpenElement(224, "button");
                                        __builder.AddAttribute(225, "type", "button");
                                        __builder.AddAttribute(226, "title", "Remove");
                                        __builder.AddAttribute(227, "aria-label", $"Take rung {r} back out");
                                        __builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRung(o, ladder, k)));
                                        __builder.OpenComponent<DomainGlyph>(229);
                                        __builder.AddComponentParameter(230, "Kind", "x");
                                        __builder.AddComponentParameter(231, "Size", "14px");
                                        __builder.AddComponentParameter(232, "Stroke", "1.8");
                                        __builder.CloseComponent();
                                        __builder.CloseElement();
                                    }
                                }
                                __builder.CloseElement();
                                __builder.CloseElement();
                                // Reuses the rung's label so the panel names the same field as its
                                // input and buttons.
                                __builder.AddContent(233, AidPanel(o, k, k.Description, rlabel, t => k.Description = t));
                            }
                            else
                            {
                                __builder.OpenComponent<DomainRung>(234);
                                __builder.AddComponentParameter(235, "Filled", PlanStepTickRules.Reached(k));
                                __builder.AddComponentParameter(236, "Number", r);
                                __builder.AddComponentParameter(237, "Text", k.Description);
                                __builder.AddComponentParameter(238, "Note", DomainPathSummary.RungNote(k));
                                // A read-only rung shows either its journal line or its move
                                // buttons, never both. The journal line appears only when it
                                // cannot move.
                                __builder.AddComponentParameter(239, "Evidence", writable ? null : DomainPathSummary.JournalLine(k.JournalCount));
                                __builder.AddComponentParameter(240, "Actions", writable ? RungMoves(o, ladder, k, rung) : null);
                                // Keys the rung component on the marker object, so reordering
                                // keeps each rung's component state with its marker.
                                __builder.SetKey(k);
                                __builder.CloseComponent();
                            }
                            __builder.AddContent(241, Was(o, k.Description, k.LiveDescription, t => k.Description = t));
                        }
                        // Any ladder on an editable page can gain rungs, not only drafts. The
                        // worded-rung note is added only for drafts.
                        if (!ro)
                        {
                            __builder.OpenElement(242, "span");
                            __builder.AddAttribute(243, "class", "dfb");
                            __builder.OpenElement(244, "button");
                            __builder.AddAttribute(245, "type", "button");
                            __builder.AddAttribute(246, "class", "asmt-lk");
                            __builder.AddAttribute(247, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddRung(o, ladder)));
                            __builder.OpenComponent<DomainGlyph>(248);
                            __builder.AddComponentParameter(249, "Kind", "plus");
                            __builder.AddComponentParameter(250, "Size", "12px");
                            __builder.AddComponentParameter(251, "Stroke", "1.8");
                            __builder.CloseComponent();
                            __builder.AddContent(252, "Add a rung");
                            __builder.CloseElement();
                            if (draft)
                            {
                                __builder.AddMarkupContent(253, "<span class=\"mut\">A ladder needs at least one worded rung.</span>");
                            }
                            __builder.CloseElement();
                        }
                        break;
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The add buttons at the foot of the path are left out when the page is view-only.
            if (!ro)
            {
                __builder.OpenElement(254, "div");
                __builder.AddAttribute(255, "class", "dfb path-add");
                __builder.OpenElement(256, "button");
                __builder.AddAttribute(257, "type", "button");
                __builder.AddAttribute(258, "class", "btn");
                // Add runs the PlanPath change first and then Touch, so the recorded decision sees
                // the path with the new step already in it.
                __builder.AddAttribute(259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Add(() => PlanPath.AddMilestone(o, null), o)));
                __builder.OpenComponent<DomainGlyph>(260);
                __builder.AddComponentParameter(261, "Kind", "plus");
                __builder.AddComponentParameter(262, "Size", "12px");
                __builder.AddComponentParameter(263, "Stroke", "1.8");
                __builder.CloseComponent();
                __builder.AddContent(264, "Add a milestone");
                __builder.CloseElement();
                __builder.AddMarkupContent(265, "\r\n                ");
                __builder.OpenElement(266, "button");
                __builder.AddAttribute(267, "type", "button");
                __builder.AddAttribute(268, "class", "btn");
                __builder.AddAttribute(269, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Add(() => PlanPath.AddGroup(o, null, null), o)));
                __builder.OpenComponent<DomainGlyph>(270);
                __builder.AddComponentParameter(271, "Kind", "plus");
                __builder.AddComponentParameter(272, "Size", "12px");
                __builder.AddComponentParameter(273, "Stroke", "1.8");
                __builder.CloseComponent();
                __builder.AddContent(274, "Add a milestone group");
                __builder.CloseElement();
                __builder.AddMarkupContent(275, "\r\n                ");
                __builder.OpenElement(276, "button");
                __builder.AddAttribute(277, "type", "button");
                __builder.AddAttribute(278, "class", "btn");
                __builder.AddAttribute(279, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Add(() => PlanPath.AddLadder(o, null, null, 1), o)));
                __builder.OpenComponent<DomainGlyph>(280);
                __builder.AddComponentParameter(281, "Kind", "plus");
                __builder.AddComponentParameter(282, "Size", "12px");
                __builder.AddComponentParameter(283, "Stroke", "1.8");
                __builder.CloseComponent();
                __builder.AddContent(284, "Add a marker ladder");
                __builder.CloseElement();
                __builder.AddMarkupContent(285, "\r\n                ");
                __builder.OpenElement(286, "button");
                __builder.AddAttribute(287, "type", "button");
                __builder.AddAttribute(288, "class", "btn");
                // The same drafting flow as the header button, but with a brief asking for a new
                // ladder.
                __builder.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Draft(o, @"Suggest a new ladder for this goal.")));
                __builder.OpenComponent<DomainGlyph>(290);
                __builder.AddComponentParameter(291, "Kind", "sparkle");
                __builder.AddComponentParameter(292, "Size", "12px");
                __builder.CloseComponent();
                __builder.AddMarkupContent(293, "Suggest a ladder from the goal\r\n                ");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Reached when the place's ItemKey no longer resolves to a goal in the session.
            __builder.AddMarkupContent(294, "<div class=\"col\"><div class=\"c\"><div class=\"cb\"><span class=\"emp\">This goal is no longer on the assessment.</span></div></div></div>");
        }
    }

    /// <summary>
    /// The row's live wording with a way to put it back, shown only when the row
    /// has been reworded.
    /// </summary>
    private RenderFragment Was(PlanAssessmentObjectiveDto o, string now, string live, Action<string> set) => __builder =>
    {
        // Nothing is drawn unless PlanPath.Reworded reports that the current text differs from the
        // live text.
        if (!PlanPath.Reworded(now, live)) return;
        __builder.OpenElement(295, "div");
        __builder.AddAttribute(296, "class", "pwas");
        __builder.OpenElement(297, "span");
        __builder.AddContent(298, "Was: ");
        __builder.AddContent(299, string.IsNullOrWhiteSpace(live) ? "Not written" : live);
        __builder.CloseElement();
        // Reads the view-only flag when the fragment renders, not from the value captured by the
        // caller.
        if (!Session.IsViewOnly)
        {
            __builder.OpenElement(300, "button");
            __builder.AddAttribute(301, "type", "button");
            __builder.AddAttribute(302, "class", "asmt-lk");
            // Writes the live wording back through the row's setter and marks the change. The
            // row's aid entry is not touched.
            __builder.AddAttribute(303, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { set(live); Touch(o); }));
            __builder.AddContent(304, "Put back");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Copies the current place with only the page changed to the goal and the sub key cleared,
    /// then asks the session to navigate there.
    /// </summary>
    private void BackToGoal() => Session.GoTo(Session.Place with { Page = DomainPage.Goal, SubKey = null });

    /// <summary>
    /// Returns null for a row that has never had a panel opened or a version accepted.
    /// </summary>
    private RowAid Peek(object row) => _aids.GetValueOrDefault(row);

    private bool Editing(object row) => _editing.Contains(row);

    private void ToggleEdit(object row)
    {
        // Remove returns false when the row is absent, so one call flips its membership either
        // way.
        if (!_editing.Remove(row)) _editing.Add(row);
    }

    // -- Editing and adjusting ---------------------------------------------------

    /// <summary>Records a saved goal as edited, applies the decision, and marks the session changed.</summary>
    private void Touch(PlanAssessmentObjectiveDto o)
    {
        // Only goals that are saved, meaning not new and with an id, get "edited" recorded once
        // and the decision applied. New goals only mark the session changed.
        if (!o.IsNew && o.ObjectiveId.HasValue)
        {
            var extras = Session.ObjectiveExtras(o.Key);
            if (!extras.Recorded.Contains("edited")) extras.Recorded.Add("edited");
            DomainVocab.ApplyDecision(Session, o);
        }
        Session.MarkChanged();
    }

    /// <summary>
    /// Typing over a row drops the undo of any version it took earlier, so the
    /// words the resident typed are the ones kept.
    /// </summary>
    private void Typed(PlanAssessmentObjectiveDto o, object row)
    {
        // A row with no aid entry simply skips the reset.
        _aids.TryGetValue(row, out var aid);
        if (aid is not null) aid.Undo = null;
        Touch(o);
    }

    private void Add(Action add, PlanAssessmentObjectiveDto o)
    {
        // The action is run before Touch, so the change is in place when it is recorded.
        add();
        Touch(o);
    }

    private void Move(PlanAssessmentObjectiveDto o, object row, int delta)
    {
        PlanPath.Move(o, row, delta);
        Touch(o);
    }

    private void Remove(PlanAssessmentObjectiveDto o, object row)
    {
        PlanPath.Remove(o, row);
        // Drops the row's panel and undo so they do not stay in the map after the row is gone.
        _aids.Remove(row);
        Touch(o);
    }

    private void AddToGroup(PlanAssessmentObjectiveDto o, PlanAssessmentMilestoneGroupDto g)
    {
        // The new milestone starts marked new with no live id, which makes it resident and
        // editable once rendered. The path is renumbered before the change is marked.
        g.Milestones.Add(new PlanAssessmentMilestoneDto { IsNew = true });
        PlanPath.Renumber(o);
        Touch(o);
    }

    private void RemoveFromGroup(PlanAssessmentObjectiveDto o, PlanAssessmentMilestoneGroupDto g, PlanAssessmentMilestoneDto m)
    {
        // Removed by reference from the group's list, then the aid entry is dropped and the path
        // renumbered.
        g.Milestones.Remove(m);
        _aids.Remove(m);
        PlanPath.Renumber(o);
        Touch(o);
    }

    private void AddRung(PlanAssessmentObjectiveDto o, PlanAssessmentMarkerGroupDto g)
    {
        // The new rung goes after the highest SortOrder. Orders 0, 1 and 4 give 5, and an empty
        // ladder starts at 0 because the default of -1 plus one is 0.
        g.Markers.Add(new PlanAssessmentMarkerDto { IsNew = true, SortOrder = (g.Markers.Select(k => k.SortOrder).DefaultIfEmpty(-1)).Max() + 1 });
        Touch(o);
    }

    private void RemoveRung(PlanAssessmentObjectiveDto o, PlanAssessmentMarkerGroupDto g, PlanAssessmentMarkerDto k)
    {
        // Unlike group milestones, rungs are not renumbered here after removal.
        g.Markers.Remove(k);
        _aids.Remove(k);
        Touch(o);
    }

    private void MoveRung(PlanAssessmentObjectiveDto o, PlanAssessmentMarkerGroupDto g, PlanAssessmentMarkerDto k, int delta)
    {
        // Reordering is left to PlanPath.MoveRung. RungMoves disables a direction that CanMoveRung
        // refuses.
        PlanPath.MoveRung(g, k, delta);
        Touch(o);
    }

    // -- Draft and suggest -------------------------------------------------------

    /// <summary>
    /// Asks the session for a drafting flow on the goal, with an optional brief
    /// saying what to propose.
    /// </summary>
    private void Draft(PlanAssessmentObjectiveDto o, string brief = null)
        => Session.RequestFlow(new AssessmentFlowRequest(
            "draft", o.Key, brief, !string.IsNullOrWhiteSpace(o.Statement)));

    /// <summary>
    /// Asks for the rest of the ladder: the rungs that come after its last one.
    /// </summary>
    private void SuggestRest(PlanAssessmentObjectiveDto o, PlanAssessmentMarkerGroupDto g)
        => Draft(o, "Suggest the rest of the ladder \"" + g.GroupTitle?.Trim() + "\": the rungs that come after its last one.");

    // -- Grammar and Adjust, one panel at a time ---------------------------------

    private void ToggleAid(object row, string mode)
    {
        // The entry is created on first use. Clicking the open mode closes it, and clicking the
        // other mode switches to it. For example, "adj" then "gram" gives "gram", and "gram" again
        // gives null.
        if (!_aids.TryGetValue(row, out var aid)) _aids[row] = aid = new RowAid();
        aid.Mode = aid.Mode == mode ? null : mode;
    }

    private void CloseAid(object row)
    {
        // Does nothing for a row with no entry, and leaves any pending Undo in place.
        if (Peek(row) is { } aid) aid.Mode = null;
    }

    /// <summary>Takes the proposed version and lets the resident put the words back.</summary>
    private void UseAid(PlanAssessmentObjectiveDto o, object row, string was, string text, Action<string> set)
    {
        // The original text is the wording captured when the panel rendered. A null original is
        // stored as an empty string, so Undo still shows and would restore an empty text.
        if (!_aids.TryGetValue(row, out var aid)) _aids[row] = aid = new RowAid();
        aid.Undo = was ?? string.Empty;
        aid.Mode = null;
        set(text);
        Touch(o);
    }

    private void UndoAid(PlanAssessmentObjectiveDto o, object row, Action<string> set)
    {
        // Returns early when the row has no entry or no pending undo, so there is a single level
        // of undo.
        if (Peek(row) is not { Undo: { } was } aid) return;
        // Undo is cleared before the text is restored, so the button is gone on the next render.
        aid.Undo = null;
        set(was);
        Touch(o);
    }

    private RenderFragment AidButtons(PlanAssessmentObjectiveDto o, object row, string text, string label, Action<string> set) => __builder =>
    {
        // Adjust and Grammar are offered only when there is text to work on. Undo is checked
        // separately below, so it can appear on a blank row.
        if (!string.IsNullOrWhiteSpace(text))
        {
            var mode = Peek(row)?.Mode;
            __builder.OpenElement(305, "button");
            __builder.AddAttribute(306, "type", "button");
            // Each button shows as pressed and expanded only while its own mode is the row's open
            // panel.
            __builder.AddAttribute(307, "data-on", mode == "adj" ? "1" : "0");
            __builder.AddAttribute(308, "aria-expanded", mode == "adj" ? "true" : "false");
            __builder.AddAttribute(309, "title", "Adjust: say what should change and read the version it proposes");
            __builder.AddAttribute(310, "aria-label", "Adjust " + label);
            __builder.AddAttribute(311, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAid(row, "adj")));
            __builder.OpenComponent<DomainGlyph>(312);
            __builder.AddComponentParameter(313, "Kind", "sparkle");
            __builder.AddComponentParameter(314, "Size", "14px");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(315, "\r\n                ");
            __builder.OpenElement(316, "button");
            __builder.AddAttribute(317, "type", "button");
            __builder.AddAttribute(318, "data-on", mode == "gram" ? "1" : "0");
            __builder.AddAttribute(319, "aria-expanded", mode == "gram" ? "true" : "false");
            __builder.AddAttribute(320, "title", "Grammar: punctuation and spelling only, no wording changed");
            __builder.AddAttribute(321, "aria-label", "Check the punctuation and spelling of " + label);
            __builder.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAid(row, "gram")));
            __builder.OpenComponent<DomainGlyph>(323);
            __builder.AddComponentParameter(324, "Kind", "grammar");
            __builder.AddComponentParameter(325, "Size", "14px");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // Shown whenever an accepted version can be taken back, until UndoAid or Typed clears it.
        if (Peek(row)?.Undo is not null)
        {
            __builder.OpenElement(326, "button");
            __builder.AddAttribute(327, "type", "button");
            __builder.AddAttribute(328, "title", "Undo");
            __builder.AddAttribute(329, "aria-label", "Undo the change to " + label);
            __builder.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UndoAid(o, row, set)));
            __builder.OpenComponent<DomainGlyph>(331);
            __builder.AddComponentParameter(332, "Kind", "undo");
            __builder.AddComponentParameter(333, "Size", "14px");
            __builder.AddComponentParameter(334, "Stroke", "1.7");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    };

    private RenderFragment AidPanel(PlanAssessmentObjectiveDto o, object row, string text, string label, Action<string> set) => __builder =>
    {
        // A row with no entry, or with Mode null, draws no panel.
        switch (Peek(row)?.Mode)
        {
            case "adj":
                __builder.OpenComponent<AsmtAdjust>(335);
                __builder.AddComponentParameter(336, "Text", text);
                __builder.AddComponentParameter(337, "FieldLabel", label);
                __builder.AddComponentParameter(338, "ClientFirstName", Session.FirstName);
                // Passes the text as it was when the panel rendered as the undo value, then
                // applies the accepted version.
                __builder.AddComponentParameter(339, "OnUse", EventCallback.Factory.Create<string>(this, t => UseAid(o, row, text, t, set)));
                __builder.AddComponentParameter(340, "OnClose", EventCallback.Factory.Create(this, () => CloseAid(row)));
                __builder.CloseComponent();
                break;
            case "gram":
                __builder.OpenComponent<AsmtRowGrammar>(341);
                // The grammar panel is given an empty string for null text, while the adjust panel
                // receives the text as it is.
                __builder.AddComponentParameter(342, "Text", text ?? string.Empty);
                __builder.AddComponentParameter(343, "Label", label);
                __builder.AddComponentParameter(344, "OnUse", EventCallback.Factory.Create<string>(this, t => UseAid(o, row, text, t, set)));
                __builder.AddComponentParameter(345, "OnClose", EventCallback.Factory.Create(this, () => CloseAid(row)));
                __builder.CloseComponent();
                break;
        }
    };

    /// <summary>The up and down buttons of a rung, each disabled where the ladder ends.</summary>
    private RenderFragment RungMoves(PlanAssessmentObjectiveDto o, PlanAssessmentMarkerGroupDto ladder, PlanAssessmentMarkerDto k, int r) => __builder =>
    {
        __builder.AddMarkupContent(346, "\r\n            ");
        __builder.OpenElement(347, "button");
        __builder.AddAttribute(348, "type", "button");
        // Each button is disabled on its own when PlanPath.CanMoveRung refuses that direction,
        // such as moving the top rung up.
        __builder.AddAttribute(349, "disabled", !PlanPath.CanMoveRung(ladder, k, -1));
        __builder.AddAttribute(350, "title", "Move up");
        __builder.AddAttribute(351, "aria-label", $"Move rung {r} up");
        __builder.AddAttribute(352, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveRung(o, ladder, k, -1)));
        __builder.OpenComponent<DomainGlyph>(353);
        __builder.AddComponentParameter(354, "Kind", "up");
        __builder.AddComponentParameter(355, "Size", "14px");
        __builder.AddComponentParameter(356, "Stroke", "2");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(357, "\r\n            ");
        __builder.OpenElement(358, "button");
        __builder.AddAttribute(359, "type", "button");
        __builder.AddAttribute(360, "disabled", !PlanPath.CanMoveRung(ladder, k, 1));
        __builder.AddAttribute(361, "title", "Move down");
        __builder.AddAttribute(362, "aria-label", $"Move rung {r} down");
        // Both buttons go through MoveRung, so every rung move is followed by Touch.
        __builder.AddAttribute(363, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveRung(o, ladder, k, 1)));
        __builder.OpenComponent<DomainGlyph>(364);
        __builder.AddComponentParameter(365, "Kind", "down");
        __builder.AddComponentParameter(366, "Size", "14px");
        __builder.AddComponentParameter(367, "Stroke", "2");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(368, "\r\n        ");
    };
}
