namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// One service claim behind an invoice line, with the exact amount it contributed
    /// (migration 000330).
    ///
    /// <para>This is the same shape <see cref="InvoiceLineAppointment"/> has always
    /// been, one table over. These rows say which claims an invoice line IS, and the
    /// claim ledger answers the rest.</para>
    /// </summary>
    public class InvoiceLineClaim
    {
        public int Id { get; set; }

        /// <summary>
        /// The Amount values on these rows should add up to what the line draws from claims.
        /// </summary>
        public int InvoiceLineId { get; set; }

        /// <summary>
        /// This is a claim id only; the Claim navigation is loaded in code.
        /// </summary>
        public int ServiceClaimId { get; set; }

        /// <summary>Dollars and cents, not units.</summary>
        public decimal Amount { get; set; }

        /// <summary>Navigation loaded in code (TENANT FK-TRAP).</summary>
        public virtual InvoiceLine? Line { get; set; }

        /// <summary>Navigation loaded in code (TENANT FK-TRAP).</summary>
        public virtual ServiceClaim? Claim { get; set; }
    }
}
