namespace Raldalio.Core.Houses;

/// <summary>
/// Decides for the petty cash fund: how much an entry counts, what a figure means, when
/// the next allocation falls due, when a fund has stopped, which receipts are allowed,
/// and the names shown for the types, so the pages do not invent their own.
/// </summary>
public static class FundRules
{
    /// <summary>
    /// These lengths are the most a stored name, description, reference and file name may hold;
    /// ReversalDescription cuts to DescriptionMax.
    /// </summary>
    public const int NameMax = 100;
    public const int DescriptionMax = 500;
    public const int ReferenceMax = 60;
    public const int FileNameMax = 255;

    /// <summary>
    /// A receipt is a picture or the scan. Ten megabytes is a large, clear photograph.
    /// </summary>
    public const long ReceiptMaxBytes = 10 * 1024 * 1024;

    /// <summary>One day past due is allowed, as for every bill.</summary>
    public const int OverdueDays = 1;

    /// <summary>After this many days with no evidence, state the record says so.</summary>
    public const int MissingReceiptDays = 14;

    /// <summary>
    /// What an entry really counts: money in is the amount, spending is it taken away,
    /// an adjustment is the signed amount entered.
    /// </summary>
    public static decimal Signed(HouseFundEntryType type, decimal entered) => type switch
    {
        HouseFundEntryType.Allocation      => entered,
        HouseFundEntryType.Expense         => -entered,
        _                                  => entered,
    };

    /// <summary>An amount is dollars and cents, and an adjustment cannot be $0.00.</summary>
    public static string? AmountProblem(HouseFundEntryType type, decimal entered)
    {
        // Rounding to cents and comparing catches a third decimal place, so 12.345 is refused
        // while 12.30 passes.
        if (decimal.Round(entered, 2) != entered)
            return "Enter the amount in dollars and cents.";
        // An adjustment keeps its sign, so a negative figure is allowed here and only zero is
        // refused.
        if (type == HouseFundEntryType.Adjustment)
            return entered == 0 ? "An adjustment cannot be $0.00." : null;
        // Money in and spending are entered as positive amounts; Signed turns spending negative
        // afterwards.
        return entered <= 0 ? "Enter an amount above $0.00." : null;
    }

    /// <summary>
    /// When the next allocation falls due after one just made: a week, a fortnight, or a
    /// month on the day of month it was set to. In a short month the last day stands in,
    /// so the next payday never drifts earlier each month.
    /// </summary>
    public static DateTime NextAfter(DateTime due, HouseFundFrequency frequency, int? anchorDay)
    {
        switch (frequency)
        {
            case HouseFundFrequency.Weekly:
                return due.Date.AddDays(7);
            case HouseFundFrequency.Fortnightly:
                return due.Date.AddDays(14);
            default:
                // Start from the first of the month so AddMonths never clips the day; stepping
                // from the 31st straight to February would lose the anchor.
                var month = new DateTime(due.Year, due.Month, 1).AddMonths(1);
                // Anchor 31 in a 30-day month gives the 30th, and the next month returns to the
                // 31st because the anchor, not the clipped day, is used again.
                var day = Math.Min(anchorDay ?? due.Day, DateTime.DaysInMonth(month.Year, month.Month));
                // The first of the month plus day minus one; anchor 15 gives the 15th.
                return month.AddDays(day - 1);
        }
    }

    /// <summary>An allocation of zero switched it off.</summary>
    public static bool IsOn(decimal allocated) => allocated > 0;

    /// <summary>
    /// Switched on, but with no next allocation recorded or one past due beyond the day
    /// allowed: the fund provides nothing. A fund switched off has not stopped.
    /// </summary>
    public static bool Stopped(decimal allocated, DateTime? next, DateTime today)
        => IsOn(allocated) && (next is null || next.Value.Date < today.Date.AddDays(-OverdueDays));

    /// <summary>The fund balance: every entry counted, reversals included.</summary>
    public static decimal Balance(IEnumerable<FundLine> lines) => lines.Sum(l => l.Amount);

