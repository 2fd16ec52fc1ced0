using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster {
	// A per-deployment label for what shifts are called.
	public class ApptClientShiftType {
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public int SortOrder { get; set; }
		public bool IsActive { get; set; } = true;
	}

	// How a legacy shift type maps onto this model.
	public class ApptLegacyTypeMap {
		/// <summary>
		/// Keyed by LegacyTypeId, so one mapping per legacy type.
		/// </summary>
		public int LegacyTypeId { get; set; }
		public string Name { get; set; } = "";

		public int? WorkKindId { get; set; }        // FK -> ApptWorkKinds.id

		/// <summary>
		/// Outcome, LeaveTypeId and BlockReasonId are nullable, so a legacy type can map to a visit
		/// outcome, a leave type or a block reason, or to none.
		/// </summary>
		public VisitOutcome? Outcome { get; set; }
		public int? LeaveTypeId { get; set; }          // ApptLeaveTypes.Id
		public int? BlockReasonId { get; set; }        // ApptBlockReasons.Id
		/// <summary>
		/// NotPaid, NotBilled and NoKm turn off pay, billing and kilometres for mapped shifts.
		/// </summary>
		public bool NotPaid { get; set; }
		public bool NotBilled { get; set; }
		public bool NoKm { get; set; }
		/// <summary>
		/// Removed marks a legacy type that no longer maps.
		/// </summary>
		public bool Removed { get; set; }
		public string? Note { get; set; }
		/// <summary>
		/// Holds extra legacy attributes as a raw number.
		/// </summary>
		public long Attributes { get; set; }
		public HolidayDecision? HolidayDecision { get; set; }
		public int PayrollCodeId { get; set; }
	}
}
