namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>Direct appointment link for a service-generation/funding-run line.</summary>
    public class GenerationLineAppointment
    {
        /// <summary>
        /// This link table carries no hours; the per-appointment hours live on
        /// InvoiceLineAppointment instead.
        /// </summary>
        public int Id { get; set; }
        public int GenerationLineId { get; set; }
        /// <summary>
        /// This holds only ids, with no navigation properties.
        /// </summary>
        public int AppointmentId { get; set; }
    }
}
