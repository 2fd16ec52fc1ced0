/*
 * Entity for a named block of a worker's time from Start to End, with created, modified and
 * removed stamps whose nullable fields stay null until set, and an int Version.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Roster {
	public class ApptPlannedTime {
		public int Id { get; set; }
		public int WorkerId { get; set; }
        public string Name { get; set; } = "";
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public string? Notes { get; set; }
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
		public DateTime? RemovedAt { get; set; }
		public int? RemovedBy { get; set; }
		public int Version { get; set; }
	}
}
