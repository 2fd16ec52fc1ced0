using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Pulling a termination request back, in Payroll's hands.
///
/// Of the reasons to give, "Wrong person" is the one worth saying: it tells the
/// administrator to make the request again against the right user rather than
/// leaving the wrong one to be acted on.
/// </summary>
public sealed record PayrollWithdrawForm(TerminationWithdrawalReason? Reason, string? Note)
{
    /// <summary>
    /// A reason is required, and "Other" carries the note that makes it one.
    /// The note is capped at 500 characters.
    /// </summary>
    public bool CanSubmit =>
        Reason is { } reason && Enum.IsDefined(reason)
        && !(reason == TerminationWithdrawalReason.Other && string.IsNullOrWhiteSpace(Note))
        && (Note?.Trim().Length ?? 0) <= 500;

    /// <summary>
    /// A blank or whitespace note is sent as null, so an empty string never reaches the request. A
    /// non-blank note is sent untrimmed, even though the length check counts it trimmed.
    /// </summary>
    public CancelTerminationRequest BuildRequest() => new()
    {
        Reason = Reason,
        Note = string.IsNullOrWhiteSpace(Note) ? null : Note,
    };
}
