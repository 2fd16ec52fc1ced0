/*
 * Entity that holds one reusable name per row, tied to a worker by WorkerId; a new row starts
 * active.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A worker's reusable event names.
	public class ApptPlannedName {
		public int Id { get; set; }
		public int WorkerId { get; set; }
		public string Name { get; set; } = "";
		public DateTime LastUsedAt { get; set; }
		public bool IsActive { get; set; } = true;
	}
}
