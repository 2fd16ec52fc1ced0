/*
 * Plain data row linking a form to an optional absence or shift, with a Take code, nullable
 * PriorState, PriorWorkerId and PriorHoliday values, and a creation time.
 */
namespace Raldalio.Core.Entities.Tenant.Roster
{
    public class ApptAbsenceFormsRow
    {
        public int Id { get; set; }
        public int FormId { get; set; }
        public int? AbsenceId { get; set; }
        public int? ShiftId { get; set; }
        public sbyte Take { get; set; }
        public sbyte? PriorState { get; set; }
        public int? PriorWorkerId { get; set; }
        public sbyte? PriorHoliday { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
