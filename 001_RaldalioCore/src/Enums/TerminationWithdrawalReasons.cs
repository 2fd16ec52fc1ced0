/*
 * Gives each termination withdrawal reason a display label, and exposes a fixed, read-only list of
 * all reasons in display order.
 */
using System.Collections.ObjectModel;

namespace Raldalio.Core.Enums;

/// <summary>
/// Display extension for <see cref="TerminationWithdrawalReason"/>. The enum is
/// declarative; the surface label belongs with the domain ordering.
/// </summary>
public static class TerminationWithdrawalReasons
{
    /// <summary>
    /// Any value outside the five listed members throws ArgumentOutOfRangeException instead of
    /// falling back to the enum name.
    /// </summary>
    public static string Label(this TerminationWithdrawalReason r) => r switch
    {
        TerminationWithdrawalReason.ResignationWithdrawn => "Resignation withdrawn",
        TerminationWithdrawalReason.RequestedInError => "Requested in error",
        TerminationWithdrawalReason.WrongPerson => "Wrong person",
        TerminationWithdrawalReason.DecisionReversed => "Decision reversed",
        TerminationWithdrawalReason.Other => "Other",
        _ => throw new ArgumentOutOfRangeException(nameof(r)),
    };

    /// <summary>
    /// Built once and wrapped in a ReadOnlyCollection, so callers cannot add or remove entries
    /// through it. A new reason must be added both here and in Label.
    /// </summary>
    public static IReadOnlyList<TerminationWithdrawalReason> All { get; } =
        new ReadOnlyCollection<TerminationWithdrawalReason>(
        [
            TerminationWithdrawalReason.ResignationWithdrawn,
            TerminationWithdrawalReason.RequestedInError,
            TerminationWithdrawalReason.WrongPerson,
            TerminationWithdrawalReason.DecisionReversed,
            TerminationWithdrawalReason.Other,
        ]);
}
