using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Funding;

/// <summary>Invoicing opened a client's non-payroll run (SIL and H&amp;S): the per-client breakdown.</summary>
public class InvoiceLineDto
{
    /// <summary>
    /// Identifies the invoice line itself. ReinvoiceOfLineId on another line and the LineIds of a
    /// re-invoice request refer back to values of this kind.
    /// </summary>
    public int Id { get; set; }
    public int ClientId { get; set; }
    public string? ClientName { get; set; }
    public string? Nhi { get; set; }
    public string? SubjectLabel { get; set; }
    public DateTime LineStart { get; set; }
    public DateTime LineEnd { get; set; }
    public decimal Volume { get; set; }
    public decimal? Rate { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// PayCare's own view of the line, kept apart from FunderResult so that what the funder said
    /// never overwrites what PayCare decided.
    /// </summary>
    public InvoiceLineDisposition Disposition { get; set; }
    /// <summary>
    /// Defaults to an empty string rather than null, so the screen can always render it without a
    /// null check, even when no label was set.
    /// </summary>
    public string DispositionLabel { get; set; } = string.Empty;
    /// <summary>An SIL client's overdraft drawn to cover the overrun, if any.</summary>
    public decimal? ExcessHoursBanked { get; set; }
    /// <summary>Why a line was held back.</summary>
    public string? Why { get; set; }
    public string? DecidedByName { get; set; }
    public DateTime? DecidedAt { get; set; }
    /// <summary>How many claims build the line.</summary>
    public int ClaimCount { get; set; }
    /// <summary>A rejected claim this line had to re-bill, scheduled to be taken off PayCare.</summary>
    public int? CreditId { get; set; }
    /// <summary>How much of the client's positive balance went onto this line for the fortnight, if any.</summary>
    public decimal? TakenFromCredit { get; set; }
    /// <summary>How many appointments build the line. Zero for a line rebuilt then.</summary>
    public int AppointmentCount { get; set; }
    /// <summary>True when the line came from drawing banked non-payroll hours down.</summary>
    public bool FromBank { get; set; }
    /// <summary>Which of this line's formal things the bill office may do. Each is true only
    /// when the line is in a state it applies to, so the screen never offers an action that would fail.</summary>
    public bool CanPutBack { get; set; }
    public bool CanWriteOff { get; set; }
    public bool CanBankForTopUp { get; set; }
    public bool CanUnbank { get; set; }
    public bool CanChooseRoute { get; set; }
    /// <summary>Hours banked and never billed, left after the ones already written off.</summary>
    public decimal? BankedHoursLeft { get; set; }
    /// <summary>How many of this bank's banked hours have been written off.</summary>
    public decimal? BankedHoursWrittenOff { get; set; }
    /// <summary>True when the unbilled banked hours can be written off now.</summary>
    public bool CanWriteOffBank { get; set; }
    /// <summary>What the <em>funder's own file</em> said about this line &mdash; deliberately separate from
    /// <see cref="Disposition"/>, which is PayCare's own view (claims paid separately must never become a funder rejection).</summary>
    public InvoiceMatchResult? FunderResult { get; set; }
    /// <summary>The funder's code for its finding on this line.</summary>
    public string? FunderCode { get; set; }
    /// <summary>The funder's own words for why it rejected this line, if it did.</summary>
    public string? FunderReason { get; set; }
    /// <summary>The amount the funder actually paid, when it paid a different amount to what was claimed.</summary>
    public decimal? FunderPaid { get; set; }
    /// <summary>Which way a rejected line is to be sorted. Set by the Invoicer, not the funder's
    /// file; null while it is still being decided. This is what makes the two piles of rejections
    /// separate: it is recorded once, and every path to a manual credit-or-collect rejection has to
    /// go through choosing one of these.</summary>
    public RejectionRoute? RejectionRoute { get; set; }
    /// <summary>PayCare's own suggestion for which bucket this rejection belongs in, from reading
    /// the funder's reason. A suggestion only &mdash; a person confirms or changes it &mdash; and the
    /// reason is evidence the Invoicer keeps making the choice, not a substitute for it.</summary>
    public RejectionRoute? SuggestedRoute { get; set; }
    /// <summary>Who chose the route, and when.</summary>
    public string? RouteByName { get; set; }
    public DateTime? RouteAt { get; set; }
    /// <summary>False once the line has already been re-billed, so the control is not offered again.</summary>
    public bool CanReinvoice { get; set; }
    /// <summary>The invoice number the re-billed line was put on, for display.</summary>
    public string? ReinvoicedOn { get; set; }
    /// <summary>
    /// Points back to the line this one re-bills, when it is a re-invoice. Null on a line billed
    /// for the first time.
    /// </summary>
    public int? ReinvoiceOfLineId { get; set; }
    /// <summary>The dates a line was billed for before they were changed.</summary>
    public DateTime? OriginalStart { get; set; }
    public DateTime? OriginalEnd { get; set; }
    public string? DatesChangedByName { get; set; }
    public DateTime? DatesChangedAt { get; set; }
    public bool CanChangeDates { get; set; }
    /// <summary>The amount a line was billed for before it was changed.</summary>
    public decimal? OriginalAmount { get; set; }
    public string? AmountChangedByName { get; set; }
    public DateTime? AmountChangedAt { get; set; }
    public string? AmountReason { get; set; }
    public bool CanChangeAmount { get; set; }
    /// <summary>An SIL line worked out by funding most instead of day by day. Null for a day-rate line.</summary>
    public decimal? MostAmount { get; set; }
    /// <summary>
    /// Dates the server proposes for the line, shown next to DateWarning. The line keeps its own
    /// LineStart and LineEnd until someone applies a change.
    /// </summary>
    public DateTime? SuggestedStart { get; set; }
    public DateTime? SuggestedEnd { get; set; }
    public string? DateWarning { get; set; }
    /// <summary>The authorisation the visits were cut against, so the screen can set this line against it.</summary>
    public DateTime? AuthorisationStart { get; set; }
    public DateTime? AuthorisationEnd { get; set; }
    /// <summary>The funder's item code. Empty unless the contract sends it on the invoice, and never
    /// a number the client file carries: it is a field on the funding contract, per contract,
    /// filled in by the person who knows it.</summary>
    public string? OriginalCode { get; set; }
    /// <summary>What the funder paid the workers the client's services turned out to cost, when
    /// that came to more than the client's budget covered. Carried on this same disposition rather
    /// than a line of its own, which gave the OIA's ruling a proper home later on.</summary>
    public decimal? OverFunding { get; set; }
    /// <summary>How much of the funder's shortfall a worker's appeal won back, on a line shorted
    /// under the Minimum Wage Order &mdash; the gap between what the funder was billed and what it
    /// paid the worker who delivered the service. Zero when there was nothing to win back, or no
    /// one has appealed yet; never more than the gap, and never covering the amount already
    /// recovered from the client.</summary>
    public decimal? ShortfallSettled { get; set; }
    /// <summary>The one service to open from this line. An SIL line packs several service
    /// documents, so the screen gets the first of them &mdash; they are all one client and one
    /// authorisation, and a full open still goes through them once the page is loaded.</summary>
    public int? ServiceDocumentId { get; set; }
    /// <summary>The dates the worker delivered, for one worker's line &mdash; which differ from the
    /// authorised dates the line is billed for on one side of a mid-period amendment. Null except on
    /// such a line, so the screen knows when to show the one next to the other.</summary>
    public DateTime? ClaimsFrom { get; set; }
    public DateTime? ClaimsTo { get; set; }
    /// <summary>The funder's dates for the line. Usually the dates it was invoiced for, but not always:
    /// a care day's ends are written close to the end of the shift, so a line held from 17 June runs
    /// to 10.15 the day before &mdash; catching past all three covered shifts, even though one begins
    /// on 17 June at 10.48. The funder is told a date range spanning all of them, and that range is
    /// what its file holds, so this is that range. Null where nothing in the file dates the line.</summary>
    public DateTime? FundingStart { get; set; }
    public DateTime? FundingEnd { get; set; }
    /// <summary>The weeks on the one invoice this client has appeared on, plus the weeks the run's
    /// earlier invoices did. Set where the line's own dates cross two weeks, so the screen can name
    /// them rather than guessing which fortnight a line that runs from one fortnight into the next
    /// is for. Empty where the line already sits in one week, which is most lines.</summary>
    public List<InvoicedWeekDto> InvoicedWeeks { get; set; } = [];
}

/// <summary>Opening a non-payroll claim run's invoice &mdash; what an open of each stream needs asked
/// up front, because the two funders number invoices very differently.</summary>
public class InvoiceSetupDto
{
    /// <summary>Which pay cycle was asked about, for a funder that runs more than one.</summary>
    public InvoiceStream Stream { get; set; }
    /// <summary>True for a funder whose invoices carry a paid-to date &mdash; Your Health &amp; Disability
    /// Services. That date is both the funder's name for the work the invoice covers and the watermark
    /// the next one starts from, so opening knows where this invoice ends and the next must begin.</summary>
    public bool UsesPaidTo { get; set; }
    /// <summary>The work recorded as already billed on that funder's invoices, so the next one picks
    /// up just after it: one day's start0. Set only on a paid-to funder's run, and only once an invoice
    /// exists for it; null means nothing has been invoiced under a paid-to funder yet.</summary>
    public DateTime? PaidTo { get; set; }
    /// <summary>The authorised range opening will cover, as it stands before anything is generated.
    /// Set only on a paid-to funder, where it is what the operator answers for instead of typing a
    /// number &mdash; so they are making the decision the paid-to date exists to record, the work
    /// being billed, rather than one the software could read off another record for them.</summary>
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    /// <summary>True for a funder whose invoices need an invoice number &mdash; Community Connect, whose
    /// contract pack is specific about one. The paper invoice, remittance and payment file all carry
    /// it, so it is asked before opening and checked for clashes.</summary>
    public bool NumberRequired { get; set; }
    /// <summary>A draft already existing for this exact stream, if opening now would do no harm &mdash;
    /// which is tested <em>before</em> the number is asked for or the paid-to date accepted, since
    /// re-opening one would invoice again work the existing draft still covers and must be backed
    /// out first. Null when opening may proceed.</summary>
    public int? OpenDraftId { get; set; }
    /// <summary>The existing draft's reference, written straight into the wording of the refusal so
    /// it can name what to back out.</summary>
    public string? OpenDraftReference { get; set; }
    /// <summary>PayCare's reason for refusing to open this stream at all, when there is one &mdash; a
    /// stream that cannot be invoiced yet at all, separate from <see cref="OpenDraftId"/>'s "you already
    /// have one".</summary>
    public string? Refusal { get; set; }
    /// <summary>A concern worth showing the Invoicer before they open this stream &mdash; money or hours
    /// to be charged under a general-purpose allowance, or a mid-period amendment being billed whole
    /// &mdash; that does not stop it opening. Null when there is nothing.</summary>
    public string? ContractWarning { get; set; }
}

/// <summary>Asks PayCare to open a client's non-payroll claim run.</summary>
public class InvoiceGenerateRequest
{
    /// <summary>Which of a client's <em>two separate</em> non-payroll pay cycles this opening is for
    /// &mdash; SIL (this same run, through Community Connect) or H&amp;S (the H&amp;S Contracting
    /// North Invoicing run, that client's very next), since a client can be on both at once and each
    /// is its own invoice.</summary>
    public InvoiceStream Stream { get; set; }
    /// <summary>The invoice number for a funder that takes one &mdash; what the paper invoice, the
    /// remittance and the payment file all carry. Required for Community Connect; ignored for a
    /// funder that numbers its own.</summary>
    public string? FunderInvoiceNumber { get; set; }
    /// <summary>YHDS's date &mdash; the last day the invoice it names pays for. Required for Your
    /// Health &amp; Disability Services's run, where PayCare cannot know what was really delivered
    /// and the operator reads it off the worker's statement; ignored for a funder that numbers its own.</summary>
    public DateTime? PaidTo { get; set; }
    /// <summary>PayCare's authorised range for opening &mdash; both ends of it, the ones the paid-to
    /// date is checked against. A independent boundary check that has nothing to do with the day
    /// over-invoicing is about: asking "what does the stat say the authorisation was?" reads that
    /// from the authorisation itself and does not answer whether the paid-to date is inside a period
    /// the operator could otherwise put further in the past than the authorisation ever ran &mdash;
    /// which would open an invoice with nothing to bill it to without ever contradiction itself.</summary>
    public DateTime? PeriodStart { get; set; }
    /// <summary>
    /// Together with PeriodStart, this is the range the paid-to date is checked against on opening.
    /// </summary>
    public DateTime? PeriodEnd { get; set; }
}

/// <summary>Adds back what the paid-to run left out, after every other claim on the period's
/// authorisations was <em>parked</em> (its claim still in the books, still in payroll at £0.00) and a
/// fresh open left a remainder unbilled rather than billing the parked claims' hours a second time.</summary>
public class InvoiceTopUpRequest
{
    /// <summary>The same invoice number the earlier opening used &mdash; none to ask for, since
    /// Community Connect already has one and the funder didn't send one back for PayCare to use.</summary>
    public string? FunderInvoiceNumber { get; set; }
}

/// <summary>A claim's service's decision, and where it comes to &mdash; the window an amendment has
/// moved, the authorisation's own weekly cap, and what each shift came to against it. The window an
/// amendment has moved, see <see cref="Raldalio.Applications.Funding.InvoiceService.GenerateAsync"/>:
/// where the claim has already been charged by an invoice, which <em>is</em> what the Invoicer sees
/// on a <em>held</em> line, this says so &mdash; and says that the hours only take half the account's
/// classes: the other half is what the funder's figures are still honouring, and what the next
/// invoice is queued to do, so a line written off or moved would be missing from there too.
/// Distinct from <see cref="PartiallyInvoiced"/>, which is about the half of an amendment's dates this
/// invoice itself did not cover and is true before any invoice exists at all.
/// </summary>
public class InvoiceLineShiftsDto
{
    /// <summary>
    /// The authorisation window and weekly cap that Weeks and Allowed were worked out from. Both
    /// are null when the claim has no dated authorisation.
    /// </summary>
    public DateTime? AuthorisationStart { get; set; }
    public DateTime? AuthorisationEnd { get; set; }
    public decimal? WeeklyHours { get; set; }
    public decimal Weeks { get; set; }
    /// <summary>
    /// The cap for the whole window. For example, 20 weekly hours over 2 weeks allows 40 hours.
    /// Null when there is no weekly cap.
    /// </summary>
    public decimal? Allowed { get; set; }
    /// <summary>
    /// ShiftHours, RoundedUp, Billed and Banked are the steps of the calculation. Which identity
    /// they must satisfy depends on Reconciles and FromLinks below.
    /// </summary>
    public decimal ShiftHours { get; set; }
    public decimal RoundedUp { get; set; }
    public decimal Billed { get; set; }
    public decimal Banked { get; set; }
    public decimal? Rate { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Defaults to empty. When FromLinks is true, this list is no longer where the sums come from.
    /// </summary>
    public List<InvoiceLineShiftDto> Shifts { get; set; } = [];

    /// <summary>An S32 service's decision, which is made against its one worker's net and what does
    /// not fit against the client's account's unbilled banked hours rather than against a weekly
    /// cap &mdash; so
    /// the weekly figures above do not apply to it, and the identity it is checked against is this
    /// instead. See <see cref="Raldalio.Applications.Funding.InvoiceService.ClaimShiftHoursAsync"/>.</summary>
    public bool Reconciles { get; set; }
    /// <summary>Where this claim's hours were themselves one of more <em>links</em>' hours exactly,
    /// and the claim has been charged more than once at the same rate &mdash; an S32 correction,
    /// whose one worker becomes several copies of itself. The list of shifts is no longer where the
    /// decision reads its sums from, so the identity it is checked against is the one the shifts
    /// above no longer satisfy, and this names it for the screen.</summary>
    public bool FromLinks { get; set; }
    /// <summary>What the decision found, as the line's own why &mdash; the same wording
    /// <see cref="InvoiceLineDto.Why"/> records on a held line, so the two never disagree about the
    /// reason.</summary>
    public string? Why { get; set; }
}

/// <summary>Whose hours one of an invoice line's shifts were &mdash; a service is kept apart from
/// another because it is funded separately, but the employee working it stays the same person.</summary>
public class InvoiceLineShiftDto
{
    /// <summary>
    /// Id of the underlying shift record, as opposed to the invoice line that holds it.
    /// </summary>
    public int Id { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public string? Worker { get; set; }
    public decimal Hours { get; set; }
}

public class InvoiceCatchUpRequest
{
    /// <summary>The funder's own number for its side of the work, the one it names the invoice
    /// by &mdash; required, because the invoice has to be put in front of the funder under that
    /// number. See <see cref="Raldalio.Application.Interfaces.Funding.IInvoiceService.AddCatchUpForInvoiceNumberAsync"/>.</summary>
    public string? FunderInvoiceNumber { get; set; }
}

/// <summary>What opening an invoice number found it clashing against, if it did &mdash; see
/// <see cref="Raldalio.Application.Interfaces.Funding.IInvoiceService.ValidateInvoiceNumberAsync"/>.
/// <see cref="Clash"/> is the one thing the generate screen must act on; <see cref="Line"/> is
/// display-only, for the warning.</summary>
public class InvoiceNumberClashDto
{
    /// <summary>
    /// The only field the generate screen acts on. Line is text for the warning and does nothing by
    /// itself.
    /// </summary>
    public bool Clash { get; set; }
    public string? Line { get; set; }
}

public class InvoiceLineDecisionRequest
{
    /// <summary>
    /// Free text recorded with the decision on a line.
    /// </summary>
    public string? Reason { get; set; }
}

/// <summary>One of a run's invoice-x_x files, to be produced together &mdash; see
/// <see cref="Raldalio.Application.Services.InvoiceFileService"/>.</summary>
public class InvoiceExportFileDto
{
    /// <summary>
    /// FileName and Content are both non-null by default. Content holds the file's text whole, so a
    /// run's files can be produced together.
    /// </summary>
    public string FileName { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
}

public class InvoiceLineClaimDto
{
    /// <summary>
    /// The claims that make up one invoice line. The number of these items should match ClaimCount
    /// on the line.
    /// </summary>
    public int ClaimId { get; set; }
    public string? Reference { get; set; }
    public string? Purpose { get; set; }
    public string? PayeeName { get; set; }
    public DateTime ClaimStart { get; set; }
    public DateTime ClaimEnd { get; set; }
    public decimal Amount { get; set; }
}

/// <summary>An alarm PayCare raised, an alert the funder's file named as rejected, or one under
/// review this run &mdash; ready to show.</summary>
public class InvoiceAlertDto
{
    public int Id { get; set; }
    public int? ClientId { get; set; }
    public string? ClientName { get; set; }
    /// <summary>
    /// Non-null by default, so every alert has a headline to show even when Why is empty.
    /// </summary>
    public string What { get; set; } = string.Empty;
    public string? Why { get; set; }
    public decimal? Amount { get; set; }
    /// <summary>A serious alert: its group comes first.</summary>
    public bool Serious { get; set; }
    public int? ServiceDocumentId { get; set; }
    /// <summary>
    /// Null while nothing has been chosen for the alert. MoveTo and MoveHours only carry meaning
    /// for an action that moves hours.
    /// </summary>
    public InvoiceAlertAction? Action { get; set; }
    public string? MoveTo { get; set; }
    public decimal? MoveHours { get; set; }
}

/// <summary>The funder's file brought back to be read at the invoice screen &mdash; the same
/// bytes, re-run against what this generation actually left on PayCare's invoice.</summary>
public class FunderFileRequest
{
    /// <summary>Null for a funder whose files do not say which run they answer (Your Health &amp;
    /// Disability Services) &mdash; the screen must then take the run itself, which is exactly the
    /// mistake the guard below exists to catch.</summary>
    public int? RunId { get; set; }
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// The file's bytes as text, sent back unchanged so the preview and the apply read the same
    /// input.
    /// </summary>
    public string Content { get; set; } = string.Empty;
}

/// <summary>What <see cref="IInvoiceService.PreviewFunderFileAsync"/> would do with the file,
/// counted up &mdash; nothing written. A proper blocked-import refusal from the match's own
/// validation, when there is one; otherwise the same dispositions <see cref="InvoiceSummaryDto"/>
/// already counts, for what the file actually owes.</summary>
public class FunderFilePreviewDto
{
    /// <summary>
    /// False when the file is blocked, in which case Problems says why. Warnings never block on
    /// their own.
    /// </summary>
    public bool CanApply { get; set; }
    /// <summary>The file's run and invoice as <em>it</em> names them, not whatever run the
    /// operator is sitting in &mdash; shown once the screen has established the run is actually
    /// open, so its numbering guard compares the file with its own answer rather than itself.
    /// Null for a funder whose files do not say which run they answer (Your Health &amp; Disability
    /// Services, whose file says which <em>week</em> instead &mdash; see <see cref="PeriodStart"/>).</summary>
    public int? RunId { get; set; }
    public string? RunReference { get; set; }
    public string? FunderInvoiceNumber { get; set; }
    /// <summary>Which pay cycle this run is &mdash; for a file stamped for the wrong one.</summary>
    public string? StreamLabel { get; set; }
    /// <summary>The run's own stored period, for a file whose own dates fall outside it &mdash;
    /// compared date against date rather than by reruns, which stay equal when reapplying the same
    /// file again.</summary>
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    /// <summary>When the funder's own file says it was <em>generated</em>, not merely dated inside
    /// the period it covers &mdash; the same defence PayrollTimesheetService already takes about
    /// its own file's dates. Null for a funder whose file does not state one, in which case the
    /// date-inside-period rule is all there is.</summary>
    public DateTime? InvoicedAt { get; set; }
    public string FileName { get; set; } = string.Empty;
    public bool IsSil { get; set; }
    /// <summary>
    /// Each count has an amount beside it. For lines paid differently, the claimed total is
    /// PaidDifferentlyAmount and the funder's total is PaidDifferentlyPaid, so the gap between them
    /// is visible.
    /// </summary>
    public int Paid { get; set; }
    public decimal PaidAmount { get; set; }
    public int Rejected { get; set; }
    public decimal RejectedAmount { get; set; }
    public int PaidDifferently { get; set; }
    public decimal PaidDifferentlyAmount { get; set; }
    public decimal PaidDifferentlyPaid { get; set; }
    public int NotInFile { get; set; }
    public decimal NotInFileAmount { get; set; }
    /// <summary>
    /// The file's own total against the invoice's total. The difference between them flags money
    /// unaccounted for.
    /// </summary>
    public decimal FileTotal { get; set; }
    public decimal InvoiceTotal { get; set; }
    public List<string> Problems { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
    /// <summary>
    /// One row for each row of the file, in the file's order. RowNumber ties a Problem back to its
    /// source row.
    /// </summary>
    public List<FunderFileRowDto> Rows { get; set; } = [];
}

public class FunderFileRowDto
{
    public int RowNumber { get; set; }
    /// <summary>
    /// Non-null by default. The NHI is the key a file row is matched to a line by.
    /// </summary>
    public string Nhi { get; set; } = string.Empty;
    public string? Subject { get; set; }
    public decimal? Amount { get; set; }
    public string? ClientName { get; set; }
    /// <summary>One invoice-u_u_node row's `start` date and `end` date, for the singles YHDS's file
    /// writes in its place &mdash; null for every CCL file.</summary>
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    /// <summary>One invoice-u_u_node row's `amount` attribute &mdash; the worker's rate &mdash; distinct
    /// from <see cref="Amount"/>, which is <c>&lt;invoiceAmount&gt;</c>, what the funder says it has
    /// invoiced her for. Null where YHDS's own file wrote `amount="0.00"` rather than the real number
    /// (its `UNITS` style) or nothing at all; see
    /// <see cref="Raldalio.Applications.Funding.DirectInvoiceUFileReader"/>.
    /// </summary>
    public decimal? Claimed { get; set; }
    /// <summary>
    /// One invoice-u_u_node row's <c>&lt;error&gt;</c> child, verbatim &mdash; what the funder's
    /// control record actually printed, e.g. "BL: Invoice submitted within last 30 days" or "R11:
    /// Already Encoded". Carried through untranslated so a move to <em>Not a funder's
    /// rejection</em> (see <see cref="Raldalio.Applications.Funding.InvoicePutBackService"/>) keeps
    /// PayCare's own record of exactly what the paper did, rather than only the funder's separate
    /// <c>&lt;rejectedReason&gt;</c> wording. Null where the row has no error and was not rejected.
    /// </summary>
    public string? ErrorCode { get; set; }
    /// <summary>
    /// The funder's status text as given. Paid, Matched and Outcome carry PayCare's reading of that
    /// status.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public bool Paid { get; set; }
    /// <summary>
    /// False when no invoice line answered this row. Outcome may then be null.
    /// </summary>
    public bool Matched { get; set; }
    public InvoiceMatchResult? Outcome { get; set; }
    /// <summary>The amount the funder actually paid where it paid a different amount to the one
    /// claimed &mdash; distinct from <see cref="Amount"/>, which is what the invoice was for.
    /// Mirrored from <c>InvoiceLine.FunderPaid</c>, like every other <c>Funder*</c> column.</summary>
    public decimal? PaidAmount { get; set; }
    public string? Problem { get; set; }
    /// <summary>PayCare's suggested bucket for a funder's rejection &mdash; see
    /// <see cref="Raldalio.Applications.Funding.InvoicePutBackService.SuggestRejectionRoute"/>.
    /// Never applied from within <see cref="Raldalio.Application.Interfaces.Funding.IInvoiceService.PreviewFunderFileAsync"/>:
    /// only surfaced to the operator to confirm or change when the file is actually applied.</summary>
    public RejectionRoute? SuggestedRoute { get; set; }
}

/// <summary>One of the invoice's shift weeks, named where its dates meet another invoice's or the
/// funder's file's week &mdash; how the funder numbers its side of the same work, since it does not
/// always run in the same weeks PayCare's invoice does. Null on a line that does not straddle two
/// weeks, which is every line except what this page is there to show more clearly.</summary>
public class InvoicedWeekDto
{
    /// <summary>
    /// Start and End are required, while Number is null when the funder has not numbered the week.
    /// </summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? Number { get; set; }
}

public class InvoiceRouteRequest
{
    /// <summary>Which bucket the Invoicer says a rejected line belongs in &mdash; see
    /// <see cref="RejectionRoute"/>. Passing null (or omitting it) clears the choice, e.g. after a
    /// route was picked in error, rather than requiring some other value to mean "undo".</summary>
    public RejectionRoute? Route { get; set; }
}

public class InvoiceReinvoiceRequest
{
    /// <summary>The funder's invoice number the re-billed lines are to go on.</summary>
    public string? FunderInvoiceNumber { get; set; }
    /// <summary>
    /// Initialised to empty. An empty list names no lines to re-bill.
    /// </summary>
    public List<int> LineIds { get; set; } = [];
}

public class InvoiceLineDatesRequest
{
    /// <summary>
    /// The new billed dates. OriginalStart and OriginalEnd on the line keep the previous ones.
    /// </summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}

public class InvoiceLineAmountRequest
{
    /// <summary>What the line should be for.</summary>
    public decimal Amount { get; set; }
    /// <summary>Why it is being changed &mdash; required, and every value there is its own code on the
    /// funder's invoice file, so it has to be one the file will accept.</summary>
    public string? Reason { get; set; }
}

/// <summary>How a run's invoice-x_x's rows ended up &mdash; one funder payment-date group. Mirrors
/// <see cref="Raldalio.Application.DTOs.PayrollRunPaymentGroupDto"/>'s shape deliberately so the
/// two screens read the same way.</summary>
public class InvoiceMatchGroupDto
{
    public InvoiceMatchResult Result { get; set; }
    /// <summary>
    /// Lines grouped by outcome, each group carrying its count, the claimed total and, when paid
    /// differently, the paid total.
    /// </summary>
    public int LineCount { get; set; }
    public decimal Amount { get; set; }
    public decimal? PaidAmount { get; set; }
    public string? FileName { get; set; }
    public DateTime? ImportedAt { get; set; }
    public string? ImportedByName { get; set; }
    /// <summary>
    /// Label and Detail are non-null by default, so each group always renders text.
    /// </summary>
    public string Label { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
}

/// <summary>What the run it was prepared from holds &mdash; every appointment PayCare is charging for
/// in the run's own period, and the same work broken down by client: what the statement was the
/// Invoicer's idea of that it needed. Read-through from the run &mdash; see
/// <see cref="IFundingRunService.GetTimesheetAsync"/>.</summary>
public class InvoiceRunTimesheetDto
{
    /// <summary>
    /// The run's own period, which every shift listed in Shifts falls inside.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public string Reference { get; set; } = string.Empty;
    /// <summary>The run's pay period being behind payroll when it was prepared &mdash; see
    /// <see cref="PayrollReconciliationDto.PaidInPayrollTo"/>.</summary>
    public DateTime? PaidInPayrollTo { get; set; }
    /// <summary>
    /// One entry for each shift, followed by the same work summed for each client.
    /// </summary>
    public List<InvoiceTimesheetShiftDto> Shifts { get; set; } = [];
    public List<InvoiceTimesheetClientDto> Clients { get; set; } = [];
}

public class InvoiceTimesheetShiftDto
{
    public string Client { get; set; } = string.Empty;
    /// <summary>
    /// Identifies the visit the shift came from, so a held shift can be traced back to it.
    /// </summary>
    public int VisitId { get; set; }
    public string? Staff { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>
    /// The shift's hours before any rounding. Per-client rounding appears as Rounding on the client
    /// summary.
    /// </summary>
    public decimal Hours { get; set; }
    /// <summary>Day or Night, for a service with two rates &mdash; see
    /// <see cref="InvoiceTimesheetShiftDto.Type"/>'s own field for what it is derived from.</summary>
    public string? Service { get; set; }
    public string? Type { get; set; }
    /// <summary>What the run decided about these hours altogether: <c>true</c> where at least one
    /// link sits on a line of its own, false where every one of them was held back &mdash; over
    /// authorised hours, off an excluded worker's payroll, so the time is not part of the pay either.</summary>
    public bool OnInvoice { get; set; }
    /// <summary>Why the rest of the hours were held back &mdash; the line's own <em>why</em>, taken
    /// from the first held line the hours went onto.</summary>
    public string? Reason { get; set; }
}

public class InvoiceTimesheetClientDto
{
    /// <summary>
    /// The per-client breakdown of hours. It runs from ShiftHours through OverCap, Rounding and
    /// FromBank to Billed and LeftOut.
    /// </summary>
    public string Client { get; set; } = string.Empty;
    /// <summary>One rounded-up visit block per shift at the home hourly rate, exactly as
    /// <see cref="Raldalio.Applications.Funding.InvoiceService.AllocateAsync"/> did &mdash; one
    /// timesheet link per visit, so this is what matching would have worked out line by line.</summary>
    public decimal ShiftHours { get; set; }
    /// <summary>The 35-hour week's own cap: worked but not allowed, because it already made 35 against
    /// authorised hours &mdash; a third shift in a week already full, or an S32 split's remaining nine.
    /// Shown against <see cref="Rounding"/> rather than as an arithmetic check, because the two read
    /// oddly side by side; see <see cref="Raldalio.Applications.Funding.InvoiceService.AllocateAsync"/>
    /// for why this is its own 35-hour cap check, consumed before the per-account total below.</summary>
    public decimal OverCap { get; set; }
    /// <summary>
    /// Hours added by rounding each visit up to a whole block.
    /// </summary>
    public decimal Rounding { get; set; }
    /// <summary>Hours taken off the client's banked journal to top up an account that had a
    /// genuinely out-of-contract shift &mdash; worked legitimately, but neither its own week's
    /// contract nor its annual cap could cover it, so it was funded out of credit rather than met
    /// out of contract at all. See <see cref="InvoiceService.AllocateAsync"/>'s
    /// <c>ClassificationKind.Bank</c> tier for the allocation logic.</summary>
    public decimal FromBank { get; set; }
    /// <summary>
    /// Hours actually put on the invoice for this client.
    /// </summary>
    public decimal Billed { get; set; }
    /// <summary>
    /// Hours worked but left off the invoice.
    /// </summary>
    public decimal LeftOut { get; set; }
    /// <summary>Hours a funding export saved about this worker's service but no timesheet was ever
    /// loaded for them at all &mdash; see <see cref="IInvoiceService.GetTimesheetAsync"/>.
    /// Also used for a client whose only <em>adjacent</em> records belong to a different worker than
    /// the one a file's plan named for that client, which is not a count of workers never imported.</summary>
    public decimal NotRead { get; set; }
}

/// <summary>One line of a client's running financial history &mdash; a claim's arrival,
/// a payemnt, a recorded deposit, a claim's return, an account movement, or an
/// invoice line &mdash; so Finances can show what actually happened to this client's money
/// rather than just what went wrong with it.</summary>
public class FundingMovementDto
{
    public int Id { get; set; }
    /// <summary>
    /// Decides which of the optional fields apply. Movement is set only for an adjustment.
    /// </summary>
    public LedgerMovementKind Kind { get; set; }
    /// <summary>When a deposit arrived (or in a direction PHP is told about, when it arrived),
    /// nor when a service was claimed for.</summary>
    public DateTime Date { get; set; }
    /// <summary>The plain-language headline of the entry.</summary>
    public string Detail { get; set; } = string.Empty;
    /// <summary>
    /// Signed by the kind of movement, and shown as it stands on the client's history.
    /// </summary>
    public decimal Amount { get; set; }
    /// <summary>Whose funding it touched.</summary>
    public string? Counterparty { get; set; }
    /// <summary>Another client's funding balance on this same row &mdash; a <see cref="AdjustmentMovement"/>
    /// between two clients' own accounts &mdash; as opposed to Service Paycare's own claim-side account.
    /// Only meaningful on the row itself, not the client it is shown under; see <see cref="FundingService.GetBalanceAsync"/>.</summary>
    public bool CounterpartyIsCrossClient { get; set; }
    /// <summary>A state word for the entry, e.g. "Still waiting to be paid", when the plain
    /// date it is ordered by and belongs under does not fully say where it stands.</summary>
    public string StatusDisplay { get; set; } = string.Empty;
    /// <summary>The funder's own number or bank reference for it, where there is one.</summary>
    public string Reference { get; set; } = string.Empty;
    /// <summary>False for a claim that has been claimed for but not yet paid.</summary>
    public bool Settled { get; set; } = true;
    /// <summary>The movement an adjustment is recorded as &mdash; null for every other kind.</summary>
    public AdjustmentMovement? Movement { get; set; }
    /// <summary>Carries the <c>/service-documents/{id}</c> drill-in link &mdash; for an
    /// adjustment, the client account it moved the funding into or out of, not the funder on the
    /// same row.</summary>
    public int? AdjustmentId { get; set; }
    /// <summary>False for an adjustment that has since been reversed-out, or one already reversed
    /// &mdash; which would otherwise touch those clients' balances a second time.</summary>
    public bool Reversible { get; set; }
}

/// <summary>A claimed service and its authorisation &mdash; the same answer
/// <see cref="Raldalio.Application.Funding.FundingService.SearchAuthorisationsAsync"/> reads the
/// identifier straight off a service doc's own search poll, bearing no relation to
/// the authorised dates.</summary>
public class FundedAuthorisationDto
{
    /// <summary>
    /// The service document and the service line both identify the authorisation. ClientId and
    /// ClientName are copied in for display.
    /// </summary>
    public int ServiceDocumentId { get; set; }
    public int ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public int ServiceLineId { get; set; }
    public string ServiceName { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// Remaining is what is still unclaimed. CarriedOnBelowZero is the part of the current claim
    /// that went past zero.
    /// </summary>
    public decimal Remaining { get; set; }
    /// <summary>How much of the current claim has gone past the authorisation's remaining
    /// balance &mdash; see <see cref="ServiceDocument.CarriedOnBelowZero"/>.</summary>
    public decimal CarriedOnBelowZero { get; set; }
    /// <summary>
    /// The authorisation's total allocation, which Remaining counts down from.
    /// </summary>
    public decimal Allocation { get; set; }
    /// <summary>
    /// RunCredit and RunCreditDate are null when no run has credited this authorisation.
    /// </summary>
    public decimal? RunCredit { get; set; }
    public DateTime? RunCreditDate { get; set; }
}

/// <summary>A bounded authorisation search's results and how many matched before the
/// cap &mdash; the set can be large enough for a too-broad search (see
/// <see cref="Raldalio.Application.Funding.FundingService.MaxAuthorisationSearchResults"/>) that
/// picking the right one needs to know it was cut off, not merely that the list ended.</summary>
public class FundedAuthorisationSearchDto
{
    /// <summary>
    /// Holds at most the capped number of matches, while TotalFound counts every match before the
    /// cap. The two differ only when the search was cut off.
    /// </summary>
    public List<FundedAuthorisationDto> Results { get; set; } = [];
    /// <summary>
    /// Counted before the cap is applied, so it can be larger than Results.Count but never smaller,
    /// as long as the service fills both from the same search.
    /// </summary>
    public int TotalFound { get; set; }
    /// <summary>
    /// True only when the search matched more rows than it returned. An empty result with a count
    /// of zero is not truncated, and neither is a result cut to exactly the total, for example 50
    /// returned of 50 found.
    /// </summary>
    public bool IsTruncated => Results.Count < TotalFound;
}

/// <summary>A client's deposit and every movement of money through it.</summary>
public class ClientDepositDto
{
    /// <summary>
    /// A deposit belongs to exactly one client.
    /// </summary>
    public int DepositId { get; set; }
    public int ClientId { get; set; }
    /// <summary>
    /// Amounts in this list follow the sign rule on DepositMovementDto.Amount, so summing them
    /// gives the balance.
    /// </summary>
    public List<DepositMovementDto> Movements { get; set; } = [];
    /// <summary>Whether this deposit already has a Repaid or Handed on decision, so the screen can
    /// stop a second one being recorded without waiting for the server to refuse it.</summary>
    public bool HasExitDecision { get; set; }

