using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core.Payroll;

namespace EvtaRel.UI.Payroll
{
    /// <summary>
    /// What a row in the balance window says about itself, decided in one place so the report's tiles, the reason line
    /// and the square's note cannot disagree about what a row is.
    ///
    /// A row changes two things at once: leave entitled to, and leave accrued towards it. Most report one move, to
    /// either Accrued or Entitled. An annual leave rollover reports both, so a row names the movement on each ledger
    /// rather than guessing which one it was.
    /// </summary>
    public static class LeaveRowWords
    {
        public const string NotEnough = "Not enough leave";
        public const string Rollover = "Rollover";
        public const string Other = "Other rows";

        /// <summary>The window's standing note, covering every row rather than any one of them.</summary>
        public const string GridNote = "Each row is one change to one balance over the dates shown: leave added (accrual, rollover, sick leave grant, alternative day for a worked holiday), or all the leave of that type taken in those dates, added up. " +
                                       "Accrued is annual leave building up week by week, not yet able to be taken; it moves into Entitled on the work anniversary. Entitled is what can be taken. " +
                                       "The bold number is the balance after the row, and the line under it what it was and what changed. Annual leave counts in weeks, sick and alternative leave in days. " +
                                       "A ticked row is written when the balances are processed; untick any you are keeping back.";

        /// <summary>
        /// A rollover, recognised by what it did rather than by its wording: a grant crediting the Entitled ledger of
        /// annual or sick leave.
        /// </summary>
        public static bool IsRollover(PayrollLeaveAdjustmentDto r)
            => r.Entitlement && r.EarnedAdjustment > 0 &&
               r.Type is LeaveBalanceType.AL4W or LeaveBalanceType.SICK;

        /// <summary>The tile a row is grouped under.</summary>
        public static string Tile(PayrollLeaveAdjustmentDto r)
        {
            if (r.NotEnoughLeave) return NotEnough;
            if (IsRollover(r)) return Rollover;
            return Other;
        }

        /// <summary>
        /// The second line of a row, saying what the amount did rather than repeating the whole before-and-after state,
        /// which the square already shows in full.
        /// </summary>
        public static string WindowSub(PayrollLeaveAdjustmentDto r)
        {
            // Anything other than a rollover is either a grant, which reads as added, or leave
            // taken.
            if (!IsRollover(r)) return r.Entitlement ? "Added" : r.UseAccrued ? "Taken, using accrued leave" : "Taken in these dates";
            return r.Type == LeaveBalanceType.SICK ? "Sick leave grant" : Rollover;
        }

        /// <summary>
        /// What the Accrued ledger did, for the sub-line under its number. When nothing moved there, that says so rather
        /// than saying "took 0".
        /// </summary>
        public static string AccruedSub(PayrollLeaveAdjustmentDto r)
        {
            // Annual leave always speaks for the Accrued ledger, because the split is the whole point of that balance.
            // Other leave with nothing accrued says it is annual leave only instead.
            if (r.Type == LeaveBalanceType.AL4W || r.AccruedOpeningBalance != 0 || r.AccruedAdjustment != 0)
                return Line(r.AccruedOpeningBalance, r.AccruedAdjustment, r.Type, IsRollover(r) && r.Type == LeaveBalanceType.AL4W ? "to Entitled" : null);
            return "Annual leave only";
        }

        /// <summary>What the Entitled ledger did, for the sub-line under its number.</summary>
        public static string EntitledSub(PayrollLeaveAdjustmentDto r)
            => Line(r.EarnedOpeningBalance, r.EarnedAdjustment, r.Type, IsRollover(r) && r.Type == LeaveBalanceType.AL4W ? "from Accrued" : null);

        /// <summary>One ledger's movement: what it was, then what came off it or went on it, or that nothing happened.</summary>
        private static string Line(double was, double change, LeaveBalanceType type, string moved)
        {
            string before = "was " + Figure(was);
            // Rounding to four places first means a leftover like 1e-9 counts as no change.
            double amount = System.Math.Abs(System.Math.Round(change, 4));
            if (amount == 0) return before + " · no change";
            string took = Figure(amount) + " " + Unit(type, amount);
            return moved is null ? $"{before} · {(change < 0 ? "took" : "added")} {took}" : $"{before} · {took} {moved}";
        }

        /// <summary>
        /// The singular is used only when the value is exactly 1.
        /// </summary>
        private static string Unit(LeaveBalanceType type, double v) => type == LeaveBalanceType.AL4W ? (v == 1 ? "week" : "weeks") : (v == 1 ? "day" : "days");

        public static string Figure(double v)
        {
            double rounded = System.Math.Round(v, 4);
            // A result that rounds to zero is forced to plain 0, so a tiny negative never shows as
            // "-0".
            return (rounded == 0 ? 0 : rounded).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The order the tiles sit in, Other last since it is the residual rather than the point of looking.</summary>
        public static readonly IReadOnlyList<string> TileOrder = new[] { NotEnough, Rollover, Other };
    }
}
