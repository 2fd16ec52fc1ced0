/*
 * Plain data row giving a visit a processing status code, the time it was marked and a MarkedBy
 * code.
 */
namespace Raldalio.Core.Entities.Tenant.Roster
{
    public class ApptVisitProcessingRow
    {
        public int VisitId { get; set; }
        public sbyte ProcessingStatus { get; set; }
        public DateTime MarkedAt { get; set; }
        public sbyte MarkedBy { get; set; }
    }
}
