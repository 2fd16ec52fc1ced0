/*
 * Finds where usable hours run out across taken stretches, and words amounts for forms.
 */
using System.Globalization;

using Raldalio.Core.Payroll;

namespace Raldalio.Core.Roster;

/// <summary>Paid-until timestamps, balance wording, and values shown in forms.</summary>
public static partial class LeaveRequestRules
{
    public static DateTime? PaidTo(IReadOnlyList<TakenHours> taken, double usableHours)
    {
        double remaining = Math.Max(0, usableHours);
        // Stretches are used in start order, and one that fits to within a thousandth of an hour
        // is taken whole.
        foreach (var t in taken.OrderBy(t => t.Start))
        {
            if (remaining >= t.Hours - 0.001) remaining -= t.Hours;
            else
            {
                // The leftover is cut down to quarter hours: 2.6 hours left gives 2.5, so pay
                // reaches 2h30 into that stretch.
                var covered = Math.Floor(remaining * 4) / 4;
                return t.Start.AddHours(covered);
            }
        }
        // Null when every stretch is covered.
        return null;
    }

    public static string PaidToWords(DateTime at) =>
        $"Paid to about {SeriesRules.Clock(at)} {at.ToString("ddd d MMM", NzCulture.Nz)}, unpaid after. "
        + "The pay run decides it, the same way Fix leave does.";

    public static string BalanceWords(LeaveBalanceType type, double amount) => AmountWords(UnitsOf(type), Math.Round(amount, 2));
    public static string Figure(double amount) => Math.Round(amount, 2).ToString("0.##", CultureInfo.InvariantCulture);
}
