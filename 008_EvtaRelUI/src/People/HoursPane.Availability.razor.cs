/*
 * Builds the availability and travel parts of the hours pane. The travel card lists up to five
 * people whose gaps are not all right, and the availability rows can be narrowed by quick segments
 * and ranked by what needs action first. LoadAvailAsync fetches availability for the current read
 * key and banks every result in _availReads, so it publishes a result only if the key is unchanged
 * after the await. AvailRows narrows the loaded rows to the applied team scope, and both
 * AvailShown and AvailSegments derive from it. The static helpers turn one row into words, tones
 * and cell fragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Client.Teams;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.People;

public partial class HoursPane
{
    [Parameter] public EventCallback<int> OnAvailability { get; set; }
    [Parameter] public EventCallback<(int, DateTime)> OnBookLunch { get; set; }
    [Parameter] public int Version { get; set; }

    RenderFragment TravelCard() => __b =>
    {
        var all = TravelRows;
        // Keeps rows for which AllRight is false and sorts them by most tight gaps, then most
        // spare minutes, then name, so the five taken below are the worst.
        var shown = all.Where(c => !AllRight(c)).OrderByDescending(c => c.TightCount).ThenByDescending(h => h.SpareMinutes).ThenBy(i => i.Name).ToList();
        __b.OpenElement(0, "section");
        __b.AddAttribute(1, "class", "hrl-card hrl-lc");
        __b.AddAttribute(2, "aria-label", "Travel gaps");
        __b.OpenComponent<DsCardHead>(3);
        __b.AddComponentParameter(4, "Title", "Travel gaps");
        __b.AddComponentParameter(5, "Level", 3);
        __b.AddComponentParameter(6, "Size", "body");
        // No count words are shown while loading, after a failure or when TooLong; for example 3
        // shown of 12 rows reads "3 of 12 to fix".
        __b.AddComponentParameter(7, "CountWords", _trav is null || _trav.TooLong ? null : shown.Count == 0 ? "Every gap is right" : $"{shown.Count:N0} of {all.Count:N0} to fix");
        __b.AddComponentParameter(8, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(0, "button");
            actions.AddAttribute(1, "type", "button");
            actions.AddAttribute(2, "class", "ds-btn-text");
            actions.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickView(TravelKey)));
            actions.AddContent(4, "All travel");
            actions.CloseElement();
        }));
        __b.CloseComponent();
        // A null _trav covers both still loading and a failed load; _travFailure replaces the
        // loading text when it is set.
        if (_trav is null)
        {
            __b.OpenElement(9, "span");
            __b.AddAttribute(10, "class", "hrl-none");
            __b.AddContent(11, _travFailure ?? "Working out the travel");
            __b.CloseElement();
        }
        else if (_trav.TooLong)
        {
            __b.OpenElement(12, "span");
            __b.AddAttribute(13, "class", "hrl-none");
            __b.AddContent(14, TravelEmptyTitle);
            __b.CloseElement();
        }
        else if (shown.Count == 0)
        {
            __b.OpenElement(15, "span");
            __b.AddAttribute(16, "class", "hrl-none");
            __b.AddContent(17, all.Count == 0 ? "No drives between shifts" : "No gap is too long or too tight");
            __b.CloseElement();
        }
        else
        {
            __b.OpenElement(18, "div");
            __b.AddAttribute(19, "class", "hrl-rows");
            // Only the first five sorted rows become buttons; the "All travel" action in the head
            // opens the full view.
            foreach (var r in shown.Take(5))
            {
                __b.OpenElement(20, "button");
                __b.AddAttribute(21, "type", "button");
                __b.AddAttribute(22, "class", "hrl-row");
                // foreach gives each iteration its own r, so each button's closure opens its own
                // row.
                __b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenTravel(r)));
                __b.AddContent(24, Person(r.Name, r.Position, "Staff"));
                __b.OpenElement(25, "span");
                __b.AddAttribute(26, "class", "hrl-tail hrl-two");
                __b.AddAttribute(27, "title", TravelTail(r));
                if (r.TightCount > 0)
                {
                    __b.OpenElement(28, "span");
                    __b.AddContent(29, r.TightCount + " too tight");
                    __b.CloseElement();
                }
                if (r.SpareMinutes > 0)
                {
                    __b.OpenElement(30, "span");
                    // When AWeek returns null the " · " suffix is left off.
                    __b.AddContent(31, DayChain.Minutes(r.SpareMinutes) + " spare" + (AWeek(r.SpareMinutes) is { } w ? " · " + w : ""));
                    __b.CloseElement();
                }
                __b.CloseElement();
                __b.CloseElement();
            }
            __b.CloseElement();
        }
        __b.CloseElement();
    };

    /// <summary>
    /// Yields a fragment only while _availFailure is set, and null otherwise.
    /// </summary>
    RenderFragment? AvailFailureContent => _availFailure is not null
        ? __b =>
        {
            __b.OpenComponent<DsStateInlineError>(0);
            __b.AddComponentParameter(1, "Title", "The availability did not load");
            __b.AddComponentParameter(2, "Message", _availFailure);
            __b.CloseComponent();
        }
        : null;

    List<ApptHoursAvailabilityRowDto> AvailRows
    {
        get
        {
            // Reading the field once means the null check and the Rows read see the same object.
            var avail = _avail;
            if (avail is null) return new List<ApptHoursAvailabilityRowDto>();
            // A new filtered list is built on every read, against whatever _appliedScope holds at
            // that moment.
            return avail.Rows.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
        }
    }

    /// <summary>
    /// True for rows with waiting asks, an answered request or lunch days to book, the same rows
    /// that AvailRank puts at 0 or 1.
    /// </summary>
    static bool Waits(ApptHoursAvailabilityRowDto r) => r.WaitingAsks > 0 || Answered(r) || r.LunchDays.Count > 0;

    /// <summary>
    /// Each quick key uses the same predicate as its segment count in AvailSegments, so a segment's
    /// number matches the rows it shows; any other key shows every scoped row.
    /// </summary>
    List<ApptHoursAvailabilityRowDto> AvailShown => _quick switch
    {
        SetKey => AvailRows.Where(r => r.TimesSet).ToList(),
        AcceptKey => AvailRows.Where(r => r.WaitingAsks > 0 || Answered(r)).ToList(),
        AskedKey => AvailRows.Where(Asked).ToList(),
        UnsetKey => AvailRows.Where(r => !r.TimesSet).ToList(),
        LunchKey => AvailRows.Where(r => r.LunchDays.Count > 0).ToList(),
        _ => AvailRows,
    };

    List<DsSegmentScope.Segment> AvailSegments
    {
        get
        {
            // All counts come from the one scoped list, so they stay consistent with each other on
            // a single read.
            var rows = AvailRows;
            return new List<DsSegmentScope.Segment>
            {
                new DsSegmentScope.Segment(AllKey, "All", rows.Count, null, null, null, null),
                new DsSegmentScope.Segment(SetKey, "Set", rows.Count(r => r.TimesSet), null, null, null, "good"),
                new DsSegmentScope.Segment(AcceptKey, "To accept", rows.Count(r => r.WaitingAsks > 0 || Answered(r)), null, null, null, "warn"),
                new DsSegmentScope.Segment(AskedKey, "Asked", rows.Count(Asked), null, null, null, "none"),
                new DsSegmentScope.Segment(UnsetKey, "Not set", rows.Count(r => !r.TimesSet), null, null, null, "none"),
                new DsSegmentScope.Segment(LunchKey, "Lunch to book", rows.Count(r => r.LunchDays.Count > 0), null, null, null, "warn"),
            };
        }
    }

    async Task LoadAvailAsync()
    {
        // The key is captured before the await so that a change to the span or dates during the
        // fetch can be detected afterwards.
        var key = ReadKey;
        _availFailure = null;
        // A cache hit returns at once, without raising ListChanged or requesting a render.
        if (_availReads.TryGetValue(key, out var banked))
        {
            _avail = banked;
            return;
        }
        // Clearing _avail makes AvailRows empty until this read ends.
        _avail = null;
        try
        {
            // A span of None is requested as TwoWeeks.
            var draft = _span == ApptPeopleHoursSpan.None ? ApptPeopleHoursSpan.TwoWeeks : _span;
            var read = await Api.GetHoursAvailabilityAsync(draft, _date, _to);
            // The result is banked under the captured key even when it is stale, so returning to
            // that key later needs no fetch.
            _availReads[key] = read;
            if (key == ReadKey) _avail = read;
            // ListChanged is raised only after a successful fetch, not on a cache hit or a
            // failure.
            await ListChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Failures are never banked, so the next load for the same key tries again.
            if (key == ReadKey) _availFailure = ex.ToUserMessage();
        }
        // InvokeAsync runs the render request on the component's dispatcher, since the code after
        // the await may not be on it.
        await InvokeAsync(StateHasChanged);
    }

    static bool Answered(ApptHoursAvailabilityRowDto r) => r.RequestState == TimesRequestState.Answered;
    static bool Asked(ApptHoursAvailabilityRowDto r) => r.RequestState == TimesRequestState.Open;

    // The order that answer them: what can be agreed before what has to be asked.
    static int AvailRank(ApptHoursAvailabilityRowDto r)
        => r.WaitingAsks > 0 || Answered(r) ? 0
         : r.LunchDays.Count > 0 ? 1
         : !Asked(r) ? (r.TimesSet ? 4 : 3)
         : 2;

    /// <summary>
    /// Uses the same order as AvailRank: waiting asks or an answer come before Asked, and lunch
    /// days do not change the word.
    /// </summary>
    static string AvailWord(ApptHoursAvailabilityRowDto r)
        => r.WaitingAsks > 0 || Answered(r) ? "To accept"
         : !Asked(r) ? (r.TimesSet ? "Set" : "Not set")
         : "Asked";

    /// <summary>
    /// The first match wins: an answered row with a date gives "Answered" plus the date, an open
    /// request with a due date gives due words flagged true when overdue, then a waiting ask with
    /// its start date; otherwise null.
    /// </summary>
    static (string, bool)? AvailSub(ApptHoursAvailabilityRowDto r)
        => Answered(r) && r.AnsweredAt is { } a ? ("Answered " + a.ToString("d MMM", Nz), false)
         : Asked(r) && r.RequestDue is { } d ? (TimesRequestRules.Overdue(d, Today) ? "Was due " + TimesRequestRules.DueWords(d) : "Due " + TimesRequestRules.DueWords(d), TimesRequestRules.Overdue(d, Today))
         : r.WaitingAsks > 0 && r.WaitingSince is { } w ? ("Asked " + w.ToString("d MMM", Nz), false)
         : null;
    /// <summary>
    /// With five lunch days this lists the first three as "ddd d" dates followed by " and 2 more".
    /// </summary>
    static string LunchDaysWords(ApptHoursAvailabilityRowDto r) => r.LunchDays.Count == 0 ? ""
        : "No room " + string.Join(", ", r.LunchDays.Take(3).Select(d => d.ToString("ddd d", Nz)))
          + (r.LunchDays.Count > 3 ? $" and {r.LunchDays.Count - 3} more" : "");

    static RenderFragment AnswerCell(ApptHoursAvailabilityRowDto r) => __b =>
    {
        // Rows without answer words render nothing.
        if (r.AnswerWords is not { } words) return;
        // The shortfall is zero unless both hours exist and the answer is lower; for example, 30
        // given against 37.5 stated gives 7.5 under expected.
        var sits = r.AnswerWeeklyHours is { } given && WeeklyExpected(r) is { } stated && given < stated
            ? stated - given : 0d;
        __b.OpenElement(0, "span");
        __b.AddAttribute(1, "class", "hrl-two hrl-start hrl-answer");
        __b.OpenElement(2, "span");
        __b.AddAttribute(3, "class", "hrl-answer-w");
        __b.AddAttribute(4, "title", words);
        __b.AddContent(5, words);
        __b.CloseElement();
        if (r.AnswerWeeklyHours is { } awh)
        {
            __b.OpenElement(6, "span");
            __b.AddAttribute(7, "class", "hrl-sub");
            // A null value leaves data-tone off the element, so only a shortfall gets the warn
            // tone.
            __b.AddAttribute(8, "data-tone", sits > 0 ? "warn" : null);
            __b.AddContent(9, PanelHours.H(awh));
            __b.AddContent(10, " a week");
            __b.AddContent(11, sits > 0 ? $", {PanelHours.H(sits)} under expected" : "");
            __b.CloseElement();
        }
        __b.CloseElement();
    };
    static double? WeeklyExpected(ApptHoursAvailabilityRowDto r) => r.WeeklyExpected;

    static RenderFragment AvailState(ApptHoursAvailabilityRowDto r) => __b =>
    {
        var sub = AvailSub(r);
        __b.OpenElement(0, "span");
        __b.AddAttribute(1, "class", "hrl-two hrl-start");
        __b.OpenComponent<DsStatusDot>(2);
        // The tone follows the same precedence as AvailWord: warn for waiting or answered, info
        // for asked, then good or muted by TimesSet.
        __b.AddComponentParameter(3, "Tone", r.WaitingAsks > 0 || Answered(r) ? "warn" : Asked(r) ? "info" : (r.TimesSet ? "good" : "muted"));
        __b.AddComponentParameter(4, "Label", AvailWord(r));
        __b.CloseComponent();
        if (sub is { } s)
        {
            __b.OpenElement(5, "span");
            __b.AddAttribute(6, "class", "hrl-sub");
            __b.AddAttribute(7, "data-tone", s.Item2 ? "warn" : null);
            __b.AddContent(8, s.Item1);
            __b.CloseElement();
        }
        __b.CloseElement();
    };

    static RenderFragment CanWork(ApptHoursAvailabilityRowDto r) => __b =>
    {
        if (!r.TimesSet)
        {
            // Rows with no times set get fixed markup and stop there.
            __b.AddMarkupContent(0, "<span class=\"hrl-none\" title=\"No times given: any time may be asked for\">Not known</span>");
            return;
        }
        // For example, 20 hours possible against 25 expected gives 5 under; with no expected hours
        // the sub line below is skipped.
        var under = r.ExpectedHours is { } e && r.CanWorkHours < e ? e - r.CanWorkHours : 0d;
        __b.OpenElement(1, "span");
        __b.AddAttribute(2, "class", "hrl-two");
        __b.AddContent(3, Hours(r.CanWorkHours, true));
        if (r.ExpectedHours is { } weekly)
        {
            __b.OpenElement(4, "span");
            __b.AddAttribute(5, "class", "hrl-sub");
            __b.AddAttribute(6, "data-tone", under > 0 ? "warn" : null);
            __b.AddContent(7, under > 0 ? PanelHours.H(under) + " under expected" : "of " + PanelHours.H(weekly) + " expected");
            __b.CloseElement();
        }
        __b.CloseElement();
    };
}
