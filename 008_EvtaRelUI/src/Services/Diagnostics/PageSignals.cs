// ───────────────────────────────────────────────────────────────
// PageSignals — button presses on a page, deduped by the button's name,
// with how many of them left nothing, plus the names of the buttons seen.
// ───────────────────────────────────────────────────────────────

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>One screen's button: what it was called there, and how its presses fell out.</summary>
public sealed class PageSignal
{
	/// <summary>The kind of signal.</summary>
	public string Kind { get; set; } = string.Empty;

	/// <summary>The button's own name.</summary>
	public string Key { get; set; } = string.Empty;

	/// <summary>Extra context, if any.</summary>
	public string? Detail { get; set; }

	/// <summary>How many times it was pressed.</summary>
	public int N { get; set; }

	/// <summary>Of those, the presses that left nothing.</summary>
	public int Empty { get; set; }

	/// <summary>Of the empty, the ones the screen said were unanswerable.</summary>
	public int Unpicked { get; set; }
}

/// <summary>
/// What one sitting's page signals carry up — the tally of presses, and the
/// names of the buttons that have been hit.
/// </summary>
public sealed class PageSignals
{
	/// <summary>The button presses, one entry per button.</summary>
	public List<PageSignal> Items { get; set; } = new();

	/// <summary>Every button name that has been hit.</summary>
	public List<string> Seen { get; set; } = new();
}
