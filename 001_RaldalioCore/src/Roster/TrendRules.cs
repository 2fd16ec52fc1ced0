namespace Raldalio.Core.Roster;

/// <summary>
/// Which of a worker's confirmed shifts call for a look, and from when.
/// </summary>
public static class TrendRules
{
    /// <summary>
    /// What each measure is asked of, in the order the screen shows them.
    /// </summary>
    /// <remarks>
    /// `FarAway` is not one of them. It is counted only when the settings
    /// count it.
    /// </remarks>
    public static readonly IReadOnlyList<Measure> Shown =
        [Measure.LateIn, Measure.LeavingEarly, Measure.LeavingLate, Measure.MissedTaps, Measure.ClientSaid];

    /// <summary>
    /// The bands a start time falls in, at 10am and 2pm and 6pm.
    /// </summary>
    public static readonly IReadOnlyList<string> Bands = ["Before 10am", "10am to 2pm", "2pm to 6pm", "After 6pm"];

    /// <summary>
    /// The longest a period can be, in days.
    /// </summary>
    public const int MaxDays = 182;

    /// <summary>
    /// How many percentage points a measure has to move by before the
    /// direction is worth saying.
    /// </summary>
    public const int MovePoints = 5;

    /// <summary>Which measure a flag belongs to.</summary>
    public static Measure? MeasureOf(ShiftException code) => code switch
    {
        ShiftException.LateIn => Measure.LateIn,
        ShiftException.EarlyOut or ShiftException.EarlyFinishReason => Measure.LeavingEarly,
        ShiftException.LateOut => Measure.LeavingLate,
        ShiftException.NoCheckIn or ShiftException.NoCheckOut or ShiftException.NoAttendance => Measure.MissedTaps,
        ShiftException.FarIn or ShiftException.FarOut => Measure.FarAway,
        _ => null,
    };

    /// <summary>Words for a measure.</summary>
    public static string Words(Measure m) => m switch
    {
        Measure.LateIn => "Late in",
        Measure.LeavingEarly => "Leaving early",
        Measure.LeavingLate => "Leaving late",
        Measure.MissedTaps => "Missed taps",
        Measure.ClientSaid => "Client said",
        _ => "Read far away",
    };

