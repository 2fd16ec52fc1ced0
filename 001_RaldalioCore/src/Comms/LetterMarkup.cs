using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Comms;

/// <summary>
/// The letter markup: <c>**bold**</c>, <c>*italic*</c>, <c>#</c>/<c>##</c>/<c>###</c> headings,
/// <c>-</c> bullets, <c>N.</c> numbered lines and <c>[button words](https://url)</c> buttons, read off
/// the runs a letter is made of. Markers and emphasis are read one line at a time.
/// </summary>
public static partial class LetterMarkup
{
	public const string Bold    = "**";
	public const string Italic  = "*";
	public const string Heading = "# ";
	public const string Bullet  = "- ";

	/// <summary>Stands in for an image run in a line's text.</summary>
	private const char Atom = '￼';

	/// <summary>What a read-off bold marker is blanked to, so the italic reader does not see it. Any
	/// such character in a letter's own text is turned into a space first.</summary>
	private const char Spent = '\x01';

	[GeneratedRegex(@"^#{1,3}[ \t]+(?=\S)")]     private static partial Regex HeadingPrefix();
	[GeneratedRegex(@"^[ \t]*[-•*][ \t]+(?=\S)")] private static partial Regex BulletPrefix();
	[GeneratedRegex(@"^[ \t]*(?<n>[0-9]{1,3})[.)][ \t]+(?=\S)")] private static partial Regex NumberPrefix();
	/// <summary>
	/// The words may not hold brackets and run 1 to 60 characters; only https addresses count.
	/// </summary>
	[GeneratedRegex(@"^[ \t]*\[(?<words>[^\[\]]{1,60})\]\((?<url>https://[^\s()<>""]+)\)[ \t]*$")]
	private static partial Regex ButtonWhole();

	/// <summary>The pair <c>[words](url)</c> a button's line is written as.</summary>
	public static string ButtonLine(string words, string url) => $"[{words}]({url})";

	[GeneratedRegex(@"\*\*(?=[^\s*])(.+?)(?<=[^\s*])\*\*")]     private static partial Regex BoldPair();
	/// <summary>
	/// A star next to another star or a word character is not an italic marker, so "2*3*4" stays
	/// prose.
	/// </summary>
	[GeneratedRegex(@"(?<![*\w])\*(?=[^\s*])(.+?)(?<=[^\s*])\*(?![*\w])")] private static partial Regex ItalicPair();

	public static List<LetterLine> Lines(IReadOnlyList<MergeSegment> runs)
	{
		var lines = new List<LetterLine>();
		foreach (var group in Split(runs)) lines.Add(Read(group));
		return lines;
	}

	/// <summary>The whole letter as one string – lines joined with newlines, emphasis and markers
	/// gone, bullets and numbers written out.</summary>
	public static string Plain(IReadOnlyList<MergeSegment> runs,
	                           Func<MergeSegment, string>? atom = null)
	{
		// By default an image adds nothing to the plain text and any other run gives its own text.
		atom ??= r => r.Kind == MergeSegmentKind.Image ? "" : r.Text;
		var sb   = new StringBuilder();
		var all  = Lines(runs);
		for (var i = 0; i < all.Count; i++)
		{
			if (i > 0) sb.Append('\n');
			var line = all[i];
			// A button reads as its words followed by its address.
			if (line.Kind == LetterLineKind.Button)
			{
				// A button reads as "words: url".
				sb.Append(string.Concat(line.Spans.Select(x => x.Run.Text)).Trim()).Append(": ").Append(line.Url);
				continue;
			}
			if      (line.Kind == LetterLineKind.Bullet)   sb.Append("• ");
			else if (line.Kind == LetterLineKind.Numbered) sb.Append(line.Number.ToString(CultureInfo.InvariantCulture)).Append(". ");
			foreach (var span in line.Spans) sb.Append(span.Run.Kind == MergeSegmentKind.Text ? span.Run.Text : atom(span.Run));
		}
		return sb.ToString();
	}

	/// <summary>Splits the runs into lines at the newlines a text run holds; any other run stays whole
	/// in the line it falls in.</summary>
	private static List<List<MergeSegment>> Split(IReadOnlyList<MergeSegment> runs)
	{
		var lines = new List<List<MergeSegment>> { new() };
		foreach (var run in runs)
		{
			if (run.Kind != MergeSegmentKind.Text) { lines[^1].Add(run); continue; }
			// Windows line ends are folded first; an empty part still opens a new line, so
			// "a\n\nb" gives three lines, the middle one empty.
			var parts = run.Text.Replace("\r\n", "\n").Split('\n');
			for (var i = 0; i < parts.Length; i++)
			{
				if (i > 0) lines.Add(new List<MergeSegment>());
				// Empty parts add no run, so a blank line reads as a paragraph with no spans.
				if (parts[i].Length > 0) lines[^1].Add(run with { Text = parts[i] });
			}
		}
		return lines;
	}

