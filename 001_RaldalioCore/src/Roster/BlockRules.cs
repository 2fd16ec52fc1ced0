using System.Globalization;
using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>
/// The rules for an unavailability block. They live here rather than in the
/// handlers, so a saved block and a read-only look at one agree about what is
/// wrong with it, and about what the clients it reaches are told.
/// </summary>
public static class BlockRules
{
    public const string NotOfferedWords = "May be asked";

    public const string TimesWords = "End must be after the start, on the quarter hour.";
    public const string NoDayWords = "Pick at least one day.";
    public const string FromTodayWords = "A block applies from today or later.";
    public const string LastDayWords = "The last day must be on or after the first.";
    public const string FreeWords = "Nothing is booked then.";
    public const string AwayFreeWords = "No shifts booked then.";

    public const string AwayCancelChangedWords =
            "The shifts to cancel have changed: check again.";

    /// <summary>The block form and builder work to the quarter hour.</summary>
    public const int QuarterMinutes = 15;

    // "Until further notice" is any far future date, so the range keeps its index and a later date can replace it.
    public static readonly DateTime OpenEnd = new(9999, 12, 31);
    public static bool IsOpenEnd(DateTime end)
    {
        // Any end at or past the open end counts as open, so a date set beyond it still reads as
        // "until further notice".
        return end >= OpenEnd;
    }

    // A block's end is exclusive: a day off ON the 5th is the window 5th 00:00 to 6th 00:00, so the last day off is the day before the end, and no last day is the open end.
    // Working the end back keeps the whole of its last day.
    public static DateTime AwayEnd(DateTime? lastDay)
    {
        if (lastDay is not { } d)
        {

            return OpenEnd;
        }

        return d.Date.AddDays(1);
    }

    public static DateTime? LastDay(DateTime end)
    {
        // Stepping back one tick before taking the date turns the exclusive end into the last day
        // it covers. An end of the 6th at 00:00 gives the 5th, and an end of the 5th at 15:00 also
        // gives the 5th.
        return IsOpenEnd(end) ? null : end.AddTicks(-1).Date;
    }

    /// <summary>How a block reads now its choices are stored on it.</summary>
    public static AbsenceZone Zone(ApptBlockReason? reason, bool client)
    {
        // The order of these checks is the precedence. A client block is always ClientAway,
        // whatever its reason. Kind comes before enforcement, and the Lunch name only counts for a
        // reason that does not block.
        return client
            ? AbsenceZone.ClientAway
            : reason is { Kind: BlockReasonKind.Available }
            ? AbsenceZone.Available
            : reason is { Kind: BlockReasonKind.CouldCover }
            ? AbsenceZone.CouldCover
            : reason?.Enforcement is BlockEnforcement.Block or BlockEnforcement.BlockWithOverride
            ? AbsenceZone.Reserved
            : string.Equals(reason?.Name?.Trim(), "Lunch", StringComparison.OrdinalIgnoreCase)
            ? AbsenceZone.Lunch
            : AbsenceZone.Unavailable;
    }

    /// <summary>Ahead of the reason being saved.</summary>
    public static AbsenceZone Zone(BlockEnforcement enforcement, BlockAppliesTo appliesTo, string name, BlockReasonKind kind = BlockReasonKind.Unavailable)
    {
        // The reason built here is not saved. It only lets an unsaved form be read the same way as
        // a stored reason.
        return Zone(new ApptBlockReason { Enforcement = enforcement, AppliesTo = appliesTo, Name = name, Kind = kind }, appliesTo == BlockAppliesTo.Client);
    }

    /// <summary>
    /// The parts of the span from <paramref name="from"/> to <paramref name="end"/>
    /// that none of the windows covers.
    /// </summary>
    public static IReadOnlyList<(DateTime Start, DateTime End)> NotOffered(IEnumerable<(DateTime Start, DateTime End)> windows, DateTime from, DateTime end)
    {
        var kept = new List<(DateTime, DateTime)>();
        var cursor = from;
        // Only windows that overlap the span are used, in start order, so the gaps come out in
        // order. Windows that overlap each other are merged, because the cursor only ever moves
        // forward.
        foreach (var (start, stop) in windows.Where(w => w.End > from && w.Start < end).OrderBy(w => w.Start))
        {
            if (start > cursor)
            {
                // A gap is cut off at the span's end, so a window starting after the end cannot
                // stretch it.
                kept.Add((cursor, start < end ? start : end));
            }

            if (stop > cursor)
            {
                cursor = stop;
            }

            if (cursor >= end)
            {
                break;
            }
        }

        // Whatever the last window leaves uncovered is kept. With no windows at all, the whole
        // span is returned.
        if (cursor < end)
        {
            kept.Add((cursor, end));
        }

        return kept;
    }

