using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The OWN ROSTER: the access token's own shift,
/// its detail and the command line, lifted into the application
/// layer behind the "common callable services" doctrine: the inline
/// kernel reads and writes moved out of the client's controllers verbatim — same queries,
/// same validator calls, same answers the client's sheets were built against.
/// </summary>
public interface IOwnRosterService
{
    /// <summary>
    /// One of the access token's own shifts, with its detail.
    /// </summary>
    Task<OwnShiftDetailDto> GetShiftAsync(int shiftId);

    /// <summary>
    /// The picker rail the booking page opens with, and on every date change
    /// — one client, one date: the two solo groups, the couple registers a double
    /// can be made on (the punch-in rule — only a two-record group
    /// offers one), and the client's group sharers. With a client named and no date there are
    /// no groups (either would do that name passes); the date alone is no booking at all.
    /// Lifted from the own-roster web (the
    /// "Shift Editing Booking Window" context) — same queries, same answer.
    /// </summary>
    Task<OwnBookChoicesDto> GetBookChoicesAsync(int clientId, DateTime date);

    /// <summary>
    /// BK-ADD's second face: Validate without save. The PLAN kernel
    /// behind this face and the transportation check's "Plan Day Travel" do the same computation,
    /// but the transportation planner's OWN surface — a Transport/admin caller — stays on the
    /// kernel directly rather than going through this booking web surface, which is member-gated
    /// and would refuse that caller (the LIMITS rule: a web only ever serves its own group).
    /// </summary>
    Task<OwnBookCheckDto> CheckAsync(OwnShiftSaveRequest request);

    /// <summary>BK-EDIT's command — finding PLUS outcome, the same save.</summary>
    Task<OwnShiftSavedDto> SaveAsync(OwnShiftSaveRequest request);

    /// <summary>The end-it command — soft, never erased; history stays.</summary>
    Task<OwnShiftSavedDto> CancelAsync(OwnShiftCancelRequest request);

    /// <summary>
    /// A client's week as the CLIENT side sees it — the hire's third shape of the week, beside
    /// the office's and the worker's (the same rows, arrived at from the other end): booker and
    /// planner are people the client employs (the hire-is-a-booking model), and the three time
    /// members are whatever each row's blocks resolve to in its own segment.
    /// </summary>
    Task<OwnRosterWeekDto> GetWeekAsync(int clientId, DateTime date);

    /// <summary>Read the per-client sharing grants.</summary>
    Task<OwnSharingDto> GetSharingAsync(int clientId);

    /// <summary>Share with a shared relationship — creates or reactivates only.</summary>
    Task<OwnSharingDto> ShareAsync(OwnShareRequest request);

    /// <summary>Stop without deleting; row and ended-at are kept.</summary>
    Task<OwnSharingDto> UnshareAsync(OwnShareRequest request);

    // ---- OWN CLIENT WORK (the account relationship model) ---------
    // A worker's own side of a client they serve — the three reads the own-roster web lifted
    // from the client's inline controllers (same queries, same answers; acted as the worker's
    // own service account, per the gateway migration's web doctrine). Sited here beside the
    // roster families: assignments with the person on them, one client's work-and-charges for
    // the work period by period, and the saved invoices with the four work figures.

    /// <summary>
    /// The account worker's billing worklist (the model's ACCOUNT WORKER ROWS and
    /// ACCOUNT-WORKER SEND ROWS) — the same two route names the client
    /// directory's own-work area carries, lifted with them here.
    /// </summary>
    Task<List<OwnWorkClientDto>> GetWorkClientsAsync();

    /// <summary>
    /// The two period modes of this surface. THE PAST PAGE saves its own
    /// audit copy — the model's silent save — and is the one caller that persists.
    /// </summary>
    Task<OwnWorkDto> GetWorkAsync(int clientId, DateTime from, DateTime to);

    // ---- Account relationship invoices ------------------------------
    /// <summary>
    /// The worker's own send path — the work it prepares, with the send stamped in (work period
    /// binding); repeat sends replace the audit copy, the worker's invoice itself being the record.
    /// </summary>
    Task<OwnInvoiceDto> SendInvoiceAsync(int clientId);
    /// <summary>
    /// One invoice by id, for the approve screen and the document.
    /// </summary>
    Task<OwnInvoiceDto> GetInvoiceAsync(int invoiceId);
    /// <summary>
    /// The client's own-work invoices, read without a client id.
    /// </summary>
    Task<List<OwnInvoiceDto>> GetClientInvoicesAsync();
    /// <summary>
    /// Approve: moves the invoice to the table the firm keeps, then marks this
    /// copy approved — the table is where the figures settle, and the web
    /// never carries a figure of its own.
    /// </summary>
    Task<OwnInvoiceDto> ApproveInvoiceAsync(int invoiceId);
    /// <summary>
    /// Returning an invoice carries a reason; a returned invoice has the return mark set and drops
    /// out of the awaiting-approval rows.
    /// </summary>
    Task<OwnInvoiceDto> ReturnInvoiceAsync(int invoiceId, string reason);

    /// <summary>
    /// MANAGER TO-DO LIST — the two rows this web dresses, with every Client:
    /// the PUNCH IN BOUND ROW (open past closure, the MANAGER FORM OPEN-PAST recovery) and
    /// account-relationship invoices awaiting approval (a sent invoice with acted fields empty:
    /// no approve mark and no return mark). The discipline follows the invoice; the access takes
    /// the widest work relationship in force — per-work links where one is granted, else the
    /// site's client window. Lifted from the inline TodayController verbatim.
    /// </summary>
    Task<List<ManagerToDoListRowDto>> ToDoListRowsAsync();

    /// <summary>
    /// The approved own-work invoice's document — the same page the approve screen reads (WORK
    /// PERIOD BINDING: the client is dealt with in cash — this document says so; DIRECT DEBIT:
    /// "This is work done for [Customer Name]"). The model's PDF MATRIX, lifted from
    /// the own-roster web per the gateway migration (17-MAY).
    /// </summary>
    Task<(byte[] Bytes, string ContentType)?> InvoicePdfAsync(int invoiceId);
}
