namespace Raldalio.Core.Funding;

/// <summary>
/// Whether an administration percentage has been used by a claim.
///
/// A percentage's window runs from when it begins to when the next one
/// begins. A claim uses it when it was entered on or after the day the
/// percentage was added, and its service start or its authorisation's
/// effective date falls in that window.
/// </summary>
public static class AdminPercentageUse
{
    /// <summary>Whether any of the claims was calculated with the percentage.</summary>
    public static bool InUse(
        DateTime start, DateTime? nextStart, DateTime? added,
        IEnumerable<Claim> claims)
    {
        // When no added date is known, any claim passes the entered-date test.
        return claims.Any(c =>
            (added is not { } a || c.Entered.Date >= a.Date) &&
            (InWindow(c.ServiceStart) || InWindow(c.AuthorisationEffective)));

        bool InWindow(DateTime? d)
            => d is { } v && v > DateTime.MinValue && v.Date >= start.Date && (nextStart is not { } n || v.Date < n.Date);
    }

    public readonly record struct Claim(
        DateTime Entered, DateTime ServiceStart, DateTime? AuthorisationEffective);

    public const string Refusal =
        "A claim was calculated with this percentage, so it can no longer be deleted. " +
        "Add a newer one instead.";
}
