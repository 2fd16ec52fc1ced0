namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>One adjustment-leg contribution behind an invoice line.</summary>
    public class InvoiceLineLeg
    {
        /// <summary>
        /// Each row records how much one adjustment leg contributed, in dollars.
        /// </summary>
        public int Id { get; set; }

        public int InvoiceLineId { get; set; }

        /// <summary>
        /// This is a plain id with no navigation, and the AdjustmentLeg record lives elsewhere.
        /// </summary>
        public int AdjustmentLegId { get; set; }

        /// <summary>Dollars and cents, not units.</summary>
        public decimal Amount { get; set; }

        public virtual InvoiceLine? Line { get; set; }
    }
}
