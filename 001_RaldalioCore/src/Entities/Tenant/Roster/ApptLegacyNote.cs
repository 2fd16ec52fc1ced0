/*
 * Plain data row of free-text notes, internal notes and mileage notes for a legacy appointment,
 * with its recurrence code, optional shift, absence, worker and client ids, a start-to-end span
 * and a creation time.
 */
namespace Raldalio.Core.Entities.Tenant.Roster
{
    public class ApptLegacyNote
    {
        public int Id { get; set; }
        public int LegacyAppointmentId { get; set; }
        public byte RecurrenceType { get; set; }
        public int? ShiftId { get; set; }
        public int? AbsenceId { get; set; }
        public int? WorkerId { get; set; }
        public int? ClientId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Note { get; set; }
        public string InternalNotes { get; set; }
        public string MileageNotes { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
