/*
 * Entity classes for roster setup lists: kinds of work with their pay, billing, travel and
 * check-in settings, tags, a join row that pairs a kind with a tag, leave types, and reasons a
 * worker's day can be blocked. Every class except the join row has a SortOrder and an IsActive
 * flag, and IsActive defaults to true.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	public class ApptWorkKind {
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public string Colour { get; set; } = "";
		public WorkCategory Category { get; set; }
		public WorkCheckIn CheckIn { get; set; }
		public WorkOnLeave OnLeave { get; set; }
		/// <summary>
		/// Paid, ShownToClient and CanRepeat default to true and every other bool defaults to
		/// false, so a new kind is paid, shown to the client and repeatable, and not billable,
		/// unless these are set.
		/// </summary>
		public bool Paid { get; set; } = true;
		public bool Billable { get; set; }
		public WorkPayCodeFrom PayCodeFrom { get; set; }
		public WorkKmPolicy KmPolicy { get; set; }
		public bool TravelApplies { get; set; }
		public WorkClientRule ClientRule { get; set; }
		public bool AtHouse { get; set; }
		public bool CountsTowardSite { get; set; }
		public bool ChangedFreely { get; set; }
		public bool TravelInside { get; set; }
		public bool NoCheckOutNote { get; set; }
		public bool DoneAtHome { get; set; }
		public bool OnTheDayCorrections { get; set; }
		public bool ShownToClient { get; set; } = true;
		public bool CanRepeat { get; set; } = true;
		public int SortOrder { get; set; }
		public bool IsActive { get; set; } = true;
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
	}

	public class ApptTypeTag {
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public bool Residential { get; set; }
		public bool OneClientSignIn { get; set; }
		public bool Office { get; set; }
		public int SortOrder { get; set; }
		public bool IsActive { get; set; } = true;
		public DateTime CreatedAt { get; set; }
		public int? CreatedBy { get; set; }
		public DateTime? ModifiedAt { get; set; }
		public int? ModifiedBy { get; set; }
	}

	/// <summary>
	/// A join row with no Id of its own that holds only a KindId and a TagId.
	/// </summary>
	public class ApptWorkKindTag {
		public int KindId { get; set; }
		public int TagId { get; set; }
	}

	public class ApptLeaveType {
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public bool Paid { get; set; }
		public int SortOrder { get; set; }
		public bool OpensNoCover { get; set; }
		/// <summary>
		/// SpendsBalance is nullable, so a leave type may name no payroll balance type.
		/// </summary>
		public Raldalio.Core.Payroll.LeaveBalanceType? SpendsBalance { get; set; }
		/// <summary>
		/// Abbreviation starts as an empty string, not null.
		/// </summary>
		public string Abbreviation { get; set; } = "";
		public bool IsActive { get; set; } = true;
	}

	// What a worker's day is blocked off for.
	public class ApptBlockReason {
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public BlockEnforcement Enforcement { get; set; }
		public BlockAppliesTo AppliesTo { get; set; }
		public int SortOrder { get; set; }
		public bool IsActive { get; set; } = true;
		public BlockReasonKind Kind { get; set; }
		public bool AddedHere { get; set; }
	}
}