    /// <summary>
    /// The zones that survive a window being offered: what you'd still ask
    /// them for. Unavailable, Lunch and Reserved are subtracted; the rest are kept.
    /// </summary>
    public static bool KeepsFromOffers(AbsenceZone zone)
    {
        return zone is not (AbsenceZone.Unavailable or AbsenceZone.Lunch or AbsenceZone.Reserved);
    }

    /// <summary>Whether a block against only one side counts for a given person.</summary>
    public static bool AppliesTo(BlockAppliesTo appliesTo, bool isClient)
    {
        return appliesTo == BlockAppliesTo.Both
            || appliesTo == (isClient ? BlockAppliesTo.Client : BlockAppliesTo.Worker);
    }

    /// <summary>What a block <em>does</em>, which is what decides whether a time counts against it.</summary>
    public static (string Title, string Does) EnforcementWords(BlockEnforcement enforcement)
    {
        return enforcement switch
        {
            BlockEnforcement.Block => ("Blocks", "Keeps the time. Any other booking is refused."),
            BlockEnforcement.BlockWithOverride => ("Blocks", "Keeps the time. Any other booking is refused unless an administrator overrides."),
            _ => ("Warns", "A shift booked over it is flagged on the roster."),
        };
    }

    public static bool OnQuarter(TimeSpan t)
    {
        return t.Ticks % TimeSpan.FromMinutes(QuarterMinutes).Ticks == 0;
    }

    /// <summary>What is wrong with a window, which is never a duration shorter than the quarter hour.</summary>
    /// <remarks>The end may be 24:00, so a block can run to midnight.</remarks>
    public static string? TimesProblem(TimeSpan start, TimeSpan end)
    {
        // On the quarter means an exact multiple of 15 minutes, down to the tick, so a stray
        // second is refused.
        return start >= TimeSpan.Zero && end <= TimeSpan.FromDays(1) && end > start && OnQuarter(start) && OnQuarter(end)
            ? null
            : TimesWords;
    }

    public static string? TimesProblem(DateTime start, DateTime end)
    {
        // The end is measured from the start's midnight, so an end at the next midnight reads as
        // 24:00 and is allowed. Anything later than that, or a window crossing a day, fails.
        return end <= start.Date.AddDays(1) ? TimesProblem(start.TimeOfDay, end - start.Date) : TimesWords;
    }

    /// <summary>Monday first, so bit 0 is Monday, as the rule has it. Bits past the seven are dropped.</summary>
    public static byte WeekDays(byte mask)
    {
        // 127 keeps bits 0 to 6, one for each weekday.
        return (byte)(mask & 127);
    }

    /// <summary>The interval of a repeating block, which may be left empty to mean 1, and is only valid 1-99.</summary>
    public static string? IntervalProblem(int? interval)
    {
        return interval.HasValue && (interval.Value < 1 || interval.Value > MaxInterval) ? IntervalWords : null;
    }

    public const string IntervalWords = "A block repeats every 1 to 99 weeks.";

    /// <summary>The most weeks a block may repeat over.</summary>
    public const int MaxInterval = 99;

    /// <summary>
    /// The weekly rule of a block, when it has one: which days and how often. A
    /// block repeating every day is its days (every day if it has none), a daily
    /// block every whole number of weeks falls on its anchor's day, a weekly block
    /// is its days (its anchor's day if it has none), and anything else is no rule at all.
    /// </summary>
    public static (byte Days, int Interval)? WeeklyRule(ApptSeriesVersion v)
    {
        // A stored interval of 0 or less is read as 1.
        var interval = Math.Max(1, (int)v.Interval);
        var days = WeekDays(v.WeekDays);
        var eachDay = SeriesRules.Bit(v.AnchorDate.DayOfWeek);
        switch (v.RuleType)
        {
            case SeriesRuleType.Daily:
                // Every day with no interval is the same rule as one
                // configured to repeat every day from its first occurrence.
                if (interval == 1)
                {
                    return (days == 0 ? (byte)0b1111111 : days, 1);
                }

                // A daily every N days moves whole weeks only when N is a multiple of seven, and then it
                // falls on its anchor's day, provided its days (if any) include that day.
                if (interval % 7 == 0 && (days == 0 || (days & eachDay) != 0))
                {
                    return (eachDay, interval / 7);
                }
                return null;
            case SeriesRuleType.Weekly:
                return (days == 0 ? eachDay : days, interval);
            default:
                return null;
        }
    }

