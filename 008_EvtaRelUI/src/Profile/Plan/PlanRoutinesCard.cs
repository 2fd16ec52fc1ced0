/*
 * Renders the routines of one goal or support need as a section with a header, a column heading
 * row and one article per routine, or a single empty-state paragraph when the list is empty. The
 * computed Marks flag (Today and ReadsSide) switches on the extra parts of the card: the header
 * caption, the two middle column headings, each row's check-out history and roster chips, and a
 * closing legend. For each routine, OutcomeOf finds its entry in Outcomes and RoutineAhead.Times
 * builds its look-ahead from Roster; both feed the row's warning flag and its middle columns.
 * Button clicks go back to the parent through the EventCallback parameters, each receiving the
 * routine of its row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// "Routines" on the participant's Plan page: the routines on one goal or support need, and,
/// on today's Plan, the worker who works each one.
/// </summary>
/// <remarks>
/// On today's Plan each routine also shows its last ten check-out answers and the people
/// rostered for it in the next two weeks.
/// </remarks>
public class PlanRoutinesCard : ComponentBase
{
    /// <summary>The routines, as the server returned them; the order is theirs.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<PlanRoutineDto> Routines { get; set; } = [];

    /// <summary>
    /// True when a <b>need</b> owns these routines, so the empty state reads "support need"
    /// rather than "goal".
    /// </summary>
    [Parameter] public bool IsNeed { get; set; }

    /// <summary>True on today's Plan.</summary>
    [Parameter] public bool Today { get; set; }

    /// <summary>
    /// The assessment the routines were taken at, named beside the count and in the empty state.
    /// </summary>
    [Parameter] public string? HeldAt { get; set; }

    /// <summary>Whether the reader sees the check-out history and the roster on today's Plan.</summary>
    [Parameter] public bool ReadsSide { get; set; } = true;

    /// <summary>Whether the history and roster columns are shown.</summary>
    private bool Marks => Today && ReadsSide;

    /// <summary>What the check-outs said of each routine, for its ten-times history.</summary>
    [Parameter] public ApptRoutineOutcomesDto? Outcomes { get; set; }

    /// <summary>Who works the windows of today's Plan's routines, for the lead-up rows.</summary>
    [Parameter] public ApptRoutineRosterDto? Roster { get; set; }

    /// <summary>
    /// Raised by the per-row History button, which needs both Shown and a bound handler.
    /// </summary>
    [Parameter] public EventCallback<PlanRoutineDto> OnHistory { get; set; }
    /// <summary>
    /// Passed through unchanged to PlanRoutineActs in each row, with Shown, rather than used here.
    /// </summary>
    [Parameter] public EventCallback<PlanRoutineDto> OnEdit { get; set; }
    [Parameter] public EventCallback<PlanRoutineDto> OnDelete { get; set; }

    /// <summary>Adds a routine; the button shows only when this is set.</summary>
    [Parameter] public EventCallback OnAdd { get; set; }

    /// <summary>Whether the buttons are shown. The caller decides, from what the reader may do.</summary>
    [Parameter] public bool Shown { get; set; } = true;

    /// <summary>Now, on New Zealand time.</summary>
    private static DateTime Now => NzClock.Now;

    /// <summary>This routine's outcome, or null where no check-out has answered yet or it has none.</summary>
    private ApptRoutineOutcomeDto? OutcomeOf(PlanRoutineDto routine)
    {
        // Copied to a local so both checks and the lookup below read the same instance.
        var o = Outcomes;
        // A non-null Outcomes with a null Since counts the same as no outcomes at all, so no
        // routine gets an entry and the row shows the "not answered yet" caption instead.
        if (o is null || o.Since is null) return null;
        // FirstOrDefault returns the first entry whose RoutineId matches, so a duplicate id is
        // ignored, and a routine missing from the list gets null and an empty history column.
        return o.Routines.FirstOrDefault(x => x.RoutineId == routine.Id);
    }

    /// <summary>A routine's own name, or a fallback where none was given.</summary>
    private static string Name(PlanRoutineDto r)
        => string.IsNullOrEmpty(r.Name) ? "(Untitled routine)" : r.Name!;

    /// <summary>
    /// The small line telling a routine's rule: the window it sits in, its days, and whether it
    /// can be deferred.
    /// </summary>
    private static string WhenLine(PlanRoutineDto r)
        => $"{RoutineCheckOut.WindowWords(r.When, r.Until)} · {r.DaysDisplay} · "
           + (r.CanDefer ? "Can be deferred" : "Cannot be deferred");

    /// <summary>
    /// Blazor diffs the tree by these literal sequence numbers, so each source position keeps its
    /// own fixed number; the loop reuses 30 to 83 on every pass, which is expected. No key is set
    /// on the rows, so they are matched to earlier renders by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "c");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "ch");
        __builder.AddMarkupContent(4, "<h2>Routines</h2>\n");
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "cnt");
        // The count is shown even when it is zero, beside the empty-state text further down.
        __builder.AddContent(7, Routines.Count);
        __builder.CloseElement();
        // Marks wins over HeldAt: on today's Plan with the side shown, the assessment name never
        // appears in the header even when it is set.
        if (Marks)
        {
            __builder.AddMarkupContent(8, "<span class=\"cnt rtx-cnt\">Last 10 times at check-out · roster for the next 2 weeks</span>");
        }
        else if (!string.IsNullOrEmpty(HeldAt))
        {
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "cnt rtx-cnt");
            __builder.AddContent(11, "As the ");
            __builder.AddContent(12, HeldAt);
            __builder.AddContent(13, " assessment held them");
            __builder.CloseElement();
        }
        // Both the Add button and the per-row History button test HasDelegate, so an unbound
        // callback hides its button; Shown does not gate this one.
        if (OnAdd.HasDelegate)
        {
            __builder.OpenComponent<DsButtonTextPrimary>(14);
            __builder.AddComponentParameter(15, "Label", "Add routine");
            __builder.AddComponentParameter(16, "AriaLabel", "Add a routine");
            __builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create(this, () => OnAdd.InvokeAsync()));
            __builder.CloseComponent();
        }
        __builder.CloseElement();

        // For example, with IsNeed true and HeldAt empty this reads "No routines on this support
        // need yet."; once HeldAt is set, the assessment name replaces "yet".
        if (Routines.Count == 0)
        {
            var kind = IsNeed ? "support need" : "goal";
            __builder.OpenElement(18, "p");
            __builder.AddAttribute(19, "class", "rtx-none");
            __builder.AddContent(20, string.IsNullOrEmpty(HeldAt)
                ? $"No routines on this {kind} yet."
                : $"No routines on this {kind} at the {HeldAt} assessment.");
            __builder.CloseElement();
        }
        else
        {
            // Four spans, one per column in each row below; the two middle ones are always
            // rendered, blank when Marks is false, so the headings keep their positions. The row
            // is hidden from screen readers because each button carries its own label.
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "rtx-hd");
            __builder.AddAttribute(23, "aria-hidden", "true");
            __builder.AddMarkupContent(24, "<span>Routine</span>");
            __builder.OpenElement(25, "span");
            __builder.AddContent(26, Marks ? "Last 10 times" : "");
            __builder.CloseElement();
            __builder.OpenElement(27, "span");
            __builder.AddContent(28, Marks ? "Who works then" : "");
            __builder.CloseElement();
            __builder.AddMarkupContent(29, "<span></span>");
            __builder.CloseElement();

            foreach (var routine in Routines)
            {
                // Both lookups run only under Marks, so off today's Plan, or without the side, o
                // and ahead stay null and the history and roster columns render empty.
                var o = Marks ? OutcomeOf(routine) : null;
                var ahead = Marks && Roster is not null
                    ? RoutineAhead.Times(routine.When, routine.DaysSet, Roster, Now, routine.Until)
                    : null;
                // The row is flagged when the outcome warns or has a below-target text, or when
                // there is a look-ahead that RoutineAhead.NoShifts reports. A null value makes
                // Blazor leave the data-warn attribute out.
                var miss = (o is not null && (o.Warn || o.BelowTarget is not null))
                           || (ahead is not null && RoutineAhead.NoShifts(ahead));

                __builder.OpenElement(30, "article");
                __builder.AddAttribute(31, "class", "rtx-row");
                __builder.AddAttribute(32, "data-warn", miss ? "1" : null);

                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "rtx-nm");
                __builder.OpenElement(35, "span");
                __builder.OpenElement(36, "b");
                // Same fallback as Name, written inline here.
                __builder.AddContent(37, string.IsNullOrEmpty(routine.Name) ? "(Untitled routine)" : routine.Name);
                __builder.CloseElement();
                if (!string.IsNullOrEmpty(routine.PriorityDisplay))
                {
                    __builder.OpenElement(38, "span");
                    __builder.AddAttribute(39, "class", "bd");
                    __builder.AddAttribute(40, "data-s", "bad");
                    __builder.AddContent(41, routine.PriorityDisplay);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(42, "\n");
                __builder.OpenElement(43, "i");
                __builder.AddContent(44, WhenLine(routine));
                __builder.CloseElement();
                // The rule line is shown on any Plan but today's. On today's Plan it needs a
                // Roster, or ReadsSide false with at least one day set. So with Today and
                // ReadsSide true and Roster null it is left out.
                if (!Today || Roster is not null || (!ReadsSide && routine.DaysSet != MyPlanDaysOfWeek.None))
                {
                    __builder.OpenElement(45, "i");
                    __builder.AddContent(46, PlanRoutineGauge.RuleWords(routine.Priority, routine.When, routine.TargetDone, routine.TargetOutOf, routine.TargetTimes, routine.TargetPeriod));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(47, "\n");

                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "rtx-ten");
                // Checked before o because OutcomeOf returns null in this case, so the else branch
                // could not render a caption.
                if (Marks && Outcomes is { Since: null })
                {
                    __builder.AddMarkupContent(50, "<i class=\"rtx-cap\">No check-out has answered it yet</i>");
                }
                else if (Marks && o is not null)
                {
                    // The dot strip is drawn only when the call with 10 returns any marks; the
                    // summary and the warning below are still written when it returns none.
                    var timeline = RoutineHistory.Last(o.Timeline, 10);
                    if (timeline.Count > 0)
                    {
                        __builder.OpenElement(51, "span");
                        __builder.AddAttribute(52, "class", "rtl");
                        __builder.AddAttribute(53, "aria-hidden", "true");
                        foreach (var mark in timeline)
                        {
                            __builder.OpenElement(54, "span");
                            __builder.AddAttribute(55, "data-m", RoutineHistory.Tone(mark));
                            __builder.AddAttribute(56, "title", mark.Words);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(57, "b");
                    // Only an Anytime routine with a TargetTimes count is summarised by WeekWords
                    // against Now; a routine with a set window, or Anytime with no TargetTimes,
                    // gets LastWords over the last 10.
                    __builder.AddContent(58, routine.When != MyPlanPreferredTime.Anytime || routine.TargetTimes is null
                        ? RoutineHistory.LastWords(o.Timeline, 10)
                        : RoutineHistory.WeekWords(o.Timeline, Now));
                    __builder.CloseElement();
                    // At most one warning is written: a below-target text wins, and the fixed Must
                    // do wording shows only when there is none but Warn is set.
                    var below = o.BelowTarget;
                    if (below is not null)
                    {
                        __builder.OpenElement(59, "em");
                        __builder.AddContent(60, "Below its gauge: ");
                        __builder.AddContent(61, below);
                        __builder.CloseElement();
                    }
                    else if (o.Warn)
                    {
                        __builder.AddMarkupContent(62, "<em>Not done in this time, and Must do</em>");
                    }
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(63, "\n");

                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "rtx-who");
                // A missing Roster leaves ahead null, so this column renders as an empty div that
                // keeps the row's layout.
                if (ahead is not null)
                {
                    foreach (var chip in RoutineAhead.Chips(ahead, routine.When, routine.DaysSet, routine.Until))
                    {
                        __builder.OpenElement(66, "span");
                        // Each chip marks a gap or the next window through data attributes that
                        // are left out when false.
                        __builder.AddAttribute(67, "data-gap", chip.Gap ? "1" : null);
                        __builder.AddAttribute(68, "data-nx", chip.Next ? "1" : null);
                        __builder.OpenElement(69, "b");
                        __builder.AddContent(70, chip.Days);
                        __builder.CloseElement();
                        __builder.AddContent(71, chip.Who);
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(72, "\n");

                __builder.OpenElement(73, "div");
                __builder.AddAttribute(74, "class", "rtx-acts");
                // Shown and the handler are both needed here.
                if (Shown && OnHistory.HasDelegate)
                {
                    __builder.OpenComponent<DsButtonTextPrimary>(75);
                    __builder.AddComponentParameter(76, "Label", "History");
                    __builder.AddComponentParameter(77, "AriaLabel", "History of routine " + Name(routine));
                    __builder.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create(this, () => OnHistory.InvokeAsync(routine)));
                    __builder.CloseComponent();
                }
                // Rendered in every row whatever Shown is; Shown is handed on for PlanRoutineActs
                // to use.
                __builder.OpenComponent<PlanRoutineActs>(79);
                __builder.AddComponentParameter(80, "Routine", routine);
                __builder.AddComponentParameter(81, "Shown", Shown);
                __builder.AddComponentParameter(82, "OnEdit", EventCallback.Factory.Create<PlanRoutineDto>(this, OnEdit));
                __builder.AddComponentParameter(83, "OnDelete", EventCallback.Factory.Create<PlanRoutineDto>(this, OnDelete));
                __builder.CloseComponent();
                __builder.CloseElement();

                __builder.CloseElement();
            }

            // The key to the marks, said once.
            if (Marks)
            {
                // Written once after all rows, and only when Marks is set and at least one routine
                // exists, since the empty branch skips it. Its four data-m values name the tones
                // the strip marks use.
                __builder.AddMarkupContent(84,
                    "<div class=\"rtx-legend\">"
                    + "<span><span class=\"rtl\" aria-hidden=\"true\"><span data-m=\"done\"></span></span>Done</span>\n"
                    + "<span><span class=\"rtl\" aria-hidden=\"true\"><span data-m=\"notdone\"></span></span>Not done</span>\n"
                    + "<span><span class=\"rtl\" aria-hidden=\"true\"><span data-m=\"notanswered\"></span></span>Not answered</span>\n"
                    + "<span><span class=\"rtl\" aria-hidden=\"true\"><span data-m=\"noshift\"></span></span>No shift</span>\n"
                    + "<span class=\"rtx-lnote\">Only Must do routines carry a badge.</span>"
                    + "</div>");
            }
        }

        // Closes the section opened at the top, after whichever of the empty and list branches
        // ran.
        __builder.CloseElement();
    }
}
