namespace Raldalio.Core.Entities.Tenant.Roster {
	/// <summary>
	/// A rule broken on purpose for a shift or a series, with the reason; ShiftId and SeriesId are
	/// both nullable.
	/// </summary>
	public class ApptOverride {
		public int Id { get; set; }
		public int? ShiftId { get; set; }
		public int? SeriesId { get; set; }
		public string Code { get; set; } = "";
		public string Reason { get; set; } = "";
		public string? Detail { get; set; }
		public int? ByUserId { get; set; }
		public DateTime At { get; set; }
	}

	// One setting a booking is checked against: a figure under a key, and when it takes effect.
	public class ApptSetting {
		/// <summary>
		/// Several rows may share a Key with different EffectiveFrom dates; pick the latest one not
		/// after the booking date.
		/// </summary>
		public int Id { get; set; }
		public string Key { get; set; } = "";
		public int IntValue { get; set; }
		public DateTime EffectiveFrom { get; set; }
		public DateTime SetAt { get; set; }
		public int? SetBy { get; set; }
	}
}
