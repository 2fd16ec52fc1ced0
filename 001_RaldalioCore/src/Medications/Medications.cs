namespace Raldalio.Core.Medications;

/// <summary>A round's window: the time of day it begins and the time it ends.</summary>
public readonly record struct RoundWindow(MedicationRound Round, TimeSpan From, TimeSpan To);

/// <summary>
/// The medication rules: round windows, dose timeliness, supply, reviews, allergies and doses
/// not given.
/// </summary>
public static class MedicationRules
{
    public const int LateWithinMinutes = 60, OverdueWithinMinutes = 120, EarlyBeforeMinutes = 60, SupplyWarningDays = 7, ReviewWarningDays = 14;
    public const int ReviewIntervalMonths = 3;
    public const int NotesMax = 4000;
    public const byte EveryDay = 127;

    // --- Doses not given. ---
    public const string ReasonLabel = "Why it was not given";
    public const string ReasonNeeded = "Say why it was not given, so the next shift knows.";
    public const string CriticalTitle = "A critical medicine: if a dose is refused, withheld or not available, the house team leader is told at once.";
    public const int NotGivenDays = 7;
    public const string RefusalFinal = "The refusal at this round is final: the round has ended.";
    public const string OnlyAnotherAttempt = "It was refused at this round. Record what happened when it was offered again: given, or refused.";

    public static string RoundWord(MedicationRound r) => r switch
    {
        MedicationRound.EarlyMorning => "Early morning",
        MedicationRound.Breakfast => "Breakfast",
        MedicationRound.Lunch => "Lunch",
        MedicationRound.Afternoon => "Afternoon",
        MedicationRound.Dinner => "Dinner",
        _ => "Bedtime"
    };

    public static string RouteWord(MedicationRoute r) => r switch
    {
        MedicationRoute.Oral => "Oral",
        MedicationRoute.Sublingual => "Under the tongue",
        MedicationRoute.Topical => "On the skin",
        MedicationRoute.Inhalation => "Inhaled",
        MedicationRoute.Injection => "Injection",
        MedicationRoute.Rectal => "Rectal",
        MedicationRoute.Transdermal => "Patch",
        MedicationRoute.Ophthalmic => "Eye",
        MedicationRoute.Otic => "Ear",
        MedicationRoute.Nasal => "Nasal",
        _ => "Other"
    };

    public static string StatusWord(DoseStatus s) => s switch
    {
        DoseStatus.Administered => "Given",
        DoseStatus.Refused => "Refused",
        DoseStatus.Withheld => "Withheld",
        DoseStatus.NotAvailable => "Not available",
        DoseStatus.Missed => "Missed",
        _ => "Entered in error"
    };

    public static string TimelinessWord(DoseTimeliness t) => t switch
    {
        DoseTimeliness.OnTime => "On time",
        DoseTimeliness.Late => "Late",
        DoseTimeliness.Overdue => "Overdue",
        DoseTimeliness.Missed => "Missed",
        _ => "Early"
    };

