namespace Raldalio.Core.Payroll;

/// <summary>
/// Splits approved leave into what accrued by when it was taken
/// and what was taken ahead of its accrual.
/// </summary>
public static class LeaveInAdvance
{
    public static IReadOnlyList<Over> Read(IEnumerable<Leave> approved, Func<DateTime, double> usableOn)
    {
        var over = new List<Over>();
        double taken = 0;
        // Start order with record id as tie-break keeps the running total stable for leave
        // starting together.
        foreach (var l in approved.OrderBy(l => l.Start).ThenBy(l => l.RecordId))
        {
            // Accrual already spent by earlier leave is subtracted and floored at zero. Example:
            // usable 10, taken 8, amount 5 gives to use 2 and ahead 3.
            var toUse = Math.Round(Math.Max(0, usableOn(l.Start) - taken), 2);
            var ahead = Math.Round(l.Amount - toUse, 2);
            if (ahead > 0) over.Add(new Over(l.RecordId, l.Amount, toUse, ahead));
            // The full amount counts, including any part taken ahead.
            taken += l.Amount;
        }
        return over;
    }

    /// <summary>One approved leave.</summary>
    public sealed record Leave(int RecordId, DateTime Start, double Amount);

    /// <summary>Leave taken before it was earned: usable for <paramref name="ToUse"/>, and
    /// <paramref name="OverBy"/> was taken ahead of its accrual.</summary>
    public sealed record Over(int RecordId, double Amount, double ToUse, double OverBy);
}
