namespace Raldalio.Core.Roster;

/// <summary>
/// Which shifts a re-deployment links, and which it only guesses at.
///
/// A re-deployment is one visit handed back unattended, so its stopped
/// shift runs on as the next one flips. Only the <i>later</i> of the two
/// was under the contractor's hand, so the link is named at that moment
/// and kept for good. For a visit asked for before that was so, the link
/// is worked out from what was marked afterwards, and trusted only when
/// one reading of the shifts fits: the shift a failed visit cancelled
/// going no further than when that visit last began, the shift that
/// replaces it starting from then. A visit that broke down must be read
/// the same way, since breaking down is how a visit stops before
/// anything is worked.
/// </summary>
public static class RedeployLinkRules
{
    /// <summary>The release that named the link itself, on which every re-deployment made since carries it.</summary>
    public static readonly DateTime AskedFromUtc = new(2026, 11, 11, 11, 0, 0, DateTimeKind.Utc);

    /// <summary>Whether a visit over a cancelled shift was asked for after the link was named.</summary>
    public static bool Asked(DateTime createdUtc) => createdUtc >= AskedFromUtc;

    /// <summary>
    /// Whether the replacement in hand is this shift's own: the one the
    /// visit named. Where the visit named none, it is whatever the guess gives.
    /// </summary>
    public static bool InPlace(int? cancelledShiftId, int? replacesShiftId, bool asked, VisitOutcome? outcome) =>
        replacesShiftId is { } r ? r == cancelledShiftId : Guessed(asked, outcome);

    /// <summary>Whether only one reading of the link's shifts fits, so only one stands.</summary>
    public static bool Guessed(bool asked, VisitOutcome? outcome) =>
        !asked && outcome is not (VisitOutcome.ExtendedBreak or VisitOutcome.BrokeDown);

    /// <summary>Whether the visit that worked a stopped shift is one of the ones re-deployment imitates, the read-across that deals with visits named on before it existed.</summary>
    public static bool WentThere(VisitOutcome? outcome) =>
        outcome is VisitOutcome.WorkedLate or VisitOutcome.WorkTooLong;
}
