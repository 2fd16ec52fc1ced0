/*
 * Records that an earlier and a later document were checked against each other for overlap, with a
 * keep reason, the check time and an optional checking user.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceOverlapCheck
    {
        public int Id { get; set; }
        public int EarlierDocumentId { get; set; }
        public int LaterDocumentId { get; set; }
        public ServiceOverlapKeepReason Reason { get; set; }
        public DateTime CheckedAt { get; set; }
        public int? CheckedByUserId { get; set; }
    }
}
