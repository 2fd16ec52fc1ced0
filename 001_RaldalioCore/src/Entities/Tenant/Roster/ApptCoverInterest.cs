using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A worker who said they could do it, and what the coordinator did about it.
	public class ApptCoverInterest {
		/// <summary>
		/// A worker's offer to cover a shift and how it went.
		/// </summary>
		public int Id { get; set; }
		public int ShiftId { get; set; }
		public int WorkerId { get; set; }
		public CoverInterestState State { get; set; }
		/// <summary>
		/// OfferedBy and OfferedAt are set when the shift is offered to the worker; ExpiresAt is
		/// when the offer lapses.
		/// </summary>
		public int? OfferedBy { get; set; }
		public DateTime? OfferedAt { get; set; }
		public DateTime? ExpiresAt { get; set; }
		/// <summary>
		/// AnsweredAt is the worker's reply to the offer.
		/// </summary>
		public DateTime? AnsweredAt { get; set; }
		public string? Note { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
	}
}