    /// <summary>The outcome already recorded, in plain words, for the screen to show instead of
    /// offering the buttons that would refuse a second decision &mdash; null when
    /// <see cref="HasExitDecision"/> is false.</summary>
    public string? ExitDecisionOutcome { get; set; }

    /// <summary>The unspent balance the Repayment or Return note amounted to when it was recorded
    /// &mdash; null when there is none to report.</summary>
    public decimal? ExitDecisionUnspent { get; set; }

    /// <summary>The id of every exit decision already recorded on this deposit, only ever the one.</summary>
    public List<int> DecidedExitIds { get; set; } = [];
}

/// <summary>One line of a client deposit's movement history &mdash; the statement of PayCare's own
/// holding account for that client.</summary>
public class DepositMovementDto
{
    /// <summary>
    /// A string rather than a number, so rows drawn from different sources can share one list.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    /// <summary>The plain-language kind of movement &mdash; "Deposit", "Claim to CCL", "Claim Return"
    /// &mdash; exactly the wording the Credit &amp; Debit Register uses, rather than the source table's
    /// own name for it, so the same movement reads identically on both screens.</summary>
    public string What { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public string Reference { get; set; } = string.Empty;
    /// <summary>What the movement is for &mdash; its claim's funding purpose, where there is one, so
    /// the credit and debit register can match a claim to the same column as the journal entry that
    /// paid it rather than leaving that column blank for every client-scoped row.</summary>
    public string? Detail { get; set; }
    /// <summary>Positive for anything that added to the balance, negative for anything that removed from it.</summary>
    public decimal Amount { get; set; }
    public string? BankReference { get; set; }
}

public class CreateAdjustmentRequest
{
    /// <summary>
    /// The account the adjustment is recorded against. The counterparty account is the other
    /// account involved.
    /// </summary>
    public int ServiceDocumentId { get; set; }
    public AdjustmentMovement Movement { get; set; }
    /// <summary>Null for the one type that moves no other client's account.</summary>
    public int? CounterpartyServiceDocumentId { get; set; }
    /// <summary>
    /// With the movement type and EffectiveDate, this says how much moves and from when.
    /// </summary>
    public decimal Amount { get; set; }
    public DateTime EffectiveDate { get; set; }
    /// <summary>
    /// Says which side of a two-account movement the chosen document is on. The other side takes
    /// the opposite direction.
    /// </summary>
    public bool ChosenLegIsOutgoing { get; set; }
    /// <summary>
    /// Required. Defaults to empty, so an unset reason arrives as an empty string.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    /// <summary>The claim being moved &mdash; the client account's funding the adjustment
    /// takes off before the rest is settled. Null for the common case, taking from the client's
    /// unspent funding rather than a specific claim.</summary>
    public int? ServiceClaimId { get; set; }
    /// <summary>The invoice alert this adjustment acts on, when the work came from one rather than
    /// from the Invoicer noticing it on their own.</summary>
    public int? InvoiceAlertId { get; set; }
}

public class ReverseAdjustmentRequest
{
    /// <summary>
    /// Required text. A reversal cannot be recorded without a reason.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
}

public class MoveClaimRequest
{
    /// <summary>
    /// The account the claim is moved onto. The claim's current account is known from the claim
    /// itself.
    /// </summary>
    public int ToServiceDocumentId { get; set; }
    public string Reason { get; set; } = string.Empty;
}

public class RecordDepositRequest
{
    /// <summary>
    /// A deposit's amount, the date it was received, and how it arrived.
    /// </summary>
    public decimal Amount { get; set; }
    public DateTime ReceivedOn { get; set; }
    public FundsArrivalMethod HowItArrived { get; set; }
    public string? BankReference { get; set; }
    /// <summary>
    /// Says who paid it in. Either the user id or the typed name is given.
    /// </summary>
    public int? ReceivedFromUserId { get; set; }
    public string? ReceivedFromName { get; set; }
}

public class RefundDepositRequest
{
    /// <summary>
    /// Taken out of the deposit balance. The Reason is required.
    /// </summary>
    public decimal Amount { get; set; }
    public DateTime RefundedOn { get; set; }
    public string? PaidToAccount { get; set; }
    public string Reason { get; set; } = string.Empty;
}

public class RecordDepositExitDecisionRequest
{
    /// <summary>The account's own client deposit this decision is about &mdash; its charged
    /// claims and funding purpose are what <see cref="DepositExitGuard"/> reads.</summary>
    public int? ServiceDocumentId { get; set; }
    /// <summary>
    /// Only one exit outcome may ever be recorded for a deposit.
    /// </summary>
    public DepositExitOutcome Outcome { get; set; }
    public string Reason { get; set; } = string.Empty;
}

/// <summary>Money that arrived for a client's deposit, as the profile records it. The names are
/// those of <see cref="RecordDepositRequest"/>, so it goes to the same place.</summary>
public record AddClientDepositRequest(DateTime ReceivedOn, decimal Amount, FundsArrivalMethod HowItArrived,
    string? ReceivedFromName, string? BankReference);

/// <summary>A refund or an exit decision on a client's deposit, as the profile sends it.</summary>
public class AdministerDepositRequest
{
    public DepositAction Action { get; set; }
    public decimal Amount { get; set; }
    public DateTime On { get; set; }
    public string? Payee { get; set; }
    /// <summary>Where a refund past the unspent balance is booked, once overridden.</summary>
    public DepositOutcome? To { get; set; }
    public DepositExitOutcome Outcome { get; set; }
    public string Reason { get; set; } = string.Empty;
    public bool Overriding { get; set; }
}

public class CreateReceiptRequest
{
    /// <summary>The declining account's own service document, not the group's first one
    /// &mdash; received funds belong to the declining account, not whichever account the
    /// group happens to sort first by, which has nothing to do with who actually declined.</summary>
    public int ServiceDocumentId { get; set; }
    /// <summary>The claim this receipt specifically accounts for, when the funds were matched to a
    /// known claim (e.g. an ACCORD-processed contractor settlement) rather than entered plainly
    /// against the funder.</summary>
    public int? ServiceClaimId { get; set; }
    /// <summary>
    /// A receipt's amount and date, and how it arrived.
    /// </summary>
    public decimal Amount { get; set; }
    public DateTime ReceiptDate { get; set; }
    public FundsArrivalMethod HowItArrived { get; set; }
    public string? BankReference { get; set; }
    /// <summary>The payer's own <see cref="PaymentInformation"/> &mdash; needed only where the same
    /// payer has more than one account with <see cref="Raldalio.Core.Enums.DeclinedAccountSignedBy.FundManager"/>
    /// outstanding, where a name alone (the only thing sent before this) could no longer say which
    /// one this receipt is being claimed for &mdash; see <see cref="IFundingService.CreateReceiptAsync"/>.</summary>
    public int? PaidByPaymentInfoId { get; set; }
    /// <summary>
    /// A name is used when no payment information is given. The id above is what tells apart a
    /// payer who has several accounts.
    /// </summary>
    public string? PaidByName { get; set; }
    public string Reason { get; set; } = string.Empty;
}

/// <summary>One claim in the queue, judged against today &mdash; see
/// <see cref="Raldalio.Application.Funding.FundingService.GetClaimPaymentAsync"/>.</summary>
public class ClaimPaymentDto
{
    /// <summary>
    /// Confirmable follows from State. A claim that is preparing or on hold is never confirmable.
    /// </summary>
    public PaymentQueueState State { get; set; }
    /// <summary>Preparing and on hold cannot be confirmed, and say why.</summary>
    public bool Confirmable { get; set; }
    /// <summary>To the caption only where State is not PaymentNow, because payment-now
    /// is a good place to be and needs no reason.</summary>
    public string StateWord { get; set; } = string.Empty;
    public string Caption { get; set; } = string.Empty;
    public DateTime WaitingSince { get; set; }
    /// <summary>
    /// How the claim will be paid. The bank fields below only matter for a route that pays by
    /// direct credit.
    /// </summary>
    public DirectCreditRoute Route { get; set; }
    public string RouteWord { get; set; } = string.Empty;
    /// <summary>The payment information PayCare will send to, or the reason PayCare cannot &mdash;
    /// so "can this be confirmed" is never a guess the screen has to make.</summary>
    public string RouteSub { get; set; } = string.Empty;
    public string? BankAccount { get; set; }
    public string? BankAccountName { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? BankReference { get; set; }
    /// <summary>
    /// The part of the amount held back for IRD rather than paid to the payee.
    /// </summary>
    public decimal WithheldToIrd { get; set; }
    /// <summary>Each named check with what it found &mdash; the one thing the queue row cannot
    /// say first, because more than one can be wrong at once and "Blocked" on its own names none
    /// of them.</summary>
    public List<QueueCheck> Checks { get; set; } = [];
    /// <summary>How many invoices today's file put this claim on. More than one is the same claim
    /// twice, which <c>DataImportService</c>'s duplicate rule blocks on &mdash; so this is what the
    /// queue shows when there are several, rather than waiting for the file to be refused.</summary>
    public int DocumentCount { get; set; }
    /// <summary>The one rule for what a claim is worth, decided period by period &mdash; see
    /// <see cref="Raldalio.Applications.Funding.FundingService.GetClaimPaymentAsync"/>.</summary>
    public ClaimReviewRule ReviewRule { get; set; }
    /// <summary>The one limit the rule sets &mdash; the week's total, or one claim, which
    /// <see cref="ReviewRule"/> says which.</summary>
    public decimal? ReviewLimit { get; set; }
    /// <summary>The one period the rule counts within &mdash; the same session, today, or this week.</summary>
    public ClaimReviewPeriod? ReviewPeriod { get; set; }
    /// <summary>
    /// Set once the claim is in a direct-credit run.
    /// </summary>
    public int? DirectCreditId { get; set; }
    public string? DirectCreditReference { get; set; }
    /// <summary>Who is waiting on this, held before send. Null once it is in payment.</summary>
    public DateTime? ConfirmedOn { get; set; }
    public string? ConfirmedByName { get; set; }
    /// <summary>What the claim <em>was</em> when it was held &mdash; who wrote it, or who had it
    /// sent back where it started. Null for the great run that never was announced, where the
    /// claim is still where the rules put it. Together with <see cref="State"/> being
    /// PaymentOnHold, this is what lets the queue put a claim back to this stage when it is
    /// released.</summary>
    public ClaimHoldStage? HoldStage { get; set; }
    /// <summary>The status the claim was actually on (Prepared or Funded), where we saw it
    /// written down. Null otherwise.</summary>
    public ServiceClaimStatus? HeldAtStatus { get; set; }
    /// <summary>
    /// The hold fields below are set together when a claim is held.
    /// </summary>
    public string? HoldReason { get; set; }
    public string? HoldNote { get; set; }
    public DateTime? HoldLookAgainOn { get; set; }
    public string? HeldByName { get; set; }
    public DateTime? HeldOn { get; set; }
    /// <summary>Refused outright &mdash; not held for later, not queued to be sent, simply not
    /// paying at all. See <see cref="DenyReason"/> for why.</summary>
    public string? DenyReason { get; set; }
    public string? DenyNote { get; set; }
    /// <summary>The stage the claim was at when it was refused &mdash; shown once it's done.</summary>
    public ClaimHoldStage? DeniedStage { get; set; }
    public string? DeniedByName { get; set; }
    public DateTime? DeniedOn { get; set; }
    /// <summary>The client's day right now &mdash; which fortnight it falls in and which of
    /// its days is today &mdash; so the screen can show "second week, day 9".</summary>
    public ClientFortnight Fortnight { get; set; }
    /// <summary>When the Invoicer said this claim can be sent before its fortnight is over &mdash;
    /// null when nobody has, which is the normal case.</summary>
    public DateTime? AdvanceApprovedOn { get; set; }
    /// <summary>Who said it, so the finance team can see for themselves.</summary>
    public string? AdvanceApprovedByName { get; set; }
    /// <summary>Why it was agreed &mdash; what the financier can look at when the team asks.</summary>
    public string? AdvanceReason { get; set; }
}

/// <summary>A claim being judged against the rules <em>now</em>, for a screen that has not saved
/// it yet &mdash; so the list can say "ready to send" or "on hold" before anything is created.
/// The same answer <see cref="Raldalio.Application.Funding.FundingService.GetClaimPaymentAsync"/>
/// gives once the claim exists.</summary>
public class DraftClaimCheckRequest
{
    /// <summary>Passed only when the screen still holds the claim's own id &mdash; what keeps this
    /// answer agreeing with a full validation one once the account has a charged claim against it,
    /// where that same rule reads the account's own sibling claims without ever seeing this one.</summary>
    public int? ClaimId { get; set; }
    /// <summary>
    /// The account the draft claim is checked against.
    /// </summary>
    public int ServiceDocumentId { get; set; }
    /// <summary>Passed once the screen has an id for the payment information &mdash; what lets the
    /// check say which payee is missing, not just that there is one.</summary>
    public int? PaymentInformationId { get; set; }
    public string? PayeeName { get; set; }
    public DateTime ClaimStartDate { get; set; }
    public DateTime ClaimEndDate { get; set; }
    /// <summary>
    /// The draft's amount, dates and purpose, checked exactly as a saved claim would be.
    /// </summary>
    public decimal Amount { get; set; }
    public FundingPurpose FundingPurpose { get; set; }
    public string? Reference { get; set; }
    public InvoiceAddressedTo InvoiceAddressedTo { get; set; }
    /// <summary>
    /// Tells the check whether the draft already has a supporting document.
    /// </summary>
    public bool HasDocument { get; set; }
}

/// <summary>Why a claim is being put ahead of its fortnight &mdash; evidence, not a boolean, so
/// the record says what was agreed and why rather than just that something was.</summary>
public class AdvanceClaimRequest
{
    /// <summary>
    /// Reason and Note are both kept, so the record shows why the advance was agreed.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}

public class ApplyCreditRequest
{
    /// <summary>
    /// The claim the client's credit is applied to.
    /// </summary>
    public int ClaimId { get; set; }
}

public class ConfirmClaimsRequest
{
    /// <summary>
    /// Defaults to empty, in which case no claims are touched.
    /// </summary>
    public int[] ClaimIds { get; set; } = [];
    /// <summary>False for "actually send those back to preparing" &mdash; see <see cref="IFundingService.ReleaseClaimsAsync"/>.</summary>
    public bool Confirm { get; set; } = true;
}

/// <summary>Why a claim is not yet being sent (when and why it is held, and why it is coming off
/// hold &mdash; both mandatory, and an optional note against <see cref="Reason"/>). See
/// <see cref="ReleaseClaimsRequest"/>.</summary>
public class HoldClaimRequest
{
    /// <summary>Both optional: hold for only as long as they say.</summary>
    public DateTime? LookAgainOn { get; set; }
    /// <summary>
    /// Reason is required and Note is optional, and both default to empty.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}

public class DenyClaimRequest
{
    /// <summary>
    /// Reason is required, and Note adds any detail.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}

public class CorrectClaimRequest
{
    /// <summary>
    /// The corrected purpose and dates for the claim.
    /// </summary>
    public FundingPurpose Purpose { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}

/// <summary>What rule the Invoicer has decided about claims &mdash; see <see cref="ClaimReviewRule"/>.
/// <see cref="Limit"/>'s meaning depends on <see cref="Rule"/>.</summary>
public class SetClaimReviewRuleRequest
{
    /// <summary>
    /// How Limit is read depends on this rule.
    /// </summary>
    public ClaimReviewRule Rule { get; set; }
    /// <summary>The limit the <see cref="Rule"/> sets &mdash; the most a client gets
    /// paid in one <see cref="Period"/>, or the most any one claim is paid, depending on which rule
    /// this is. Ignored where <see cref="Rule"/> is <see cref="ClaimReviewRule.Everything"/>.</summary>
    public decimal? Limit { get; set; }
    /// <summary>A single claim may never wait past this period's end &mdash; see
    /// <see cref="Raldalio.Core.Funding.PaymentQueue.ShouldSendAt"/>. Null switches the
    /// window off, so a held claim can wait as long as it takes.</summary>
    public ClaimReviewPeriod? Period { get; set; }
}

/// <summary>One run's files as they are <em>recorded</em> &mdash; which is the only way to read a
/// run's status. Preparing and exported are states of the files, never lost; from confirming on, the run's
/// status says where the file lives. Read-through, nothing kept.</summary>
public class DirectCreditRowDto
{
    public int Id { get; set; }
    public string? Reference { get; set; }
    /// <summary>
    /// StatusWord is the display wording for Status.
    /// </summary>
    public DirectCreditStatus Status { get; set; }
    public string StatusWord { get; set; } = string.Empty;
    /// <summary>
    /// Lines, Claims and BankRows count different things. Several claims can be combined into one
    /// bank row.
    /// </summary>
    public int Lines { get; set; }
    public int Claims { get; set; }
    public int BankRows { get; set; }
    /// <summary>
    /// The sum of the run's claims.
    /// </summary>
    public decimal Total { get; set; }
    /// <summary>This run's range of dates &mdash; the oldest and newest its own claims pay for, so
    /// the list can show what actually differs between two runs rather than leaving that to be
    /// opened one at a time.</summary>
    public DateTime? ClaimsFrom { get; set; }
    public DateTime? ClaimsTo { get; set; }
    /// <summary>Who opened it &mdash; the operator, not the person who did the checking.</summary>
    public string? OpenedByName { get; set; }
    /// <summary>
    /// Filled as the run moves along, from opening, to making the file, to running it.
    /// </summary>
    public DateTime OpenedOn { get; set; }
    public string? FileMadeByName { get; set; }
    public DateTime? FileMadeOn { get; set; }
    public string? FileName { get; set; }
    public DateTime? ProcessingDate { get; set; }
    public string? RanByName { get; set; }
    public DateTime? RanOn { get; set; }
    /// <summary>
    /// Null until remittances have been sent.
    /// </summary>
    public int? RemittancesSent { get; set; }
}

/// <summary>One client's claim in a run &mdash; the same figures the authorisation's own list
/// carries, plus the service it is for and who it pays, which is what identifies the claim once
/// it is on its own.</summary>
public class DirectCreditClaimDto
{
    public int ClaimId { get; set; }
    /// <summary>Whose claim this was &mdash; the grouping the whole allocation-check hangs on.</summary>
    public int ServiceClientId { get; set; }
    public int? PaymentInformationId { get; set; }
    public int? ContractorId { get; set; }
    public DateTime ServiceStart { get; set; }
    public DateTime ServiceEnd { get; set; }
    /// <summary>
    /// The amount before GST, then the GST, then the invoiced total.
    /// </summary>
    public decimal AmountExcludingGst { get; set; }
    public decimal Gst { get; set; }
    public decimal Invoiced { get; set; }
    public bool PayeeGstRegistered { get; set; }
    /// <summary>
    /// Held back for IRD from what the payee receives.
    /// </summary>
    public decimal WithheldToIrd { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? BankAccount { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? Reference { get; set; }
    public DirectCreditRoute Route { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string ServiceCode { get; set; } = string.Empty;
    public string ServiceType { get; set; } = string.Empty;
    public string Purpose { get; set; } = string.Empty;
    public string PayeeName { get; set; } = string.Empty;
    /// <summary>
    /// Claims that share this key end up in the same bank row.
    /// </summary>
    public string BankRowKey { get; set; } = string.Empty;
    public string BankRowLabel { get; set; } = string.Empty;
    public string RouteWord { get; set; } = string.Empty;
}
