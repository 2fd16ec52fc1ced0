using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Payments;

/// <summary>The words the invoice timesheet's grid and its meta line share, so the page and the export spell them one way.</summary>
public static class InvoiceTimesheetWords
{
    /// <summary>The word for a shift on the invoice, and its counterpart for one left off it.</summary>
    public const string On = "On the invoice";

    /// <summary>
    /// Both words are shared by the grid and the export; renaming one changes what each of them
    /// shows.
    /// </summary>
    public const string NotOn = "Not on the invoice";

    /// <summary>
    /// Formatted with RosterView.En rather than the current culture, so day and month names do not
    /// follow the browser's locale.
    /// </summary>
    public static string Date(DateTime start) => start.ToString("ddd d MMM", RosterView.En);

    public static string Time(DateTime start, DateTime end) => TimelineSheet.CompactSpan(start, end);

    /// <summary>A reason's first part, without the detail after it, so the rows group by what the reason says of the shift. The words are
    /// the service's own; these only recognise them.</summary>
    public static string ReasonGroup(string reason) =>
        reason.StartsWith("Left out: ", StringComparison.Ordinal)
            ? reason.IndexOfAny([':', '.'], "Left out: ".Length) is > 0 and var i ? reason[..i] : reason
            : reason.EndsWith(", not a SIL service", StringComparison.Ordinal) ? "Not a SIL service" : reason;

    /// <summary>
    /// "client" is singular only at exactly one; zero reads "0 clients". The invoice total sums
    /// Billed, not the shift hours.
    /// </summary>
    public static string Meta(InvoiceRunTimesheetDto s) =>
        $"{s.PeriodStart:d MMM} – {s.PeriodEnd:d MMM yyyy} · {s.Clients.Count:N0} client{(s.Clients.Count == 1 ? null : "s")} · " +
        $"invoice {H(s.Clients.Sum(c => c.Billed))} · " + (s.PaidInPayrollTo is { } p ? $"paid in payroll to {p:d MMM yyyy}" : "nothing locked in payroll");

    /// <summary>How the shift hours on the invoice make the invoice's hours: less what went over the cap, the rounding, and what came from
    /// the bank.</summary>
    public static string ToInvoice(InvoiceRunTimesheetDto s)
    {
        // Only shifts on the invoice count; hours from shifts left off never enter the sum.
        var onInvoice = s.Shifts.Where(r => r.OnInvoice).Sum(r => r.Hours);
        var banked = s.Clients.Sum(c => c.OverCap);
        var fromBank = s.Clients.Sum(c => c.FromBank);
        var billed = s.Clients.Sum(c => c.Billed);
        // Rounding is not stored; it is whatever closes the sum. Example: 10.00 on the invoice,
        // 1.50 banked, 0.75 from the bank, 9.50 billed gives 9.50 − 10.00 + 1.50 − 0.75 = 0.25
        // rounding up. Any other gap between the client totals and the shifts also shows up here.
        var rounding = billed - onInvoice + banked - fromBank;

        var adjustments = new List<string>();
        if (banked != 0) adjustments.Add($"less {H(banked)} over the cap (banked for a later invoice)");
        // A negative remainder reads "less", so the sentence still adds up when the figures don't
        // match a pure round-up.
        if (rounding != 0) adjustments.Add((rounding > 0 ? "plus" : "less") + $" {H(Math.Abs(rounding))} rounding each line up to the quarter hour");
        if (fromBank != 0) adjustments.Add($"plus {H(fromBank)} from the bank");

        var make = $"These shifts make {H(onInvoice)}";
        // With no adjustments the shift total is the invoice total, so it is not printed a second
        // time.
        return adjustments.Count == 0 ? make + ", the invoice's hours." : $"{make}. Then {string.Join(", ", adjustments)}, makes the invoice's {H(billed)}.";
    }

    /// <summary>Hours to two places, followed by "h".</summary>
    private static string H(decimal h) => h.ToString("#,0.00", System.Globalization.CultureInfo.InvariantCulture) + " h";
}
