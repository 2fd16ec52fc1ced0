using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core;
using Raldalio.Core.Payroll;

namespace EvtaRel.UI.Payroll
{
    /// <summary>
    /// Everything the pay screen says about a balance, written once so the list, the card and
    /// the confirmation cannot drift apart. The view in Raldalio.Core does the arithmetic; this
    /// turns its answers into words, and the words are what an inspector reads off a paper.
    /// </summary>
    public static class LeaveBalanceWords
    {
        /// <summary>
        /// Dates are written with this culture so day and month names read the same on every screen
        /// whatever the server's own culture is.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;

        public const string NoStartDate =
            "No employment start date is recorded, so annual and sick leave have no rollover date.";

        public const string AlternativeArrives =
            "A day for each public holiday worked is added when the pay run's Leave step for that fortnight is processed, once the shift is approved and Worked on Payroll › Public holidays (a house shift or a sleepover is Worked unless changed there).";

        /// <summary>A rollover date, so the reason under it is read as words and dated the same way on every screen.</summary>
        public static string Day(DateTime date) => date.ToString("ddd d MMM yyyy", Nz);

        /// <summary>A leave figure, up to two places, no trailing noughts, so 2 and 1.47 both read cleanly.</summary>
        public static string Figure(double value)
            => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>A whole amount of leave with its unit, so 1 reads "1 day" and 1.47 "1.47 days".</summary>
        public static string Amount(LeaveBalanceType type, double value)
            => LeaveBalanceView.Amount(type, value);

        /// <summary>A change to a balance, so a rise reads "+2.00 days" and a fall "−1.47 days".</summary>
        public static string Signed(LeaveBalanceType type, double value)
        {
            // Zero gets no sign at all, so an unchanged figure reads "0 days" rather than "+0
            // days".
            string sign = value > 0 ? "+" : value < 0 ? "−" : string.Empty;   // a real minus sign
            // The unit is chosen from the absolute value, so a fall of 1 reads "−1 day" and not
            // "−1 days".
            return sign + LeaveBalanceView.Amount(type, System.Math.Abs(value));
        }

        /// <summary>
        /// Takes the balance in weeks and shows the estimate to one place, so 1.5 weeks at 40 hours
        /// reads "About 60 hours".
        /// </summary>
        public static string Hours(double weeks, double averageHours)
            => "About " + LeaveBalanceView.EstimatedHours(weeks, averageHours).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " hours";

        /// <summary>What the pay setup has not filled in for this person, so the screen can say what is missing rather than show a blank.</summary>
        public static IReadOnlyList<string> Gaps(LeaveBalanceStaffDto person)
        {
            var gaps = new List<string>();
            // This gap is also why annual and sick leave show no rollover date, so it is listed
            // first.
            if (!person.EmploymentStartDate.HasValue) gaps.Add("No start date");
            // A missing balance row is an entitlement the staff member may be owed and has no number for, so say so.
            foreach (var card in person.Cards)
            {
                // The balance name is lowered to sit mid-sentence, so the gap reads "No sick leave
                // balance".
                string leave = LeaveBalanceView.NameOf(card.Type).ToLowerInvariant();
                if (!card.BalanceId.HasValue) gaps.Add("No " + leave + " balance");
            }
            return gaps;
        }

        public static string GapsLine(LeaveBalanceStaffDto person)
        {
            IReadOnlyList<string> gaps = Gaps(person);
            // Gaps are joined with a middle dot, and an empty list reads "Nothing" rather than a
            // blank.
            return gaps is { Count: > 0 } ? string.Join(" · ", gaps) : "Nothing";
        }

        /// <summary>What a card shows when the balance still holds nothing, so the empty end state reads the same however it is reached.</summary>
        public static IEnumerable<string> CardNotes(LeaveBalanceCardDto card)
        {
            // A balance can have no row yet, so say so and say how it comes to exist.
            if (!card.BalanceId.HasValue)
            {
                string name = LeaveBalanceView.NameOf(card.Type);
                // The date is the watermark, the day the balance will be worked out from once its
                // row is created.
                yield return name + " has no balance row yet, so it shows as nothing. The next pay run's Leave step creates it, " +
                             "worked out from " + Day(card.Watermark) + "; adjusting it here creates it now.";
            }
        }

        /// <summary>Where the leave stands right now, for the plain-language second line of a balance.</summary>
        public static string Under(LeaveBalanceCardDto c)
        {
            // With no row the figures are not real balances, so none of them are shown.
            if (!(c.BalanceId.HasValue)) return "Not held yet";

            var parts = new List<string> { Figure(c.Total) + " in all" };
            // Zero taken or booked is left off, so a fresh balance reads just "2 in all".
            if (c.Taken != 0) parts.Add(Figure(c.Taken) + " taken");
            if (c.Future != 0) parts.Add(Figure(c.Future) + " booked");
            return string.Join(" · ", parts);
        }

        /// <summary>A balance without a rollover date never rolls over at all, so the line leaves the date off rather than inventing one.</summary>
        public static string ProfileLine(LeaveBalanceCardDto c)
        {
            // Alternative leave is never banked, so it reads as what it is rather than waiting for a rollover date it has
            // no balance row to hold.
            if (!(c.BalanceId.HasValue && c.Type != LeaveBalanceType.ALTHOL && c.RolloverDate is { } date)) return Under(c);
            // This is reached only for an annual or sick balance that has a row and a rollover
            // date.
            return Under(c) + " · rolls over " + Day(date);
        }

