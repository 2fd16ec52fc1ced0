using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// An ask the worker has open, with one answer due.
	public class ApptTimesRequest {
		public int Id { get; set; }
		public int PersonId { get; set; }
		/// <summary>
		/// Date only is meant; the time part is not used.
		/// </summary>
		public DateTime DueDate { get; set; }      // the date the record is owed for
		public string? Message { get; set; }       // what the office asked the worker to confirm
		/// <summary>
		/// Answer and AnsweredAt come from the worker; ClosedAt and ClosedBy come from the office.
		/// </summary>
		public TimesRequestState State { get; set; }
		public DateTime RequestedAt { get; set; }
		public int RequestedBy { get; set; }
		public string? Answer { get; set; }
		public DateTime? AnsweredAt { get; set; }
		public DateTime? ClosedAt { get; set; }
		public int? ClosedBy { get; set; }
	}
}
