using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core.Payroll;

namespace EvtaRel.UI.Payroll
{
    /// <summary>
    /// What a leaver is paid out for leave not taken, read off the balances. Nothing here invents a rate: annual leave
    /// is given in hours only as an estimate from the person's average week.
    /// </summary>
    public static class LeaverPayoutWords
    {
        /// <summary>Both payouts a leaver takes, as a line each.</summary>
        public static IReadOnlyList<string> Payout(LeaveBalanceStaffDto person)
        {
            var lines = new List<string>();
            foreach (LeaveBalanceType type in new[] { LeaveBalanceType.AL4W, LeaveBalanceType.ALTHOL })
            {
                // What is owed is what is held and not yet taken, never below nothing.
                LeaveBalanceCardDto card = person.Cards.FirstOrDefault(c => c.Type == type);
                // A missing card, or more taken than held, is paid out as zero.
                double owed = card is null ? 0 : Math.Max(0, card.Total - card.Taken);
                string name = type == LeaveBalanceType.AL4W ? "Annual leave" : "Alternative leave";
                // The hours estimate is added only for annual leave when something is owed and
                // there is a known average week, so it is never shown as zero hours.
                string hours = type == LeaveBalanceType.AL4W && owed > 0 && person.AverageHours > 0
                    ? ", " + LeaveBalanceWords.Hours(owed, person.AverageHours).ToLowerInvariant()
                    : "";
                lines.Add(name + " " + LeaveBalanceWords.Amount(type, owed) + hours);
            }
            return lines;
        }
    }
}
