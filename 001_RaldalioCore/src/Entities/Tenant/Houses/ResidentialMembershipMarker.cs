/*
 * Four house-related entities. A membership marker links a user and team member to a house through
 * a driver type and id, with an adopted flag and an optional end time and reason. House and site
 * notes carry title, body, author, category, optional tier, idempotency key and soft-delete
 * fields. An absence is a HouseRecord holding a client's reason, start, and optional return date
 * and time.
 */
using Raldalio.Core.Houses;
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    /// <summary>
    /// Does not derive from HouseRecord and has no IsDeleted; EndedAt and EndedWhy are its only end
    /// fields.
    /// </summary>
    public class ResidentialMembershipMarker
    {
        public int Id { get; set; }

        public int HouseId { get; set; }

        public int UserId { get; set; }

        public int TeamMemberId { get; set; }

        public MembershipDriver DriverType { get; set; }

        public int DriverId { get; set; }

        public bool Adopted { get; set; }

        /// <summary>
        /// EndedAt and EndedWhy are both nullable and set separately; this class does not require
        /// one when the other has a value.
        /// </summary>
        public DateTime? EndedAt { get; set; }

        public MarkerEndReason? EndedWhy { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }

        public RecordProvenance Source { get; set; } = RecordProvenance.Act;
    }

    public class ResidentialHouseNote
    {
        public int Id { get; set; }

        public int HouseId { get; set; }

        public int AuthorId { get; set; }

        public string ActorName { get; set; }

        public DateTime WrittenAt { get; set; }

        public int CategoryId { get; set; }

        public int? NoteTierId { get; set; }

        /// <summary>
        /// A plain nullable string; this class does not enforce any uniqueness on it.
        /// </summary>
        public string IdempotencyKey { get; set; }

        /// <summary>
        /// LegacyEditedBy and LegacyKey appear on house notes but not on ResidentialSiteNote.
        /// </summary>
        public string LegacyEditedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int? DeletedBy { get; set; }

        public string LegacyKey { get; set; }

        /// <summary>
        /// Title and Body default to empty strings, so both are non-null on a new note.
        /// </summary>
        public string Title { get; set; } = "";

        public string Body { get; set; } = "";

        public RecordProvenance Source { get; set; } = RecordProvenance.Act;
    }

    public class ResidentialAbsence : HouseRecord
    {
        public int HouseId { get; set; }

        public int ClientId { get; set; }

        public int ReasonId { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// Times are held apart from the dates as nullable TimeSpan values, so a start or return
        /// date can be recorded without a time.
        /// </summary>
        public TimeSpan? StartTime { get; set; }

        public DateTime? ReturnDate { get; set; }

        public TimeSpan? ReturnTime { get; set; }

        public string Notes { get; set; }
    }

    /// <summary>
    /// Matches ResidentialHouseNote except that it is keyed by SiteId and lacks LegacyEditedBy and
    /// LegacyKey.
    /// </summary>
    public class ResidentialSiteNote
    {
        public int Id { get; set; }

        public int SiteId { get; set; }

        public int AuthorId { get; set; }

        public string ActorName { get; set; }

        public DateTime WrittenAt { get; set; }

        public int CategoryId { get; set; }

        public int? NoteTierId { get; set; }

        public string IdempotencyKey { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int? DeletedBy { get; set; }

        public string Title { get; set; } = "";

        public string Body { get; set; } = "";

        public RecordProvenance Source { get; set; } = RecordProvenance.Act;
    }
}
