using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// One funder answer against the line it belongs to.
    ///
    /// <para>Deliberately NOT a second status on <see cref="InvoiceLine"/>: a line
    /// can be answered more than once — a second file, a correction — and "has it
    /// been answered" is the one fact the book cannot live without, so it has to
    /// survive that. This is Rules-to-Compliance Appendix A Pattern 2 (a separate
    /// fact kind), not a column that can only ever hold the latest answer.</para>
    /// </summary>
    public class InvoiceLineMatch
    {
        /// <summary>
        /// Rows are only ever added, so the latest answer does not replace an earlier one.
        /// </summary>
        public int Id { get; set; }

        public int InvoiceLineId { get; set; }

        /// <summary>Denormalised so "lines still waiting on a funder answer" is one index seek, not a join through claims and batches.</summary>
        public int InvoiceRunId { get; set; }

        /// <summary>What an auditor names when asking where a decision came from.</summary>
        public string? FileName { get; set; }

        /// <summary>
        /// The import time, which together with FileName tells which file each answer came from.
        /// </summary>
        public DateTime ImportedAt { get; set; }

        public int? ImportedBy { get; set; }

        public InvoiceMatchResult Result { get; set; }

        /// <summary>Empty when the row could not be read at all, reassociated or not.</summary>
        public string? FunderReference { get; set; }

        /// <summary>
        /// This is null where the funder's file carried no paid figure.
        /// </summary>
        public decimal? PaidAmount { get; set; }

        public string? Reason { get; set; }

        public string? ErrorCode { get; set; }

        /// <summary>1-based position inside the funder's file, 1:1 with ImportError.FunderLine.</summary>
        public int? FunderLineId { get; set; }

        public virtual InvoiceLine? Line { get; set; }
    }
}