    /// <summary>
    /// The repeat a block's form would save: the interval asked for, else the one
    /// in force, else every week. When the interval is that of the rule in force,
    /// its anchor is kept, moved back by whole periods so it is not after the date;
    /// otherwise the block starts on the first of its days from the date.
    /// </summary>
    public static (short Interval, DateTime Anchor) Repeat(int? asked, ApptSeriesVersion? inForce, DateTime from, byte days)
    {
        // A rule in force that is not weekly gives no interval, and the asked value or 1 is used
        // instead.
        var current = inForce is null ? null : WeeklyRule(inForce)?.Interval;
        // The clamp also covers a stored interval that is out of range: 0 or less becomes 1, and
        // anything over 99 becomes 99.
        var interval = Math.Clamp(asked ?? current ?? 1, 1, MaxInterval);
        // Every week has only one cycle, so any anchor on or before the date gives the same
        // occurrences, and the date is used.
        if (interval == 1)
        {
            return ((short)interval, from.Date);
        }

        // A new interval, or none in force, has no anchor worth keeping, so the cycle starts
        // afresh on the first chosen day. With no days, that is the date itself.
        if (current != interval)
        {
            return ((short)interval, FirstOn(days, from));
        }

        // A later anchor is pulled back to the latest occurrence on or before the date.
        var anchor = inForce!.AnchorDate.Date;
        var period = 7 * interval;
        if (anchor > from.Date)
        {
            // Rounds the gap up to whole periods, so the anchor lands on or before the date and on
            // the same cycle. With interval 2 (period 14) and an anchor 20 days after the date, it
            // moves back 2 periods (28 days) to 8 days before.
            anchor = anchor.AddDays(-period * (((anchor - from.Date).Days + period - 1) / period));
        }

        return ((short)interval, anchor);
    }

    /// <summary>The first date a mask's days come round, from then; the date itself when it has none.</summary>
    public static DateTime FirstOn(byte days, DateTime from)
    {
        var mask = WeekDays(days);
        var d = from.Date;
        // A mask with no days returns the date itself, and without that check this loop would
        // never end.
        while (mask != 0 && !SeriesRules.OnMask(mask, d))
        {
            d = d.AddDays(1);
        }

        return d;
    }

    /// <summary>How a booked shift inside an away block is to be handled.</summary>
    public static AwayVisitPlan Plan(DateTime start, DateTime now, RosterSettings settings, bool planned, bool notGoing, bool staffed, bool mayChange, DateTime? bookedAt = null, IReadOnlySet<DateTime>? holidays = null, CancellationTerms? terms = null)
    {
        if (notGoing)
        {
            return AwayVisitPlan.NotGoing;
        }

        // Anything not planned, or already started, is left as it is, before any cutoff or
        // permission check. The not-going check comes first, so a recorded outcome always wins.
        if (!planned || start <= now)
        {
            return AwayVisitPlan.Happened;
        }

        // Inside the cutoff, the shift stays even for someone who may change it, so the order of
        // these checks sets which wording a visit gets.
        if (now >= start.AddMinutes(-settings.ChangeCutoffMinutes))
        {
            return AwayVisitPlan.InsideCutoff;
        }

        if (!mayChange)
        {
            return AwayVisitPlan.NotYours;
        }

        if (!staffed)
        {
            return AwayVisitPlan.OpenSeat;
        }

        // With notice is the same call the outcome form makes when the visit is
        // cancelled, so the wording here and the outcome agree.
        return OutcomeRules.Suggested(start, now, terms ?? CancellationTerms.Of(settings), bookedAt, holidays) == VisitOutcome.CancelledWithNotice
            ? AwayVisitPlan.CancelWithNotice
            : AwayVisitPlan.CancelShortNotice;
    }

