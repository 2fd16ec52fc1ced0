/*
 * Plain data classes with get/set properties and no behaviour. The first is a per-reader
 * acknowledgement row tied to a house and to an item given by kind plus id. The others are a keyed
 * integer setting that may be scoped to a house, a house/reader clear time, and a handover alert
 * linking a check-in to a house, a staff member and an optional leader.
 */
using Raldalio.Core.Houses;
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    public class ResidentialBriefingReceipt
    {
        public int Id { get; set; }

        public int HouseId { get; set; }

        public int ReaderId { get; set; }

        public BriefingItemKind ItemKind { get; set; }

        /// <summary>
        /// ItemId is stored next to ItemKind, and only the two together locate the acknowledged
        /// item.
        /// </summary>
        public int ItemId { get; set; }

        public DateTime AcknowledgedAt { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }

        public bool IsDeleted { get; set; }

        public string LegacyKey { get; set; }

        /// <summary>
        /// Defaults to RecordProvenance.Act, so a receipt built without setting Source still
        /// carries that value.
        /// </summary>
        public RecordProvenance Source { get; set; } = RecordProvenance.Act;
    }

    public class ResidentialSetting
    {
        public int Id { get; set; }

        /// <summary>
        /// Initialised to an empty string, so a new setting's Key is non-null before assignment.
        /// </summary>
        public string Key { get; set; } = "";

        /// <summary>
        /// Nullable, so a setting row can exist with no house attached.
        /// </summary>
        public int? HouseId { get; set; }

        public int IntValue { get; set; }

        public DateTime ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }
    }

    public class ResidentialBriefingClear
    {
        public int HouseId { get; set; }

        public int ReaderId { get; set; }

        public DateTime ClearedAt { get; set; }
    }

    public class ResidentialHandoverAlert
    {
        public int Id { get; set; }

        public int CheckInId { get; set; }

        public int HouseId { get; set; }

        public int StaffId { get; set; }

        public DateTime CheckedInAt { get; set; }

        public int? LeaderId { get; set; }

        public DateTime AlertedAt { get; set; }

        /// <summary>
        /// Stays null until a resolution time is assigned.
        /// </summary>
        public DateTime? ResolvedAt { get; set; }
    }
}
