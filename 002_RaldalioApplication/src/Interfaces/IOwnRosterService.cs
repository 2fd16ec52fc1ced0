using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The OWN ROSTER: the access token's own shift,
/// its detail and the command line (model section 3F, sheet 18C), lifted into the application
/// layer behind the "common callable services" doctrine (doctrine 2026-05-24-B): the inline
/// kernel reads and writes moved out of the client's controllers verbatim — same queries,
/// same validator calls, same answers the client's sheets were built against.
/// </summary>
public interface IOwnRosterService
{
    /// <summary>
    /// One of the access token's own shifts, with its detail (sheet 18C).
    /// </summary>
    Task<OwnShiftDetailDto> GetShiftAsync(int shiftId);

    /// <summary>
    /// The picker rail the booking page opens with, and on every date change (model
    /// section B) — one client, one date: the two solo groups, the couple registers a double
    /// can be made on (rule 7 with model section C's punch-in rule — only a two-record group
    /// offers one), and the client's group sharers. With a client named and no date there are
    /// no groups (either would do that name passes); the date alone is no booking at all.
    /// Lifted from the own-roster web (sheet 18C response = model section 3F's
    /// "Shift Editing Booking Window" context) — same queries, same answer.
    /// </summary>
    Task<OwnBookChoicesDto> GetBookChoicesAsync(int clientId, DateTime date);

    /// <summary>
    /// BK-ADD's second face (model Part 1, section 6): Validate without save. The PLAN kernel
    /// behind this face and the transportation check's "Plan Day Travel" do the same computation,
    /// but the transportation planner's OWN surface — a Transport/admin caller — stays on the
    /// kernel directly rather than going through this booking web surface, which is member-gated
    /// and would refuse that caller (the LIMITS rule: a web only ever serves its own group).
    /// </summary>
    Task<OwnBookCheckDto> CheckAsync(OwnShiftSaveRequest request);

    /// <summary>BK-EDIT's command (sheet 18C) — finding PLUS outcome, the same save.</summary>
    Task<OwnShiftSavedDto> SaveAsync(OwnShiftSaveRequest request);

    /// <summary>The end-it command (sheet 18C) — soft, never erased; history stays (rule P18).</summary>
    Task<OwnShiftSavedDto> CancelAsync(OwnShiftCancelRequest request);

    /// <summary>
    /// A client's week as the CLIENT side sees it — the hire's third shape of the week, beside
    /// the office's and the worker's (the same rows, arrived at from the other end): booker and
    /// planner are people the client employs (rule 1 with the hire-is-a-booking model), and the three time
    /// members are whatever each row's blocks resolve to in its own segment.
    /// </summary>
    Task<OwnRosterWeekDto> GetWeekAsync(int clientId, DateTime date);

    /// <summary>Read the per-client sharing grants (model section 12.6, sheet 22B).</summary>
    Task<OwnSharingDto> GetSharingAsync(int clientId);

    /// <summary>Share with a shared relationship (sheet 22B) — creates or reactivates only.</summary>
    Task<OwnSharingDto> ShareAsync(OwnShareRequest request);

    /// <summary>Stop without deleting (sheet 22B); row and ended-at are kept.</summary>
    Task<OwnSharingDto> UnshareAsync(OwnShareRequest request);

    // ---- OWN CLIENT WORK (model, section 12.5 and the account relationship model) ---------
    // A worker's own side of a client they serve — the three reads the own-roster web lifted
    // from the client's inline controllers (same queries, same answers; acted as the worker's
    // own service account, per the gateway migration's web doctrine). Sited here beside the
    // roster families: assignments with the person on them, one client's work-and-charges for
    // the work period by period, and the saved invoices with the four work figures.

    /// <summary>
    /// The account worker's billing worklist (model section 6.2E's ACCOUNT WORKER ROWS and
    /// section 6.2C's ACCOUNT-WORKER SEND ROWS) — the same two route names the client
    /// directory's own-work area carries, lifted with them here.
    /// </summary>
    Task<List<OwnWorkClientDto>> GetWorkClientsAsync();

    /// <summary>
    /// The two period modes of this surface (model section 4.2E). THE PAST PAGE saves its own
    /// audit copy — the model's silent save — and is the one caller that persists.
    /// </summary>
    Task<OwnWorkDto> GetWorkAsync(int clientId, DateTime from, DateTime to);

    // ---- Account relationship invoices (Model, section 12.6) ------------------------------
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
    /// Approve: moves the invoice to the section 4.3 table the firm keeps, then marks this
    /// copy approved (rule B52 order) — the table is where the figures settle, and the web
    /// never carries a figure of its own.
    /// </summary>
    Task<OwnInvoiceDto> ApproveInvoiceAsync(int invoiceId);
    /// <summary>
    /// Returning an invoice carries a reason; a returned invoice has the return mark set and drops
    /// out of the awaiting-approval rows.
    /// </summary>
    Task<OwnInvoiceDto> ReturnInvoiceAsync(int invoiceId, string reason);

    /// <summary>
    /// MANAGER TO-DO LIST (Model, 2026-07-02-A section 2.3) — the two rows this web dresses, with every Client:
    /// the PUNCH IN BOUND ROW (open past closure, sheet 18C's MANAGER FORM OPEN-PAST recovery) and
    /// account-relationship invoices awaiting approval (a sent invoice with acted fields empty:
    /// no approve mark and no return mark). The discipline follows the invoice; the access takes
    /// the widest work relationship in force — per-work links where one is granted, else the
    /// site's client window. Lifted from the inline TodayController verbatim (doctrine 2026-05-24-B).
    /// </summary>
    Task<List<ManagerToDoListRowDto>> ToDoListRowsAsync();

    /// <summary>
    /// The approved own-work invoice's document — the same page the approve screen reads (WORK
    /// PERIOD BINDING: the client is dealt with in cash — this document says so; DIRECT DEBIT:
    /// "This is work done for [Customer Name]"). Model section 6.4E's PDF MATRIX, lifted from
    /// the own-roster web per the gateway migration (17-MAY).
    /// </summary>
    Task<(byte[] Bytes, string ContentType)?> InvoicePdfAsync(int invoiceId);
}
