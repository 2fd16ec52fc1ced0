namespace Raldalio.Core.Roster;

/// <summary>
/// The pure rules behind the dedicated part of the schedule page, which
/// every side of a group shares. What may be booked, what a shift comes
/// to, how an invoice is numbered. Kept free of the database so the
/// numbers the three sides read can be proved by the unit tests rather
/// than by a browser's eye alone.
/// </summary>
public static class OwnRosterRules
{
    /// <summary>The shift type a booking is filed under when it names none.</summary>
    public const string Support = "Support";

    /// <summary>The colour a shift's work is given in the contractor's chart.</summary>
    public const string Colour = "green";

    /// <summary>A run of repeat bookings, made once rather than by hand. 53 covers a year of weekly shifts.</summary>
    public const int MaxRepeats = 53;

    /// <summary>The longest one shift may run.</summary>
    public const int MaxShiftHours = 24;

    /// <summary>How far ahead a shift may be booked.</summary>
    public const int MaxDaysAhead = 400;

    /// <summary>The longest reason a return gives, for the contractor to read.</summary>
    public const int MaxReasonLength = 1000;

    /// <summary>The longest note a shift may carry.</summary>
    public const int MaxNotesLength = 2000;

    /// <summary>The repeats the booking screen offers, one to four weeks apart.</summary>
    public static readonly IReadOnlyList<int> RepeatWeeks = [1, 2, 3, 4];

    /// <summary>
    /// Whether a reach lets a person see what a week of hours comes to, in
    /// money, across the practice. The one book that asks it is the
    /// owner's, so everyone who may sit in it has asked; what the reach
    /// says here carries to every page that shows the roster altogether,
    /// so the contractor's week and the client's week name the same people.
    /// </summary>
    public static bool SeesWeekCost(OwnRosterReach reach) =>
        reach is OwnRosterReach.Owner or OwnRosterReach.SeesAll or OwnRosterReach.Helps;

    /// <summary>
    /// The row a period shift is stored as among a client's concrete
    /// bookings, and so the one a timesheet line picks up: <c>o</c> then
    /// its id, which no concrete booking's id can be. The client does not
    /// get the id on its own, only this key.
    /// </summary>
    public static int? OwnShiftId(string? key) =>
        key is { Length: > 1 } && key[0] == 'o' &&
        int.TryParse(key.AsSpan(1), System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out var id) && id > 0
            ? id
            : null;

    /// <summary>Whether a key is an own-roster shift's (see <see cref="OwnShiftId"/>).</summary>
    public static bool IsOwnKey(string? key) => OwnShiftId(key) is not null;

    /// <summary>
    /// The shift type a booking is filed under, named by the contractor or
    /// Support where they named none.
    /// </summary>
    public static string TypeName(string? clientShiftType) =>
        string.IsNullOrWhiteSpace(clientShiftType) ? Support : clientShiftType.Trim();