    /// <summary>A time of day as the screens show it: 6:00am.</summary>
    public static string Clock(System.TimeSpan t) =>
        new System.DateTime(2000, 1, 1).Add(t).ToString("h:mmtt",
            System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();

    // --- Rounds. ---
    // A round has a time of day and a later time it ends. A round that ends at or
    // before it begins, 10pm to 2am, ends the next day.

    /// <summary>The rounds in order, each a time of day and a later time it ends.</summary>
    public static readonly IReadOnlyList<RoundWindow> Windows = new[]
    {
        new RoundWindow(MedicationRound.EarlyMorning, new TimeSpan(6, 0, 0), new TimeSpan(8, 0, 0)),
        new RoundWindow(MedicationRound.Breakfast, new TimeSpan(8, 0, 0), new TimeSpan(10, 0, 0)),
        new RoundWindow(MedicationRound.Lunch, new TimeSpan(12, 0, 0), new TimeSpan(14, 0, 0)),
        new RoundWindow(MedicationRound.Afternoon, new TimeSpan(14, 0, 0), new TimeSpan(16, 0, 0)),
        new RoundWindow(MedicationRound.Dinner, new TimeSpan(18, 0, 0), new TimeSpan(20, 0, 0)),
        new RoundWindow(MedicationRound.Bedtime, new TimeSpan(20, 0, 0), new TimeSpan(22, 0, 0))
    };

    public static readonly TimeSpan FutureAllowance = TimeSpan.FromMinutes(5);

    /// <summary>A round's window, from the list: the one source of the rounds.</summary>
    public static RoundWindow WindowOf(MedicationRound r,
        IReadOnlyList<RoundWindow>? windows = null) =>
        (windows ?? Windows).First(w => w.Round == r);

    /// <summary>Where a round's window falls on the day it is for: the times are of NZT.</summary>
    public static (DateTime From, DateTime To) Span(RoundWindow w, DateTime day)
    {
        var from = day.Date + w.From;
        var to = day.Date + w.To;
        // An end at or before the start rolls to the next day, so a 22:00 to 02:00 window on the
        // 3rd spans 22:00 on the 3rd to 02:00 on the 4th. Equal times make a 24-hour window, not
        // an empty one.
        return (from, w.To <= w.From ? to.AddDays(1) : to);
    }

    /// <summary>How a dose given at <paramref name="givenNz"/> (a New Zealand time) to the round on
    /// <paramref name="roundOn"/> reads: more than 60 minutes before the window begins is early;
    /// up to the window's end is on time; up to an hour past the end is late; up to two hours past
    /// it is overdue; after that it is missed.</summary>
    public static DoseTimeliness Timeliness(RoundWindow w, DateTime roundOn, DateTime givenNz)
    {
        var (from, to) = Span(w, roundOn);
        // The early cut-off is measured from the window's start, so a 08:00 window counts 06:59 as
        // early and 07:00 as on time; anything from there to the window's end is on time.
        if (givenNz < from.AddMinutes(-EarlyBeforeMinutes)) return DoseTimeliness.Early;
        if (givenNz <= to) return DoseTimeliness.OnTime;

        // Minutes past the window's end: with a 10:00 end, 10:45 is late, 11:30 is overdue and
        // 12:01 is missed. Each boundary minute belongs to the milder state.
        var past = (givenNz - to).TotalMinutes;
        return past <= LateWithinMinutes ? DoseTimeliness.Late
            : past <= OverdueWithinMinutes ? DoseTimeliness.Overdue : DoseTimeliness.Missed;
    }

    /// <summary>The round in progress: the first window open now, whether it began today or
    /// yesterday, so a window still open past midnight still counts. Null when no window is
    /// open.</summary>
    public static MedicationRound? RoundNow(DateTime nowNz,
        IReadOnlyList<RoundWindow>? windows = null)
    {
        foreach (var w in windows ?? Windows)
        {
            var today = Span(w, nowNz.Date);
            if (nowNz >= today.From && nowNz < today.To) return w.Round;
            // A window that crossed midnight and began yesterday is still open now; checking only
            // today's span would miss 01:00 inside a 22:00 to 02:00 window.
            var yesterday = Span(w, nowNz.Date.AddDays(-1));
            if (nowNz >= yesterday.From && nowNz < yesterday.To) return w.Round;
        }

        return null;
    }

    /// <summary>The round the board is open at right now: the one in progress, or when none is,
    /// the next round to begin today. After the day's last window has begun and closed, it is
    /// the last round.</summary>
    public static MedicationRound BoardRound(DateTime nowNz,
        IReadOnlyList<RoundWindow>? windows = null)
    {
        var all = windows ?? Windows;
        if (RoundNow(nowNz, all) is { } now) return now;

        var coming = all.Where(w => nowNz.Date + w.From > nowNz)
            .OrderBy(w => w.From).FirstOrDefault();
        // A default RoundWindow has Round 0, so 0 here means no later window begins today; this
        // relies on no MedicationRound member being 0.
        return coming.Round != 0 ? coming.Round
            : all[^1].Round;
    }

    /// <summary>Which round, and on which day, a dose given at <paramref name="givenNz"/> is for,
    /// from the rounds on the day before and the day itself: the round whose window it
    /// falls in; else the latest round whose window closed within the last 24 hours and that has
    /// not been given; else today's next round. Null when there is none.</summary>
    public static (MedicationRound Round, DateTime RoundOn)? PickOccurrence(
        IEnumerable<(MedicationRound Round, byte Days)> slots,
        DateTime givenNz,
        Func<MedicationRound, DateTime, bool> given,
        IReadOnlyList<RoundWindow>? windows = null)
    {
        var slotList = slots.ToList();
        var spans = new List<(MedicationRound Round, DateTime On, DateTime From, DateTime To)>();
        // Yesterday's rounds are included so a dose just after midnight can still belong to a
        // window or late round from the day before.
        foreach (var day in new[] { givenNz.Date.AddDays(-1), givenNz.Date })
        {
            foreach (var s in slotList.Where(s => FallsOn(s.Days, day)))
            {
                var (from, to) = Span(WindowOf(s.Round, windows), day);
                spans.Add((s.Round, day, from, to));
            }
        }

        // A round whose window the moment falls in is the one given.
        var inWindow = spans.FirstOrDefault(o => givenNz >= o.From && givenNz <= o.To);
        // FirstOrDefault gives a tuple with Round 0 when nothing matches, so a zero round means no
        // window holds the moment; a round enum member of 0 would be mistaken for none.
        if (inWindow.Round != 0) return (inWindow.Round, inWindow.On);

        // Between rounds, it is the latest round whose window closed within 24 hours and that has
        // not been given yet.
        var coming = spans
            .Where(o => o.To < givenNz && givenNz - o.To <= TimeSpan.FromHours(24)
                && !given(o.Round, o.On))
            .OrderByDescending(o => o.To).FirstOrDefault();
        if (coming.Round != 0) return (coming.Round, coming.On);

        // Ahead of the first round of the day, that is the first it was meant for.
        var next = spans.Where(o => o.From > givenNz && o.On == givenNz.Date)
            .OrderBy(o => o.From).FirstOrDefault();
        return next.Round == 0 ? null : (next.Round, next.On);
    }

    // --- Days a round runs on. ---
    /// <summary>Monday is the first bit. A round that runs every day is 127.</summary>
    public static bool FallsOn(byte days, DateTime day)
    {
        // DayOfWeek numbers Sunday as 0; the shift below moves Monday to bit 0 so the days mask
        // reads Monday to Sunday, and 127, all seven bits, is every day.
        var bit = (int)day.DayOfWeek; // Sunday = 0
        var monOne = (bit + 6) % 7;   // Monday = 0 ... Sunday = 6
        return (days & (1 << monOne)) != 0;
    }

    // --- Window dates. ---
    // A course has a start and may have an end. An instant falls inside when it is at the
    // start or after it and, where there is an end, before that.
    /// <summary>Whether an instant sits at its start or later and, where it has one, before its end.</summary>
    public static bool IsOpen(DateTime startsAt, DateTime? endsAt, DateTime atUtc)
        => startsAt <= atUtc && (endsAt is null || atUtc < endsAt.Value);

    // --- Supply. ---
    /// <summary>How many days a pack is meant to last.</summary>
    public static int PeriodDays(SupplyPeriod p) => p switch
    {
        SupplyPeriod.Fortnightly => ReviewWarningDays,
        SupplyPeriod.Monthly => 30,
        _ => SupplyWarningDays
    };

    // --- Reviews. ---
    /// <summary>Where a medicine's review date puts it. Not reviewed unless it is active and has
    /// a date; overdue once the date is past; due once it is within 14 days, today included;
    /// otherwise up to date.</summary>
    public static MedicineReviewState ReviewState(bool isActive, DateTime? nextReviewOn, DateTime today)
    {
        // An inactive medicine or one without a review date is never overdue, however old its last
        // date.
        if (!isActive || nextReviewOn is not { } due) return MedicineReviewState.NotReviewed;
        // Only the dates are compared, so the hour of today does not matter: a review due today
        // gives 0 days and counts as due, and yesterday's gives -1 and counts as overdue.
        var days = (due.Date - today.Date).TotalDays;
        return days < 0 ? MedicineReviewState.Overdue
            : days <= ReviewWarningDays ? MedicineReviewState.Due
            : MedicineReviewState.UpToDate;
    }

    /// <summary>A review's state as the medicine's label carries it.</summary>
    public static string ReviewStateWord(MedicineReviewState s) => s switch
    {
        MedicineReviewState.Overdue => "Overdue",
        MedicineReviewState.Due => "Due",
        MedicineReviewState.UpToDate => "Up to date",
        _ => "Not reviewed",
    };

    public static string OutcomeWord(ReviewOutcome o) => o switch
    {
        ReviewOutcome.Changed => "Change",
        ReviewOutcome.Stop => "Stop",
        _ => "Continue",
    };

    // --- Allergies. ---
    /// <summary>Which of a client's allergens the name or description of a medicine names, each
    /// once. The word matches whole and ignoring case: a name inside another word does not,
    /// so Morphine does not match Morphinan.</summary>
    public static IReadOnlyList<string> AllergyMatches(IEnumerable<string> allergens, string name, string description)
    {
        // The space keeps the end of the name and the start of the description from running
        // together into a single word the boundaries would miss.
        var text = name + " " + description;
        // Blank allergens are dropped first, since an escaped empty pattern between two word
        // boundaries would match almost any text.
        return allergens.Where(a => !string.IsNullOrWhiteSpace(a))
            .Where(a => System.Text.RegularExpressions.Regex.IsMatch(text,
                @"\b" + System.Text.RegularExpressions.Regex.Escape(a.Trim()) + @"\b",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase
                | System.Text.RegularExpressions.RegexOptions.CultureInvariant))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    // --- Not given. ---
    /// <summary>A dose that was not given needs its reason: so the next shift knows.</summary>
    public static bool NeedsReason(DoseStatus s) => s is DoseStatus.Refused or DoseStatus.Withheld
        or DoseStatus.NotAvailable;

    // --- Another attempt. ---

    /// <summary>Whether a dose may still be offered, at this hour, for the round it was refused at:
    /// until its window's end.</summary>
    public static bool CanOfferAgain(RoundWindow w, DateTime roundOn, DateTime atNz)
        => atNz < Span(w, roundOn).To;

    /// <summary>The words the screen gives a refused dose, saying how long it can still be offered:
    /// until the end of the round's window.</summary>
    public static string OfferAgainWord(RoundWindow w)
        => "can be offered again until " + Clock(w.To);

    /// <summary>Whether a status may be recorded for another attempt after a refusal at the same
    /// round: given, or refused again.</summary>
    public static bool AfterRefusal(DoseStatus s) =>
        s == DoseStatus.Administered || s == DoseStatus.Refused;

    /// <summary>Whether, and why, the house team leader is told about a dose: a critical
    /// medicine that was not given, or a dose refused after it was also refused at the last round.</summary>
    public static LeaderTold TellsLeader(DoseStatus status, bool critical, bool refusedLastRound) =>
        critical && NeedsReason(status) ? LeaderTold.Critical
        : status == DoseStatus.Refused && refusedLastRound ? LeaderTold.RefusedTwice
        : LeaderTold.None;

    /// <summary>The dose before this one in the course: among the course's rounds on the day before
    /// and the day itself, the one whose window ended latest at or before this round's window began.
    /// Null when there is none.</summary>
    public static (MedicationRound Round, DateTime RoundOn)? PreviousOccurrence(
        IEnumerable<(MedicationRound Round, byte Days)> slots,
        MedicationRound round,
        DateTime roundOn,
        IReadOnlyList<RoundWindow>? windows = null)
    {
        var slotList = slots.ToList();
        // Ends are compared with this round's start, so a round that ends exactly as this one
        // begins, Early morning before Breakfast at 08:00, counts as the one before.
        var end = Span(WindowOf(round, windows), roundOn.Date).From;
        (MedicationRound Round, DateTime On, DateTime To)? best = null;
        foreach (var day in new[] { roundOn.Date.AddDays(-1), roundOn.Date })
        {
            foreach (var s in slotList.Where(s => FallsOn(s.Days, day)))
            {
                var to = Span(WindowOf(s.Round, windows), day).To;
                // The strict greater-than keeps the first of two rounds that end at the same
                // moment, so slot order breaks ties.
                if (to <= end && (best is null || to > best.Value.To))
                    best = (s.Round, day, to);
            }
        }

        return best is { } b ? (b.Round, b.On) : null;
    }

    /// <summary>The board's line about a dose that was not given: what was not given, to whom, and at
    /// which round, or that it was refused at two rounds in a row.</summary>
    public static string NotGivenLine(string person, string medicine, DoseStatus status,
        MedicationRound? round, LeaderTold why)
    {
        // When the round is unknown the line simply ends with the person or medicine, without a
        // round.
        var at = round is { } r ? " at the " + RoundWord(r).ToLowerInvariant() + " round" : "";
        // A refusal at two rounds in a row is worded the same whatever the status and leaves out
        // the round.
        if (why == LeaderTold.RefusedTwice) return person + " refused " + medicine + " at two rounds in a row";

        return status switch
        {
            DoseStatus.Refused => person + " refused " + medicine + at,
            DoseStatus.Withheld => medicine + " was withheld from " + person + at,
            _ => medicine + " was not available for " + person + at
        };
    }

    /// <summary>The subject of the email to the house team leader about a dose that was not given.
    /// A critical medicine announces itself as such.</summary>
    public static string NotGivenSubject(string house, LeaderTold why) =>
        (why == LeaderTold.Critical ? "Critical medicine · " : "") + house + " · Open the house's medicines";
}
