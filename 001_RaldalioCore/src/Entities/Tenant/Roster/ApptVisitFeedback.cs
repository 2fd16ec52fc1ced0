/*
 * Entity for a client's feedback on one shift.
 */
namespace Raldalio.Core.Entities.Tenant.Roster {
	public class ApptVisitFeedback {
		public int Id { get; set; }
		public int ShiftId { get; set; }
		public int ClientId { get; set; }
		/// <summary>
		/// Rating is a nullable byte, so it can be left out; when it is set, it lies between 0 and
		/// 255.
		/// </summary>
		public byte? Rating { get; set; }
		public bool NoShow { get; set; }
		public Raldalio.Core.Roster.VisitFeedbackReason Reasons { get; set; }
		public bool ContactMe { get; set; }
		public string? Comment { get; set; }
		public int ByUserId { get; set; }
		public DateTime At { get; set; }
		public DateTime? ChangedAt { get; set; }
		public int? LegacyCheckInId { get; set; }
	}
}
