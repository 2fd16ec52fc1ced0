/*
 * Entity that holds one shift's kilometre method and figures, tied to the shift by ShiftId, with
 * no Id property of its own.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A shift's kilometres.
	public class ApptShiftKm {
		public int ShiftId { get; set; }
		public KmMethod Method { get; set; }
		public decimal? ManualKm { get; set; }
		public int? AltPlaceId { get; set; }
		public string? AltEventId { get; set; }
		public string? Reason { get; set; }
		/// <summary>
		/// Claimed and approved extra kilometres are kept as separate nullable figures.
		/// </summary>
		public decimal? ExtraKmClaimed { get; set; }
		public decimal? ExtraKmApproved { get; set; }
		public ExtraKmDecision? ExtraDecision { get; set; }
		public int? DecidedBy { get; set; }
		public DateTime DecidedAt { get; set; }
	}
}