        /// <summary>How far back the taken figure counts, which depends on where the leave year starts.</summary>
        public static string ThisLeaveYearSince(LeaveBalanceCardDto c, LeaveBalanceStaffDto p)
        {
            // With no date to count from there is nothing to say, and the caller gets an empty
            // string rather than null.
            if (!(c.TakenCountsFrom is { } takenFrom)) return string.Empty;

            // Still inside the window the act accrues from, so the last processed fortnight is the whole answer and the
            // leave year start says nothing for it.
            if (c.LeaveYearStart is { } windowStart && takenFrom.Date > windowStart.Date)
                return "since the history began " + Day(takenFrom);

            // A leave year that starts on the employment start date is the first year, so it reads
            // as since they started.
            if (p.EmploymentStartDate is { } start && c.LeaveYearStart is { } yearStart && yearStart.Date == start.Date)
                return "since they started " + Day(takenFrom);

            // In any other case the taken figure counts from the last rollover.
            return "since rollover " + Day(takenFrom);
        }

        /// <summary>
        /// The average week is labelled by where it comes from, either the salary or the last four
        /// weeks of hours.
        /// </summary>
        public static string Week(LeaveBalanceStaffDto person)
            => Figure(person.AverageHours) + " hours in an average week" +
               (person.IsSalary ? ", salaried." : ", from the hours worked in the last four weeks.");

        /// <summary>The date the balance rolls over, or why it has none.</summary>
        public static string Rollover(LeaveBalanceCardDto card)
        {
            if (card.RolloverDate is { } date) return Day(date);
            // With no date, annual and sick leave point at the missing start date, while
            // alternative leave never rolls over at all.
            return card.Type != LeaveBalanceType.ALTHOL ? "No start date recorded" : "Does not roll over";   // alternative leave never banks
        }

        /// <summary>
        /// Reads a figure the pay team typed, accepting the two ways a real minus is typed: the "-" on the keyboard and the
        /// "−" the screen shows. Reads it rather than trusting the browser, and empty is a no-change rather than a failure,
        /// so a blank box and a typo are not the same thing.
        /// </summary>
        public static bool TryReadFigure(string typed, out double value)
        {
            value = 0;
            // The screen's minus is turned into the keyboard's, and spaces inside the number are
            // removed, so "− 1.5" reads as −1.5.
            string text = (typed ?? string.Empty).Trim().Replace('−', '-').Replace(" ", string.Empty);
            // An empty box reads as a change of 0 and succeeds, so a blank is never mistaken for a
            // typo.
            if (text.Length == 0) return true;
            // Thousands separators and exponents are not allowed, and any result that is not
            // finite is refused.
            if (!double.TryParse(text, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                    System.Globalization.CultureInfo.InvariantCulture, out double number) || !double.IsFinite(number)) return false;
            value = number;
            return true;
        }

        /// <summary>The day the window is worked out to, the Monday the next pay run closes.</summary>
        public static DateTime WatermarkMonday(DateTime today)
            => LeaveBalanceView.AdjustmentDates(today, false, DateTime.MinValue).Item1;

        /// <summary>
        /// Why the entitlement cannot move to the day the pay run closes, or null when it can. The watermark never moves back,
        /// so a balance already worked out to or past next Monday says why.
        /// </summary>
        public static string WatermarkStays(LeaveBalanceCardDto card, DateTime today)
        {
            // The dates are compared by day, so the time of day on the watermark makes no
            // difference.
            DateTime monday = WatermarkMonday(today);
            if (card.Watermark.Date > monday)
                return "Already worked out to " + Day(card.Watermark) + ", after this Monday. A watermark never moves back.";
            if (card.Watermark.Date == monday)
                return "Already worked out to this Monday.";
            return null;
        }

        /// <summary>
        /// What the confirmation has to say. The reason always goes, it is the record; whether the watermark moves is the
        /// deliberate part, so it is stated as a consequence rather than left for someone to discover from the next pay run.
        /// </summary>
        public static string ConfirmBody(string name, LeaveBalanceCardDto card, double accrued, double earned, bool moveWatermark, DateTime today)
        {
            var moved = new List<string>();
            // Only the ledgers that move are named, so a change on one ledger alone reads as a
            // single clause.
            if (earned != 0) moved.Add("entitled " + Signed(card.Type, earned));
            if (accrued != 0) moved.Add("accrued " + Signed(card.Type, accrued));
            var type = card.Type;

            // The figure in all, before and after, so the tile on the screen change is explained.
            double before = LeaveBalanceView.FiguresOf(card.Earned, card.Accrual, 2d).Total;
            // The after total adds the typed changes to both ledgers, using the same rounding as
            // the before total so the two can be compared.
            double after = LeaveBalanceView.FiguresOf(card.Earned + earned, card.Accrual + accrued, 2d).Total;

            // The balance name already says which type it is, so it is named once rather than twice.
            string body = $"{name}'s {LeaveBalanceView.NameOf(card.Type).ToLowerInvariant()} changes by {string.Join(" and ", moved)}: {Amount(type, before)} in all now, {Amount(type, after)} after. " +
                          "One row is added to its ledger with your reason, and who made it is kept in the audit log.";
            // Without a move the body ends with the ledger and audit sentence.
            if (!moveWatermark) return body;
            return body +
                   $" The balance is then worked out to {Day(WatermarkMonday(today))}, so the next pay run counts no leave taken or accrued " +
                   $"from {Day(card.Watermark)} to that day.";
        }
    }
}