    /// <summary>What a shift's hours come to, to the hundredth of an hour.</summary>
    public static decimal Hours(DateTime start, DateTime end) => end <= start
        ? 0
        : Math.Round((decimal)(end - start).TotalHours, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// What the hours cost at the rate, or nothing where there is no rate
    /// to take it from.
    /// </summary>
    public static decimal? Cost(decimal hours, decimal? rate) =>
        rate is { } r ? Math.Round(hours * r, 2, MidpointRounding.AwayFromZero) : null;

    /// <summary>The GST inside an amount the way the numbering settings take it out.</summary>
    public static decimal Gst(decimal amount, bool registered) =>
        registered ? Math.Round(amount * 3 / 23, 2, MidpointRounding.AwayFromZero) : 0;

    /// <summary>
    /// What an hourly rate is worth as typed into a Client screen, where
    /// "no rate" is a blank rather than a zero. Only one that looks a rate
    /// is taken: a rate is itself the flag that a booking is costed, so a
    /// stray 0 or a stray letter must not become one; and hours that are
    /// billed on some other footing must not get one either.
    /// </summary>
    public static decimal? HourlyRate(bool hourly, double rate) =>
        hourly && rate > 0 ? Math.Round((decimal)rate, 2, MidpointRounding.AwayFromZero) : null;

    /// <summary>The number a job is wearing, which is what it is called on the account.</summary>
    public static string InvoiceNumber(int n) =>
        "INV-" + n.ToString("0000", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The next invoice number. The invoice a contractor creates carries
    /// none until it is sent, so the number is taken from the ones already
    /// on invoices, which alone are unique.
    /// </summary>
    public static string NextInvoiceNumber(IEnumerable<string> used)
    {
        // Starts at zero, so with no INV- numbers yet the first is INV-0001.
        var max = 0;
        foreach (var number in used)
        {
            // Only numbers of the INV- form count; a number typed some other way, or with a sign,
            // space or letter after the prefix, is passed over rather than read as zero.
            if (number.StartsWith("INV-", StringComparison.Ordinal) &&
                int.TryParse(number.AsSpan(4), System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out var n) && n > max)
                max = n;
        }
        // One past the highest, not one past the count, so a gap left by a removed invoice is
        // never filled: INV-0003 and INV-0007 give INV-0008. Past 9999 the format widens, giving
        // INV-10000.
        return InvoiceNumber(max + 1);
    }

    /// <summary>
    /// The starts of a repeating shift, every so many weeks up to the day
    /// the repeats stop, and never more than <see cref="MaxRepeats"/>. A
    /// shift that does not repeat, or stops before it starts, is the one.
    /// </summary>
    public static IReadOnlyList<DateTime> RepeatStarts(DateTime first, int everyWeeks, DateTime? until)
    {
        // A zero or negative step, a missing stop day or a stop before the first day gives the
        // first start alone, never an empty list.
        if (everyWeeks <= 0 || until is not { } last || last.Date < first.Date)
            return [first];
        var starts = new List<DateTime>();
        // Days are compared by date only, so a stop day's own shift is kept whatever its time.
        // Weekly to a stop 21 days on gives four starts, at 0, 7, 14 and 21 days; the count cap
        // ends the run at 53 whatever the stop day.
        for (var start = first; start.Date <= last.Date && starts.Count < MaxRepeats; start = start.AddDays(7 * everyWeeks))
            starts.Add(start);
        return starts;
    }

    /// <summary>What stops a shift, or its repeats, being booked, or null where nothing does.</summary>
    public static string? BookRefusal(DateTime start, DateTime end, int repeatEvery, DateTime? until, DateTime now)
    {
        // Checked first, so a later message never rests on a negative or zero length.
        if (end <= start) return "The shift has to finish after it starts.";
        if ((end - start).TotalHours > MaxShiftHours) return $"A shift can be {MaxShiftHours} hours at most.";
        // Only the first start is held to the horizon here; the repeats are held to it through
        // their stop day below.
        if (start.Date > now.Date.AddDays(MaxDaysAhead)) return "That is too far ahead to book.";
        // Zero means no repeat; any other value must be one the booking screen offers.
        if (repeatEvery != 0 && !RepeatWeeks.Contains(repeatEvery)) return "A shift repeats every 1, 2, 3 or 4 weeks.";
        if (repeatEvery != 0 && until is null) return "Say when the repeats stop.";
        if (repeatEvery != 0 && until is { } last && last.Date < start.Date)
            return "The repeats have to stop after the first shift.";
        // Applied even when the shift does not repeat, so a stop day sent with no repeat is still
        // held to the horizon.
        if (until is { } stop && stop.Date > now.Date.AddDays(MaxDaysAhead))
            return "The repeats can run a year ahead at most.";
        return null;
    }

    /// <summary>What stops a booked shift being changed, or null where nothing does.</summary>
    public static string? ChangeRefusal(bool cancelled, OwnInvoiceState? invoice, string? invoiceNumber)
    {
        // A cancelled shift is refused before its invoice is looked at, whatever state that
        // invoice is in.
        if (cancelled) return "This shift was cancelled.";
        return invoice switch
        {
            OwnInvoiceState.Sent =>
                "This shift is on invoice " + invoiceNumber + ", waiting to be approved. Send the invoice back to change it.",
            OwnInvoiceState.Approved or OwnInvoiceState.Claimed =>
                "This shift is locked: invoice " + invoiceNumber + " was approved.",
            _ => null
        };
    }

    /// <summary>Whether the invoice a shift is on has been approved, so the shift is fixed for good.</summary>
    public static bool Locked(OwnInvoiceState? invoice) =>
        invoice is OwnInvoiceState.Approved or OwnInvoiceState.Claimed;

    /// <summary>Whether a shift is finished, still on and not yet on an invoice.</summary>
    public static bool Invoiceable(DateTime end, bool cancelled, int? invoiceId, DateTime now) =>
        end <= now && !cancelled && invoiceId is null;

    /// <summary>What stops an invoice being sent, or null where nothing does.</summary>
    public static string? SendRefusal(int shifts, bool anyWithoutRate)
    {
        // The count is of shifts, so zero shifts refuses before rates are asked about.
        if (shifts == 0) return "There are no finished hours to invoice yet.";
        if (anyWithoutRate)
            return "Some of these hours have no hourly rate. Ask your client to set your rate on your payment information.";
        return null;
    }

    /// <summary>What stops an invoice being claimed, or null where nothing does.</summary>
    public static string? ClaimRefusal(bool readerDecidesItsInvoices, bool sameClient, OwnInvoiceState state,
        bool alreadyClaimed, bool samePayee, decimal invoiceAmount, decimal claimAmount)
    {
        // The order sets which message a reader gets: permission and client first, so someone with
        // no say learns nothing of the invoice's state.
        if (!readerDecidesItsInvoices)
            return "Only the client the invoice went to, or someone they let approve their invoices, can claim it.";
        if (!sameClient) return "That invoice is for another client.";
        // Either flag is enough, so a claim already recorded is refused even where the state has
        // not caught up.
        if (alreadyClaimed || state == OwnInvoiceState.Claimed) return "That invoice has already been claimed.";
        if (state == OwnInvoiceState.SentBack) return "That invoice was sent back, so it cannot be claimed.";
        if (state != OwnInvoiceState.Approved) return "Approve the invoice before you claim it.";
        if (!samePayee) return "The claim must be paid to the contractor who sent the invoice.";
        // Both sides are rounded to cents before comparing, so 100.004 against 100.00 passes, but
        // 100.01 does not.
        if (decimal.Round(claimAmount, 2) != decimal.Round(invoiceAmount, 2))
            return "The claim must be for the invoice's total, " +
                   invoiceAmount.ToString("$#,##0.00", System.Globalization.CultureInfo.InvariantCulture) + ".";
        return null;
    }

    /// <summary>What is wrong with the reason an invoice is sent back, or null where it will do.</summary>
    public static string? ReturnRefusal(string? reason)
    {
        // Judged on the trimmed text, so three spaces and a letter do not pass as a reason.
        if (string.IsNullOrWhiteSpace(reason) || reason.Trim().Length < 3)
            return "Say what is not right, so it can be fixed.";
        if (reason.Trim().Length > MaxReasonLength) return $"Keep the reason to {MaxReasonLength} characters.";
        return null;
    }

    /// <summary>The first and last day a set of shifts starts on, or the default pair where there are none.</summary>
    public static (DateTime, DateTime) Period(IEnumerable<DateTime> starts)
    {
        var days = starts.Select(s => s.Date).ToList();
        // With no starts both ends are DateTime's default rather than an exception from Min on an
        // empty list.
        return days.Count != 0 ? (days.Min(), days.Max()) : (default, default);
    }
}
