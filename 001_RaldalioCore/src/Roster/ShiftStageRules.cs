namespace Raldalio.Core.Roster;

/// <summary>
/// Stages of a rostered visit and the wording shown for them; every time passed in must be in the
/// same zone, since they are only compared.
/// </summary>
public static class ShiftStageRules
{
    /// <summary>
    /// Shared by PendingFrom and PendingNew; changing it moves both the hold and the check against
    /// it.
    /// </summary>
    public const int PendingMinutes = 5;

    // Once a shift is under way, only its times and staff member change.
    public const string UnderWayNoticeLine =
        "Under way · recorded as client refused support, paid and claimed";
    /// <summary>
    /// Prompt for the reason when an under-way shift is changed.
    /// </summary>
    public const string UnderWayAsk =
        "It is under way: say why it changed (late, cut short, moved, cover).";

    // A new shift stays pending for the next five minutes.
    public static DateTime PendingFrom(DateTime utcNow) => utcNow.AddMinutes(PendingMinutes);

    /// <summary>
    /// Strictly later than now, so a shift stops being pending at the very moment it reaches its
    /// pending time. No pending time means not pending.
    /// </summary>
    public static bool Pending(DateTime? pendingUntilUtc, DateTime utcNow) =>
        pendingUntilUtc is { } u && u > utcNow;

    // Pending since it was created: still pending, and held for no more than
    // five minutes (and a few seconds) from its creation.
    public static bool PendingNew(DateTime createdAtUtc, DateTime? pendingUntilUtc, DateTime utcNow) =>
        Pending(pendingUntilUtc, utcNow) && pendingUntilUtc!.Value <= createdAtUtc.AddMinutes(PendingMinutes).AddSeconds(5);

    // "Pending until 9:41am", in the displayer's own zone.
    public static string PendingWords(DateTime pendingUntilNz) =>
        "Pending until " + pendingUntilNz.ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();

    // Ended from its end; under way from the cutoff before its start; before
    // that open up to the notice deadline and in notice after it.
    public static ShiftStage Of(DateTime start, DateTime end, DateTime now, RosterSettings s, IReadOnlySet<DateTime>? holidays = null) =>
        Of(start, end, now, s.ChangeCutoffMinutes, CancellationTerms.Of(s), holidays);

    /// <summary>
    /// Checked latest stage first, so a shift whose cutoff window has already reached its end is
    /// Ended, not UnderWay. A negative cutoff counts as zero: with a 15 minute cutoff and a 9:00
    /// start, it is under way from 8:45.
    /// </summary>
    public static ShiftStage Of(DateTime start, DateTime end, DateTime now, int cutoffMinutes, CancellationTerms terms, IReadOnlySet<DateTime>? holidays = null)
    {
        if (now >= end)
            return ShiftStage.Ended;
        // Being exactly at the cutoff already counts as under way, while being exactly at the
        // notice deadline still counts as open.
        if (now >= start.AddMinutes(-Math.Max(0, cutoffMinutes)))
            return ShiftStage.UnderWay;
        return now <= NoticeRules.By(start, terms, holidays) ? ShiftStage.Open : ShiftStage.Notice;
    }

    // With a plain notice period in hours over the default terms.
    public static ShiftStage Of(DateTime start, DateTime end, DateTime now, int cutoffMinutes, int noticeHours, IReadOnlySet<DateTime>? holidays = null) =>
        Of(start, end, now, cutoffMinutes, CancellationTerms.Defaults with { NoticeHours = noticeHours }, holidays);

    /// <summary>
    /// Null means the client cannot cancel at this stage, and callers must handle it.
    /// </summary>
    public static VisitOutcome? ClientCancel(ShiftStage stage) => stage switch
    {
        // Before the notice deadline: with notice. After it: short notice.
        // Under way or ended: the client cannot cancel.
        ShiftStage.Open => VisitOutcome.CancelledWithNotice,
        ShiftStage.Notice => VisitOutcome.CancelledShortNotice,
        _ => null,
    };

    // The explanation of a cancellation: by the deadline when one is given,
    // otherwise by the notice period.
    public static string NoticeWords(VisitOutcome due, int noticeHours, bool bookedInside = false, DateTime? by = null) =>
        due switch
        {
            _ when by is { } b => due == VisitOutcome.CancelledShortNotice
                ? $"Told after {NoticeRules.ByWords(b)} it is a late cancellation: paid and claimed."
                : bookedInside
                    ? $"It was booked after {NoticeRules.ByWords(b)}, the last moment for notice, so it is cancelled with notice: not paid, not claimed."
                    : $"Told by {NoticeRules.ByWords(b)} it is cancelled with notice: not paid, not claimed.",
            VisitOutcome.CancelledShortNotice => $"Inside {NoticeRules.Span(noticeHours)} of the start it is a late cancellation: paid and claimed.",
            _ when bookedInside => $"It was booked inside {NoticeRules.Span(noticeHours)} of the start, so it is cancelled with notice: not paid, not claimed.",
            _ => $"More than {NoticeRules.Span(noticeHours)} ahead it is cancelled with notice: not paid, not claimed.",
        };

    // The same as a single line on the report, with how it came about.
    public static string NoticeLine(VisitOutcome due, int noticeHours, bool bookedInside = false, bool beforeTap = false, bool organisation = false, DateTime? by = null) =>
        due switch
        {
            VisitOutcome.ClientRefused => UnderWayNoticeLine,
            _ when by is { } b => due == VisitOutcome.CancelledShortNotice
                ? beforeTap ? $"Late cancellation · told after {NoticeRules.ByWords(b)}, not paid, as I'm here was not tapped"
                : organisation ? $"Late cancellation · told after {NoticeRules.ByWords(b)}, paid, not claimed as the organisation cancelled"
                : $"Late cancellation · told after {NoticeRules.ByWords(b)}, paid and claimed"
                : bookedInside ? $"With notice · booked after {NoticeRules.ByWords(b)}, not paid or claimed"
                : $"With notice · told by {NoticeRules.ByWords(b)}, not paid or claimed",
            VisitOutcome.CancelledShortNotice => beforeTap ? $"Late cancellation · inside {NoticeRules.Span(noticeHours)}, not paid, as I'm here was not tapped"
                : organisation ? $"Late cancellation · inside {NoticeRules.Span(noticeHours)}, paid, not claimed as the organisation cancelled"
                : $"Late cancellation · inside {NoticeRules.Span(noticeHours)}, paid and claimed",
            _ when bookedInside => $"With notice · booked inside {NoticeRules.Span(noticeHours)}, not paid or claimed",
            _ => $"With notice · more than {NoticeRules.Span(noticeHours)} ahead, not paid or claimed",
        };

    // When a shift becomes under way, in words.
    public static string From(int cutoffMinutes) =>
        cutoffMinutes <= 0 ? "From its start" : $"From {cutoffMinutes} minutes before the start";

    /// <summary>
    /// A cutoff of zero or less reads "From its start", which matches Of treating it as zero.
    /// </summary>
    public static string UnderWayWords(int cutoffMinutes) =>
        From(cutoffMinutes) + " it is under way: only its times and staff member change, in Edit, with a reason.";

    /// <summary>
    /// The text passed in is placed directly after "its", so it should be a noun phrase such as
    /// "address".
    /// </summary>
    public static string UnderWayOnlyWords(string what) => "It is under way: only its times and staff member change now, not its " + what + ".";
}
