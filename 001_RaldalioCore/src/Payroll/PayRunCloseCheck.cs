using System;
using System.Collections.Generic;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Why a fortnight's close is refused while payroll details still sit unticked or terminations due in it are not confirmed.
/// </summary>
public static class PayRunCloseCheck
{
    /// <summary>Whether a termination belongs in this fortnight's run: its last day is on or before the fortnight's last day.</summary>
    public static bool TerminationDue(DateTime lastDay, DateTime fortnightEnd) =>
        lastDay.Date <= fortnightEnd.Date;

    /// <summary>Why the run cannot be ended yet, or <c>null</c> when nothing stops it.</summary>
    public static string Refusal(int detailsNotEntered, int terminationsNotConfirmed)
    {
        // Both checks are gathered first so the refusal names every reason at once rather than
        // only the first found.
        var reasons = new List<string>();
        // Zero or a negative count adds no reason; only a positive count holds the run.
        if (detailsNotEntered > 0)
            reasons.Add(detailsNotEntered == 1
                ? "1 change to payroll details is not ticked as entered in PaySauce"
                : $"{detailsNotEntered:N0} changes to payroll details are not ticked as entered in PaySauce");
        // The count is taken as given; whether a termination is due is decided by TerminationDue
        // before counting.
        if (terminationsNotConfirmed > 0)
            reasons.Add(terminationsNotConfirmed == 1
                ? "1 termination with a last day in this fortnight or before is not confirmed"
                : $"{terminationsNotConfirmed:N0} terminations with a last day in this fortnight or before are not confirmed");
        // Null means the close may go ahead, so any added reason must leave the list non-empty;
        // two reasons read "A, and B".
        return reasons.Count == 0
            ? null
            : "The run cannot be ended yet: " + string.Join(", and ", reasons) + ". Each is in the In PaySauce step and on Pay changes.";
    }
}