    /// <summary>
    /// A whole percentage. Zero of nothing rather than a divide trap, so the
    /// number can be shown without asking whether there were shifts to count.
    /// </summary>
    public static int Percent(int count, int of) => of <= 0 ? 0 : (int)Math.Round(count * 100.0 / of, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Whether a measure calls for a look.
    /// </summary>
    /// <remarks>
    /// By both limits: at least this many times, and at least this share of
    /// the shifts.
    /// </remarks>
    public static bool Over(int count, int of, Limits limits)
        => of > 0 && count >= limits.Times && count * 100 >= limits.Percent * of;

    /// <summary>Whether a measure is asked of at all.</summary>
    /// <remarks>`FarAway` only when the settings count it.</remarks>
    public static bool Counts(Measure m, Limits limits) => m != Measure.FarAway || limits.CountFar;

    /// <summary>
    /// How a worker stands.
    /// </summary>
    public static Standing StandingOf(int shifts, IReadOnlyDictionary<Measure, (int Count, int Of)> measures, Limits limits)
    {
        // Too few shifts is decided before any measure, so a worker below the minimum never reads
        // as needing a look.
        if (shifts < limits.MinShifts) return Standing.TooFew;

        // A measure the settings do not count cannot raise a worker to needing a look.
        return measures.Any(m => Counts(m.Key, limits) && Over(m.Value.Count, m.Value.Of, limits))
            ? Standing.NeedsLook : Standing.Fine;
    }

    /// <summary>
    /// The measure to lead with, when there is one to show at all.
    /// </summary>
    /// <remarks>
    /// Counted measures with any occurrences, those over their line first.
    /// A tie goes to whichever lands on a higher share of the shifts, then
    /// to the order of the enum, so the same numbers always read the same
    /// way.
    /// </remarks>
    public static Measure? MainOf(IReadOnlyDictionary<Measure, (int Count, int Of)> measures, Limits limits)
    {
        // Measures with no occurrences are left out, so a worker with nothing to report has no
        // main measure.
        var ec = measures
            .Where(m => Counts(m.Key, limits) && m.Value.Count > 0)
            .ToList();

        if (ec.Count == 0) return null;

        // True sorts before false when descending, so measures over their line lead. Ties then go
        // to the higher share, then to the lower enum value.
        return ec
            .OrderByDescending(m => Over(m.Value.Count, m.Value.Of, limits))
            .ThenByDescending(m => m.Value.Of <= 0 ? 0.0 : (double)m.Value.Count / m.Value.Of)
            .ThenBy(m => m.Key)
            .First().Key;
    }

    /// <summary>
    /// Which way the latest period went against the one before it.
    /// </summary>
    /// <remarks>
    /// Compares the shares, not the counts, because the number of shifts a
    /// person works does not stay still. `Steady` inside the band, and when
    /// there is nothing to compare.
    /// </remarks>
    public static Direction DirectionOf(int count, int of, int before, int beforeOf)
    {
        // With no shifts in either period there is no share to compare, so the result stays
        // Steady.
        if (beforeOf <= 0 || of <= 0) return Direction.Steady;

        // The move is in percentage points; for example 3 of 10 against 1 of 10 is a move of 20,
        // which is Worse.
        var move = count * 100.0 / of - before * 100.0 / beforeOf;

        return move >= MovePoints ? Direction.Worse
            : move <= -MovePoints ? Direction.Better
            : Direction.Steady;
    }

    /// <summary>
    /// The period the screens run on, and the start of the equally long
    /// period before it.
    /// </summary>
    /// <remarks>
    /// `from` and `to` are separate, so whatever is missing, in the future,
    /// backwards or too long is repaired here. `weeks` is used only when no
    /// start is given.
    /// </remarks>
    public static (DateTime From, DateTime To, DateTime ComparedFrom) Period(DateTime? from, DateTime? to, int weeks, DateTime today)
    {
        // Only the dates are used, so the time of day in either input has no effect.
        var end = (to ?? today).Date;

        // An end in the future is pulled back to today.
        if (end > today.Date) end = today.Date;

        // The weeks are held to 1 to 26. For example, 4 weeks gives 28 days ending on the end
        // date, both days counted.
        var start = from?.Date ?? end.AddDays(-7 * Math.Clamp(weeks, 1, 26) + 1);

        // A start after the end becomes a one-day period.
        if (start > end) start = end;

        // Longer than 182 days keeps the end and moves the start, so the latest days are always
        // the ones shown.
        if ((end - start).Days + 1 > MaxDays) start = end.AddDays(-(MaxDays - 1));

        var length = (end - start).Days + 1;

        // The compared period is as long as this one and ends the day before it starts.
        return (start, end, start.AddDays(-length));
    }

    /// <summary>
    /// Which band a start time falls in, at 10am and 2pm and 6pm: 0 to 3,
    /// in the order `Bands` lists them.
    /// </summary>
    public static int BandOf(DateTime start) => start.Hour switch
    {
        < 10 => 0,
        < 14 => 1,
        < 18 => 2,
        _ => 3,
    };

    /// <summary>The limits that count a measure as one to look at.</summary>
    public sealed record Limits(int Times, int Percent, int MinShifts, bool CountFar = false)
    {
        /// <summary>The limits a set of settings hold.</summary>
        public static Limits Of(RosterSettings s) => new(s.TrendTimes, s.TrendPercent, s.TrendMinShifts, s.TrendCountFar);
    }

    /// <summary>How a worker stands.</summary>
    public enum Standing : byte { Fine, NeedsLook, TooFew,
    Concerning = NeedsLook,
    Thin = TooFew,
    Worse = NeedsLook,
    Better = Fine, }

    /// <summary>Which way a measure went.</summary>
    public enum Direction : byte { Steady, Worse, Better }

    /// <summary>What is measured.</summary>
    public enum Measure : byte { LateIn = 1, LeavingEarly, LeavingLate, MissedTaps, ClientSaid, FarAway,
    LeftEarly = LeavingEarly,
    OverEnded = LeavingLate,
    Rating = ClientSaid,
    Times = LateIn,
    ClientTrend = ClientSaid,
    FarShifts = FarAway, }
}
