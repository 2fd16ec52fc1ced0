using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A worker's or client's request, and the office's decision on it.
	public class ApptAvailabilityRequest {
		public int Id { get; set; }
		public int PersonId { get; set; }            // worker or client, per personkind
		public AbsencePersonKind PersonKind { get; set; }
		public AvailabilityAsk Act { get; set; }
		/// <summary>
		/// Payload holds the details of the ask as text, and Summary a readable line for it.
		/// </summary>
		public string Payload { get; set; } = "";
		public string Summary { get; set; } = "";
		public string? Note { get; set; }
		/// <summary>
		/// DecidedAt, DecidedBy and DecisionNote stay null until the office decides.
		/// </summary>
		public AvailabilityAskState State { get; set; }
		public DateTime RequestedAt { get; set; }
		public int RequestedBy { get; set; }
		public DateTime? DecidedAt { get; set; }
		public int? DecidedBy { get; set; }
		public string? DecisionNote { get; set; }
		/// <summary>
		/// ResultKey stays null until the decision produces a result.
		/// </summary>
		public string? ResultKey { get; set; }
	}
}
