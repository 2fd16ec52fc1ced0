namespace Raldalio.Core.Funding.Invoicing;

using Raldalio.Core.Enums;

/// <summary>
/// The rules that decide what to say about the shifts on one booked hours line: a shift can be on the line, or it
/// can be left out, and when it is left out there is a reason to show. The timesheet screen is a read of the
/// booking, so it never changes what gets charged; this file is the part of it that can be proved with no database
/// and no screen.
/// </summary>
public static class SilRunTimesheet
{
    public const string NotApproved = "Not approved yet";
    public const string EarlierRun = "Already invoiced or claimed on an earlier run";
    public const string NoServiceLine = "No service line on the shift";
    public const string NotPaidInPayroll = "Not paid in payroll yet: its pay file is not made";
    public const string AfterDraft = "Approved or changed after this draft was made. Generate the run again to read it.";
    public const string NotOnInvoice = "Not on this invoice";
    public const string LeftOutLead = "Left out: ";

    public sealed record Shift(
        int VisitId,
        DateTime Start, DateTime End,int? ServiceLineId,string? ServiceCode,bool IsSilService,AppointmentStatus Status,bool Claimable,string? TypeName,bool Processed);

    public sealed record Line(
        int ClientId,
        bool OnInvoice,decimal Volume,
        decimal? ExcessHoursBanked,DateTime LineEnd,string? Why,
        IReadOnlyDictionary<int, decimal> Shifts);

    public sealed record ClientHours(
        int ClientId,
        decimal ShiftHours,decimal OverCap,decimal FromBank,decimal Rounding,decimal Billed,decimal LeftOut,decimal NotRead);

    /// <summary>Why a shift that is not on a line is not on it, in the words the list shows.</summary>
    public static string? Reason(Shift s,Line? line,DateTime? lockedTo,bool draft)
    {
        // on the invoice: there is nothing to say.
        if (line?.OnInvoice == true) return null;

        // on a line that was left out: say why the line was left out.
        if (line != null) return LeftOutLead + (string.IsNullOrWhiteSpace(line.Why) ? "on a line not invoiced" : line.Why);

        // the claim settings.
        if (!s.Claimable) return "Not claimed: " + (string.IsNullOrWhiteSpace(s.TypeName) ? "its shift type is not claimed" : s.TypeName);
        // The checks run in a fixed order, so a shift that fails several shows only the first
        // reason; an unapproved shift never reports a missing service line.
        if (s.Status != AppointmentStatus.Locked) return NotApproved;
        if (s.Processed) return EarlierRun;

        // a shift with no service line, or on a service that is not a SIL service.
        if (s.ServiceLineId == null) return NoServiceLine;
        if (!s.IsSilService) return "On " + (s.ServiceCode ?? "another service") + ", not a SIL service";

        // a shift that starts after the pay lock is not paid yet.
        if (lockedTo is { } b && s.Start > b) return NotPaidInPayroll;

        // on a draft run the shift was read after the draft was made
        return draft ? AfterDraft : NotOnInvoice;
    }

    /// <summary>
    /// Adds a timesheet up against the booking it was read from, one client at a time. A line is summed over on
    /// its own rather than pulled apart onto the shifts, and a client's lines are only added up at the end.
    /// </summary>
    public static List<ClientHours> Sum(IEnumerable<Line> lines,IEnumerable<(int ClientId,decimal Hours)> notRead,DateTime periodStart,bool topUp)
    {
        var all = lines.ToList();
        // Unread hours are summed per client first, so repeated entries for one client add up
        // rather than clash.
        var missed = notRead.GroupBy(n => n.ClientId).ToDictionary(g => g.Key, g => g.Sum(n => n.Hours));

        // A client with no lines but unread hours still gets a row, with every other total zero; a
        // client is listed once however many lines they have.
        return all.Select(l => l.ClientId).Concat(missed.Keys).Distinct().Select(id =>
        {
            var theirLines = all.Where(l => l.ClientId == id).ToList();
            var billed = theirLines.Where(l => l.OnInvoice).ToList();

            // shift hours on the invoiced lines
            var shiftHours = billed.Sum(l => l.Shifts.Values.Sum());

            // excess hours the invoiced lines banked
            var overCap = billed.Sum(l => l.ExcessHoursBanked ?? 0);

            // hours charged from the bank: every invoiced line on a top-up, otherwise the lines read as from the bank
            var fromBank = billed.Where(l => topUp || SilInvoiceCalculator.IsFromBank(l.LineEnd, periodStart, l.Shifts.Count, false)).Sum(l => l.Volume);

            // rounded-up time: the gap between the booking and the shift hours
            var rounding = billed.Sum(l => l.Volume) - fromBank - shiftHours + overCap;

            return new ClientHours(
                id,
                decimal.Round(shiftHours,2),overCap,fromBank,decimal.Round(rounding,2),
                billed.Sum(l => l.Volume),
                decimal.Round(theirLines.Where(l => !l.OnInvoice).Sum(l => l.Shifts.Values.Sum()),2),
                decimal.Round(missed.GetValueOrDefault(id),2));
        }).ToList();
    }
}
