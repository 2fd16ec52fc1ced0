using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// One client's line on an invoice run, in the shape the reviewer thinks about the work.
    /// </summary>
    public class InvoiceLine
    {
        /// <summary>
        /// Opening validation decisions. <see cref="InvoiceLineDisposition.OnInvoice"/> is the ordinary state on every
        /// run that predates these headers.
        /// </summary>
        public InvoiceLineDisposition Disposition { get; set; } = InvoiceLineDisposition.OnInvoice;

        public int Id { get; set; }

        public int InvoiceRunId { get; set; }

        /// <summary>Denormalised off the client so the sheet survives a rename.</summary>
        public int ClientId { get; set; }

        public string? ClientName { get; set; }

        public string? Nhi { get; set; }

        public int? ServiceLineId { get; set; }

        public int? ServiceDocumentId { get; set; }

        public int? ContractId { get; set; }

        /// <summary>
        /// How the reviewer reads the line, and the three alert rows don't: what was asked for,
        /// who swapped it, where the column points. "Rostered — a worker banked 9h (variation to
        /// swap 4h Fri)" is one row here, and three rows on the alert list.
        /// </summary>
        public string? SubjectLabel { get; set; }

        /// <summary>
        /// This is the start of the half-open corridor, paired with the exclusive LineEnd.
        /// </summary>
        public DateTime LineStart { get; set; }

        /// <summary>Exclusive like everything else in the corridor.</summary>
        public DateTime LineEnd { get; set; }

        /// <summary>
        /// This is the hours on the line and should equal the sum of its Appointments' Hours.
        /// </summary>
        public decimal Volume { get; set; }

        /// <summary>The actual method, not the Units→(15% admin→15% GST) chain. Null where the stream has no rate — new station; reactive.</summary>
        public decimal? Rate { get; set; }

        /// <summary>Roster Monthly only, never a separate number.</summary>
        public decimal? ExcessHoursBanked { get; set; }

        /// <summary>Net of GST.</summary>
        public decimal Amount { get; set; }

        /// <summary>"All of the client's allowance", "shifts from May 2", "10h of a worker's excess". Null and the kind word is enough.</summary>
        public string? Why { get; set; }

        /// <summary>
        /// DecidedBy and DecidedAt record who settled the Disposition and when.
        /// </summary>
        public int? DecidedBy { get; set; }

        public DateTime? DecidedAt { get; set; }

        /// <summary>Set where the hours were paid from a banked credit rather than raised now. Null when they were raised fresh.</summary>
        public int? CreditId { get; set; }

        /// <summary>
        /// How many credit hours this line banked instead of raised now, set the moment
        /// the reviewer chose that. The hours themselves are still on the line — they are work
        /// done; the decision is where they were paid from.
        /// </summary>
        public decimal? TakenFromCredit { get; set; }

        /// <summary>
        /// What the line was raised at, and what this corrects.
        /// Null on every ordinary line, so what a run answered
        /// before this change is unmoved.
        ///
        /// <para>Kept deliberately as ONE pair of columns rather than the
        /// two the design proposed (<c>CorrectionType</c>,
        /// <c>SupersedesInvoiceLineId</c>, with a second pair to be added
        /// later): with one value, two might as well not exist.</para>
        /// </summary>
        public int? SourceLineId { get; set; }

        /// <summary>
        /// What the funder did with this line, reconciled from its payment
        /// file. Null on every run that isn't lodged and reconciled
        /// — every run before this change, and every line lodged the old way.
        ///
        /// <para>Deliberately not an <c>On*</c>-prefixed <c>*Id</c>: Npgsql
        /// decides a foreign key by that shape, the same trap that would be
        /// walked into if this were <c>OnInvoice...</c>.</para>
        /// </summary>
        public InvoiceMatchResult? FunderResult { get; set; }

        /// <summary>What the funder said, when it said. Null where the funder went silent.</summary>
        public string? FunderCode { get; set; }

        public string? FunderReason { get; set; }

        /// <summary>What the reviewer did with a rejected or observed line.</summary>
        public RejectionRoute? RejectionRoute { get; set; }

        /// <summary>Who routed the line — the credit that travels with the action.</summary>
        public int? RouteBy { get; set; }

        /// <summary>
        /// RouteBy and RouteAt are set together. A null RouteBy is what keeps a line eligible for
        /// reinvoice.
        /// </summary>
        public DateTime? RouteAt { get; set; }

        /// <summary>
        /// Set on the new draft line a re-invoice placed on a fresh run, naming the line
        /// it replaces. The link runs one way — the routed line carries no
        /// pointer back, because the reinvoice filter (<c>RouteBy IS NULL</c>) is what
        /// stops the same line being re-invoiced twice, not a flag.
        /// </summary>
        public int? ReinvoiceOfLineId { get; set; }

        /// <summary>
        /// The stamp on THIS line that the reviewer moved the service dates, so
        /// the outgoing invoice carries the dates they last looked at rather than the
        /// ones the computer first produced — <i>"what was asked for"</i>. Null on
        /// every line that was never moved: null IS the stamp of a line still at its
        /// computed dates, which is why this needs no seeding, no flag and no backfill.
        ///
        /// <para>Stamped by whoever moved the dates, the same shape as
        /// <see cref="DecidedBy"/> — a line can change hands after the reviewer who decided
        /// it, and naming somebody else as the decider would be wrong.</para>
        /// </summary>
        public int? DatesChangedBy { get; set; }

        /// <summary>
        /// This is set together with DatesChangedBy and stays null on lines whose dates were never
        /// moved.
        /// </summary>
        public DateTime? DatesChangedAt { get; set; }

        /// <summary>
        /// The same stamp the dates have, for an edited amount, which can be
        /// changed with or without the dates — so it gets its own pair rather than being
        /// folded into the one above. Stamps only the dollar amount; the hours, the method
        /// and the rate are untouched, which is what <see cref="AmountReason"/> explains.
        /// </summary>
        public int? AmountChangedBy { get; set; }

        /// <summary>
        /// This is set together with AmountChangedBy. AmountReason is required whenever it is set.
        /// </summary>
        public DateTime? AmountChangedAt { get; set; }

        /// <summary>
        /// Why the reviewer changed the amount. Required wherever the amount itself
        /// is edited, and nowhere else: it is what makes the changed amount <i>"becoming
        /// authoritative without overwriting the computed answer"</i>, because the rate, the
        /// method and the hours stay exactly as the proof produced them while the
        /// dollar figure on the invoice is the one that moves.
        /// </summary>
        public string? AmountReason { get; set; }

        /// <summary>
        /// The amount the funder paid in EXCESS of what was claimed — its file carried
        /// more than this line's claim, which pays nothing. Stamped from the import, never
        /// typed (that would mislead one run's worked example into every run). Null on every
        /// exact payment — and on every run lodged before this change.
        /// </summary>
        public decimal? OverFunding { get; set; }

        /// <summary>
        /// The amount that settled a shortfall — the gap between what was claimed and
        /// what the narrative of <see cref="FunderReason"/> proved applied. Stamped by the
        /// reviewer who decided it, never typed, and separate from <see cref="OverFunding"/>:
        /// settling a shortfall PAYS the gap, conceding an over leaves the entitlement as the
        /// ceiling. Null on every exact payment, and on every run lodged before this change.
        /// </summary>
        public decimal? ShortfallSettled { get; set; }

        /// <summary>
        /// Written when the line is created.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        public virtual InvoiceRun? Run { get; set; }

        public virtual ICollection<InvoiceLineLeg> Legs { get; set; } = [];

        /// <summary>
        /// The service claims behind this line (migration 000330).
        /// </summary>
        public virtual ICollection<InvoiceLineClaim> Claims { get; set; } = [];

        /// <summary>
        /// There can be many funder answers per line. FunderResult holds the reconciled state,
        /// while these rows keep every answer.
        /// </summary>
        public virtual ICollection<InvoiceLineMatch> Matches { get; set; } = [];

        /// <summary>
        /// The citable standing for this line — one row per appointment, with the hours
        /// that appointment contributed. Navigation loaded explicitly (TENANT FK-TRAP); the
        /// UI reads these rows, never the costing rules.
        /// </summary>
        public virtual ICollection<InvoiceLineAppointment> Appointments { get; set; } = [];
    }

    /// <summary>
    /// The citable standing of one invoice line: one underlying appointment and how many
    /// hours of it the line contributed. Total Hours is therefore the SUM of these
    /// rows, so every figure traces to its source the same way the claim ledger's does
    /// — and the same UI renders both.
    /// </summary>
    public class InvoiceLineAppointment
    {
        public int Id { get; set; }

        /// <summary>
        /// This is the parent line. The hours on these rows should add up to the line's Volume.
        /// </summary>
        public int InvoiceLineId { get; set; }

        public int AppointmentId { get; set; }

        /// <summary>Hours this appointment contributed to the line.</summary>
        public decimal Hours { get; set; }

        /// <summary>Navigation loaded in code (TENANT FK-TRAP).</summary>
        public virtual InvoiceLine? Line { get; set; }
    }
}
