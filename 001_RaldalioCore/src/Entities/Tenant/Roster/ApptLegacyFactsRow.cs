/*
 * Plain data row keyed by a legacy appointment id, with optional shift and absence ids, type,
 * status and recurrence codes, three mileage figures and an optional check-in id.
 */
namespace Raldalio.Core.Entities.Tenant.Roster
{
    public class ApptLegacyFactsRow
    {
        public int LegacyAppointmentId { get; set; }
        public int? ShiftId { get; set; }
        public int? AbsenceId { get; set; }
        public int LegacyTypeId { get; set; }
        public sbyte Status { get; set; }
        public sbyte RecurrenceType { get; set; }
        public float? Mileage { get; set; }
        public decimal? CalculatedMileageDirect { get; set; }
        public decimal? ApprovedMileage { get; set; }
        public int? CheckInId { get; set; }
    }
}