    /// <summary>
    /// What is left of the period the last allocation opened: every entry from that
    /// allocation's date up to, not reaching, the next one. Null while no period start is
    /// known, so the page hides it rather than guessing.
    /// </summary>
    public static decimal? RemainingThisPeriod(IEnumerable<FundLine> lines, DateTime? periodStart, DateTime? next)
        => periodStart is not { } start
            ? null
            : lines.Where(l => l.EntryDate.Date >= start.Date
                            && (next is null || l.EntryDate.Date < next.Value.Date))
                   .Sum(l => l.Amount);

    /// <summary>
    /// When the fund was last used to buy something: the most recent spending entry in the
    /// period the balance is being read for, neither reversed nor a reversal. Spending and
    /// nothing else, so an adjustment does not move it.
    /// </summary>
    public static DateTime? LastSpend(IEnumerable<FundLine> lines, DateTime? periodStart, DateTime? next)
        => lines.Where(l => l.Type == HouseFundEntryType.Expense && !l.Reversed && !l.IsReversal)
                .Where(l => periodStart is null || l.EntryDate.Date >= periodStart.Value.Date)
                .Where(l => next is null || l.EntryDate.Date < next.Value.Date)
                .Select(l => (DateTime?)l.EntryDate.Date)
                .Max();

    /// <summary>
    /// The balance after each entry, oldest first, so the fund history can show where the
    /// balance stood at each line. Keyed by entry id.
    /// </summary>
    public static Dictionary<int, decimal> RunningBalances(IEnumerable<FundLine> lines)
    {
        // Amounts are already signed, so the running total is a plain sum.
        var running = 0m;
        var result = new Dictionary<int, decimal>();
        // Ordering by date, then time entered, then id gives a fixed order when two entries share
        // a date and time.
        foreach (var l in lines.OrderBy(l => l.EntryDate).ThenBy(l => l.EntryAt).ThenBy(l => l.Id))
        {
            running += l.Amount;
            // A duplicate id overwrites the earlier running figure rather than throwing.
            result[l.Id] = running;
        }
        return result;
    }

    /// <summary>
    /// The true type of a receipt from its first bytes, and null when it is none of the
    /// four allowed. It does not trust the browser or the file name: a script renamed to
    /// <c>.jpg</c> is not a picture, because a picture is what the pages send back to a
    /// browser and a renamed one would run.
    /// </summary>
    public static string? ReceiptContentType(ReadOnlySpan<byte> head)
    {
        // Each check tests the length first, so a short head returns null instead of reading past
        // the end.
        if (head.Length >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF)
            return "image/jpeg";
        if (head.Length >= 8
            && head[..8].SequenceEqual((ReadOnlySpan<byte>)[0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]))
            return "image/png";
        // Only the first four bytes are compared, though six are required.
        if (head.Length >= 6 && head[0] == 0x47 && head[1] == 0x49 && head[2] == 0x46 && head[3] == 0x38)
            return "image/gif";
        if (head.Length >= 5 && head[0] == 0x25 && head[1] == 0x50 && head[2] == 0x44 && head[3] == 0x46 && head[4] == 0x2D)
            return "application/pdf";
        return null;
    }

    /// <summary>The word for a type on a screen and in a record.</summary>
    public static string TypeWord(HouseFundEntryType type)
        => type == HouseFundEntryType.Allocation ? "Money in"
         : type == HouseFundEntryType.Expense ? "Spending"
         : "Adjustment";

    /// <summary>The word for how often the allocation comes.</summary>
    public static string FrequencyWord(HouseFundFrequency f)
        => f == HouseFundFrequency.Fortnightly ? "Fortnightly"
         : f == HouseFundFrequency.Monthly ? "Monthly"
         : "Weekly";

    /// <summary>How a period ending at the next allocation is named, eg this week.</summary>
    public static string PeriodWord(HouseFundFrequency f)
        => f == HouseFundFrequency.Fortnightly ? "this fortnight"
         : f == HouseFundFrequency.Monthly ? "this month"
         : "this week";

    /// <summary>
    /// What a reversal records about the entry it takes back. Length-limited in place, so
    /// a long note written against a long reason cannot break the save.
    /// </summary>
    public static string ReversalDescription(int entryId, string reason)
    {
        var text = $"Reversal of entry {entryId}: {reason}";
        // Cutting at DescriptionMax keeps the start, so the entry id always survives and the end
        // of the reason is what is lost.
        return text.Length <= DescriptionMax ? text : text[..DescriptionMax];
    }
}
