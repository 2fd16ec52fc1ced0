using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Invoicing. Business logic for generating an invoice from a service-capacity expiry:
/// mass generation (all clients due up, with each client's band monies), single-client regenerate (carrying
/// the newest valid file's finances/status), preview, verification (agreement-type/pack checks), correction,
/// FND08 export & "invoiced", top-up invoices, deferred-income recognition & move-on rollover, write-off & D5
/// reporting.
/// </summary>
public interface IInvoiceService
{
    /// <summary>List runs, newest first.</summary>
    Task<List<InvoiceRunDto>> GetRunsAsync();

    /// <summary>One run with its lines (band, monies, verification, previous value).</summary>
    Task<InvoiceRunDetailDto> GetRunDetailAsync(int runId);

    /// <summary>The reviewers for one line — the manager stream's verification notes. Empty when never decided.</summary>
    Task<List<InvoiceLineClaimDto>> GetLineClaimsAsync(int lineId);

    /// <summary>One line's shifts, printed in full. Shape-checked against the client at export, so the report and the file can't differ.</summary>
    Task<InvoiceLineShiftsDto> GetLineShiftsAsync(int lineId);

    // ===== Setup (the company block, the layout, the totals tick & Ebix) =====
    Task<InvoiceSetupDto> GetSetupAsync(InvoiceStream stream);

    // ===== Generation & the workflow =====
    /// <summary>Mass generation — every client/package whose expiry falls in the window; closes the window. Returns the new run (+ any verification notes) or an error.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> GenerateAsync(InvoiceGenerateRequest request, int actingUserId);
    /// <summary>Send a ready run to finance — verification already passed and the daily pass has been done, so lines going out are all funded and clean.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> InvoiceAsync(int runId, int actingUserId);
    /// <summary>
    /// Only an error string comes back, because a discarded draft leaves no run to return. Unlike
    /// its neighbours, there is no run detail here.
    /// </summary>
    Task<string?> DiscardDraftAsync(int runId, int actingUserId);
    /// <summary>
    /// The reason is optional here, unlike SetLineAmountAsync, whose reason is mandatory. Returns
    /// the whole refreshed run so the caller's totals stay in step with the excluded line.
    /// </summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> ExcludeLineAsync(int lineId, string? reason, int actingUserId);
    /// <summary>Park or un-park one line for the day's pass — yesterday's shifts go with the day's run unless parked.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> BankLineForTopUpAsync(int lineId, bool bank, int actingUserId);
    /// <summary>Add a line to the invoice, or take it back out.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> AddLineToInvoiceAsync(int lineId, bool add, int actingUserId);
    /// <summary>Shifts that ended before the agreement or band did, now moved back into the draft (run out, book it, come back).</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> MoveEndedServiceShiftsAsync(int alertId, int actingUserId);
    /// <summary>
    /// Same contract as the other line actions: either the refreshed run or an error, keyed by line
    /// id and stamped with the acting user.
    /// </summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> PutBackLineAsync(int lineId, int actingUserId);
    /// <summary>
    /// Writes off the whole line. WriteOffBankedHoursAsync below touches only its banked hours, so
    /// choose between the two deliberately.
    /// </summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> WriteOffLineAsync(int lineId, int actingUserId);
    /// <summary>Write off a line's banked hours only.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> WriteOffBankedHoursAsync(int lineId, int actingUserId);
    /// <summary>
    /// Keyed by run rather than by line: a top-up hangs off an existing run, and the request
    /// carries what to add.
    /// </summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> GenerateTopUpAsync(int runId, InvoiceTopUpRequest request, int actingUserId);
    /// <summary>Catch-up: back-bill overdue days — from a chosen day or ALL OF IT — the chosen shifts on one line, at a chosen rate.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> GenerateCatchUpAsync(int runId, InvoiceCatchUpRequest request, int actingUserId);
    /// <summary>
    /// exceptRunId lets a run check a number it already holds without reporting a clash with
    /// itself. Null checks against every run.
    /// </summary>
    Task<InvoiceNumberClashDto> CheckNumberAsync(string number, int? exceptRunId);

    // ===== Export (producing the file on demand) & reports =====
    /// <summary>Export an issued run's files on demand — the funder file then the supporting detail one, per the current setup settings. No re-issue, no re-baseline.</summary>
    Task<List<InvoiceExportFileDto>> ExportAsync(int runId);
    /// <summary>One EGL older-person invoice, as the stored EDIFACT, for the operator to download.</summary>
    Task<List<EglInvoiceDto>> GetEglInvoicesAsync(int runId);
    /// <summary>A run's timesheet — shifts by line, then by worker, with hours in percentages.</summary>
    Task<(InvoiceRunTimesheetDto? Timesheet, string? Error)> GetTimesheetAsync(int runId);
    /// <summary>Read a funder's returned file and say what each row matches — numbers checked per client, shifts checked per shift. Reads, never writes.</summary>
    Task<FunderFilePreviewDto> PreviewFunderFileAsync(FunderFileRequest request);
    /// <summary>Apply a funder's returned file to its invoice — the new income, and any adjustment line the bands and hours ask for.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> ApplyFunderFileAsync(FunderFileRequest request, int actingUserId);
    /// <summary>Set the route a rejected line takes; null clears it.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> SetRejectionRouteAsync(int lineId, RejectionRoute? route, int actingUserId);
    /// <summary>Raise a replacement invoice for one client on one stream — the original the user names, or the newest on that stream.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> CreateReinvoiceAsync(int runId, InvoiceReinvoiceRequest request, int actingUserId);
    /// <summary>Amend a line's service dates — or put the line back to the package's own dates.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> SetLineDatesAsync(int lineId, InvoiceLineDatesRequest request, int actingUserId);
    /// <summary>Override a line's generated due — or put it back to the bands. The reason is mandatory and shows on the line's face.</summary>
    Task<(InvoiceRunDetailDto? Run, string? Error)> SetLineAmountAsync(int lineId, InvoiceLineAmountRequest request, int actingUserId);
}
