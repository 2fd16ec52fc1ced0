using System.Text.RegularExpressions;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core.Payroll;

namespace EvtaRel.UI.Payroll
{
    /// <summary>
    /// The same arithmetic the recalculation commits, carried through to what the person reads, so the preview
    /// and the write cannot say two different things.
    /// </summary>
    public static class LeaveRecalcWords
    {
        /// <summary>
        /// Always two places, so 1.5 reads "1.50" in the recalculation figures.
        /// </summary>
        private static string Two(double v) => v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The rows for one person's one balance.</summary>
        public static List<LeaveRecalcRowDto> RowsOf(LeaveRecalculatedDto data, int userId, LeaveBalanceType type)
            => data.Rows.Where(r => r.UserId == userId && r.Type == type).ToList();

        /// <summary>
        /// Both ledgers are added together and rounded to three places, which keeps small
        /// floating-point noise out of the comparisons.
        /// </summary>
        public static double Moves(LeaveRecalcRowDto r) => System.Math.Round(r.AccruedChange + r.EntitledChange, 3);

        /// <summary>What the balance reads once the ready rows are written.</summary>
        public static double Corrected(LeaveRecalcBalanceDto balance, IEnumerable<LeaveRecalcRowDto> rows)
            => System.Math.Round(balance.Now + rows.Where(r => r.State == RecalcState.Ready).Sum(Moves), 3);

        /// <summary>
        /// How far the balance will end up from where it reads now, to the hundredth so the cents the recalculation
        /// never writes are not the calculation's problem. Null when it lands where it reads.
        /// </summary>
        public static string Gap(double now, double corrected)
        {
            // The gap is read against half a thousandth, the same tolerance the tile uses, so both
            // agree on what counts as no change.
            double gap = System.Math.Round(corrected - now, 3);
            if (System.Math.Abs(gap) < 0.0005) return null;
            // A corrected figure below now means the balance currently reads over, so 5 now and
            // 4.5 corrected reads "0.50 over".
            return gap < 0 ? Two(-gap) + " over" : Two(gap) + " short";
        }

        public static string Waiting(IEnumerable<LeaveRecalcRowDto> rows)
        {
            var rs = rows.ToList();
            // Rows that are ready are not counted here; only rows still waiting on a person are.
            int decide = rs.Count(r => r.State == RecalcState.ToDecide);
            int check = rs.Count(r => r.State == RecalcState.CheckFirst);
            var parts = new List<string>();
            if (decide > 0) parts.Add($"{decide} to decide");
            if (check > 0) parts.Add($"{check} to check first");
            return parts.Count == 0 ? null : string.Join(" · ", parts);
        }

        /// <summary>
        /// The pay team's one instruction: what the cell becomes if you press recalculate.
        /// </summary>
        public static string Cell(LeaveRecalcBalanceDto balance, IReadOnlyCollection<LeaveRecalcRowDto> rows)
        {
            // Nothing to show when the preview holds no balance or no rows for it.
            if (balance == null || rows.Count == 0) return "No change";
            double corrected = Corrected(balance, rows);
            // When the ready rows land back where the balance reads, only the current figure is
            // shown, with no arrow.
            return Gap(balance.Now, corrected) is null
                ? Two(balance.Now)
                : Two(balance.Now) + " → " + Two(corrected);
        }

        public static string Under(LeaveRecalcBalanceDto balance, IReadOnlyCollection<LeaveRecalcRowDto> rows)
        {
            if (balance == null || rows.Count == 0) return null;
            // Nulls are dropped, so a missing gap or nothing waiting leaves no empty segment
            // between the dots.
            var parts = new[] { Gap(balance.Now, Corrected(balance, rows)), Waiting(rows) }.OfType<string>().ToList();
            return parts.Count == 0 ? null : string.Join(" · ", parts);
        }

        /// <summary>One row, by its kind rather than its numbers, so the reason column can say what happened per shift.</summary>
        public static string Short(LeaveRecalcRowDto r)
        {
            switch (r.Type)
            {
                case LeaveBalanceType.AL4W:
                    // The wording of the description is matched exactly, so the two outcomes that
                    // share this text are then told apart by their direction.
                    if (r.Description.StartsWith("Recalculated under the Holidays Act s16", System.StringComparison.Ordinal))
                        return Moves(r) < 0 ? "unpaid leave over a week not accrued on" : "accrual given back";
                    return "an annual leave rollover not given";
                case LeaveBalanceType.SICK:
                    return "a sick leave anniversary not given";
                case LeaveBalanceType.ALTHOL:
                    // Entitled has two causes and the direction says which, so it is read rather than guessed.
                    if (Moves(r) < 0) return "alternative days credited for no holiday";
                    // The holiday's name and year are taken from the end of the description; if it
                    // does not match, the row falls back to general wording.
                    Match held = HolidayWords.Match(r.Description);
                    return held is { Success: true } ? "worked " + held.Groups[1].Value + " " + held.Groups[2].Value : "a public holiday worked";
                default:
                    return r.Description;
            }
        }