    /// <summary>
    /// An open shift has no staff to pay, so cancelling one always counts as with notice. Plans
    /// that leave the shift in place have no outcome.
    /// </summary>
    public static VisitOutcome? OutcomeOf(AwayVisitPlan plan)
    {
        return plan switch
        {
            AwayVisitPlan.CancelWithNotice or AwayVisitPlan.OpenSeat => VisitOutcome.CancelledWithNotice,
            AwayVisitPlan.CancelShortNotice => VisitOutcome.CancelledShortNotice,
            _ => null,
        };
    }

    /// <summary>The reason given on a shift cancelled because the client is away.</summary>
    public const string AwayOutcomeReason = "Client cancelled · Client away";

    /// <summary>What the mode does to a visit that is booked, and why.</summary>
    public static string How(AwayVisitPlan plan, int cutoffMinutes, VisitOutcome? outcome = null)
    {
        return plan switch
        {
            AwayVisitPlan.CancelWithNotice => "Booked · can be cancelled with notice, not paid",
            AwayVisitPlan.CancelShortNotice => "Booked · can be a late cancellation, paid and claimed",
            AwayVisitPlan.InsideCutoff => ShiftStageRules.From(cutoffMinutes) + " it is under way · it stays as rostered",
            AwayVisitPlan.OpenSeat => "Open shift · can be cancelled with notice",
            AwayVisitPlan.NotYours => "Not yours to change · it stays, flagged",
            AwayVisitPlan.NotGoing => OutcomeWords(outcome),
            _ => "Already happened",
        };
    }

    /// <summary>The Outcome button's label, once it is known what the visit did.</summary>
    public static string OutcomeWords(VisitOutcome? outcome)
    {
        return outcome switch
        {
            VisitOutcome.CancelledWithNotice => "Cancelled with notice",
            VisitOutcome.CancelledShortNotice => "Late cancellation",
            VisitOutcome.CancelledRedeployed => "Cancelled, staff member reassigned",
            VisitOutcome.StoodDown => "Stood down",
            VisitOutcome.NotDelivered => "Did not attend",
            _ => "Not going ahead",
        };
    }

    public static string AwayBookedWords(int cancellable, int shortNotice, int noticeHours)
    {
        // Here cancellable includes the short-notice shifts. With 5 cancellable and 2
        // short-notice, it says 3 with notice and 2 late.
        var kept = cancellable - shortNotice;
        var parts = new List<string>();
        if (kept > 0)
        {
            parts.Add($"{Visits(kept)} {Is(kept)} booked then. You can cancel {Them(kept)} with notice: not paid, not claimed.");
        }

        if (shortNotice > 0)
        {
            parts.Add($"{Visits(shortNotice)} {(shortNotice == 1 ? "starts" : "start")} inside the notice for cancelling: " +
                $"a late cancellation, {(shortNotice == 1 ? "it is" : "they are")} paid and claimed.");
        }

        return string.Join(" ", parts);
    }

    public static string AwayOpenSeatWords(int count)
    {
        return $"{(count == 1 ? "1 open shift" : $"{count} open shifts")} {Is(count)} on the roster then. You can cancel {Them(count)} with notice: {(count == 1 ? "it comes" : "they come")} off Cover.";
    }

    public static string AwayCutoffWords(int count, int cutoffMinutes)
    {
        return $"{Visits(count)} {Is(count)} under way: {(count == 1 ? "it stays" : "they stay")} as rostered, and what happened is recorded on the shift.";
    }

    public static string AwayNotYoursWords(int count)
    {
        return $"{Visits(count)} {Is(count)} with staff or clients you do not manage: {(count == 1 ? "it stays" : "they stay")}, flagged.";
    }

    public static string BookedWords(int count, string? title, DateTime? date)
    {
        return count == 1 && title is not null && date is { } d
                ? $"{title} on {DayWords(d)} is already booked then. They stay, flagged." : $"{count} shifts are already booked then. They stay, flagged.";
    }

    public static string? Recorded(int? createdBy, int personId, string firstName, bool imported)
    {
        return imported
            ? "Recorded in the old system"
            : createdBy != personId ? "Recorded by a manager" : "Recorded by " + firstName;
    }

