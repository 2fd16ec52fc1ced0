/*
 * Entity classes for car use: a car on one shift, a car kept on a series over a span from FromDate
 * to ToDate, and dated rows that hold a series car back from a single occurrence through
 * SeriesCarId.
 */
namespace Raldalio.Core.Entities.Tenant.Roster {
	// A car for one booking.
	public class ApptShiftCar {
		public int Id { get; set; }
		public int ShiftId { get; set; }
		public int PropertyItemId { get; set; }
		public int? PropertyBookingId { get; set; }
		/// <summary>
		/// ExtraMinutes starts at 15 on a new instance in both car classes; because it is a short,
		/// it can be at most 32767.
		/// </summary>
		public short ExtraMinutes { get; set; } = 15;
		public bool AllDay { get; set; }
		public DateTime AssignedAt { get; set; }
		public int? AssignedBy { get; set; }
	}

	// A standing series' car.
	public class ApptSeriesCar {
		public int Id { get; set; }
		public int SeriesId { get; set; }
		public DateTime FromDate { get; set; }
		public DateTime? ToDate { get; set; }
		public int PropertyItemId { get; set; }
		public int? OfficeId { get; set; }
		public short ExtraMinutes { get; set; } = 15;
		public bool AllDay { get; set; }
		/// <summary>
		/// ThereMinutes and BackMinutes start at 0 unless they are set.
		/// </summary>
		public short ThereMinutes { get; set; }
		public short BackMinutes { get; set; }
		public DateTime AssignedAt { get; set; }
		public int? AssignedBy { get; set; }
		public DateTime? EndedAt { get; set; }
		public int? EndedBy { get; set; }
	}

	// A standing car allocation held back from one date.
	public class ApptSeriesCarSkip {
		public int Id { get; set; }
		public int SeriesCarId { get; set; }
		public DateTime OccurrenceDate { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
	}
}