        /// <summary>Each reason once, in the order the balances read, so four worked holidays say what they are in one line.</summary>
        public static string Why(IEnumerable<LeaveRecalcRowDto> rows)
        {
            // Identical short reasons are collapsed, so several matching holidays in a row give
            // one phrase.
            string joined = string.Join("; ", rows.OrderBy(r => r.Type).ThenBy(r => r.Holiday)
                .Select(Short).Distinct());
            // Only the first letter is capitalised, and with no rows the result is empty.
            return joined.Length == 0 ? "" : char.ToUpperInvariant(joined[0]) + joined[1..];
        }

        public static string State(RecalcState s) => s switch
        {
            RecalcState.Ready => "Ready",
            RecalcState.ToDecide => "To decide",
            _ => "Check first",
        };

        public static string Change(LeaveRecalcRowDto r)
        {
            double amount = Moves(r);
            string unit = LeaveBalanceView.Units(r.Type);
            return (amount > 0 ? "+" : amount < 0 ? "−" : "") + LeaveBalanceWords.Figure(System.Math.Abs(amount)) + " " +
                   (System.Math.Abs(System.Math.Abs(amount) - 1) < 0.0005 ? unit.TrimEnd('s') : unit);
        }

        /// <summary>
        /// What one row does to a balance, split by the ledger it lands in. A row can move both at once, and the hours are
        /// the whole point of the run, so they are never hidden behind one combined figure.
        /// </summary>
        public static string ChangeParts(LeaveRecalcRowDto r)
        {
            // This is called only for values at least 0.0005 from zero, so it never has to deal
            // with a zero.
            string Signed(double v) => (v > 0 ? "+" : "−") + LeaveBalanceWords.Figure(System.Math.Abs(v));
            var parts = new List<string>();
            if (System.Math.Abs(r.EntitledChange) >= 0.0005) parts.Add(Signed(r.EntitledChange) + " entitled");
            if (System.Math.Abs(r.AccruedChange) >= 0.0005) parts.Add(Signed(r.AccruedChange) + " accrued");
            return parts.Count == 0 ? null : string.Join(" · ", parts);
        }

        /// <summary>
        /// Which part of the preview a staff member belongs in, against the preview rather than the filter, so the
        /// counts on the tiles are not the filtered ones.
        /// </summary>
        public static bool Shows(string kind, LeaveRecalcStaffDto p, LeaveRecalculatedDto data) => kind switch
        {
            "annual" => p.Balances.Any(b => b.Type == LeaveBalanceType.AL4W),
            "sick" => p.Balances.Any(b => b.Type == LeaveBalanceType.SICK),
            "alternative" => p.Balances.Any(b => b.Type == LeaveBalanceType.ALTHOL),
            "decide" => data.Rows.Any(r => r.UserId == p.UserId && r.State != RecalcState.Ready),
            _ => true,
        };

        /// <summary>One balance's tile in the report: how many people it changes and the one figure that describes them all.</summary>
        public static (string Value, string Sub) Tile(LeaveRecalculatedDto data, LeaveBalanceType type)
        {
            int over = 0, under = 0;
            double overBy = 0, underBy = 0;
            foreach (var p in data.Staff)
            {
                var balance = p.Balances.FirstOrDefault(b => b.Type == type);
                if (balance == null) continue;
                // The same three-place rounding and 0.0005 band as Gap, so the tile's counts match
                // the cells.
                double gap = System.Math.Round(Corrected(balance, RowsOf(data, p.UserId, type)) - balance.Now, 3);
                if (gap < -0.0005) { over++; overBy -= gap; }
                else if (gap > 0.0005) { under++; underBy += gap; }
            }
            string unit = LeaveBalanceView.Units(type);
            var changed = over + under;
            string value = changed == 0 ? "No change ready" : $"{over} over · {under} short";

            var parts = new List<string>();
            var op = new List<string>();
            if (over > 0) op.Add(Two(overBy) + " " + unit + " over");
            if (under > 0) op.Add(Two(underBy) + " " + unit + " short");
            if (op.Count > 0) parts.Add(string.Join(" and ", op) + " in all");
            // The rows waiting to be decided are counted across everyone for this type, not only
            // the people whose balance changed.
            var waiting = Waiting(data.Rows.Where(r => r.Type == type));
            if (waiting is not null) parts.Add(waiting);
            string sub = parts.Count == 0 ? "Nothing to correct" : string.Join(" · ", parts);
            return (value, sub);
        }

        // The reason a worked public holiday wrote its row with, which names the holiday and its year.
        private static readonly Regex HolidayWords = new(@"\((.+?) (\d{4})-\d{2}-\d{2}\)$", RegexOptions.CultureInvariant);
    }
}
