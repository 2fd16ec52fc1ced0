/*
 * Entity classes for teams of bookings: a group row, member rows that tie each shift to a group by
 * GroupId at a byte Position, a repeat template that holds the same team settings from a FromDate,
 * and rows that tie that template to series by RepeatId with a day offset. A group points back at
 * its template through RepeatId and RepeatDate.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A team and its members. The team's worker stays on the booking row; the members are
	// named here.
	public class ApptGroup {
		public int Id { get; set; }
		public ApptGroupKind Kind { get; set; }
		public string? Name { get; set; }
		public int WorkerId { get; set; }
		public bool OneCheckIn { get; set; }      // one check-in covers the team
		public bool SplitTravel { get; set; }
		public GroupTravelCap? TravelCap { get; set; }
		public GroupShareSplit? ShareSplit { get; set; }
		public GroupShareCharge? ShareCharge { get; set; }
		public int? RepeatId { get; set; }
		public DateTime? RepeatDate { get; set; }
		public DateTime? EndedAt { get; set; }
		public int? EndedBy { get; set; }
		/// <summary>
		/// Version is a plain int that is 0 on a new instance, and nothing in these classes changes
		/// it.
		/// </summary>
		public int Version { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
	}

	public class ApptGroupMember {
		public int Id { get; set; }
		public int GroupId { get; set; }
		public int ShiftId { get; set; }
		public byte Position { get; set; }
		/// <summary>
		/// System.Nullable of short is the same type as short?, so a member's share can be left
		/// null; a set value can be at most 32767 minutes.
		/// </summary>
		public System.Nullable<short> ShareMinutes { get; set; }
		public DateTime AddedAt { get; set; }
		public int? AddedBy { get; set; }
	}

	public class ApptGroupRepeat {
		public int Id { get; set; }
		public ApptGroupKind Kind { get; set; }
		public string? Name { get; set; }
		public bool OneCheckIn { get; set; }
		public bool SplitTravel { get; set; }
		public GroupTravelCap? TravelCap { get; set; }
		public GroupShareSplit? ShareSplit { get; set; }
		public GroupShareCharge? ShareCharge { get; set; }
		public DateTime FromDate { get; set; }
		public DateTime? EndedAt { get; set; }
		public int? EndedBy { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
	}

	public class ApptGroupRepeatSeries {
		public int Id { get; set; }
		public int RepeatId { get; set; }
		public int SeriesId { get; set; }
		public byte DayOffset { get; set; }
		public byte Position { get; set; }
	}
}
