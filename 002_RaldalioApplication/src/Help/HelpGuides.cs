/*
 * Loads the help guides (HTML) and reference sheets (Markdown) embedded as manifest resources, and
 * serves them by screen, tab and reader. Load reads every guide resource once, Parse turns each
 * header comment into a HelpGuide, and the sorted list is cached in _all; For, Find and Phone all
 * filter that list. Body and Text return one guide's markup after Cut has removed what the reader
 * fails, and Reference joins a centre's sheet pages, which Sections then splits into numbered,
 * searchable pieces. The Centres map links id prefixes to centres and drives CentreOfId,
 * ReferenceFiles and PrefixByCentre; Pieces, GoLinks and StrayLinks deal with the go-line links
 * inside guides.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Raldalio.Application.Help;

/// <summary>
/// The help guides (<c>.html</c>) and reference sheets (<c>.md</c>) embedded in
/// the assembly. A guide's id is its resource name without prefix and extension.
/// </summary>
public static partial class HelpGuides
{
	/// <summary>The centre of guides that apply to the whole program.</summary>
	public const string GeneralCentre = "Using Raldalio";

	/// <summary>The centre of the Work screen's guides.</summary>
	public const string WorkCentre = "Your work";

	/// <summary>The centre of the Phone guides.</summary>
	public const string PhoneCentre = "Phone";

	/// <summary>The reference sheet prefix for each centre, keyed by centre.</summary>
	private static Dictionary<string, string> Prefixes()
	{
		// Runs while PrefixByCentre is initialised, which comes after Centres in this file, so
		// Centres is already filled when it is read here.
		Dictionary<string, string> prefixes = new(StringComparer.Ordinal);
		foreach ((string prefix, string centre) in Centres)
		{
			// TryAdd keeps one prefix per centre: if two prefixes ever named the same centre, the
			// later one would be ignored rather than throwing.
			prefixes.TryAdd(centre, prefix);
		}
		return prefixes;
	}

	/// <summary>The resource name prefix of the guides.</summary>
	private const string GuidePrefix = "Raldalio.Application.Help.Guides.";

	/// <summary>The resource name prefix of the reference sheets.</summary>
	private const string ReferencePrefix = "Raldalio.Application.Help.Reference.";

	/// <summary>The longest a reference section may be before it is split further.</summary>
	public const int SectionLength = 12000;

	/// <summary>The reference sheet prefix of a centre; none for an unknown centre.</summary>
	public static string PrefixOf(string centre) => centre is null || !PrefixByCentre.TryGetValue(centre, out string prefix) ? null : prefix;

	/// <summary>The guides of the Phone centre.</summary>
	public static IReadOnlyList<HelpGuide> Phone => All.Where(g => g.Centre == PhoneCentre).ToList();

	/// <summary>
	/// Another centre whose guides also apply to a screen's tab; the tab is
	/// taken from the screen's name when not given. None where there is none.
	/// </summary>
	public static string AlsoCentre(string screen, string tab) => (tab ??= TabOf(screen)) is null || !ShowsCentre.TryGetValue((CentreOf(screen), tab.ToLowerInvariant()), out string centre) ? null : centre;

	/// <summary>The centre shown alongside a centre's tab.</summary>
	private static readonly IReadOnlyDictionary<(string Centre, string Tab), string> ShowsCentre = new Dictionary<(string, string), string>
	{
		// Tabs are keyed lower-case because AlsoCentre lower-cases the tab; for example "Profile ·
		// Roster" gives centre "Profile" and tab "roster", and so "Roster".
		[("Profile", "roster")] = "Roster",
	};

	/// <summary>Every guide, in display order.</summary>
	public static IReadOnlyList<HelpGuide> All => _all.Value;

	/// <summary>The guides loaded once, on first use.</summary>
	private static readonly Lazy<IReadOnlyList<HelpGuide>> _all = new(Load);

	/// <summary>Guides of other centres that also belong on a centre's tab.</summary>
	private static readonly IReadOnlyDictionary<(string Centre, string Tab), string[]> AlsoOn = new Dictionary<(string, string), string[]>
	{
		// Ids are resolved through Find, and any id with no guide is dropped by OfType in For, so
		// a stale id here hides nothing and throws nothing.
		[("Profile", "roster")] = ["roster-changing", "roster-off-sick", "roster-cancel", "roster-supervision"],
		[("Profile", "supervisions")] = ["roster-supervision"],
	};

	/// <summary>One guide by its id, ignoring case; none if there is no such guide.</summary>
	public static HelpGuide Find(string id) => All.FirstOrDefault(g => string.Equals(g.Id, id, StringComparison.OrdinalIgnoreCase));

	/// <summary>
	/// The guides a reader may read for a screen: those for its tab, the rest
	/// of its centre, and the general ones.
	/// </summary>
	public static HelpGuideList For(string screen, string tab, HelpReader reader)
	{
		// Screen names are mapped through SameCentre, so "House · Notes" looks up the
		// "Residential" guides.
		string centre = CentreOf(screen);
		// General guides are always returned, whatever the screen, but only those the reader may
		// read.
		List<HelpGuide> everyone = All.Where(g => g.Centre == GeneralCentre && reader.MayRead(g)).ToList();
		// On a general screen the centre list stays empty so the general guides are not listed
		// twice.
		List<HelpGuide> centred = centre == GeneralCentre ? [] : All.Where(g => string.Equals(g.Centre, centre, StringComparison.Ordinal) && reader.MayRead(g)).ToList();
		// With no tab, every readable guide of the centre goes in the first list and the second
		// list is empty.
		if ((tab ??= TabOf(screen)) is null)
		{
			return new HelpGuideList(centre, centred, [], everyone);
		}
		// A guide with no tabs in its header counts as belonging to every tab of its centre.
		List<HelpGuide> here = centred.Where(g => g.Tabs.Count == 0 || g.Tabs.Contains(tab, StringComparer.OrdinalIgnoreCase)).ToList();
		// Guides of other centres that belong on this tab are added too.
		if (AlsoOn.TryGetValue((centre, tab.ToLowerInvariant()), out string[] ids))
		{
			// The Contains check stops a guide that is already on the tab from appearing twice.
			here.AddRange(ids.Select(Find).OfType<HelpGuide>().Where(g => reader.MayRead(g) && !here.Contains(g)));
		}
		// The second list is exactly the centre's guides that failed the tab test above, so each
		// centred guide lands in one list only.
		return new HelpGuideList(centre, here, centred.Where(g => !(g.Tabs.Count == 0 || g.Tabs.Contains(tab, StringComparer.OrdinalIgnoreCase))).ToList(), everyone);
	}

	/// <summary>
	/// The centre named by a screen's name (the part before " · "), mapped to
	/// its centre where spelled differently; empty for an empty name.
	/// </summary>
	public static string CentreOf(string screen)
	{
		// Null and blank names give the empty string, which matches no centre.
		if (string.IsNullOrWhiteSpace(screen))
		{
			return string.Empty;
		}
		// The separator is the three characters space, middle dot, space; without it the whole
		// name is the centre.
		int apart = screen.IndexOf(" · ", StringComparison.Ordinal);
		string name = apart < 0 ? screen : screen[..apart];
		// Names missing from SameCentre are returned unchanged as the centre.
		return SameCentre.GetValueOrDefault(name, name);
	}

	/// <summary>The tab part of a screen's name, lower-cased with spaces as dashes; none where there is no tab.</summary>
	public static string TabOf(string screen) => string.IsNullOrWhiteSpace(screen)
		? null
		: screen.IndexOf(" · ", StringComparison.Ordinal) is >= 0 and int at
		? screen[(at + 3)..].Replace(' ', '-').ToLowerInvariant()
		: null;

	/// <summary>One guide's HTML, cut to what the reader may see when a reader is given.</summary>
	public static string Html(string id, HelpReader reader = null) => Body(id, reader);

	/// <summary>One guide's words as plain text, without its go lines and pictures.</summary>
	public static string Text(string id, HelpReader reader = null)
	{
		// Body has already cut the guide to the reader and appended any tour steps, so the text
		// covers the same content as the HTML.
		string html = Body(id, reader);
		if (html is null)
		{
			return null;
		}
		// Go lines must go before tags are stripped, or their labels would survive as stray words.
		html = WithoutGoLinks(html).ReplaceLineEndings("\n");
		// Pictures are removed with their content, because their inner text and markup are not
		// readable words.
		html = Regex.Replace(html, @"<svg\b.*?</svg>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		html = Regex.Replace(html, @"<span class=""tt"">[^<]*</span>", string.Empty, RegexOptions.IgnoreCase);
		html = Regex.Replace(html, @"<h[2-6][^>]*>", "\n\n## ", RegexOptions.IgnoreCase);
		html = Regex.Replace(html, @"<li[^>]*>", "\n- ", RegexOptions.IgnoreCase);
		html = Regex.Replace(html, @"</(p|h[2-6]|ul|ol|div)>", "\n", RegexOptions.IgnoreCase);
		html = Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
		// Closing spans become a space so words in neighbouring spans do not run together.
		html = Regex.Replace(html, @"</span>", " ", RegexOptions.IgnoreCase);
		// Tags are stripped before entities are decoded, so an encoded "&lt;" in the words becomes
		// "<" and is not then taken for a tag.
		html = WebUtility.HtmlDecode(Regex.Replace(html, @"<[^>]+>", string.Empty));
		html = Regex.Replace(html, @"[ \t]+", " ");
		// Removes spaces left in front of punctuation by the steps above, so "word ." becomes
		// "word.".
		html = Regex.Replace(html, @" +([,.;:!?)])", "$1");
		html = Regex.Replace(html, @" *\n *", "\n");
		// Runs of three or more newlines shrink to one blank line, leaving paragraphs and "## "
		// headings apart.
		return Regex.Replace(html, @"\n{3,}", "\n\n").Trim();
	}

	/// <summary>One centre's reference sheet, all its pages joined; none for a centre without one.</summary>
	public static string Reference(string centre) => Reference(centre, null);

	/// <summary>
	/// One centre's reference sheet, cut to the sections the reader may see;
	/// none for a centre without one or one the reader has no access to.
	/// </summary>
	public static string Reference(string centre, HelpReader reader)
	{
		// A null reader skips the access check and Cut then only drops needs comments; pages that
		// are empty after cutting are left out of the join.
		return reader is not null && !reader.CentreOn(centre) ? null
			: ReferenceFiles(centre) is { Count: > 0 } pages
			? string.Join("\n\n", pages.Select(f => Cut(f.Text, reader, HeadingLevel).Trim()).Where(t => t.Length > 0))
			: null;
	}

	/// <summary>
	/// Each section of a centre's reference sheet that is restricted, with its
	/// heading (the line before the needs comment) and what it needs.
	/// </summary>
	public static IEnumerable<(string Heading, IReadOnlyList<string> Needs)> ReferenceNeeds(string centre)
	{
		// Reads the uncut pages, so every restricted section is listed whatever the reader may
		// see.
		foreach ((_, string text) in ReferenceFiles(centre))
		{
			string[] lines = text.ReplaceLineEndings("\n").Split('\n');
			// Starts at the second line because the heading is taken from the line before the
			// needs comment, so a needs comment on a page's first line is never reported.
			for (int next = 1; next < lines.Length; next++)
			{
				Match needed = SectionNeeds().Match(lines[next]);
				if (needed.Success)
				{
					// "## Pay rates" gives "Pay rates"; if the line before is not a heading, that
					// line is reported as it stands.
					yield return (lines[next - 1].TrimStart('#', ' '), SplitNeeds(needed.Groups[1].Value));
				}
			}
		}
	}

	/// <summary>
	/// The pages of a centre's reference sheet: its main page, then each part
	/// its header names that exists, each without its header comment.
	/// </summary>
	public static IReadOnlyList<(string Prefix, string Text)> ReferenceFiles(string centre)
	{
		// A reverse lookup of Centres by value; when nothing matches, the default pair's Key is
		// null.
		string prefix = Centres.FirstOrDefault(c => string.Equals(c.Value, centre, StringComparison.Ordinal)).Key;
		// With no main page the centre has no sheet at all, whatever parts exist.
		if (prefix is null || Read(ReferencePrefix + prefix + ".md") is not { } main)
		{
			return [];
		}
		// The main page comes first and its parts follow in the order its header lists them.
		List<(string, string)> pages = [(prefix, WithoutHeader(main))];
		// Parts are read from the main page's raw text, because WithoutHeader removed the header
		// comment that lists them.
		foreach (string part in ReferencePartsOf(main))
		{
			// A listed part with no resource is skipped without error.
			if (Read(ReferencePrefix + prefix + "-" + part + ".md") is { } text)
			{
				pages.Add((prefix + "-" + part, WithoutHeader(text)));
			}
		}
		return pages;
	}

	/// <summary>The parts a reference sheet's header comment lists; none where there is no such list.</summary>
	public static IReadOnlyList<string> ReferencePartsOf(string text)
	{
		// The header must be the first thing in the text apart from whitespace.
		Match head = Regex.Match(text, @"^\s*<!--(.*?)-->", RegexOptions.Singleline);
		// The parts list runs up to the next "|" so that header fields after it are left out.
		Match parts = head.Success ? Regex.Match(head.Groups[1].Value, @"parts:\s*([^|]*)", RegexOptions.Singleline) : Match.Empty;
		// "<!-- reference: x | parts: pay, leave -->" gives ["pay", "leave"]; commas and any
		// whitespace both separate names.
		return parts.Success ? parts.Groups[1].Value.Split([',', '\n', '\r', ' ', '\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : [];
	}

	/// <summary>The names of every embedded reference page, sorted.</summary>
	public static IReadOnlyList<string> ReferenceFileNames => typeof(HelpGuides).Assembly.GetManifestResourceNames()
		.Where(n => n.StartsWith(ReferencePrefix, StringComparison.Ordinal) && n.EndsWith(".md", StringComparison.Ordinal))
		.Select(n => n[ReferencePrefix.Length..^".md".Length])
		.Order(StringComparer.Ordinal)
		.ToList();

	/// <summary>A page's text without its reference header comment.</summary>
	private static string WithoutHeader(string text) => Regex.Replace(text, @"^\s*<!--\s*reference:.*?-->\s*", string.Empty, RegexOptions.Singleline);

	/// <summary>The level of a Markdown heading line; 0 for any other line.</summary>
	private static int HeadingLevel(string line)
	{
		// Counts the leading "#" characters.
		int depth = 0;
		while (depth < line.Length && line[depth] == '#')
		{
			depth++;
		}
		// A level counts only with a space after the hashes: "### Pay" gives 3, while "###Pay" and
		// a bare "###" give 0.
		return depth > 0 && depth < line.Length && line[depth] == ' ' ? depth : 0;
	}

	/// <summary>A comma-separated needs list, trimmed and without empty entries.</summary>
	private static string[] SplitNeeds(string needs) => needs.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

	/// <summary>A line that is only a needs comment.</summary>
	[GeneratedRegex(@"^\s*<!--\s*needs:\s*(.*?)\s*-->\s*$")]
	private static partial Regex SectionNeeds();

	/// <summary>The centres that have a reference sheet.</summary>
	public static IReadOnlyList<string> CentresWithReference => Centres.Values.Where(c => Reference(c) is not null).ToList();

	/// <summary>The centre each id and reference prefix stands for.</summary>
	public static readonly IReadOnlyDictionary<string, string> Centres = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		["app"] = GeneralCentre,
		["dashboard"] = "Dashboard",
		["to-do-list"] = "To do list",
		["mail"] = "Skywire",
		["people"] = "People",
		["profile"] = "Profile",
		["assessment"] = "Assessment",
		["teams"] = "Teams",
		["roster"] = "Roster",
		["residential"] = "Residential",
		["forms"] = "Forms",
		["policies"] = "Policies",
		["property"] = "Property",
		["funding"] = "Funding",
		["payments"] = "Payments",
		["agreements"] = "Service agreements",
		["payroll"] = "Payroll",
		["comms"] = "Comms",
		["governance"] = "Governance",
		["visitors"] = "Visitors",
		["meetings"] = "Meetings",
		["admin"] = "Admin",
		["demo"] = "Demo",
		["faults"] = "Faults",
		["organisations"] = "Organisations",
		["settings"] = "Settings",
		["work"] = WorkCentre,
		["phone"] = PhoneCentre,
	};

	/// <summary>The reference prefix of each centre.</summary>
	private static readonly IReadOnlyDictionary<string, string> PrefixByCentre = Prefixes();

	/// <summary>Screen names that belong to a centre of another name.</summary>
	private static readonly IReadOnlyDictionary<string, string> SameCentre = new Dictionary<string, string>(StringComparer.Ordinal)
	{
		["People list"] = "People",
		["My team"] = "Teams",
		["House"] = "Residential",
		["House note"] = "Residential",
		["Site"] = "Residential",
		["Policy"] = "Policies",
	};

	/// <summary>The guides that come first, in this order.</summary>
	private static readonly string[] Order =
	[
		"roster-views", "roster-cards", "roster-shift", "roster-check-in", "roster-team", "roster-adding", "roster-changing", "roster-moving", "roster-groups", "roster-cancel",
		"roster-off-sick", "roster-availability", "roster-availability-asking", "roster-open", "roster-open-asking", "roster-leave", "roster-hours", "roster-cover", "roster-team-hours", "roster-review",
		"roster-km", "roster-client-feedback", "roster-closed-period", "roster-timesheets", "roster-holidays", "roster-history", "roster-pool-cars", "roster-supervision", "roster-supervision-yours",
	];

	/// <summary>
	/// One guide's HTML without its header and comments, cut to the reader's
	/// sections when a reader is given; a tour has its steps appended.
	/// </summary>
	private static string Body(string id, HelpReader reader = null)
	{
		// Reads the raw resource, so an id with no guide file gives null even if it appears in
		// lists elsewhere.
		string html = Read(GuidePrefix + id + ".html");
		if (html is null)
		{
			return null;
		}
		// Only the first header match is removed, and this happens before cutting so the header's
		// needs field is never read as a section gate.
		html = Header().Replace(html, string.Empty, 1);
		if (reader is not null)
		{
			// Cutting must come before comments are removed, because Cut finds the restricted
			// parts through their needs comments.
			html = Parts(html, reader);
		}
		// Removes every other comment, including the steps block, which is added back below as
		// headings for tours only.
		html = Regex.Replace(html, @"<!--.*?-->", string.Empty, RegexOptions.Singleline).Trim();
		HelpGuide guide = Find(id);
		// Only tours get their steps appended; an id that has a file but no parsed guide returns
		// its HTML as is.
		if (guide is null || guide.Walk != HelpWalk.Tour)
		{
			return html;
		}
		// A tour's steps are added, each under a heading of its own.
		return html + string.Concat(guide.StepsFor(reader).Select(s =>
			$"\n<h2>{WebUtility.HtmlEncode(s.Title)}</h2>\n"
			+ $"<p>{WebUtility.HtmlEncode(s.Body)}</p>"));
	}

	/// <summary>A guide's HTML cut to the sections the reader may see.</summary>
	public static string Parts(string text, HelpReader reader)
	{
		// Uses HTML heading levels, so sections end at h2 to h6 tags rather than Markdown hashes.
		return Cut(text, reader, HtmlHeading);
	}

	/// <summary>
	/// Text without the parts the reader may not see: a needs comment hides the
	/// line after it, and one right under a heading hides the whole section up
	/// to the next heading of the same or a higher level. Needs comments are
	/// always dropped.
	/// </summary>
	private static string Cut(string text, HelpReader reader, Func<string, int> headingLevel)
	{
		// Works line by line, so a needs comment and the heading it guards must each be on their
		// own line.
		string[] lines = text.ReplaceLineEndings("\n").Split('\n');
		List<string> kept = new(lines.Length);
		// The level of the heading whose section is being cut; 0 when none is.
		int cut = 0;
		for (int l = 0; l < lines.Length; l++)
		{
			int level = headingLevel(lines[l]);
			// A lower or equal number ends the cut: while cutting under an h2, an h3 stays hidden
			// and the next h2 is shown again.
			if (cut > 0 && level != 0 && level <= cut)
			{
				cut = 0;
			}
			if (cut > 0)
			{
				continue;
			}
			// A needs comment: the line after it goes when the reader doesn't pass.
			Match needed = SectionNeeds().Match(lines[l]);
			if (needed.Success)
			{
				// Without a reader nothing is hidden; with one, skipping the index drops the
				// guarded line, whatever it is.
				if (reader is not null && !reader.Passes(SplitNeeds(needed.Groups[1].Value)))
				{
					l++;
				}
				// The needs comment itself is never kept, whether the reader passes or not.
				continue;
			}
			// A heading followed by a needs comment the reader doesn't pass: its whole section goes.
			if (reader is not null && level > 0 && l + 1 < lines.Length && SectionNeeds().Match(lines[l + 1]) is { Success: true } wanted && !reader.Passes(SplitNeeds(wanted.Groups[1].Value)))
			{
				cut = level;
				continue;
			}
			kept.Add(lines[l]);
		}
		return string.Join('\n', kept);
	}

	/// <summary>What each restricted part of a guide needs, in order; empty for an unknown guide.</summary>
	public static IReadOnlyList<IReadOnlyList<string>> PartNeeds(string id) => _gates.GetOrAdd(id, key =>
	{
		// Unknown ids cache an empty list too; GetOrAdd may run this factory more than once under
		// contention, but every run gives the same result.
		string html = Read(GuidePrefix + key + ".html");
		// Removing the header first keeps the guide's own needs field out, so only line and
		// section gates are listed, in file order.
		return html is null ? [] : Header().Replace(html, string.Empty, 1).ReplaceLineEndings("\n").Split('\n').Select(l => SectionNeeds().Match(l)).Where(m => m.Success).Select(m => (IReadOnlyList<string>)SplitNeeds(m.Groups[1].Value)).ToList();
	});

	/// <summary>Each guide's part needs, worked out once per guide.</summary>
	private static readonly ConcurrentDictionary<string, IReadOnlyList<IReadOnlyList<string>>> _gates = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>The level of a line opening with an HTML heading h2 to h6; 0 for any other line.</summary>
	private static int HtmlHeading(string line)
		=> line.TrimStart() is { Length: > 3 } text && text[0] == '<' && text[1] is 'H' or 'h' && text[2] is >= '2' and <= '6' && text[3] is ' ' or '>' ? text[2] - '0' : 0;

	/// <summary>One embedded resource's text; none if there is no such resource.</summary>
	private static string Read(string resource)
	{
		using Stream stream =
			typeof(HelpGuides).Assembly.GetManifestResourceStream(resource);
		// A missing resource gives a null stream, which is reported as null rather than thrown.
		if (stream is null)
		{
			return null;
		}
		using var reader = new StreamReader(stream);
		// Reads the whole resource with the reader's default encoding detection.
		return reader.ReadToEnd();
	}

	/// <summary>All the guides embedded in the program, in display order.</summary>
	private static IReadOnlyList<HelpGuide> Load()
	{
		// Called once through _all, so the resources are scanned only on the first use of All.
		var all = new List<HelpGuide>();
		foreach (string resource in typeof(HelpGuides).Assembly.GetManifestResourceNames())
		{
			// A resource that cannot be read becomes empty text, which has no header, so Parse
			// returns null and the guide is skipped.
			if (resource.StartsWith(GuidePrefix, StringComparison.Ordinal)
				&& resource.EndsWith(".html", StringComparison.Ordinal)
				&& Parse(
					resource[GuidePrefix.Length..^".html".Length],
					Read(resource) ?? string.Empty) is { } found)
			{
				all.Add(found);
			}
		}

		// Guides named in Order come first, in that order; the rest follow by their header order,
		// then by title in the current culture. For example, "roster-cards" comes before any guide
		// not in Order, even one with order 1.
		return all
			.OrderBy(g => Array.IndexOf(Order, g.Id) is < 0 ? int.MaxValue : Array.IndexOf(Order, g.Id))
			// A guide with no written order is last of them all.
			.ThenBy(g => g.Order > 0 ? g.Order : int.MaxValue)
			.ThenBy(g => g.Title, StringComparer.CurrentCulture)
			.ToList();
	}

	/// <summary>The centre an id starts with; the longest matching prefix wins.</summary>
	public static string CentreOfId(string id)
	{
		// Null and empty ids have no centre.
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		// Needs a key followed by a dash, case-sensitively: "roster-supervision" gives "Roster",
		// while a bare "roster" gives null; the longest key wins over any shorter key that is its
		// prefix.
		return Centres.Keys
			.Where(key => id.StartsWith(key + "-", StringComparison.Ordinal))
			.MaxBy(key => key.Length) is { } prefix
			&& Centres.TryGetValue(prefix, out string centre)
			? centre
			: null;
	}

	/// <summary>A guide read from its header comment; none without a header or a known centre.</summary>
	public static HelpGuide Parse(string id, string text)
	{
		// Header only matches a "guide:" comment at the very start of the text.
		Match head = Header().Match(text);
		// Fields are "key: value" parts split on "|"; the first part that begins with the key,
		// ignoring case, wins, and a missing field is empty. For example, "guide: Adding | tabs:
		// week, day" gives "week, day" for tabs.
		string Field(string key) => head.Groups[1].Value.Split('|')
			.Select(p => p.Trim())
			.FirstOrDefault(p => p.StartsWith(key + ":", StringComparison.OrdinalIgnoreCase))
			?.Substring(key.Length + 1).Trim() ?? string.Empty;

		// A guide needs both a header and an id prefix found in Centres; either missing drops it
		// from All.
		if (!head.Success || CentreOfId(id) is not { } centre)
		{
			return null;
		}
		// An order that is missing or not a number becomes 0, which Load sorts after every guide
		// that has one.
		return new HelpGuide(
			id, Field("guide"), Field("summary"), centre,
			Field("tabs").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
			int.TryParse(Field("order"), out int order) ? order : 0, SplitNeeds(Field("needs")))
		{
			// Questions are split on ";" and the other lists on ","; a walk value that is not
			// recognised becomes None.
			Asks = Field("asks").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
			See = Field("see").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
			Start = Field("start") is { Length: > 0 } start ? start : null,
			PressTabs = Field("press").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
			Walk = Field("walk").ToLowerInvariant() switch
			{
				"real" => HelpWalk.Real,
				"practice" => HelpWalk.Practice,
				"tour" => HelpWalk.Tour,
				_ => HelpWalk.None,
			},
			Steps = StepsOf(text),
			OwnTitle = Field("own-title") is { Length: > 0 } own ? own : null,
		};
	}

	/// <summary>The steps in a guide's steps comment, one per line of at least three filled fields; other lines are skipped.</summary>
	public static IReadOnlyList<HelpStep> StepsOf(string text)
	{
		// The steps comment may sit anywhere in the text; only the first one is read.
		Match make = StepsBlock().Match(text);
		// Each line is split on "|"; lines with fewer than three fields or an empty one among the
		// first three are dropped, the fourth field defaults to empty and the fifth is a needs
		// list.
		return make.Success
			? make.Groups[1].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
				.Select(line => line.Split('|', StringSplitOptions.TrimEntries))
				.Where(p => p.Length >= 3 && p[0].Length > 0 && p[1].Length > 0 && p[2].Length > 0)
				.Select(p => new HelpStep(p[0], p[1], p[2], p.Length > 3 ? p[3] : "") { Needs = p.Length > 4 ? SplitNeeds(p[4]) : [] })
				.ToList()
			: [];
	}

	/// <summary>A guide's steps comment.</summary>
	[GeneratedRegex(@"<!--\s*steps\b(.*?)-->", RegexOptions.Singleline)]
	private static partial Regex StepsBlock();

	/// <summary>The metadata written at the head of each guide.</summary>
	[GeneratedRegex(@"^\s*<!--\s*(guide:.*?)-->\s*", RegexOptions.Singleline)]
	private static partial Regex Header();

	/// <summary>
	/// Whether an address is a path within this program: it starts with a
	/// single slash and holds only plain path characters and simple query
	/// parameters.
	/// </summary>
	public static bool IsGoAddress(string address) => address is { Length: > 1 } && address[0] == '/' && address[1] != '/' && GoAddress().IsMatch(address);

	/// <summary>
	/// HTML split into pieces at its go lines: plain HTML, a go link for a go
	/// line with an address within the program, or the encoded label of any
	/// other go line.
	/// </summary>
	public static IReadOnlyList<HelpPiece> Pieces(string html)
	{
		// Empty or null HTML gives no pieces at all.
		List<HelpPiece> pieces = [];
		if (string.IsNullOrEmpty(html))
		{
			return pieces;
		}
		// Marks the end of the last match, so the text between matches is kept as plain HTML.
		int kept = 0;
		foreach (Match go in GoLine().Matches(html))
		{
			if (go.Index > kept)
			{
				// The text between matches is kept raw because it is already HTML.
				pieces.Add(new(html[kept..go.Index], null, null));
			}
			// The address and label were written HTML-encoded in the guide, so "&amp;" in a query
			// string becomes "&" before it is checked.
			string address = WebUtility.HtmlDecode(go.Groups["go"].Value);
			string label = WebUtility.HtmlDecode(go.Groups["label"].Value).Trim();
			// An address such as "/roster?view=week" becomes a link; "//host" or a full web
			// address fails IsGoAddress and only its label is kept, re-encoded as text.
			pieces.Add(IsGoAddress(address)
				? new(null, address, label)
				: new(WebUtility.HtmlEncode(label), null, null));
			// Moves past the match so the next plain piece starts after it.
			kept = go.Index + go.Length;
		}
		if (kept < html.Length)
		{
			// Keeps whatever follows the last go line.
			pieces.Add(new(html[kept..], null, null));
		}
		return pieces;
	}

	/// <summary>Every go line of a guide, its address and label, in order.</summary>
	public static IReadOnlyList<(string Go, string Label)> GoLinks(string id)
	{
		// Reads the uncut raw file, so go lines in sections a reader cannot see are listed too,
		// and their addresses are not checked.
		string html = Read(GuidePrefix + id + ".html");
		return html is null
			? []
			: GoLine().Matches(html)
				.Select(m => (WebUtility.HtmlDecode(m.Groups["go"].Value), WebUtility.HtmlDecode(m.Groups["label"].Value).Trim()))
				.ToList();
	}

	/// <summary>Every link tag written in a guide outside of its go lines, in order.</summary>
	public static IReadOnlyList<string> StrayLinks(string id)
	{
		// Go lines are removed first, so only links written in any other form are returned, as
		// their opening tags.
		string html = Read(GuidePrefix + id + ".html");
		return html is null
			? []
			: Regex.Matches(GoLine().Replace(html, string.Empty), @"<a\b[^>]*>", RegexOptions.IgnoreCase)
				.Select(m => m.Value)
				.ToList();
	}

	/// <summary>Text without its go lines.</summary>
	internal static string WithoutGoLinks(string text)
	{
		// Go lines are removed whole, label included, leaving no words behind.
		return GoLine().Replace(text, string.Empty);
	}

	/// <summary>A line that is only a link to where to go next.</summary>
	[GeneratedRegex(@"<p class=""hg-go""><a href=""(?<go>[^""]*)"">(?<label>[^<]*)</a></p>")]
	private static partial Regex GoLine();

	/// <summary>A path within the program, with optional simple query parameters.</summary>
	[GeneratedRegex(@"^/[A-Za-z0-9/_\-]*(\?[A-Za-z0-9_\-]+=[A-Za-z0-9_\-]+(&[A-Za-z0-9_\-]+=[A-Za-z0-9_\-]+)*)?$")]
	private static partial Regex GoAddress();

	/// <summary>
	/// A centre's reference sheet, as the reader may see it, split into
	/// sections: the preamble, then each "## " section, split further at
	/// "### " and then by length where longer than <see cref="SectionLength"/>.
	/// </summary>
	public static IReadOnlyList<HelpSection> Sections(string centre, HelpReader reader)
	{
		// The reader's cut is applied before splitting, so hidden sections never become pieces.
		string source = Reference(centre, reader);
		if (source is null)
		{
			return [];
		}
		// "Service agreements" gives "service-agreements"; every run of other characters becomes
		// one dash.
		string slug = Regex.Replace(centre.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
		// A centre name with no letters or digits falls back to "app".
		slug = slug.Length == 0 ? "app" : slug;
		List<HelpSection> found = [];
		// The lookahead splits before each "## " at a line start and leaves the heading at the
		// start of the next part.
		foreach (string part in Regex.Split(source.ReplaceLineEndings("\n"), @"\n(?=## )"))
		{
			string[] lines = part.Split('\n');
			// Only the text before the first "## " lacks one, so this branch handles the preamble.
			if (!lines[0].StartsWith("## ", StringComparison.Ordinal))
			{
				// The preamble, without the page's title.
				string words = string.Join('\n', lines.Where(l => !l.StartsWith("# ", StringComparison.Ordinal))).Trim();
				// A preamble of 40 characters or fewer, once the page title is gone, is dropped.
				if (words.Length > 40)
				{
					ss($"About the {centre} screen", words);
				}
				continue;
			}
			string heading = lines[0][3..].Trim();
			// A section within the limit stays whole, its heading line included.
			if (part.Length <= SectionLength)
			{
				ss(heading, part);
				continue;
			}
			foreach (string subpart in Regex.Split(part, @"\n(?=### )"))
			{
				// A subsection keeps its section's heading in front of its own.
				string title = subpart.StartsWith("### ", StringComparison.Ordinal)
					? heading + " › " + subpart.Split('\n')[0][4..].Trim()
					: heading;
				// The section heading is put in front so each piece still shows which section it
				// belongs to.
				string words = subpart.StartsWith("### ", StringComparison.Ordinal)
					? "## " + heading + "\n\n" + subpart
					: subpart;
				if (words.Length <= SectionLength)
				{
					ss(title, words);
					continue;
				}
				// Still too long: split by lines into numbered parts.
				StringBuilder subsection = new();
				int part2 = 0;
				foreach (string line in words.Split('\n'))
				{
					// The length check lets a single over-long line form a part by itself instead
					// of looping empty; the newline is not counted, so a part may pass the limit
					// by one.
					if (subsection.Length > 0 && subsection.Length + line.Length > SectionLength)
					{
						ss($"{title} (part {++part2})", subsection.ToString());
						// Every later part opens with a "(continued)" heading, so it reads as a
						// section of its own.
						subsection.Clear().Append("## ").Append(title).Append(" (continued)\n\n");
					}
					subsection.Append(line).Append('\n');
				}
				// With no earlier flush the piece keeps the plain title; otherwise it gets the
				// next number, so two flushes give parts 1, 2 and 3.
				ss(part2 == 0 ? title : $"{title} (part {++part2})", subsection.ToString());
			}
		}
		return found;

		void ss(string heading, string body)
		{
			// Any comments left are removed, and a body that ends up empty is skipped without
			// using a number.
			body = Regex.Replace(body, @"<!--.*?-->", string.Empty, RegexOptions.Singleline).Trim();
			if (body.Length == 0)
			{
				return;
			}
			// A section's keys are the bold leads of its lines.
			IReadOnlyList<string> key = Lead().Matches(body)
				.Select(m => m.Groups[1].Value.Trim().TrimEnd('.', ':'))
				.Where(l => l.Length is > 0 and <= 60)
				.Distinct(StringComparer.Ordinal)
				.ToList();
			// Ids number pieces in the order they are found, so the same section can get a
			// different id for readers who see different sections.
			found.Add(new(slug + "-" + (found.Count + 1), centre, heading, key, body));
		}
	}

	/// <summary>A line's bold lead, optionally after a list marker.</summary>
	[GeneratedRegex(@"^(?:[-*] |\d+\. )?\*\*([^*\n]{2,60})\*\*", RegexOptions.Multiline)]
	private static partial Regex Lead();
}
