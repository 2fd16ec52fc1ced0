/*
 * Entity classes for standing bookings: a series row with its date span, dated versions that hold
 * the recurrence rule, the time and the assignments, and client rows attached to one version by
 * VersionId. Versions point at their series by SeriesId and each has its own EffectiveFrom, so one
 * series can hold several dated shapes. Client lists belong to a version, not to the series.
 */
using System;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A standing booking.
	public class ApptSeries {
		public int Id { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public int? LinkId { get; set; }
		/// <summary>
		/// System.Nullable of BookingRole is the same type as BookingRole?, so a series may have no
		/// role.
		/// </summary>
		public System.Nullable<BookingRole> Role { get; set; }
		public DateTime? EndedAt { get; set; }
		public int? EndedBy { get; set; }
		public string? EndReason { get; set; }
		public int? LegacyPatternId { get; set; }
		public int? LegacyTypeId { get; set; }
		public DateTime? PendingUntil { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
	}

	// The dated shape of a recurring series.
	public class ApptSeriesVersion {
		public int Id { get; set; }
		public int SeriesId { get; set; }
		public DateTime EffectiveFrom { get; set; }
		public DateTime AnchorDate { get; set; }
		public SeriesRuleType RuleType { get; set; }
		public byte WeekDays { get; set; }
		public byte? DayOfMonth { get; set; }
		public byte? WeekOfMonth { get; set; }
		public byte? Month { get; set; }
		/// <summary>
		/// Interval starts at 1 on a new instance, not 0.
		/// </summary>
		public short Interval { get; set; } = 1;
		public TimeSpan StartTime { get; set; }
		/// <summary>
		/// DurationMinutes is a short, so one occurrence can last at most 32767 minutes, about 546
		/// hours.
		/// </summary>
		public short DurationMinutes { get; set; }
		public int? WorkerId { get; set; }
		public int? WorkKindId { get; set; }      // ApptWorkKinds.Id
		public int? BlockReasonId { get; set; }  // BlockReasons.Id
		public int? MeetingPlaceId { get; set; }
		public int? EndMeetingPlaceId { get; set; }
		public int? ClientGroupId { get; set; }
		public System.Nullable<CoverPriority> CoverPriority { get; set; }
		public System.Nullable<OpenReason> OpenReason { get; set; }
		public System.Nullable<int> VacatedWorkerId { get; set; }
		public TravelOverride? TravelOverride { get; set; }
		public string? Notes { get; set; }
		public bool ByPhone { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
	}

	// One client in a series version.
	public class ApptSeriesVersionClient {
		public int Id { get; set; }
		public int VersionId { get; set; }
		public int ClientId { get; set; }
		public byte Position { get; set; }
		public System.Nullable<int> ServiceLineId { get; set; }
		/// <summary>
		/// Minutes and StartOffsetMinutes are nullable shorts, so each client row may leave them
		/// unset.
		/// </summary>
		public System.Nullable<short> Minutes { get; set; }
		public System.Nullable<short> StartOffsetMinutes { get; set; }
		public System.Nullable<int> ClientShiftTypeId { get; set; }
	}
}
