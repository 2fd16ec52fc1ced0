/*
 * Entity that holds a person's lunch choice, with who set it and when.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	public class ApptStaffLunch {
		public int PersonId { get; set; }
		public LunchChoice Choice { get; set; }
		public DateTime SetAt { get; set; }
		public int SetBy { get; set; }
	}
}
