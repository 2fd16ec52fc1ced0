using Microsoft.JSInterop;

// ───────────────────────────────────────────────────────────────
// EditorTrail — names an EDIT sitting by its flow.
//
// A sitting is the time from opening an edit to leaving it. Its flow name is
// a normalised, hyphen-joined name; the page script is told when a sitting's
// edit is saved or kept.
// ───────────────────────────────────────────────────────────────

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>Switch and naming helpers for the edit sitting log.</summary>
public static class EditorTrail
{
	/// <summary>
	/// Longest flow name that goes up — a longer name is cut to this length
	/// and loses any trailing hyphen.
	/// </summary>
	public const int FlowLength = 60;

	/// <summary>
	/// Whether edit sittings are reported. Off, <see cref="Saved"/> and
	/// <see cref="Kept"/> tell the page script nothing.
	/// </summary>
	public static bool On { get; set; }

	private static readonly char[] Splitters = { ' ', ':', '-', '_', '/', '.' };

	/// <summary>
	/// Glue <c>prefix</c> and <c>key</c> into a single flow name, lower-cased,
	/// words joined by <c>-</c>. Words are split on spaces, colons, hyphens,
	/// underscores, slashes and dots; words made only of digits are dropped.
	/// Only a–z and 0–9 survive. A name that is empty or does not begin with a
	/// letter is not a flow and gives <c>null</c>.
	///
	/// <see cref="Flow"/> is pure, so nothing here depends on a running client.
	/// </summary>
	public static string? Flow(string prefix, string? key = null)
	{
		var name = new System.Text.StringBuilder();
		// Prefix and key are joined by a space, so a null key splits away and adds no word.
		foreach (var token in $"{prefix} {key}".Split(Splitters, StringSplitOptions.RemoveEmptyEntries))
		{
			// Checked before filtering, so "v2" keeps "v2" but "42" vanishes whole.
			if (token.All(char.IsDigit)) continue;
			// Non-ASCII letters are filtered out, so "Zoné" becomes "zon" and a token of only such
			// letters is skipped.
			var word = new string(token.ToLowerInvariant().Where(c => c is >= 'a' and <= 'z' or >= '0' and <= '9').ToArray());
			if (word.Length == 0) continue;
			if (name.Length > 0) name.Append('-');
			name.Append(word);
		}
		// A name led by a digit word such as "2nd" is rejected, since a flow must start with a
		// letter.
		if (name.Length == 0 || name[0] is < 'a' or > 'z') return null;
		// Cutting can end on a joining hyphen; trimming it keeps the name from ending "-".
		return name.Length > FlowLength ? name.ToString(0, FlowLength).TrimEnd('-') : name.ToString();
	}

	/// <summary>
	/// Tells the page script that a sitting's edit was <b>saved</b>.
	/// Fire-and-forget: a failed call must never block the screen.
	/// </summary>
	public static void Saved(IJSRuntime js, string? flow)
	{
		// The JavaScript function name must match what the page script defines.
		Tell(js, "ggTrail.saved", flow);
	}

	/// <summary>
	/// Tells the page script that a sitting was <b>kept</b>.
	/// Fire-and-forget: a failed call must never block the screen.
	/// </summary>
	public static void Kept(IJSRuntime js, string? flow)
	{
		Tell(js, "ggTrail.kept", flow);
	}

	private static void Tell(IJSRuntime js, string what, string? flow)
	{
		// Checked before starting any task, so when off or without a flow no interop call is made.
		if (!On || string.IsNullOrEmpty(flow)) return;
		// Discarded deliberately; TellAsync catches its own faults, so the dropped task never
		// surfaces an exception.
		_ = TellAsync(js, what, flow);
	}

	private static async Task TellAsync(IJSRuntime js, string what, string flow)
	{
		// Swallows interop faults, such as a disconnected circuit or missing script function, so
		// they never reach the screen.
		try { await js.InvokeVoidAsync(what, flow); }
		catch { /* swallow */ }
	}
}

/// <summary>What an edit sitting has measured, as it goes.</summary>
public sealed class EditorSitting
{
	/// <summary>The flow name — <c>edit-kit-bins-zone-aisle-block</c>.</summary>
	public string Flow { get; set; } = string.Empty;

	/// <summary>How long the sitting was open, in ms.</summary>
	public long Ms { get; set; }

	/// <summary>Whether the edit was saved.</summary>
	public bool Saved { get; set; }

	/// <summary>
	/// Whether anything in the sitting was touched. A sitting neither touched
	/// nor saved is counted as opened-only, never as abandoned.
	/// </summary>
	public bool Touched { get; set; }

	/// <summary>Each field visited in the sitting, with its visits and time.</summary>
	public List<EditorSittingField> Fields { get; set; } = new();

	/// <summary>Scroll direction reversals in the sitting.</summary>
	public int Reversals { get; set; }

	/// <summary>Where each jump came from and went to, with how often it was made.</summary>
	public List<EditorSittingJump> Jumps { get; set; } = new();
}

/// <summary>One field's measurements in a sitting — # of visits, time dwelled, whether it was left blank.</summary>
public sealed class EditorSittingField
{
	/// <summary>The field's name — a stable identifier like <c>zone</c> or <c>save</c>.</summary>
	public string Key { get; set; } = string.Empty;

	/// <summary>The order of the first visit, for relative order of fields in the sitting.</summary>
	public int Order { get; set; }

	/// <summary>How many discrete visits to this field.</summary>
	public int Visits { get; set; }

	/// <summary>Accumulated time at the field, in ms.</summary>
	public long Ms { get; set; }

	/// <summary>
	/// Whether the field was left blank. Null when the screen didn't account for it.
	/// </summary>
	public bool? Blank { get; set; }
}

/// <summary>One jump's count between a source and a destination.</summary>
public sealed class EditorSittingJump
{
	/// <summary>Where the jump came FROM.</summary>
	public string From { get; set; } = string.Empty;

	/// <summary>Where the jump went TO.</summary>
	public string To { get; set; } = string.Empty;

	/// <summary>How many times this exact jump occurred.</summary>
	public int Count { get; set; }
}
