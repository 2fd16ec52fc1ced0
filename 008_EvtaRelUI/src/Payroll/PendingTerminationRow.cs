using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// One person on the termination queue, shaped for Payroll's desk.
///
/// An administrator files a termination request against a user and the
/// person keeps working until the requested date. Payroll is the other
/// half of the pair: the request waits here until Payroll confirms, and
/// confirming is what actually ends the employment.
///
/// The service hands back the raw request, so the dates and the
/// "who asked" attribution are formatted here rather than in three
/// different places. Two dates are worth keeping apart: the effective
/// date is when the end takes place and is the basis of the urgency
/// grouping, while the raise date is when it was asked for and appears
/// only in the audit line.
/// </summary>
public sealed record PendingTerminationRow(
    int UserId,
    string FullName,
    string Initials,
    string RoleName,
    DateTime EffectiveDate,
    string EffectiveLabel,
    string Urgency,
    bool IsOverdue,
    string? Reason,
    string? RequestedLine)
{
    /// <summary>
    /// Builds a row as of a given day. Both dates are optional so a test can pin them; with neither
    /// given, the day falls back to the machine's local date.
    /// </summary>
    public static PendingTerminationRow From(
        PendingTerminationDto dto,
        DateTime? today = null,
        DateTime? now = null)
    {
        // Only whole calendar days count, so a request effective later today is 0 days away, not a
        // fraction.
        var asOf = (today ?? DateTime.Today).Date;
        // Negative means past due. Effective 3 Mar read on 5 Mar gives -2, and the urgency then
        // reads "ended 2 days ago" once the access window has closed.
        var days = (dto.EffectiveDate.Date - asOf).Days;

        // "Now" in New Zealand wall-clock, because that is what decides
        // whether the access window has closed.
        var at = now ?? today?.Date ?? NzClock.Now;

        // A past-due request whose access window has closed, or that has no
        // access window recorded at all, counts as having ended in full.
        var accessEnded = days < 0 && (dto.AccessEndsAt is not { } end || at >= end);

        // The first arm has to stay above the plain "< 0" arm. Otherwise a past-due request whose
        // access window is still open would be reported as having ended.
        var urgency = days switch
        {
            < 0 when !accessEnded => "access ends an hour after their last shift finishes",
            < 0 => $"access ended {Plural(-days)} ago",
            0 => "access ends today",
            1 => "access ends tomorrow",
            _ => $"access ends in {Plural(days)}",
        };

        // IsOverdue is days < 0 whether or not access has ended. The prompt reads both flags to
        // tell an overdue request with open access from one that has fully ended.
        return new PendingTerminationRow(
            dto.UserId,
            dto.FullName,
            Monogram(dto.FullName),
            dto.RoleName,
            dto.EffectiveDate,
            dto.EffectiveDate.ToString("d MMM yyyy"),
            urgency,
            days < 0,
            dto.Reason,
            RequestedBy(dto))
        {
            // A request can be confirmed on or after its effective date; this
            // keeps the button from inviting an earlier attempt.
            CanConfirm = days <= 0,
            AccessEnded = accessEnded,
        };
    }

    /// <summary>False while the request has not reached its effective date,
    /// which is when the confirm button is due to appear.</summary>
    public bool CanConfirm { get; init; } = true;

    /// <summary>
    /// True once the request is past due and its access window has closed.
    /// Confirming is then a clerical step, so the framing changes.
    /// </summary>
    public bool AccessEnded { get; init; }

    /// <summary>
    /// Why confirming is not on offer yet. Null when it is.
    /// </summary>
    public string? NotYetLine => CanConfirm
        ? null
        : $"You can confirm this on or after {EffectiveLabel}. Until then the request stays waiting.";

    /// <summary>
    /// Whether the administrator gave a reason at all. A row with nothing to
    /// show has to be able to say that rather than leave the card ending in a gap.
    /// </summary>
    public bool HasReason => !string.IsNullOrWhiteSpace(Reason);

    /// <summary>
    /// Whether the request names a role to show. Left empty where nothing was named.
    /// </summary>
    public bool HasRole => !string.IsNullOrWhiteSpace(RoleName);

    /// <summary>
    /// Whether there is an accountability line to show.
    ///
    /// The service stamps the raise date and the raiser, so a row normally has
    /// it, but a row built by some other path need not.
    /// </summary>
    public bool HasRequestedLine => !string.IsNullOrWhiteSpace(RequestedLine);

    /// <summary>
    /// Returns null only when neither the raise date nor the raiser is present, so HasRequestedLine
    /// can hide the line.
    /// </summary>
    private static string? RequestedBy(PendingTerminationDto dto)
    {
        // The service stamps both together, but they are two columns and a
        // row built by some other path need not.
        if (dto.RequestedAt is not { } raised)
        {
            // A raiser without a date still gets credited rather than dropped.
            return string.IsNullOrEmpty(dto.RequestedBy)
                ? null
                : $"Requested by {dto.RequestedBy}";
        }

        // The raise is shown in New Zealand time rather than in whatever zone
        // the reader's machine happens to be in.
        var date = NzStamp.ToStamp(NzClock.ToNz(raised), "d MMM yyyy");

        // A date without a raiser still shows when it was asked for.
        return string.IsNullOrEmpty(dto.RequestedBy)
            ? $"Requested {date}"
            : $"Requested {date} by {dto.RequestedBy}";
    }

    /// <summary>
    /// Plural(1) gives "1 day" and Plural(3) gives "3 days". It is called only with positive
    /// counts.
    /// </summary>
    private static string Plural(int days) => $"{days} day" + (days == 1 ? "" : "s");

    /// <summary>
    /// Two letters from the first and last words, so "Ana de Souza" gives "AS". A single word gives
    /// one letter, and a blank name gives "?".
    /// </summary>
    private static string Monogram(string name)
    {
        // Removing empty entries keeps doubled or edge spaces from producing empty parts, which
        // the indexing below would fail on.
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // Each part is non-empty after the split, so indexing its first character cannot fail.
        return parts.Length switch
        {
            0 => "?",
            1 => parts[0][..1].ToUpperInvariant(),
            _ => $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant(),
        };
    }
}
