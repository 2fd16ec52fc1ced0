/*
 * Entity classes for client groups: a group row, dated member rows that point at a group by
 * GroupId, and a travel flag held per client by ClientId alone. A new group is active and uses the
 * Even split mode unless the caller sets otherwise.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A named set of clients the office books as one.
	public class ApptClientGroup {
		public int Id { get; set; }
		public ClientGroupKind Kind { get; set; }
		public int? MeetingPlaceId { get; set; }
		public int? ResidentialHouseId { get; set; }
		public int? TeamId { get; set; }
		public string Name { get; set; } = "";
		public GroupSplitMode SplitMode { get; set; } = GroupSplitMode.Even;
		public bool IsActive { get; set; } = true;
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
	}

	public class ApptClientGroupMember {
		public int Id { get; set; }
		public int GroupId { get; set; }
		public int ClientId { get; set; }
		/// <summary>
		/// A membership starts on FromDate; a null ToDate leaves it with no end date.
		/// </summary>
		public DateTime FromDate { get; set; }
		public DateTime? ToDate { get; set; }
	}

	// Whether travel applies to a client's visits.
	public class ApptClientTravel {
		public int ClientId { get; set; }
		public bool TravelApplies { get; set; }
		public DateTime SetAt { get; set; }
		public int? SetBy { get; set; }
	}
}
