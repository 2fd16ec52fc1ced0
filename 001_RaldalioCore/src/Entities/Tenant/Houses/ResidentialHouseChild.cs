/*
 * Defines the abstract HouseRecord base, which gives each derived entity an int Id, a legacy key,
 * created/modified/deleted audit fields, a soft-delete flag with reason, and a Source defaulting
 * to RecordProvenance.Act. Four entities then build on it. They are weekly hours for a client from
 * a start date, a room in a house, a client placement in a house with an optional room, and a
 * checklist item done against a placement.
 */
using Raldalio.Core.Houses;
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    /// <summary>
    /// Abstract, so it cannot be instantiated; subclasses get these fields by inheritance.
    /// </summary>
    public abstract class HouseRecord
    {
        public int Id { get; set; }

        public string LegacyKey { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }

        /// <summary>
        /// IsDeleted is a plain flag. DeletedAt, DeletedBy and DeleteReason are separate nullable
        /// fields, and nothing here sets them together with it.
        /// </summary>
        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int? DeletedBy { get; set; }

        public string DeleteReason { get; set; }

        public RecordProvenance Source { get; set; } = RecordProvenance.Act;
    }

    public class ResidentialClientHours : HouseRecord
    {
        public int ClientId { get; set; }

        public DateTime FromDate { get; set; }

        public decimal? HoursPerWeek { get; set; }

        public string Note { get; set; }
    }

    public class ResidentialRoom : HouseRecord
    {
        public int HouseId { get; set; }

        public string Label { get; set; } = "";

        public string Notes { get; set; }

        /// <summary>
        /// New rooms default to RoomAvailability.Available.
        /// </summary>
        public RoomAvailability Availability { get; set; } = RoomAvailability.Available;

        public string AccessibilityNotes { get; set; }
    }

    public class ResidentialPlacement : HouseRecord
    {
        public int ClientId { get; set; }

        public int HouseId { get; set; }

        /// <summary>
        /// Nullable, so a placement need not name a room.
        /// </summary>
        public int? RoomId { get; set; }

        public DateTime EntryDate { get; set; }

        /// <summary>
        /// Nullable, unlike EntryDate, so a placement can be recorded with no exit date.
        /// </summary>
        public DateTime? ExitDate { get; set; }

        public int? EndReasonId { get; set; }

        public string EndNote { get; set; }

        public int? ExitPrimaryTeamId { get; set; }

        public int? MovedFromPlacementId { get; set; }

        public string Notes { get; set; }

        public string LoadedValues { get; set; }
    }

    public class ResidentialPlacementCheck : HouseRecord
    {
        public int PlacementId { get; set; }

        public int ItemId { get; set; }

        public DateTime DoneAt { get; set; }

        public int? DoneBy { get; set; }

        public string LoadedValues { get; set; }
    }
}
