/*
 * A single history row for a house, classified by Subject and Kind and optionally tied to a
 * person, a typed record, end and absence reasons and the acting user. Args and Note are free
 * text, and Source defaults to RecordProvenance.Act.
 */
using Raldalio.Core.Houses;
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    public class ResidentialHistory
    {
        /// <summary>
        /// A long key, unlike the int Ids of the other house entities.
        /// </summary>
        public long Id { get; set; }

        public int HouseId { get; set; }

        public HistorySubject Subject { get; set; }

        public int? PersonId { get; set; }

        public ResidentialHistoryKind Kind { get; set; }

        public DateTime? OccurredOn { get; set; }

        public HistoryRecordType? RecordType { get; set; }

        public int? RecordId { get; set; }

        public int? EndReasonId { get; set; }

        public int? AbsenceReasonId { get; set; }

        public string Args { get; set; }

        public string Note { get; set; }

        public int? ActorUserId { get; set; }

        public DateTime CreatedAt { get; set; }

        public RecordProvenance Source { get; set; } = RecordProvenance.Act;
    }
}
