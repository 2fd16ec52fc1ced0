using Raldalio.Application.DTOs.Funding;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Payments;

/// <summary>The three spreadsheets an invoice run's timesheet exports: the shifts on the invoice, the shifts left off it, and the hours
/// each client was billed.</summary>
public static class InvoiceTimesheetSheets
{
    /// <summary>The columns of a shift row, shared by the timesheet and the sheet of shifts left off the invoice.</summary>
    public static IReadOnlyList<GridExportPart<InvoiceTimesheetShiftDto>> ShiftColumns { get; } =
    [
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Client", r => r.Client),
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Staff", r => r.Staff),
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Date", r => r.Start.ToString("ddd d MMM yyyy")),
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Start", r => r.Start.ToString("h:mmtt").ToLowerInvariant()),
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Finish", r => r.End.ToString("h:mmtt").ToLowerInvariant()),
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Service", r => r.Service),
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Type", r => r.Type),
        XlsxSheet.Figure<InvoiceTimesheetShiftDto>("Hours", r => r.Hours, true),
        XlsxSheet.Column<InvoiceTimesheetShiftDto>("Record", r => r.VisitId),
    ];

    /// <summary>Per client: a shift's hours, cut to over the cap, padded to the quarter, plus any brought in from the bank — and what remains
    /// to bank, which is the difference between what was staffed and what was invoiced rather than a fourth line.</summary>
    public static IReadOnlyList<GridExportPart<InvoiceTimesheetClientDto>> ClientColumns { get; } =
    [
        XlsxSheet.Column<InvoiceTimesheetClientDto>("Client", r => r.Client),
        XlsxSheet.Figure<InvoiceTimesheetClientDto>("Shift hours", r => r.ShiftHours, true),
        XlsxSheet.Figure<InvoiceTimesheetClientDto>("Over the cap (banked)", r => r.OverCap == 0 ? null : -r.OverCap, true),
        XlsxSheet.Figure<InvoiceTimesheetClientDto>("Rounding up", r => r.Rounding == 0 ? null : r.Rounding, true),
        XlsxSheet.Figure<InvoiceTimesheetClientDto>("From the bank", r => r.FromBank == 0 ? null : r.FromBank, true),
        XlsxSheet.Figure<InvoiceTimesheetClientDto>("Invoice hours", r => r.Billed, true),
        XlsxSheet.Figure<InvoiceTimesheetClientDto>("Left out (h)", r => r.LeftOut == 0 ? null : r.LeftOut, true),
        XlsxSheet.Figure<InvoiceTimesheetClientDto>("Not on the invoice (h)", r => r.NotRead == 0 ? null : r.NotRead, true),
    ];

    /// <summary>The three sheets, each named for the invoice's reference: what the invoice used, what it didn't, and what each client was
    /// billed for.</summary>
    public static List<(string Name, byte[] Bytes)> Build(InvoiceRunTimesheetDto sheet)
    {
        // The en dash and day-month format match the meta line in InvoiceTimesheetWords.Meta, so
        // the page and the export print the same period.
        var period = $"{sheet.PeriodStart:d MMM} – {sheet.PeriodEnd:d MMM yyyy}";
        // Carried only onto the sheet of shifts left off, where a payroll lock can be the reason a
        // shift is missing.
        var paid = sheet.PaidInPayrollTo is { } p ? $"Paid in payroll to {p:d MMM yyyy}." : "Nothing is locked in payroll.";

        // Its caption reuses ToInvoice, so the sum it explains counts only the shifts with
        // OnInvoice set, the same rows this sheet lists.
        var inInvoice = XlsxSheet.Build(
            sheet.Reference + " · Timesheet · " + period,
            "The shifts on the invoice. " + InvoiceTimesheetWords.ToInvoice(sheet), "Timesheet",
            ShiftColumns, sheet.Shifts.Where(r => r.OnInvoice).ToList());

        // Same columns as the timesheet plus Reason; the filter is the exact complement of the one
        // above, so every shift lands on exactly one of the two sheets.
        var leftOut = XlsxSheet.Build(
            sheet.Reference + " · Not on the invoice · " + period,
            "The invoice's clients' other shifts in its dates, and why each is not on it. " + paid, "Not on the invoice",
            [.. ShiftColumns, XlsxSheet.Column<InvoiceTimesheetShiftDto>("Reason", r => r.Reason)],
            sheet.Shifts.Where(r => !r.OnInvoice).ToList());

        // The caption's sum holds only if each client's Billed already equals ShiftHours − OverCap
        // + Rounding + FromBank; this sheet prints the figures and does not check them.
        var byClient = XlsxSheet.Build(
            sheet.Reference + " · Hours by client · " + period,
            "Shift hours − over the cap + rounding up + from the bank = invoice hours. Left out and not on the invoice are not invoiced.",
            "Hours by client", ClientColumns, sheet.Clients);

        // The order is fixed: timesheet, then left off, then by client. Every file name starts
        // with the reference, so the three sort together in a download folder.
        return
        [
            (GridXlsx.FileName(sheet.Reference + " timesheet"), inInvoice),
            (GridXlsx.FileName(sheet.Reference + " not on the invoice"), leftOut),
            (GridXlsx.FileName(sheet.Reference + " hours by client"), byClient),
        ];
    }
}
