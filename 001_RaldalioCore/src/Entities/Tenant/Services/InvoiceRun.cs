using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// The periodic reconciliation that gathers a period's service activity into a pack of
    /// invoices and a sheet of lines for one person to review.
    /// </summary>
    public class InvoiceRun
    {
        public int Id { get; set; }

        /// <summary>Opaque token — never the integer.</summary>
        public string Reference { get; set; } = string.Empty;

        /// <summary>
        /// The run's stream decides which lines and rates apply.
        /// </summary>
        public InvoiceStream Stream { get; set; }

        /// <summary>What the funder asks us to quote on the invoice. Free text.</summary>
        public string? FunderInvoiceNumber { get; set; }

        public DateTime PeriodStart { get; set; }

        public DateTime PeriodEnd { get; set; }

        /// <summary>
        /// A new run starts as Generated.
        /// </summary>
        public InvoiceRunStatus Status { get; set; } = InvoiceRunStatus.Generated;

        /// <summary>NULL for the whole-organisation pack.</summary>
        public int? ContractId { get; set; }

        public bool IsTopUp { get; set; }

        /// <summary>
        /// This defaults to Raised. A reinvoice run also names its source run in ReinvoiceOfRunId.
        /// </summary>
        public InvoiceRunOrigin Origin { get; set; } = InvoiceRunOrigin.Raised;

        public int? ReinvoiceOfRunId { get; set; }

        /// <summary>
        /// The year-end reconciliation of under-billing pass, when non-null this pass
        /// is the dedicated catch-up pass against the named prior year Run, rather than a regular
        /// funding cycle. The Under-Billed Hours Report reads this to list and select
        /// only the named year's still-open under-billing, entirely separate from the
        /// regular per-period selection (`ClaimPassThrough`). Null on every
        /// ordinary pass, which behaves exactly as before this column.
        /// </summary>
        public int? CatchUpOfRunId { get; set; }

        /// <summary>Net of GST.</summary>
        public decimal SubTotal { get; set; }

        public decimal Gst { get; set; }

        /// <summary>
        /// This should equal SubTotal plus Gst.
        /// </summary>
        public decimal Total { get; set; }

        public DateTime GeneratedAt { get; set; }

        public int? GeneratedBy { get; set; }

        /// <summary>Set when marked invoiced, which also freezes every line.</summary>
        public DateTime? InvoicedAt { get; set; }

        public int? InvoicedBy { get; set; }

        public string? Notes { get; set; }

        /// <summary>Which export VALIDATED this run's pack. Null until then.</summary>
        public byte? SourceKind { get; set; }

        /// <summary>The validated export's row id.</summary>
        public int? SourceId { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        /// <summary>
        /// Runs are soft-deleted, so queries over runs should filter out rows where this is true.
        /// </summary>
        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int? DeletedBy { get; set; }

        public virtual ICollection<InvoiceLine> Lines { get; set; } = [];

        public virtual ICollection<InvoiceAlert> Alerts { get; set; } = [];
    }

    /// <summary>One row on the period's alert list.</summary>
    public class InvoiceAlert
    {
        /// <summary>
        /// This is one alert row belonging to a run.
        /// </summary>
        public int Id { get; set; }

        public int InvoiceRunId { get; set; }

        public int? ClientId { get; set; }

        /// <summary>"The closed end of the roster: a worker's 13–19h after the 16th overran."</summary>
        public string What { get; set; } = string.Empty;

        public string? Why { get; set; }

        public decimal? Amount { get; set; }

        /// <summary>The agreement the item refers to, where one is involved — carried so an alert can open that agreement.</summary>
        public int? ServiceDocumentId { get; set; }

        /// <summary>
        /// How THIS alert is settled. Null on every alert written before that
        /// column existed, which is the honest answer: nothing decided what to do with
        /// them then, so they are not backfilled into an action that never happened.
        ///
        /// <para>A column rather than being parsed out of <see cref="What"/> — the
        /// register is written for a reader, and matching on its wording would silently
        /// stop deciding the moment someone edits a sentence. The same reason the headers
        /// have their own.</para>
        /// </summary>
        public InvoiceAlertAction? Action { get; set; }

        /// <summary>
        /// This is set when the alert is written with its run.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        public virtual InvoiceRun? Run { get; set; }
    }
}
