/*
 * Renders the panel beside the routine editor from the PlanRoutineEditWorkflow passed in as Flow,
 * and holds no state of its own. Each render reads the draft, roster and outcome again and
 * rebuilds the markup. The panel shows one of four things: loading, a note for those who cannot
 * read it, an error, or the content. The content starts with the next two due times, then either
 * the history tab or the who-works tab, and a new routine only ever gets the who view. The times
 * ahead come from RoutineAhead, which works the draft's preferred time and days against the
 * roster, while the history comes from RoutineHistory, which works the outcome's timeline marks.
 * Clicks go back to the workflow through Flow.Show and Flow.Pick, and the next render reads the
 * changed tab or picked time.
 */
namespace EvtaRel.UI.Profile.Plan;

using System;
using System.Collections.Generic;
using System.Linq;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// What sits beside the routine form: the times its shifts and its make-up covers allow, and either how it has gone
/// or who works every time.
/// </summary>
public class PlanRoutineSide : ComponentBase
{
    /// <summary>
    /// Twelve weeks of history: it is passed to the calendar as its week count and spelt into the
    /// fallback period words, so the two move together.
    /// </summary>
    private const int Weeks = 12;

    /// <summary>
    /// Owned by the parent editor: every value shown here is read from it at render time, and every
    /// click is handed back to it.
    /// </summary>
    [Parameter, EditorRequired] public PlanRoutineEditWorkflow Flow { get; set; } = null!;

    /// <summary>
    /// Read through Flow on each use, so an edit to the draft shows here on the next render without
    /// a copy being kept.
    /// </summary>
    private UpdatePlanRoutineRequest d => Flow.Draft;
    private bool History => Flow.Tab == PlanRoutineEditWorkflow.SideTab.History;
    /// <summary>
    /// NzClock.Now is the one clock that both the times ahead and the history calendar are measured
    /// from.
    /// </summary>
    private DateTime Now => NzClock.Now;

    /// <summary>The times the routine could be, from its shifts and its make-up covers; null while they are out.</summary>
    private IReadOnlyList<RoutineAhead.Due>? Times
    {
        // Worked out afresh on each read, with no caching; BuildRenderTree reads it and WhoPart
        // reads it again. It is null only when the roster is not loaded.
        get
        {
            var roster = Flow.Roster;
            return roster is null ? null : RoutineAhead.Times(d.PreferredTime, d.Days, roster, Now, d.PreferredTimeUntil);
        }
    }

    /// <summary>
    /// An empty list stands in when there is no outcome or no timeline, so the counts need no null
    /// checks, and HistoryPart shows its empty message.
    /// </summary>
    private IReadOnlyList<ApptRoutineMarkDto> Marks => Flow.Outcome?.Timeline ?? [];

    /// <summary>Must do: the gauge is every time, and each one not done is told.</summary>
    private bool Must => d.Priority == MyPlanRoutinePriority.MustDo;

    /// <summary>The gauge the rules give for the priority and targets: how many done of how many times.</summary>
    private (int? Done, int? Of) Gauge => PlanRoutineRules.GaugeFor(d.Priority, d.PreferredTime, d.TargetDone, d.TargetOutOf);

