namespace EvtaRel.UI.Profile;

/// <summary>
/// One tab in the profile's section nav. Count is the section's item count; Word is an optional
/// display form used instead of the count. CountText carries whichever of the two the tab holds.
/// GlyphFor returns the glyph name for a tab key.
/// </summary>
public sealed record ProfileTab(string Key, string Label, int? Count = null, string? Word = null)
{
	/// <summary>
	/// Word takes precedence over Count, so a tab holding both shows the word. Null when neither is
	/// set, so the tab shows no badge.
	/// </summary>
	public string? CountText => Word ?? Count?.ToString();
	/// <summary>
	/// Unknown keys return null rather than a default glyph. Matching is exact and case-sensitive,
	/// and "roster" and "timesheets" share the calendar glyph.
	/// </summary>
	public static string? GlyphFor(string key) => key switch
	{
		"dashboard" => "dashboard",
		"information" => "info",
		"roster" => "calendar",
		"hr" => "person",
		"training" => "cap",
		"payroll" => "card",
		"leave" => "hours",
		"services" => "check",
		"health" => "heart",
		"funding" => "money",
		"taxis" => "car",
		"onboarding" => "home",
		"offboarding" => "out",
		"logins" => "key",
		"history" => "clock",
		"plan" => "outline",
		"notes" => "note",
		"journals" => "quote",
		"supervisions" => "meet",
		"forms" => "form",
		"documents" => "document",
		"timesheets" => "calendar",
		_ => null,
	};
}