	/// <summary>Reads one line's runs into a line and its spans, reading the markers and the emphasis
	/// off and keeping each non-text run as a span of its own.</summary>
	private static LetterLine Read(List<MergeSegment> raw)
	{
		var flat = new StringBuilder();
		var atomAt = new Dictionary<int, MergeSegment>();
		// Each non-text run becomes one Atom character, keyed by its position, so the regexes see
		// one character per image.
		foreach (var run in raw)
			if (run.Kind == MergeSegmentKind.Text) flat.Append(run.Text.Replace(Atom, ' ').Replace(Spent, ' '));
			else { atomAt[flat.Length] = run; flat.Append(Atom); }
		string s = flat.ToString();

		// A line that is nothing but a `[words](https://url)` pair, with no image in it, is a button.
		if (atomAt.Count == 0)
		{
			var whole = ButtonWhole().Match(s);
			if (whole.Success)
				return new LetterLine(LetterLineKind.Button,
				                      new[] { new LetterSpan(new MergeSegment(MergeSegmentKind.Text,
				                                                              whole.Groups["words"].Value.Trim())) },
				                      0, whole.Groups["url"].Value);
		}

		var kind  = LetterLineKind.Paragraph;
		var number = 0;
		var skip  = 0;
		// A heading is tried first, then a numbered line, then a bullet; `####` stays prose.
		if (HeadingPrefix().Match(s) is { Success: true } h) { kind = LetterLineKind.Heading; skip = h.Length; }
		else if (NumberPrefix().Match(s) is { Success: true } n) { kind = LetterLineKind.Numbered; number = int.Parse(n.Groups["n"].Value, CultureInfo.InvariantCulture); skip = n.Length; }
		else if (BulletPrefix().Match(s) is { Success: true } b) { kind = LetterLineKind.Bullet; skip = b.Length; }

		// These arrays are indexed from the end of the marker, so every position below is offset
		// by skip.
		var bareInEmph = new bool[s.Length - skip];
		var emphInEmph = new bool[s.Length - skip];
		var markAt     = new bool[s.Length - skip];
		var scan       = s[skip..].ToCharArray();
		// Bold is taken before italic; its markers are blanked out of what the italic reader sees.
		foreach (Match m in BoldPair().Matches(s[skip..]))
		{
			var g = m.Groups[1];
			for (var i = g.Index; i < g.Index + g.Length; i++) bareInEmph[i] = true;
			// The two characters of each "**" on either side are hidden and blanked, so "***a***"
			// leaves single stars for italic.
			foreach (var p in new[] { m.Index, m.Index + 1, g.Index + g.Length, g.Index + g.Length + 1 })
				{ markAt[p] = true; scan[p] = Spent; }
		}
		foreach (Match m in ItalicPair().Matches(new string(scan)))
		{
			var g = m.Groups[1];
			for (var i = g.Index; i < g.Index + g.Length; i++) emphInEmph[i] = true;
			markAt[m.Index] = true; markAt[g.Index + g.Length] = true;
		}

		// One span per stretch of one style, and one span apiece for each image run.
		var spans = new List<LetterSpan>();
		var run0  = new StringBuilder();
		var style = (Bold: false, Italic: false);
		void Flush()
		{
			if (run0.Length == 0) return;
			spans.Add(new LetterSpan(new MergeSegment(MergeSegmentKind.Text, run0.ToString()), style.Bold, style.Italic));
			run0.Clear();
		}
		for (var i = skip; i < s.Length; i++)
		{
			// Marker characters are dropped from the spans, but their positions still count toward
			// the text around them.
			if (markAt[i - skip]) continue;
			var next = (Bold: bareInEmph[i - skip], Italic: emphInEmph[i - skip]);
			// An image keeps the style of the stretch it sits in but always gets its own span,
			// splitting the text around it.
			if (atomAt.TryGetValue(i, out var atom)) { Flush(); spans.Add(new LetterSpan(atom, next.Bold, next.Italic)); continue; }
			// A new span starts only where bold or italic changes, so "a **b** c" gives three
			// spans.
			if (next != style) Flush();
			style = next; run0.Append(s[i]);
		}
		Flush();
		return new LetterLine(kind, spans, number);
	}
}
