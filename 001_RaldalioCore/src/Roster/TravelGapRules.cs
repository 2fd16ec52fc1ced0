namespace Raldalio.Core.Roster;

/// <summary>
/// Explaining the gap we gave travel time.
/// </summary>
/// <remarks>
/// Where a worker's two shifts sit further apart than the drive between
/// them needs, we ask what the gap is for, and remember the answer.
/// <para>
/// Only over a gap that is genuinely there to be explained. A gap that is
/// too tight has nothing to explain, it needs moving, so it can never
/// carry a reason.
/// </para>
/// </remarks>
public static class TravelGapRules
{
    /// <summary>
    /// The longest a note can be, in characters.
    /// </summary>
    public const int NoteMax = 500;

    /// <summary>
    /// What is said when a reason is given for a gap too tight for the drive.
    /// </summary>
    public const string TightWords = "A gap too tight for the drive cannot be given a reason. Move one of the shifts.";

    /// <summary>
    /// The reasons, in the order they are offered.
    /// </summary>
    public static readonly IReadOnlyList<TravelGapReason> All = [
        TravelGapReason.Break, TravelGapReason.WaitingAtClient,
        TravelGapReason.OfficeWork, TravelGapReason.Other,
    ];

    /// <summary>
    /// What the chart shows beside a marked gap.
    /// </summary>
    public static string Words(TravelGapReason reason) => reason switch
    {
        TravelGapReason.Break => "Break",
        TravelGapReason.WaitingAtClient => "Waiting at the client",
        TravelGapReason.OfficeWork => "Office work",
        _ => "Other"
    };

    /// <summary>
    /// Whether the note has to be said before the answer is kept.
    /// </summary>
    /// <remarks>
    /// The other three reasons say what the gap is for, Other does not, so
    /// only it needs writing out.
    /// </remarks>
    public static bool NeedsNote(TravelGapReason reason) => reason == TravelGapReason.Other;

    /// <summary>
    /// Whether a gap can carry a reason at all: only one with time to spare.
    /// </summary>
    public static bool Explainable(TravelFit fit) => fit == TravelFit.Spare;

    /// <summary>
    /// What is wrong with the answer being kept, or `null` if nothing.
    /// </summary>
    public static string? Problem(TravelFit fit, TravelGapReason reason, string? note)
    {
        // Checked first, since a stored or posted reason may be a number the enum does not name.
        if (!Enum.IsDefined(reason)) return "Choose a reason for the gap.";

        // A tight gap gets its own words telling the user to move a shift, instead of the general
        // refusal below.
        if (fit == TravelFit.Tight) return TightWords;

        // Any fit other than Spare or Tight is a gap that already suits the drive.
        if (!Explainable(fit)) return "This gap is right for the drive, so it needs no reason.";

        if (NeedsNote(reason) && string.IsNullOrWhiteSpace(note))
            return "Say why in the note: it is needed for Other.";

        // Null notes pass here; Other has already been refused above when its note is missing.
        if (note?.Length > NoteMax) return $"The note is longer than {NoteMax} characters.";

        return null;
    }

    /// <summary>
    /// The id a gap is remembered under, which has to stay despite the
    /// shifts being replaced later.
    /// </summary>
    /// <remarks>
    /// When a shift is part of a series, the series and the date of the
    /// occurrence stand in for the key, so the same gap matches again when
    /// the series' shifts are rebuilt.
    /// </remarks>
    public static string StableKey(string key, int? seriesId, DateTime? occurrenceDate)
        => seriesId is { } s && occurrenceDate is { } d
            ? $"v{s}:{d:yyyyMMdd}"
            : key;

    /// <summary>
    /// Whether a remembered gap is this gap.
    /// </summary>
    /// <remarks>
    /// Compares the shifts on either side and their times as well as the
    /// worker: a gap that has been moved has to be forgotten rather than
    /// quietly kept.
    /// </remarks>
    public static bool Applies(int givenWorker, string givenBefore, string givenAfter,
        DateTime givenPrevEnd, DateTime givenNextStart,
        int worker, string before, string after,
        DateTime prevEnd, DateTime nextStart)
        => givenWorker == worker
           && string.Equals(givenBefore, before, StringComparison.Ordinal)
           && string.Equals(givenAfter, after, StringComparison.Ordinal)
           && givenPrevEnd == prevEnd
           && givenNextStart == nextStart;

    /// <summary>
    /// The earliest a shift can start when nobody has explained the gap:
    /// the travel time or the minimum gap, whichever is longer, on top of
    /// the shift before it.
    /// </summary>
    /// <remarks>
    /// Rounded up to the next <paramref name="startStep"/> start, five
    /// minutes by default.
    /// </remarks>
    public static DateTime EarliestStart(DateTime prevEnd, int travelMinutes, int minimumGapMinutes, int startStep = 5)
    {
        // The longer of the two gaps wins; for example travel 20 and minimum 15 gives 20 minutes
        // after the end.
        var readyAt = prevEnd.AddMinutes(Math.Max(travelMinutes, minimumGapMinutes));

        // A step below one minute is raised to one, so the modulo never divides by zero.
        var step = TimeSpan.FromMinutes(Math.Max(1, startStep)).Ticks;
        var remainder = readyAt.Ticks % step;
        // Rounds up, never down. For example, ready at 9:22 with a five-minute step gives 9:25;
        // ready at 9:25 stays 9:25.
        return remainder == 0 ? readyAt : readyAt.AddTicks(step - remainder);
    }
}
