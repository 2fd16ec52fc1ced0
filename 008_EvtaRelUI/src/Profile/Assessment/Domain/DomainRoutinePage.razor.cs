/*
 * Renders one routine of an assessment record as a Blazor component, with the render tree built by
 * hand. The record comes from Session.Place.ItemKey and the routine's position from
 * Session.Place.SubKey. The page shows a header strip for stepping between routines, an optional
 * card for a drafted suggestion, and two folds that edit the routine object in place. Each field
 * change goes through Edit, which does nothing in view-only mode, tags a record already on the
 * plan as edited, and marks the session changed. SuggestAsync saves the session and asks the API
 * for a draft, and Use copies the draft in through Edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// One routine on the record: a task staff do for the goal or support need it sits under.
/// Two steps: the task (its name, the window it can be done in, its days, when the team
/// leader is told it slips, and whether it can wait a shift) then what staff do (the
/// instructions and the safeguards).
/// </summary>
public class DomainRoutinePage : ComponentBase
{
    // The assessment the page is part of, and the API it asks for suggestions.
    [Parameter][EditorRequired] public AssessmentSession Session { get; set; } = default!;
    /// <summary>
    /// Used only by SuggestAsync, to request a drafted routine for the record.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    // The periods an as-needed routine can be counted over, with the word for each.
    private static readonly (MyPlanFrequencyPeriod Period, string Label)[] TargetPeriods =
    [
        (MyPlanFrequencyPeriod.Day, "day"),
        (MyPlanFrequencyPeriod.Week, "week"),
        (MyPlanFrequencyPeriod.Fortnight, "fortnight"),
        (MyPlanFrequencyPeriod.Month, "month"),
    ];

    // The window names, with the words for each from DomainVocab: the name and the note
    // on its card.
    private static readonly List<string> WhenKeys =
        DomainVocab.Whens.Select(w => w.Value.ToString()).ToList();
    /// <summary>
    /// Keyed by the same strings as WhenKeys, so the chip picker can look up each option's label.
    /// ToDictionary throws if two windows give the same key, and that would fail the type's static
    /// setup.
    /// </summary>
    private static readonly Dictionary<string, string> WhenLabels =
        DomainVocab.Whens.ToDictionary(w => w.Value.ToString(), w => w.Label);
    /// <summary>
    /// TapWindow turns a picked key back into a window with Enum.Parse&lt;MyPlanPreferredTime&gt;,
    /// so every key has to be the name of a value of that enum.
    /// </summary>
    private static readonly Dictionary<string, string> WhenNotes =
        DomainVocab.Whens.ToDictionary(w => w.Value.ToString(), w => w.Hint);
    // Whether the record's What staff do is shown in full under the heading.
    private bool _ctxOpen = false;
    // The draft on offer, the routine it was drawn for, and the line a failed suggestion replies with.
    private PlanAssessmentRoutineDto? _sugFor;
    private PlanDraftRoutineDto? _suggestion;
    /// <summary>
    /// Set while a request is in flight. It stops a second request from starting and disables the
    /// Suggest button.
    /// </summary>
    private bool _suggesting;
    /// <summary>
    /// Cleared each time a new request starts, and by Discard.
    /// </summary>
    private string? _sugFailure;
    // The line a window change replies with, and the routine it is about.
    private string? _whenSays;
    /// <summary>
    /// Set on every tap, before the choice is checked. A refusal and a notice therefore both show
    /// only under the routine that was tapped.
    /// </summary>
    private PlanAssessmentRoutineDto? _whenSaysFor;

    /// <summary>
    /// Sequence numbers are fixed literals for each source position so Blazor can diff renders. The
    /// fallback panel uses 372–383 and Glyph uses 384–386, so they never clash with the main tree's
    /// 0–371.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // SubKey holds the routine's index as text, written by GoTo. A record that is gone, a
        // SubKey that is not a number, or an index outside the list all lead to the fallback
        // panel.
        var owner = Session.Objective(Session.Place.ItemKey);
        if (owner is null || !int.TryParse(Session.Place.SubKey, out var index)
            || index < 0 || index >= owner.Routines.Count)
        {
            // Fallback panel, shown when the record or routine can't be found: a short notice and
            // a Back link.
            builder.OpenElement(372, "div");
            builder.AddAttribute(373, "class", "col");
            builder.OpenElement(374, "div");
            builder.AddAttribute(375, "class", "c");
            builder.OpenElement(376, "div");
            builder.AddAttribute(377, "class", "cb");
            builder.AddMarkupContent(378, "<span class=\"emp\">This routine is no longer on the assessment.</span> ");
            builder.OpenElement(379, "button");
            builder.AddAttribute(380, "type", "button");
            builder.AddAttribute(381, "class", "asmt-lk");
            builder.AddAttribute(382, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddContent(383, "Back");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The lambdas below capture this DTO and change its properties directly. No copy is made,
        // so every edit lands on the session's own routine list.
        var r = owner.Routines[index];
        // When true, the Suggest and Adjust buttons are left out and every input is made read-only
        // or disabled. Edit and TapWindow also check view-only mode themselves.
        var ro = Session.IsViewOnly;
        // The page describes the record it is under in its own words: the goal or the
        // support need the routine is a part of, and the routines set beside it.
        var isNeed = owner.ObjectiveType == MyPlanObjectiveType.SupportNeed;
        var noun = isNeed ? "support need" : "goal";

        // Keys the remembered open section and the element ids by position. For example, record
        // key "g3" and index 2 give "g3|r2", and the task input's id becomes "task-g3|r2".
        var key = $"{owner.Key}|r{index}";
        var atTask = !string.IsNullOrWhiteSpace(r.TaskName);
        var atHow = !string.IsNullOrWhiteSpace(r.Instructions);
        // Default section when DomainVocab.OpenSectionOr has none: no task name gives "task", a
        // task name without instructions gives "how", and a routine with both gives "task".
        var open = DomainVocab.OpenSectionOr(Session, key, atTask ? atHow ? "task" : "how"
            : "task");
        // A Must do routine hides the telling controls further down, because its misses are
        // already told.
        var must = r.Priority == MyPlanRoutinePriority.TeamLeaderMustKnow;

        // A blank routine offers a suggestion; one with something in it offers an adjustment.
        var blank = RoutineWalk.IsBlank(r);
        // The draft on offer, for the routine it was drawn for.
        var suggestion = ReferenceEquals(_sugFor, r) ? _suggestion : null;

        // Header strip: the routine's position, its neighbours, a way back to the record, and the
        // Suggest or Adjust button.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "colw rout-page");
        builder.AddAttribute(2, "data-sub", "1");
        builder.OpenComponent<DomainSubHead>(3);
        builder.AddComponentParameter(4, "Word", "Routine");
        // The position among the record's routines, worked out by RoutineWalk.Of.
        builder.AddComponentParameter(5, "Of", RoutineWalk.Of(index, owner.Routines.Count));
        builder.AddComponentParameter(6, "Carousel", true);
        // Side returns null when index is 0, so the first routine has no Previous entry.
        builder.AddComponentParameter(7, "Previous", Side(owner, index - 1, "Previous"));
        builder.AddComponentParameter(8, "Next", NextSide(owner, index, ro));
        builder.AddComponentParameter(9, "GroupLabel", "Routines on this " + noun);
        builder.AddComponentParameter(10, "BackTo", "the " + noun);
        builder.AddComponentParameter(11, "OnBack", EventCallback.Factory.Create(this, Back));
        builder.AddComponentParameter(12, "Title", RoutineWalk.Name(r));
        // A blank routine gets Suggest and any other routine gets Adjust. In view-only mode
        // neither is drawn.
        builder.AddAttribute(13, "Right", (RenderFragment)(right =>
        {
            if (!ro && blank)
            {
                right.OpenElement(14, "button");
                right.AddAttribute(15, "type", "button");
                right.AddAttribute(16, "class", "ob");
                // Shown as active while a draft is loading and while one is on offer.
                right.AddAttribute(17, "data-on", suggestion is not null || _suggesting ? "1" : "0");
                right.AddAttribute(18, "disabled", _suggesting);
                right.AddAttribute(19, "title", "Suggest this routine from what the record says. It shows on the page first.");
                // SuggestAsync returns a Task. ComponentBase re-renders when the handler first
                // yields and again when it completes, so the loading card appears and is later
                // replaced.
                right.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => SuggestAsync(owner, index, r)));
                right.OpenComponent<DomainGlyph>(21);
                right.AddComponentParameter(22, "Kind", "sparkle");
                right.AddComponentParameter(23, "Size", "12px");
                right.CloseComponent();
                right.AddMarkupContent(24, "Suggest ");
                right.CloseElement();
            }
            else if (!ro)
            {
                right.OpenElement(25, "button");
                right.AddAttribute(26, "type", "button");
                right.AddAttribute(27, "class", "ob");
                right.AddAttribute(28, "title", "Say what should change and read the version it proposes before it goes in.");
                // Adjust does not draft on this page. It asks the session to run the
                // "draft-routine" flow for this record, passing the routine's index.
                right.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Session.RequestFlow(new AssessmentFlowRequest("draft-routine",
                        owner.Key, null, false, Routine: index))));
                right.OpenComponent<DomainGlyph>(30);
                right.AddComponentParameter(31, "Kind", "sparkle");
                right.AddComponentParameter(32, "Size", "12px");
                right.CloseComponent();
                right.AddMarkupContent(33, "Adjust ");
                right.CloseElement();
            }
        }));
        // Shows the record the routine sits under. Its What staff do text can be expanded in place
        // when the record has any.
        builder.AddAttribute(34, "Under", (RenderFragment)(under =>
        {
            under.OpenElement(35, "span");
            under.AddAttribute(36, "class", "rtu-k");
            under.AddContent(37, "For this ");
            under.AddContent(38, noun);
            under.CloseElement();
            under.AddMarkupContent(39, " ");
            under.OpenElement(40, "span");
            under.AddAttribute(41, "class", "rtu-o");
            // An unnamed record is shown as "New support need" or "New goal", matching isNeed.
            under.AddContent(42, string.IsNullOrWhiteSpace(owner.Statement)
                ? (isNeed ? "New support need" : "New goal")
                : owner.Statement);
            under.CloseElement();
            if (!string.IsNullOrWhiteSpace(owner.WhatStaffDo))
            {
                under.OpenElement(43, "button");
                under.AddAttribute(44, "type", "button");
                under.AddAttribute(45, "class", "rtu-x");
                under.AddAttribute(46, "data-x", _ctxOpen ? "1" : "0");
                under.AddAttribute(47, "aria-expanded", _ctxOpen ? "true" : "false");
                under.AddAttribute(48, "title", "What staff do on this " + noun);
                // Toggles a field, so the expanded state lasts across re-renders until it is
                // tapped again.
                under.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => _ctxOpen = !_ctxOpen));
                under.AddMarkupContent(50, "<b>What staff do</b>");
                under.OpenElement(51, "span");
                under.AddContent(52, RoutineWalk.Lines(owner.WhatStaffDo));
                under.CloseElement();
                under.CloseElement();
            }
        }));
        // Keying the header by the routine object makes Blazor build a fresh header when the page
        // moves to another routine, rather than reusing the old one's state.
        builder.SetKey(r);
        builder.CloseComponent();

        // At most one card shows, in this order: loading, then failure, then draft. SuggestAsync
        // clears the failure and the draft before it sets the loading flag.
        if (_suggesting && ReferenceEquals(_sugFor, r))
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "c rtu-sug");
            builder.AddAttribute(55, "aria-live", "polite");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "cb");
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "lbl rtu-sh");
            builder.OpenComponent<DomainGlyph>(60);
            builder.AddComponentParameter(61, "Kind", "sparkle");
            builder.AddComponentParameter(62, "Size", "12px");
            builder.CloseComponent();
            builder.AddMarkupContent(63, "Raldalio is reading What staff do and the journals…");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_sugFailure is { } failure && ReferenceEquals(_sugFor, r))
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "c rtu-sug");
            builder.AddAttribute(66, "role", "alert");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "cb");
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "sec");
            builder.AddContent(71, failure);
            builder.CloseElement();
            builder.AddMarkupContent(72, " ");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "dfb");
            builder.AddMarkupContent(75, "<span class=\"grow\"></span>");
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "type", "button");
            builder.AddAttribute(78, "class", "asmt-lk");
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Discard));
            builder.AddContent(80, "Close");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (suggestion is not null)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "c rtu-sug");
            builder.AddAttribute(83, "aria-live", "polite");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "cb");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "dfb");
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "lbl rtu-sh");
            builder.OpenComponent<DomainGlyph>(90);
            builder.AddComponentParameter(91, "Kind", "sparkle");
            builder.AddComponentParameter(92, "Size", "12px");
            builder.CloseComponent();
            builder.AddContent(93, "Raldalio suggests");
            builder.CloseElement();
            builder.AddMarkupContent(94, " <span class=\"grow\"></span> ");
            builder.AddMarkupContent(95, "<span class=\"mut\">From What staff do and the journals. Nothing is written until you use it.</span>");
            builder.CloseElement();
            builder.AddMarkupContent(96, " ");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "rtu-sg");
            foreach (var (k, v) in RoutineWalk.SuggestionRows(suggestion))
            {
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "rtu-sk");
                builder.AddContent(101, k);
                builder.CloseElement();
                builder.OpenElement(102, "span");
                builder.AddAttribute(103, "class", "rtu-sv");
                builder.AddContent(104, v);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(105, " ");
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "dfb");
            builder.OpenElement(108, "button");
            builder.AddAttribute(109, "type", "button");
            builder.AddAttribute(110, "class", "btn");
            builder.AddAttribute(111, "data-v", "pri");
            // Uses the draft captured at render time, which is the one on screen.
            builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Use(owner, r, suggestion)));
            builder.OpenComponent<AsmtGlyph>(113);
            builder.AddComponentParameter(114, "Kind", "tick");
            builder.AddComponentParameter(115, "Size", "12px");
            builder.AddComponentParameter(116, "Stroke", 2.4);
            builder.CloseComponent();
            builder.AddContent(117, "Use it");
            builder.CloseElement();
            builder.AddMarkupContent(118, " <span class=\"grow\"></span> ");
            builder.OpenElement(119, "button");
            builder.AddAttribute(120, "type", "button");
            builder.AddAttribute(121, "class", "asmt-lk");
            builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Discard));
            builder.AddContent(123, "Discard");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Column holding both folds and, for a new routine, the link that takes it back out.
        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "class", "col");

        // Step one, the task: what staff do, in a few words, the window it can be done in
        // and the days it may be done on.
        builder.OpenComponent<AsmtFold>(126);
        builder.AddComponentParameter(127, "TodoLabel", "Add");
        builder.AddComponentParameter(128, "Key", "task");
        builder.AddComponentParameter(129, "Label", "The task");
        builder.AddComponentParameter(130, "Icon", Glyph("time"));
        builder.AddComponentParameter(131, "State", open == "task" ? AsmtFoldState.Now
            : atTask ? AsmtFoldState.Done
            : AsmtFoldState.Todo);
        builder.AddComponentParameter(132, "Ask", "What the task is, the window it can be done in, and on which days");
        // The summary the fold shows when shut. It is empty until the task has a name.
        builder.AddComponentParameter(133, "Answers", TaskAnswers(r));
        builder.AddComponentParameter(134, "OnOpen", EventCallback.Factory.Create(this,
            () => DomainVocab.SetOpenSection(Session, key, "task")));
        builder.AddComponentParameter(135, "FooterNote", "Section 1 of 2");
        builder.AddComponentParameter(136, "CompleteLabel", "Next: What staff do");
        // Completing the task step opens the What staff do step. The change is stored under the
        // same key, so it lasts across renders.
        builder.AddComponentParameter(137, "OnComplete", EventCallback.Factory.Create(this,
            () => DomainVocab.SetOpenSection(Session, key, "how")));
        builder.AddAttribute(138, "ChildContent", (RenderFragment)(fold =>
        {
            fold.OpenElement(139, "div");
            fold.AddAttribute(140, "class", "fld");
            fold.AddAttribute(141, "data-fill", "0");
            fold.OpenElement(142, "label");
            fold.AddAttribute(143, "class", "lbl");
            fold.AddAttribute(144, "for", "task-" + key);
            fold.AddContent(145, "The task");
            fold.CloseElement();
            fold.AddMarkupContent(146, " ");
            fold.OpenElement(147, "input");
            fold.AddAttribute(148, "id", "task-" + key);
            fold.AddAttribute(149, "class", "in");
            fold.AddAttribute(150, "placeholder", "What staff do, in a few words.");
            fold.AddAttribute(151, "maxlength", 200);
            fold.AddAttribute(152, "value", r.TaskName);
            fold.AddAttribute(153, "readonly", ro);
            // Runs on every keystroke, so each one goes through Edit and marks the session
            // changed. A null event value leaves TaskName null.
            fold.AddAttribute(154, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Edit(owner, () => r.TaskName = e.Value?.ToString())));
            fold.CloseElement();
            fold.CloseElement();

            fold.AddMarkupContent(155, " ");
            fold.OpenElement(156, "div");
            fold.AddAttribute(157, "class", "rung");
            fold.AddAttribute(158, "data-alert", "1");
            fold.OpenElement(159, "button");
            fold.AddAttribute(160, "type", "button");
            fold.AddAttribute(161, "class", "k");
            fold.AddAttribute(162, "data-f", must ? "1" : "0");
            fold.AddAttribute(163, "role", "switch");
            fold.AddAttribute(164, "aria-checked", must ? "true" : "false");
            fold.AddAttribute(165, "aria-label", "Must do");
            fold.AddAttribute(166, "disabled", ro);
            // PlanRoutineGauge.Switched works out the new priority from the wanted state and the
            // current one. The toggle never sets the priority directly.
            fold.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Edit(owner, () => r.Priority =
                    PlanRoutineGauge.Switched(!must, r.Priority))));
            if (must)
            {
                fold.OpenComponent<AsmtGlyph>(168);
                fold.AddComponentParameter(169, "Kind", "tick");
                fold.AddComponentParameter(170, "Size", "12px");
                fold.AddComponentParameter(171, "Stroke", 2.4);
                fold.CloseComponent();
            }
            fold.CloseElement();
            fold.AddMarkupContent(172, " ");
            fold.AddMarkupContent(173, "<span>Must do</span> ");
            fold.OpenElement(174, "i");
            // The note beside Must do depends on the routine's window.
            fold.AddContent(175, PlanRoutineGauge.MustDoWords(r.PreferredTime));
            fold.CloseElement();
            fold.CloseElement();

            fold.AddMarkupContent(176, " ");
            fold.OpenElement(177, "div");
            fold.AddAttribute(178, "class", "fld");
            fold.AddAttribute(179, "data-fill", "0");
            fold.AddMarkupContent(180, "<span class=\"lbl\">When it can be done</span> ");
            fold.OpenComponent<AsmtChipPicker>(181);
            // All options are passed to Disabled in view-only mode. Otherwise Disabled is null, so
            // every option can be tapped.
            fold.AddComponentParameter(182, "Options", (IReadOnlyList<string>)WhenKeys);
            fold.AddComponentParameter(183, "Labels", (IReadOnlyDictionary<string, string>)WhenLabels);
            fold.AddComponentParameter(184, "Notes", (IReadOnlyDictionary<string, string>)WhenNotes);
            fold.AddComponentParameter(185, "Presentation", "cards");
            fold.AddComponentParameter(186, "Label", "When it can be done");
            fold.AddComponentParameter(187, "Selected", WhenPicked(r));
            fold.AddComponentParameter(188, "Disabled", ro ? (IReadOnlyCollection<string>)WhenKeys : null);
            // The tapped key is parsed back into a window, then TapWindow checks it and may refuse
            // it.
            fold.AddComponentParameter(189, "OnToggle", EventCallback.Factory.Create<string>(this,
                k => TapWindow(owner, r, Enum.Parse<MyPlanPreferredTime>(k))));
            fold.CloseComponent();
            fold.AddMarkupContent(190, " ");
            fold.OpenElement(191, "p");
            fold.AddAttribute(192, "class", "rtg-note");
            // Describes the routine's current window range in words, from both its start and its
            // Until.
            fold.AddContent(193, Raldalio.Core.Plan.RoutineWindows.Words(r.PreferredTime, r.PreferredTimeUntil));
            fold.CloseElement();
            // Only shown when the last window tap was on this routine.
            if (_whenSays is { } sys && ReferenceEquals(_whenSaysFor, r))
            {
                fold.OpenElement(194, "p");
                fold.AddAttribute(195, "class", "rtg-note");
                fold.AddAttribute(196, "role", "status");
                fold.AddContent(197, sys);
                fold.CloseElement();
            }
            fold.CloseElement();

            fold.AddMarkupContent(198, " ");
            fold.OpenElement(199, "div");
            fold.AddAttribute(200, "class", "fld");
            fold.AddAttribute(201, "data-fill", "0");
            fold.OpenElement(202, "span");
            fold.AddAttribute(203, "class", "lbl");
            fold.AddAttribute(204, "id", "days-" + key);
            fold.AddContent(205, "Days");
            fold.CloseElement();
            fold.AddMarkupContent(206, " ");
            fold.OpenElement(207, "div");
            fold.AddAttribute(208, "class", "dmdays");
            fold.AddAttribute(209, "role", "group");
            fold.AddAttribute(210, "aria-labelledby", "days-" + key);
            // Each day button reads one flag from the Days bit set.
            foreach (var day in DomainVocab.Days)
            {
                var on = r.Days.HasFlag(day.Value);
                fold.OpenElement(211, "button");
                fold.AddAttribute(212, "type", "button");
                fold.AddAttribute(213, "class", "dmday");
                fold.AddAttribute(214, "data-on", on ? "true" : "false");
                fold.AddAttribute(215, "aria-pressed", on ? "true" : "false");
                fold.AddAttribute(216, "disabled", ro);
                // XOR flips just this day's bit. For example, Days of Monday and Wednesday with
                // Wednesday tapped leaves only Monday. The foreach variable is fresh each time
                // round, so each button flips its own day.
                fold.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Edit(owner, () => r.Days ^= day.Value)));
                fold.OpenElement(218, "span");
                fold.AddAttribute(219, "class", "dmk");
                fold.AddAttribute(220, "aria-hidden", "true");
                if (on)
                {
                    fold.OpenComponent<AsmtGlyph>(221);
                    fold.AddComponentParameter(222, "Kind", "tick");
                    fold.AddComponentParameter(223, "Size", "11px");
                    fold.AddComponentParameter(224, "Stroke", 2.6);
                    fold.CloseComponent();
                }
                fold.CloseElement();
                fold.AddMarkupContent(225, " ");
                fold.AddContent(226, day.Label);
                fold.CloseElement();
            }
            fold.CloseElement();
            fold.CloseElement();

            // Telling is only offered for routines that are not Must do.
            if (!must)
            {
                // Worked out from the priority, the window and the stored targets by
                // PlanRoutineGauge.Tells, not read from a single stored flag.
                var tells = PlanRoutineGauge.Tells(r.Priority, r.PreferredTime,
                    r.TargetDone, r.TargetOutOf, r.TargetTimes);
                fold.OpenElement(227, "div");
                fold.AddAttribute(228, "class", "rung");
                fold.OpenElement(229, "button");
                fold.AddAttribute(230, "type", "button");
                fold.AddAttribute(231, "class", "k");
                fold.AddAttribute(232, "data-f", tells ? "1" : "0");
                fold.AddAttribute(233, "role", "switch");
                fold.AddAttribute(234, "aria-checked", tells ? "true" : "false");
                fold.AddAttribute(235, "aria-label", "Tell the team leader when it slips");
                fold.AddAttribute(236, "disabled", ro);
                fold.AddAttribute(237, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Edit(owner, () => SetTells(r, !tells))));
                if (tells)
                {
                    fold.OpenComponent<AsmtGlyph>(238);
                    fold.AddComponentParameter(239, "Kind", "tick");
                    fold.AddComponentParameter(240, "Size", "12px");
                    fold.AddComponentParameter(241, "Stroke", 2.4);
                    fold.CloseComponent();
                }
                fold.CloseElement();
                fold.AddMarkupContent(242, " ");
                fold.AddMarkupContent(243, "<span>Tell the team leader when it slips</span> ");
                fold.OpenElement(244, "i");
                fold.AddContent(245, tells
                    ? "Told in the To do list, without a pop-up"
                    : "Tracked on the plan, nobody is told");
                fold.CloseElement();
                fold.CloseElement();

                if (tells)
                {
                    fold.OpenElement(246, "div");
                    fold.AddAttribute(247, "class", "fld");
                    fold.AddAttribute(248, "data-fill", "0");
                    fold.OpenElement(249, "label");
                    fold.AddAttribute(250, "class", "lbl");
                    fold.AddAttribute(251, "for", "target-" + key);
                    fold.AddContent(252, "When to tell the team leader");
                    fold.CloseElement();
                    fold.AddMarkupContent(253, " ");
                    fold.OpenElement(254, "span");
                    fold.AddAttribute(255, "class", "rtg");
                    fold.AddMarkupContent(256, "<span>When it is done fewer than</span>");
                    // An as-needed routine is told by a count per period. Any other window is told
                    // by how many of its last times were done.
                    if (r.PreferredTime == MyPlanPreferredTime.AsNeeded)
                    {
                        fold.OpenElement(257, "input");
                        fold.AddAttribute(258, "id", "target-" + key);
                        fold.AddAttribute(259, "class", "in rtg-n");
                        fold.AddAttribute(260, "type", "number");
                        fold.AddAttribute(261, "min", "1");
                        fold.AddAttribute(262, "max", "31");
                        fold.AddAttribute(263, "inputmode", "numeric");
                        fold.AddAttribute(264, "value", r.TargetTimes);
                        fold.AddAttribute(265, "readonly", ro);
                        // WholeNumber caps the value at 31, matching the input's max. Text that is
                        // not a number, or a number of 0 or less, keeps the previous count: "45"
                        // becomes 31 and "0" changes nothing.
                        fold.AddAttribute(266, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => Edit(owner, () =>
                                r.TargetTimes = WholeNumber(e.Value, 31) ?? r.TargetTimes)));
                        fold.CloseElement();
                        fold.AddMarkupContent(267, " ");
                        fold.AddMarkupContent(268, "<span>times a</span> ");
                        fold.OpenElement(269, "select");
                        fold.AddAttribute(270, "class", "in rtg-p");
                        fold.AddAttribute(271, "aria-label", "Period");
                        fold.AddAttribute(272, "disabled", ro);
                        // Option values are the enum names, so TryParse reads them back. Anything
                        // it can't parse is stored as Week.
                        fold.AddAttribute(273, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => Edit(owner, () =>
                                r.TargetPeriod = Enum.TryParse<MyPlanFrequencyPeriod>(
                                    e.Value?.ToString(), out var p) ? p
                                    : MyPlanFrequencyPeriod.Week)));
                        foreach (var (p, label) in TargetPeriods)
                        {
                            fold.OpenElement(274, "option");
                            fold.AddAttribute(275, "value", p);
                            // An unset period shows as Week, the same default SetTells uses.
                            fold.AddAttribute(276, "selected", r.TargetPeriod.GetValueOrDefault(
                                MyPlanFrequencyPeriod.Week) == p);
                            fold.AddContent(277, label);
                            fold.CloseElement();
                        }
                        fold.CloseElement();
                    }
                    else
                    {
                        fold.OpenElement(278, "input");
                        fold.AddAttribute(279, "id", "target-" + key);
                        fold.AddAttribute(280, "class", "in rtg-n");
                        fold.AddAttribute(281, "type", "number");
                        fold.AddAttribute(282, "min", "1");
                        // The done count can't go past the out-of count, or 20 while that is
                        // unset.
                        fold.AddAttribute(283, "max", r.TargetOutOf ?? 20);
                        fold.AddAttribute(284, "inputmode", "numeric");
                        fold.AddAttribute(285, "value", r.TargetDone);
                        fold.AddAttribute(286, "readonly", ro);
                        // PlanRoutineGauge.Done reads the value against the out-of count. When it
                        // returns null, the previous done count is kept.
                        fold.AddAttribute(287, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => Edit(owner, () =>
                                r.TargetDone = PlanRoutineGauge.Done(
                                    e.Value, r.TargetOutOf) ?? r.TargetDone)));
                        fold.CloseElement();
                        fold.AddMarkupContent(288, " ");
                        fold.AddMarkupContent(289, "<span>of its last</span> ");
                        fold.OpenElement(290, "input");
                        fold.AddAttribute(291, "class", "in rtg-n");
                        fold.AddAttribute(292, "type", "number");
                        fold.AddAttribute(293, "min", "1");
                        fold.AddAttribute(294, "max", "20");
                        fold.AddAttribute(295, "inputmode", "numeric");
                        fold.AddAttribute(296, "value", r.TargetOutOf);
                        fold.AddAttribute(297, "aria-label", "Of its last times");
                        fold.AddAttribute(298, "readonly", ro);
                        // A value OutOf can't read is ignored by SetOutOf. A smaller out-of count
                        // also pulls the done count down to it.
                        fold.AddAttribute(299, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => Edit(owner, () =>
                                SetOutOf(r, PlanRoutineGauge.OutOf(e.Value)))));
                        fold.CloseElement();
                        fold.AddMarkupContent(300, " ");
                        fold.AddMarkupContent(301, "<span>times</span>");
                    }
                    fold.CloseElement();
                    // Warns when the gauge would tell the team leader on every miss, and offers
                    // Must do instead. The null-forgiving TargetOutOf assumes EveryMiss only
                    // returns true when an out-of count is set.
                    if (r.PreferredTime != MyPlanPreferredTime.AsNeeded
                        && PlanRoutineGauge.EveryMiss(r.TargetDone, r.TargetOutOf))
                    {
                        fold.OpenElement(302, "p");
                        fold.AddAttribute(303, "class", "rtg-note");
                        fold.AddAttribute(304, "role", "status");
                        fold.AddContent(305, PlanRoutineGauge.EveryMissWords(r.TargetOutOf!.Value));
                        fold.AddMarkupContent(306, " ");
                        fold.OpenElement(307, "button");
                        fold.AddAttribute(308, "type", "button");
                        fold.AddAttribute(309, "class", "asmt-lk");
                        fold.AddAttribute(310, "disabled", ro);
                        fold.AddAttribute(311, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => Edit(owner, () =>
                                r.Priority = MyPlanRoutinePriority.TeamLeaderMustKnow)));
                        fold.AddContent(312, "Make it Must do");
                        fold.CloseElement();
                        fold.CloseElement();
                    }
                    fold.CloseElement();
                }
            }

            fold.OpenElement(313, "div");
            fold.AddAttribute(314, "class", "rung");
            fold.AddAttribute(315, "data-alert", "1");
            fold.OpenElement(316, "button");
            fold.AddAttribute(317, "type", "button");
            fold.AddAttribute(318, "class", "k");
            fold.AddAttribute(319, "data-f", r.CanDefer ? "1" : "0");
            fold.AddAttribute(320, "role", "switch");
            fold.AddAttribute(321, "aria-checked", r.CanDefer ? "true" : "false");
            fold.AddAttribute(322, "aria-label", "Can defer to next shift");
            fold.AddAttribute(323, "disabled", ro);
            // Deferral is shown for every routine, Must do or not, and flips a single flag.
            fold.AddAttribute(324, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Edit(owner, () => r.CanDefer = !r.CanDefer)));
            if (r.CanDefer)
            {
                fold.OpenComponent<AsmtGlyph>(325);
                fold.AddComponentParameter(326, "Kind", "tick");
                fold.AddComponentParameter(327, "Size", "12px");
                fold.AddComponentParameter(328, "Stroke", 2.4);
                fold.CloseComponent();
            }
            fold.CloseElement();
            fold.AddMarkupContent(329, " ");
            fold.AddMarkupContent(330, "<span>Can defer to next shift</span> ");
            fold.OpenElement(331, "i");
            fold.AddContent(332, r.CanDefer ? "Carries to the next shift" : "Goes overdue when missed");
            fold.CloseElement();
            fold.CloseElement();
        }));
        builder.CloseComponent();

        // Step two, what staff do: the instructions for the task and its safeguards.
        builder.AddMarkupContent(333, " ");
        // Second step: the instructions and the safeguards, each written through a DomainText.
        builder.OpenComponent<AsmtFold>(334);
        builder.AddComponentParameter(335, "TodoLabel", "Add");
        builder.AddComponentParameter(336, "Key", "how");
        builder.AddComponentParameter(337, "Label", "What staff do");
        builder.AddComponentParameter(338, "Icon", Glyph("note"));
        builder.AddComponentParameter(339, "State", open == "how" ? AsmtFoldState.Now
            : atHow ? AsmtFoldState.Done
            : AsmtFoldState.Todo);
        builder.AddComponentParameter(340, "Ask", "Nothing written for staff yet");
        builder.AddComponentParameter(341, "Answers", HowAnswers(r));
        builder.AddComponentParameter(342, "Fill", true);
        builder.AddComponentParameter(343, "OnOpen", EventCallback.Factory.Create(this,
            () => DomainVocab.SetOpenSection(Session, key, "how")));
        builder.AddComponentParameter(344, "FooterNote", "Section 2 of 2");
        builder.AddComponentParameter(345, "CompleteLabel", "Done with this routine");
        // Finishing the last step leaves the routine and goes back to the record's page.
        builder.AddComponentParameter(346, "OnComplete", EventCallback.Factory.Create(this, Back));
        builder.AddAttribute(347, "ChildContent", (RenderFragment)(fold =>
        {
            fold.OpenComponent<DomainText>(348);
            fold.AddComponentParameter(349, "Session", Session);
            fold.AddComponentParameter(350, "Label", "Instructions — when and how staff do this task");
            fold.AddComponentParameter(351, "Value", r.Instructions);
            fold.AddComponentParameter(352, "ReadOnly", ro);
            fold.AddComponentParameter(353, "Placeholder", "One action per line, the way you would brief a new staff member.");
            // DomainText reports the whole new text, and it is stored through Edit like the other
            // fields.
            fold.AddComponentParameter(354, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => Edit(owner, () => r.Instructions = v)));
            fold.CloseComponent();
            fold.AddMarkupContent(355, " ");
            fold.OpenComponent<DomainText>(356);
            fold.AddComponentParameter(357, "Session", Session);
            fold.AddComponentParameter(358, "Label", "Safeguards — task-specific safety considerations");
            fold.AddComponentParameter(359, "Value", r.Safeguards);
            fold.AddComponentParameter(360, "ReadOnly", ro);
            fold.AddComponentParameter(361, "Placeholder", "What staff watch for on this task, and what must not happen.");
            fold.AddComponentParameter(362, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => Edit(owner, () => r.Safeguards = v)));
            fold.CloseComponent();
        }));
        builder.CloseComponent();

        // Only a new routine with no live routine behind it can be taken out, and never in
        // view-only mode.
        if (!ro && r.IsNew)
        {
            // New records are still editable, so backing out just discards the line.
            if (r.LiveRoutineId is null)
            {
                builder.OpenElement(363, "span");
                builder.AddAttribute(364, "class", "dfb rtu-out");
                builder.AddMarkupContent(365, "<span class=\"grow\"></span> ");
                builder.OpenElement(366, "button");
                builder.AddAttribute(367, "type", "button");
                builder.AddAttribute(368, "class", "asmt-lk");
                builder.AddAttribute(369, "data-danger", "1");
                builder.AddAttribute(370, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Remove(owner, r)));
                builder.AddContent(371, "Take this routine back out");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // Closes the column, then the outer page div.
        builder.CloseElement();
        builder.CloseElement();
    }

    // Back to the record's own page, with its routines section open: a support need goes
    // back to its support need page, a goal to its goal page.
    private void Back()
    {
        // The record can be gone, for example after it was removed elsewhere. The page then falls
        // back to the list.
        var owner = Session.Objective(Session.Place.ItemKey);
        var back = owner?.ObjectiveType == MyPlanObjectiveType.SupportNeed
            ? DomainPage.SupportNeed : DomainPage.Goal;
        if (owner is not null)
        {
            // The record page reopens on its routines section.
            DomainVocab.SetOpenSection(Session, owner.Key, "rout");
        }
        // The with expression copies Place and changes only these values. SubKey is cleared, so
        // the record page is no longer tied to a routine.
        Session.GoTo(Session.Place with { Page = owner is null ? DomainPage.List : back, SubKey = null });
    }

    /// <summary>
    /// Stores the index as text. BuildRenderTree parses it back on the next render.
    /// </summary>
    private void GoTo(int index) => Session.GoTo(Session.Place with { SubKey = index.ToString() });

    // The routine beside this one in the strip, or none past either end.
    private AsmtStripSide? Side(PlanAssessmentObjectiveDto owner, int at, string word)
    {
        // Positions before the first routine or past the last one give no entry.
        if (at >= 0 && at < owner.Routines.Count)
        {
            var name = RoutineWalk.Name(owner.Routines[at]);
            // The title pairs the word with the routine's name, for example "Previous routine:
            // Morning walk".
            return new AsmtStripSide(name, word + " routine: " + name, () => GoTo(at), false);
        }
        return null;
    }

    // After the last routine the strip offers a new one, unless the record is only viewed
    // or a new one is not on offer, in which case it says why.
    private AsmtStripSide? NextSide(PlanAssessmentObjectiveDto owner, int index, bool ro)
    {
        // A routine that is not the last one links to the next routine as usual.
        if (index + 1 < owner.Routines.Count)
        {
            return Side(owner, index + 1, "Next");
        }
        if (ro)
        {
            return null;
        }
        // RoutineWalk.NewOff gives a reason when no new routine is allowed, or null when one is.
        var why = RoutineWalk.NewOff(owner, index);
        if (why is not null)
        {
            // With no action the entry can't be followed, and its title gives the reason.
            return new AsmtStripSide("+ New routine", why, null, false);
        }
        return new AsmtStripSide("+ New routine", "Start another routine on this record",
            () => NewRoutine(owner), false);
    }

    private void NewRoutine(PlanAssessmentObjectiveDto owner)
    {
        // Returns the position to go to and whether a routine was added. When nothing was added,
        // the session is not marked changed.
        var (at, added) = RoutineWalk.NewOrBlank(owner);
        if (added)
        {
            // An empty change still runs Edit's bookkeeping: the edited tag on a record already on
            // the plan, and MarkChanged.
            Edit(owner, () => { });
        }
        GoTo(at);
    }

    // A whole number above nought, capped at max. Anything else is none.
    private static int? WholeNumber(object? value, int max) =>
        int.TryParse(value?.ToString(), out var n) && n > 0 ? Math.Min(n, max) : null;

    /// <summary>
    /// The windows covered by the routine's start and Until, as strings in the same form as
    /// WhenKeys, so the picker can tick them.
    /// </summary>
    private static IReadOnlyCollection<string> WhenPicked(PlanAssessmentRoutineDto r) =>
        RoutineWindows.Ticked(r.PreferredTime, r.PreferredTimeUntil).Select(w => w.ToString()).ToList();

    // A tapped window either changes the routine's window or is refused with a reason.
    private void TapWindow(PlanAssessmentObjectiveDto owner, PlanAssessmentRoutineDto r, MyPlanPreferredTime tapped)
    {
        // Checked again here because the picker's callback can still reach this method.
        if (Session.IsViewOnly)
        {
            return;
        }
        // RoutineWindows.Toggle decides the new start and Until, or refuses the tap and gives a
        // Problem.
        var choice = RoutineWindows.Toggle(r.PreferredTime, r.PreferredTimeUntil, tapped);
        _whenSaysFor = r;
        // A refused tap shows its reason and leaves the routine as it was.
        if (!choice.Ok)
        {
            _whenSays = choice.Problem;
            return;
        }
        // Tells staff when ticking an ordinary window turned the whole choice into As needed. Any
        // other accepted tap clears the line.
        _whenSays = tapped != MyPlanPreferredTime.AsNeeded && choice.When == MyPlanPreferredTime.AsNeeded
            ? "Every window ticked is As needed: any time that day, done by midnight."
            : null;
        Edit(owner, () =>
        {
            r.PreferredTime = choice.When;
            r.PreferredTimeUntil = choice.Until;
        });
    }

    // Applies a change, records that a record already on the plan was edited, and marks
    // the assessment changed.
    private void Edit(PlanAssessmentObjectiveDto owner, Action apply)
    {
        // Every change made on the page goes through here, so view-only mode is enforced in one
        // place.
        if (Session.IsViewOnly)
        {
            return;
        }
        // The change runs before the bookkeeping, so ApplyDecision sees the record as it is after
        // the edit.
        apply();
        // Only a record already on the plan, one that is not new and has an id, is tagged as
        // edited.
        if (!owner.IsNew && owner.ObjectiveId is not null)
        {
            var extras = Session.ObjectiveExtras(owner.Key);
            // The tag is added once, however many edits follow.
            if (!extras.Recorded.Contains("edited"))
            {
                extras.Recorded.Add("edited");
            }
            DomainVocab.ApplyDecision(Session, owner);
        }
        Session.MarkChanged();
    }

    /// <summary>
    /// Removes the routine by reference, not by index, then leaves the page because the index in
    /// SubKey may now be out of range.
    /// </summary>
    private void Remove(PlanAssessmentObjectiveDto owner, PlanAssessmentRoutineDto r)
    {
        owner.Routines.Remove(r);
        Session.MarkChanged();
        Back();
    }

    // Saves the assessment, then asks for a draft of this routine from the record.
    private async Task SuggestAsync(PlanAssessmentObjectiveDto owner, int index, PlanAssessmentRoutineDto r)
    {
        // A second tap while a request is in flight does nothing.
        if (_suggesting)
        {
            return;
        }
        // State is set before the first await, so the first re-render already shows the loading
        // card for this routine.
        _sugFor = r;
        _suggestion = null;
        _sugFailure = null;
        _suggesting = true;
        try
        {
            // The session is saved first so the server drafts from what is currently on the page.
            await Session.SaveAsync(false);
            // Sends the record's own text and the other routines' tasks, and asks for one routine
            // in Suggest mode.
            var drafted = await Api.DraftPlanRoutinesAsync(Session.Assessment.Id, new PlanRoutineDraftRequest
            {
                ObjectiveKey = owner.Key,
                ObjectiveId = owner.ObjectiveId,
                ObjectiveType = owner.ObjectiveType,
                LifeDomainId = owner.LifeDomainId,
                Statement = owner.Statement,
                WhatStaffDo = owner.WhatStaffDo,
                Safeguards = owner.Safeguards,
                Category = owner.Category,
                Mode = PlanRoutineDraftMode.Suggest,
                RoutineTasks = RoutineWalk.OtherTasks(owner, index),
            });
            // Only the first drafted routine is offered. An empty list becomes the "found nothing"
            // message.
            var first = drafted.Routines.FirstOrDefault();
            if (first is not null)
            {
                _suggestion = first;
                return;
            }
            _sugFailure = "Raldalio found nothing in what it read to suggest for this routine. Nothing on the page has changed.";
        }
        catch (ApiException ex)
        {
            // A refusal shows the API's own message. Any other API error shows its message for
            // users.
            _sugFailure = ex.IsRefusal ? ex.Message : ex.UserMessage;
        }
        catch (Exception)
        {
            // Any other failure is reported as Raldalio being unreachable. The routine is not
            // changed in any case.
            _sugFailure = "Raldalio could not be reached, so nothing was suggested. Nothing on the page has changed.";
        }
        finally
        {
            // Runs on every path, so the button becomes usable again even after a failure.
            _suggesting = false;
        }
    }

    private void Use(PlanAssessmentObjectiveDto owner, PlanAssessmentRoutineDto r, PlanDraftRoutineDto s)
    {
        // The draft is written through Edit, so it gets the same view-only check and bookkeeping
        // as a typed change. The card is cleared afterwards either way.
        Edit(owner, () => RoutineWalk.Fill(r, s));
        Discard();
    }

    private void Discard()
    {
        // Clearing the routine as well as the draft and the message leaves no card showing on any
        // routine.
        _sugFor = null;
        _suggestion = null;
        _sugFailure = null;
    }

    // Switches the telling on with its defaults where nothing is set, or off, clearing the
    // gauge and the count.
    private static void SetTells(PlanAssessmentRoutineDto r, bool on)
    {
        // Existing targets are kept when telling is switched on. From all unset, switching on
        // gives 8 of the last 10, and 1 time a week for an as-needed routine.
        r.TargetDone = on ? r.TargetDone ?? 8 : null;
        r.TargetOutOf = on ? r.TargetOutOf ?? 10 : null;
        r.TargetTimes = on ? r.TargetTimes ?? 1 : null;
        r.TargetPeriod = on ? r.TargetPeriod ?? MyPlanFrequencyPeriod.Week : null;
    }

    // Sets how many of the last times the gauge looks at, keeping the done count within it.
    private static void SetOutOf(PlanAssessmentRoutineDto r, int? outOf)
    {
        // A null count is ignored. Otherwise the count is stored, and a done count above it is
        // pulled down: out of 5 with done 8 leaves done at 5.
        if (outOf is not { } n) return;
        r.TargetOutOf = n;
        // The gauge reading to stay under it.
        if (r.TargetDone > n) r.TargetDone = n;
    }

    // What the task fold shows when shut: nothing until the task has a name.
    private static IReadOnlyList<AsmtFoldAnswer> TaskAnswers(PlanAssessmentRoutineDto r)
    {
        // An unnamed task gives an empty summary, even when other fields are set.
        if (string.IsNullOrWhiteSpace(r.TaskName))
        {
            return [];
        }
        // The order is Must do when it applies, window, days, telling target when it applies, then
        // deferral.
        return
        [
            .. MustDoAnswer(r),
            new AsmtFoldAnswer(DomainVocab.WhenLabel(r.PreferredTime, r.PreferredTimeUntil),
                DomainVocab.WhenWindow(r.PreferredTime, r.PreferredTimeUntil), false, false),
            new AsmtFoldAnswer(DomainVocab.DaysLabel(r.Days), "Days", false, false),
            .. TargetAnswer(r),
            new AsmtFoldAnswer(r.CanDefer ? "Can defer to next shift" : "Cannot defer", null, false, false),
        ];
    }

    /// <summary>
    /// Yields one answer for a Must do routine, and none otherwise.
    /// </summary>
    private static IEnumerable<AsmtFoldAnswer> MustDoAnswer(PlanAssessmentRoutineDto r)
    {
        if (r.Priority == MyPlanRoutinePriority.TeamLeaderMustKnow)
        {
            yield return new AsmtFoldAnswer("Must do", "Every miss is told", false, false);
        }
    }

    // When the team leader is told: a count per period for an as-needed routine, otherwise
    // the gauge of its last times.
    private static IEnumerable<AsmtFoldAnswer> TargetAnswer(PlanAssessmentRoutineDto r)
    {
        // A Must do routine tells on every miss, so it has no target to show.
        if (r.Priority == MyPlanRoutinePriority.TeamLeaderMustKnow)
        {
            yield break;
        }
        // An as-needed routine with no count, or a count of 0 or less, gives no answer. The check
        // below skips as-needed routines too.
        if (r.PreferredTime == MyPlanPreferredTime.AsNeeded && r.TargetTimes is { } times && times > 0)
        {
            // First throws if the stored period is not one of the four in TargetPeriods. An unset
            // period reads as Week.
            var period = TargetPeriods
                .First(p => p.Period == r.TargetPeriod.GetValueOrDefault(MyPlanFrequencyPeriod.Week)).Label;
            // Examples: 1 with Week gives "Tells under 1 time a week", and 3 with Day gives "Tells
            // under 3 times a day".
            yield return new AsmtFoldAnswer($"Tells under {times} {(times == 1 ? "time" : "times")} a {period}",
                "When to tell", false, false);
            yield break;
        }
        if (r.PreferredTime != MyPlanPreferredTime.AsNeeded)
        {
            // PlanRoutineRules.GaugeFor gives the gauge for this priority and window. The answer
            // is shown only when both numbers come back.
            var (done, outOf) = PlanRoutineRules.GaugeFor(r.Priority, r.PreferredTime, r.TargetDone, r.TargetOutOf);
            if (done is { } d && outOf is { } o)
            {
                yield return new AsmtFoldAnswer($"Tells under {d} of its last {o} times", "When to tell", false, false);
            }
        }
    }

    /// <summary>
    /// For each of the instructions and the safeguards that has text, adds a heading, then the text
    /// itself.
    /// </summary>
    private static IReadOnlyList<AsmtFoldAnswer> HowAnswers(PlanAssessmentRoutineDto r)
    {
        var answers = new List<AsmtFoldAnswer>();
        if (!string.IsNullOrWhiteSpace(r.Instructions))
        {
            answers.Add(AsmtFoldAnswer.Heading("Instructions"));
            answers.Add(new AsmtFoldAnswer(r.Instructions, null, true, false));
        }
        if (!string.IsNullOrWhiteSpace(r.Safeguards))
        {
            answers.Add(AsmtFoldAnswer.Heading("Safeguards"));
            answers.Add(new AsmtFoldAnswer(r.Safeguards, null, true, false));
        }
        return answers;
    }

    /// <summary>
    /// Draws a 15px DomainGlyph of the given kind, used as the icon of each fold.
    /// </summary>
    private static RenderFragment Glyph(string kind) => builder =>
    {
        builder.OpenComponent<DomainGlyph>(384);
        builder.AddComponentParameter(385, "Kind", kind);
        builder.AddComponentParameter(386, "Size", "15px");
        builder.CloseComponent();
    };
}
