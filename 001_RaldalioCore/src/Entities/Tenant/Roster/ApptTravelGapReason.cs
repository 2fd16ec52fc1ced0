/*
 * Entity for a reason a worker gives for a gap between one end time and the next start. It carries
 * an IsDeleted flag with deletion stamps, and BeforeKey and AfterKey start as empty strings.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Roster {
	public class ApptTravelGapReason {
		public int Id { get; set; }
		public int WorkerId { get; set; }
		public DateTime PrevEnd { get; set; }
		public DateTime NextStart { get; set; }
		public Raldalio.Core.Roster.TravelGapReason Reason { get; set; }
		public string? Note { get; set; }
		public string BeforeKey { get; set; } = "";
		public string AfterKey { get; set; } = "";
		public DateTime CreatedAt { get; set; }
		public int CreatedBy { get; set; }
		public bool IsDeleted { get; set; }
		public DateTime? DeletedAt { get; set; }
		public int? DeletedBy { get; set; }
	}
}