    /// <remarks>Written as "3:30pm", with the minutes left out on the hour.</remarks>
    public static string Clock(TimeSpan t)
    {
        // Taking it modulo a day turns 24:00 into 0, which prints as "12am". 15:30 prints as
        // "3:30pm", and 9:00 as "9am".
        var m = (int)t.TotalMinutes % 1440;
        var h = m / 60;
        return $"{(h % 12 == 0 ? 12 : h % 12)}{(m % 60 == 0 ? "" : ":" + (m % 60).ToString("00", CultureInfo.InvariantCulture))}" + (h < 12 ? "am" : "pm");
    }

    public static string Span(TimeSpan start, TimeSpan end)
    {
        return $"{Clock(start)}–{Clock(end)}";
    }

    public static string Span(DateTime start, DateTime end)
    {
        return Span(start.TimeOfDay, end - start.Date);
    }

    public static string DayWords(DateTime d)
    {
        return d.ToString("ddd d MMM", NzCulture.Nz);
    }

    public static string ShortDate(DateTime d)
    {
        return d.ToString("d MMM", NzCulture.Nz);
    }

    private static readonly DayOfWeek[] MondayFirst =
    [
        DayOfWeek.Monday,
        DayOfWeek.Tuesday,
        DayOfWeek.Wednesday,
        DayOfWeek.Thursday,
        DayOfWeek.Friday,
        DayOfWeek.Saturday,
        DayOfWeek.Sunday,
    ];

    public static string Every(byte mask)
    {
        mask = WeekDays(mask);
        // 0b0111110 is only checked against the Monday-first bit order stated on WeekDays.
        return mask == 0b1111111 ? "every day" : mask == 0b0111110 ? "every weekday" : "every " + DayNames(mask);
    }

    public static string Every(byte mask, int interval)
    {
        // An interval of 1 or less falls back to the plain wording, so "every day" and "every
        // weekday" still show up.
        return interval > 1 ? $"every {interval} weeks on {DayNames(WeekDays(mask))}" : Every(mask);
    }

    public static string Every(ApptSeriesVersion v)
    {
        // A series that is not weekly falls back to the general description, lowercased so it fits
        // after other words.
        return WeeklyRule(v) is var (days, interval) ? Every(days, interval) : Lower(SeriesRules.Describe(v));
    }

    public static string Line(byte mask, TimeSpan start, TimeSpan end)
    {
        return Upper(Every(mask)) + " · " + Span(start, end);
    }

    public static string Line(byte mask, int interval, TimeSpan start, TimeSpan end)
    {
        return Upper(Every(mask, interval)) + " · " + Span(start, end);
    }

    public static string Line(ApptSeriesVersion v)
    {
        return Upper(Every(v)) + " · " + Span(v.StartTime, EndOf(v));
    }

    public static string RuleWords(ApptSeriesVersion v)
    {
        return $"{Every(v)} {Span(v.StartTime, EndOf(v))}";
    }

    public static TimeSpan EndOf(ApptSeriesVersion v)
    {
        return v.StartTime + TimeSpan.FromMinutes(v.DurationMinutes);
    }

    private static string DayNames(byte mask)
    {
        // Days are listed Monday first, whatever order the bits were set in, using the first three
        // letters of the English day name.
        return string.Join(", ", MondayFirst.Where(d => (mask & SeriesRules.Bit(d)) != 0).Select(d => d.ToString()[..3]));
    }

    private static string Upper(string words)
    {
        return words.Length == 0 ? words : char.ToUpperInvariant(words[0]) + words[1..];
    }

    private static string Lower(string words)
    {
        return words.Length == 0 ? words : char.ToLowerInvariant(words[0]) + words[1..];
    }

    public static string AwayDates(DateTime start, DateTime end)
    {
        // When the last day is on or before the start, a single date is shown. In the same month,
        // the first date is shortened, so the 3rd to the 7th of May reads "3–7 May".
        return LastDay(end) is not { } last
            ? "from " + ShortDate(start)
            : last <= start.Date
            ? ShortDate(start)
            : start.Month == last.Month && start.Year == last.Year ? $"{start.Day}–{ShortDate(last)}" : ShortDate(start) + " – " + ShortDate(last);
    }

    private static string Visits(int n)
    {
        return n == 1 ? "1 shift" : $"{n} shifts";
    }

    private static string Is(int n)
    {
        return n == 1 ? "is" : "are";
    }

    private static string Them(int n)
    {
        return n == 1 ? "it" : "them";
    }
}