    /// <summary>The period in plain words: the Outcome sentence's own, bar its capital, which only reads at a sentence's start.</summary>
    private string PeriodWords
    {
        get
        {
            // Only a period starting with the exact, case-sensitive Since is used, with just its
            // first letter lowered: Since the first answer becomes since the first answer. An
            // empty or any other period falls back to in these 12 weeks.
            var period = Flow.Period;
            return period is { Length: > 0 } s && s.StartsWith("Since", StringComparison.Ordinal) ? $"s{s[1..]}"
                : $"in these {Weeks} weeks";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The checks run loading, then permission, then failure, so a user who cannot read the
        // side never sees a failure message, though the loading state shows before that is known.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rtx-ros");
        // The check-outs the answers are read from, and the shifts the routine is read against; nothing else shows
        // until they are here.
        if (Flow.SideLoading)
        {
            builder.OpenComponent<DsStateLoading>(2);
            builder.CloseComponent();
        }
        else if (!Flow.ReadsSide)
        {
            // The wording leaves out the history for a new routine, which has none to show.
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "rtx-off");
            builder.AddContent(5, Flow.IsNew
                ? "Who works its times is shown to leaders who can see the roster."
                : "How this routine has gone, and who works its times, are shown to leaders who can see the roster.");
            builder.CloseElement();
        }
        else if (Flow.SideFailure is { } sideFailure)
        {
            builder.OpenComponent<DsStateInlineError>(6);
            builder.AddComponentParameter(7, "Message", sideFailure);
            builder.CloseComponent();
        }
        else
        {
            // The next-due block is drawn only with at least one time ahead; an empty list, or
            // null while the roster is out, skips it.
            if (Times is { Count: > 0 } times)
            {
                // The first entry is shown as next due, so the order RoutineAhead.Times returns
                // decides what reads as next.
                var next = times[0];
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "rtx-next");
                // A null value makes Blazor leave the attribute out, so data-gap is present only
                // on a time with no one on.
                builder.AddAttribute(10, "data-gap", next.Gap ? "1" : null);
                builder.AddMarkupContent(11, "<span>Next due</span>\n");
                builder.OpenElement(12, "b");
                builder.AddContent(13, RoutineAhead.When(next, d.PreferredTime, d.PreferredTimeUntil));
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n");
                builder.OpenElement(15, "span");
                builder.AddContent(16, RoutineAhead.Who(next));
                builder.CloseElement();
                // A second time, when there is one, is shown on one line as Then, its window and
                // who.
                if (times.Count > 1)
                {
                    builder.OpenElement(17, "span");
                    builder.AddContent(18, $"Then {RoutineAhead.When(times[1], d.PreferredTime, d.PreferredTimeUntil)}: {RoutineAhead.Who(times[1])}");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Tabs appear only for a routine already saved; a new one has no history, so it gets
            // the who view alone.
            if (!Flow.IsNew)
            {
                // Approved: how it has gone, or who works then.
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "wf-seg2 rtx-tabs");
                builder.AddAttribute(21, "role", "tablist");
                builder.AddAttribute(22, "aria-label", "Beside the routine");
                // Each TabButton call uses seven sequence numbers from its base, 23 to 29 and 31
                // to 37, which is why the next number used after them is 38.
                TabButton(builder, 23, History, PlanRoutineEditWorkflow.SideTab.History, "How it has gone");
                builder.AddMarkupContent(30, "\n");
                TabButton(builder, 31, !History, PlanRoutineEditWorkflow.SideTab.Who, "Who works then");
                builder.CloseElement();
            }
            // History shows only when its tab is chosen and the routine is not new; in every other
            // case the who view renders, even with the tab left on History.
            if (History && !Flow.IsNew) { builder.AddContent(38, HistoryPart); } else { builder.AddContent(39, WhoPart); }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Uses seq to seq+6, so a caller must leave seven numbers per button. The on state is written
    /// as 1 or 0 and as aria-selected, while the optional flags elsewhere are simply left out when
    /// off.
    /// </summary>
    private void TabButton(RenderTreeBuilder builder, int seq, bool on, PlanRoutineEditWorkflow.SideTab tab, string label)
    {
        builder.OpenElement(seq, "button");
        builder.AddAttribute(seq + 1, "type", "button");
        builder.AddAttribute(seq + 2, "role", "tab");
        builder.AddAttribute(seq + 3, "data-on", on ? "1" : "0");
        builder.AddAttribute(seq + 4, "aria-selected", on ? "true" : "false");
        builder.AddAttribute(seq + 5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Show(tab)));
        builder.AddContent(seq + 6, label);
        builder.CloseElement();
    }

    /// <summary>
    /// Uses seq to seq+4, so callers step by five: 9, 14, 19, 24, with 29 next. The count goes in
    /// bold with the words after it, and a null gap leaves data-gap out.
    /// </summary>
    private static void Tally(RenderTreeBuilder builder, int seq, object? count, string words, string? gap = null)
    {
        builder.OpenElement(seq, "span");
        builder.AddAttribute(seq + 1, "data-gap", gap);
        builder.OpenElement(seq + 2, "b");
        builder.AddContent(seq + 3, count);
        builder.CloseElement();
        builder.AddContent(seq + 4, words);
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a level line across the full 340 width of the chart's viewBox, at the height
    /// RoutineHistory.Y gives for the share; a gauge of 8 of 10 gives a share of 0.8. It uses seq
    /// to seq+6, so its callers pass 36 and 43, seven apart, with 50 next.
    /// </summary>
    private static void GaugeLine(RenderTreeBuilder builder, int seq, double share)
    {
        var y = RoutineHistory.Y(share);
        builder.OpenElement(seq, "line");
        builder.AddAttribute(seq + 1, "x1", "0");
        builder.AddAttribute(seq + 2, "y1", y);
        builder.AddAttribute(seq + 3, "x2", "340");
        builder.AddAttribute(seq + 4, "y2", y);
        builder.AddAttribute(seq + 5, "class", "rtx-gl");
        builder.AddAttribute(seq + 6, "vector-effect", "non-scaling-stroke");
        builder.CloseElement();
    }

    private RenderFragment HistoryPart
    {
        // The fragment's sequence numbers start at 0 again because Blazor gives content added as a
        // fragment its own numbering.
        get => builder =>
        {
            var totals = RoutineHistory.Count(Marks);
            // The rolling window is the gauge's of count, or 10 when there is none. With a gauge
            // of 3 of 5 the line averages over the last 5 times; with no gauge, over the last 10.
            var window = Gauge.Item2 ?? 10;
            var line = RoutineHistory.Rolling(Marks, window);
            builder.AddMarkupContent(0, "<h3>How it has gone</h3>\n");
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "wf-hint");
            // A period beginning with Since is added to the hint lowercased throughout; any other
            // period adds nothing.
            builder.AddContent(3, $"Every time it was due over the last {Weeks} weeks, from the check-out answers"
                + (Flow.Period is { Length: > 0 } p && p.StartsWith("Since", StringComparison.Ordinal) ? ", " + p.ToLowerInvariant() + " when check-outs first answered" : "")
                + ".");
            builder.CloseElement();

            // NeverAnswered is checked first, so its message wins even when the list is also
            // empty.
            if (Flow.NeverAnswered || Marks.Count == 0)
            {
                // None at all, so no line is drawn to invent one: the empty-window message instead.
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "rtx-off");
                builder.AddContent(6, Flow.NeverAnswered ? "No check-out has answered this client's routines yet." : "It has not been due since check-outs began answering.");
                builder.CloseElement();
                // Returning here leaves out the tallies, the chart, the calendar and every section
                // below them.
                return;
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "rtx-sum");
            // The done tally carries the total due: 7 done of 9 due reads 7 done of 9.
            Tally(builder, 9, totals.Done, $" done of {totals.Due}");
            Tally(builder, 14, totals.NotDone, " not done");
            Tally(builder, 19, totals.NotAnswered, " not answered");
            Tally(builder, 24, totals.NoShift, " no shift");
            builder.CloseElement();

            builder.OpenElement(29, "figure");
            builder.AddAttribute(30, "class", "rtx-fig");
            builder.OpenElement(31, "svg");
            builder.AddAttribute(32, "viewBox", "0 0 340 100");
            builder.AddAttribute(33, "preserveAspectRatio", "none");
            builder.AddAttribute(34, "role", "img");
            // The label gives the line's first and last points as whole percentages;
            // FirstOrDefault gives 0 on an empty line, which would read 0%.
            builder.AddAttribute(35, "aria-label", $"The share done over its last {window} times, from {Math.Round(line.FirstOrDefault() * 100)}% to {Math.Round(line.LastOrDefault() * 100)}%");
            // The gauge line is drawn at done over of only when both parts are set. Failing that,
            // a Must do routine gets a line at a share of 1, and any other routine gets no line.
            if (Gauge is ({ } gDone, { } gOf))
            {
                GaugeLine(builder, 36, (double)gDone / gOf);
            }
            else if (Must)
            {
                GaugeLine(builder, 43, 1);
            }
            // The polyline is added after any gauge line, so the SVG paints it on top.
            builder.OpenElement(50, "polyline");
            builder.AddAttribute(51, "points", RoutineHistory.Points(line));
            builder.AddAttribute(52, "class", "rtx-pl");
            builder.AddAttribute(53, "vector-effect", "non-scaling-stroke");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(54, "figcaption");
            builder.AddContent(55, $"The share done over its last {window} times, at each time it was due. ");
            // The caption states the gauge as its done count over the window, so a gauge with a
            // null of count reads against 10.
            builder.AddContent(56, Gauge.Item1 is { } o ? $"The dashed line is the gauge, {o} of {window}." : Must ? "The dashed line is every time: Must do tells each miss." : "No gauge is set.");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(57, "<span class=\"rtx-sub\">Each time it was due</span>\n");
            // One fixed grid is what lines the columns up, whatever day the week begins on.
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "rtx-cal");
            builder.AddMarkupContent(60, "<span class=\"h\">Week of</span>");
            // DayHeads also heads the who view's table, so both grids share one day order.
            foreach (var head in RoutineAhead.DayHeads)
            {
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "h");
                builder.AddContent(63, head);
                builder.CloseElement();
            }
            builder.AddMarkupContent(64, "<span class=\"h rtx-r\">Done</span>");
            // Each week gives a label, one entry per day, a score and a warn flag; the priority
            // and both gauge parts are passed in with the marks and the week count.
            foreach (var week in RoutineHistory.Calendar(Marks, Now, Weeks, d.Priority, Gauge.Item1, Gauge.Item2))
            {
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "wl");
                builder.AddContent(67, week.Label);
                builder.CloseElement();
                foreach (var day in week.Days)
                {
                    // A day with a mark is a button that picks that time; a day without one is an
                    // empty span, which keeps every week the same number of columns.
                    if (day.Mark is { } m)
                    {
                        var tone = RoutineHistory.Tone(m);
                        // Selection goes by the mark's Start: the button matching Flow.Picked is
                        // shown pressed, and a click hands its Start to Flow.Pick for the next
                        // render.
                        var on = Flow.Picked == m.Start;
                        builder.OpenElement(68, "button");
                        builder.AddAttribute(69, "type", "button");
                        builder.AddAttribute(70, "class", "rtx-cell");
                        builder.AddAttribute(71, "data-sel", on ? "1" : null);
                        builder.AddAttribute(72, "aria-label", m.Words);
                        builder.AddAttribute(73, "aria-pressed", on ? "true" : "false");
                        // m is declared afresh for each day, so each click handler captures its
                        // own mark's Start.
                        builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Pick(m.Start)));
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "rtx-mk");
                        builder.AddAttribute(77, "data-m", tone);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(78, "<span class=\"e\"></span>");
                    }
                }
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "wr");
                // data-warn is added only on a week that the calendar flagged.
                builder.AddAttribute(81, "data-warn", week.Warn ? "1" : null);
                builder.AddContent(82, week.Score);
                builder.CloseElement();
            }
            builder.CloseElement();

            // What one time was, under the grid it was picked from.
            if (Marks.FirstOrDefault(m => m.Start == Flow.Picked) is { } picked)
            {
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "rtx-det");
                builder.AddAttribute(85, "aria-live", "polite");
                builder.OpenElement(86, "b");
                builder.AddContent(87, picked.Day.ToString("ddd d MMM", NzCulture.Nz) + ", " + picked.Window);
                builder.CloseElement();
                builder.OpenElement(88, "span");
                builder.AddContent(89, picked.What);
                builder.CloseElement();
                builder.OpenElement(90, "span");
                // An empty or null By reads No one was rostered; a TookOver miss names who was on,
                // and any other mark names who answered.
                builder.AddContent(91, string.IsNullOrEmpty(picked.By) ? "No one was rostered" : (picked.Miss == RoutineMissKind.TookOver ? "On then: " : "Answered by ") + picked.By);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(92, "<span class=\"rtx-sub\">By who was on</span>\n");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "rtx-by");
            // line2 is named to keep clear of the chart's line above; each pair is a name and its
            // one-line summary from ByWho.
            foreach (var (name, line2) in RoutineHistory.ByWho(Marks))
            {
                builder.OpenElement(95, "div");
                builder.OpenElement(96, "b");
                builder.AddContent(97, name);
                builder.CloseElement();
                builder.OpenElement(98, "span");
                builder.AddContent(99, line2);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // How the gauge as set would have stood over these times.
            builder.AddMarkupContent(100, "<span class=\"rtx-sub\">With the gauge as set</span>\n");
            builder.OpenElement(101, "span");
            builder.AddAttribute(102, "class", "wf-hint");
            // PeriodWords is passed in, so the Since wording, or the 12-week fallback, carries
            // through to this sentence.
            builder.AddContent(103, RoutineHistory.WouldTellWords(Marks, d.Priority, Gauge.Item1, Gauge.Item2, PeriodWords));
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Who is rostered at each time it is due, from the repeating shifts, and what changes in them over the next 2 weeks.
    /// </summary>
    private RenderFragment WhoPart
    {
        // Nothing is drawn while the roster is out; Times is read again here and is null in that
        // same case, so the times below are the ones shown as next due.
        get => builder =>
        {
            var roster = Flow.Roster;
            if (roster is null || Times is not { } times) return;
            // The roster's first name heads the table when it has one; an empty or null name falls
            // back to the client name.
            var who = roster.FirstName is { Length: > 0 } fn ? fn : Flow.ClientName;
            builder.OpenElement(0, "h3");
            builder.AddContent(1, who + "'s repeating shifts");
            builder.CloseElement();
            builder.AddMarkupContent(2, "\n<span class=\"wf-hint\">The shifts that repeat each week, by time of day. The days and time you pick are lit, and a lit time with no one on is flagged.</span>\n");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rtx-wkg");
            builder.AddAttribute(5, "role", "table");
            builder.AddAttribute(6, "aria-label", who + "'s repeating shifts");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "r");
            builder.AddAttribute(9, "role", "row");
            builder.AddMarkupContent(10, "<span class=\"h\" role=\"columnheader\"></span>");
            foreach (var head in RoutineAhead.DayHeads)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "h");
                builder.AddAttribute(13, "role", "columnheader");
                builder.AddContent(14, head);
                builder.CloseElement();
            }
            builder.CloseElement();
            // Pattern takes the same preferred time, days and until as Times, so the lit cells
            // line up with the times listed below.
            foreach (var row in RoutineAhead.Pattern(roster, d.PreferredTime, d.Days, d.PreferredTimeUntil))
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "r");
                builder.AddAttribute(17, "role", "row");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "wl");
                builder.AddAttribute(20, "role", "rowheader");
                builder.AddContent(21, row.Label);
                builder.OpenElement(22, "i");
                builder.AddContent(23, row.Note);
                builder.CloseElement();
                builder.CloseElement();
                // Each cell lists its shifts as a bold head and text, and a gap cell ends with a
                // No one tag after them.
                foreach (var cell in row.Cells)
                {
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "g");
                    builder.AddAttribute(26, "role", "cell");
                    builder.AddAttribute(27, "data-on", cell.On ? "1" : null);
                    builder.AddAttribute(28, "data-gap", cell.Gap ? "1" : null);
                    builder.AddAttribute(29, "aria-label", cell.Aria);
                    foreach (var (head, text) in cell.Shifts)
                    {
                        builder.OpenElement(30, "span");
                        builder.AddAttribute(31, "class", "gs");
                        builder.OpenElement(32, "b");
                        builder.AddContent(33, head);
                        builder.CloseElement();
                        builder.AddContent(34, text);
                        builder.CloseElement();
                    }
                    if (cell.Gap) { builder.AddMarkupContent(35, "<span class=\"gn\">No one</span>"); }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // What is new next week against this one, so a stood-down worker is spotted before they turn up.
            var changes = RoutineAhead.Changes(roster, times);
            builder.AddMarkupContent(36, "<span class=\"rtx-sub\">Changes to the repeating shifts, next 2 weeks</span>");
            if (changes.Count == 0)
            {
                // An empty list gets its own message, so the heading never stands alone.
                builder.AddMarkupContent(37, "<span class=\"rtx-off\">None: both weeks have the same shifts.</span>");
            }
            else
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "rtx-chg");
                foreach (var x in changes)
                {
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "data-hit", x.Hits ? "1" : null);
                    builder.OpenElement(42, "b");
                    builder.AddContent(43, x.Date);
                    builder.CloseElement();
                    builder.OpenElement(44, "span");
                    builder.AddContent(45, x.What);
                    builder.CloseElement();
                    if (x.Hits) { builder.AddMarkupContent(46, "<em>Falls in this routine's time</em>"); }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.AddMarkupContent(47, "<span class=\"rtx-sub\">Each time it is due, next 2 weeks</span>\n");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "rtx-sum");
            Tally(builder, 50, times.Count, " times due");
            // Times with a shift and times with no one split the total: 6 due with 1 gap reads 6,
            // 5 and 1. The gap tally is shown only when there is a gap, and it carries data-gap 1.
            Tally(builder, 55, times.Count(t => !t.Gap), " with a shift");
            if (times.Any(t => t.Gap)) { Tally(builder, 60, times.Count(t => t.Gap), " with no one rostered", "1"); }
            builder.CloseElement();
            // With no days picked, a prompt to pick them is shown under the tallies.
            if (d.Days == MyPlanDaysOfWeek.None)
            {
                builder.AddMarkupContent(65, "<span class=\"rtx-off\">Pick the days it is due.</span>");
            }
            // Weeks groups the times under week labels; each time shows its day and window, or Any
            // time when it is as needed.
            foreach (var week in RoutineAhead.Weeks(times))
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "rtx-wk");
                builder.AddContent(68, week.Label);
                builder.CloseElement();
                foreach (var t in week.Times)
                {
                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "rtx-day");
                    builder.OpenElement(71, "b");
                    builder.AddContent(72, t.Day.ToString("ddd d MMM", NzCulture.Nz));
                    builder.OpenElement(73, "i");
                    builder.AddContent(74, t.AsNeeded ? "Any time" : $"{RoutineAhead.Clock(t.Start)} to {RoutineAhead.Clock(t.End)}");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(75, "\n");
                    builder.OpenElement(76, "div");
                    // A gap row comes first, then one row for each worker on, with that worker's
                    // own shift start and end.
                    if (t.Gap) { builder.AddMarkupContent(77, "<div class=\"rtx-sh\" data-k=\"gap\"><b>No one rostered</b></div>"); }
                    foreach (var c in t.On)
                    {
                        builder.OpenElement(78, "div");
                        builder.AddAttribute(79, "class", "rtx-sh");
                        builder.OpenElement(80, "b");
                        builder.AddContent(81, c.WorkerName);
                        builder.CloseElement();
                        builder.OpenElement(82, "span");
                        builder.AddContent(83, $"{RoutineAhead.Clock(c.Start)} to {RoutineAhead.Clock(c.End)}");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
        };
    }
}
