using System.Globalization;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Governance;

/// <summary>
/// One block the user laid out, over the source lines From to To inclusive.
/// </summary>
public sealed record PolicyLaidBlock(PolicyBlockKind Kind, int From, int To);

/// <summary>
/// Lays a policy out.
/// </summary>
public static partial class PolicyLayout {
    /// <summary>
    /// The text the user laid out. Page furniture is not text. A block that overlaps a line already
    /// taken is skipped whole, and a block with no text left drops. A block of an unknown kind is a
    /// paragraph, and the blocks are tidied as a whole.
    /// </summary>
    public static List<PolicyBlock> Build(
        IReadOnlyList<PolicySourceLine> lines, IEnumerable<PolicyLaidBlock> layout) {
        var taken = new bool[lines.Count];
        var blocks = new List<PolicyBlock>();
        foreach (var b in layout) {
            if (b.From < 0 || b.To >= lines.Count || b.To < b.From) continue;
            // The whole span is checked before any line is marked, so a skipped block leaves none
            // of its lines taken.
            if (Enumerable.Range(b.From, b.To - b.From + 1).Any(i => taken[i])) continue;
            var pieces = new List<string>();
            for (var i = b.From; i <= b.To; i++) {
                // Furniture lines are marked taken too, so a later block over them is skipped even
                // though they add no text.
                taken[i] = true;
                if (lines[i].State != PolicyLineState.PageFurniture)
                    pieces.Add(i == b.From ? PolicyCheck.Unnumbered(lines[i].Text) : lines[i].Text);
            }
            var text = string.Join(" ", pieces.Where(p => p.Length > 0)).Trim();
            if (text.Length == 0) continue;
            // An undefined enum value becomes a paragraph instead of dropping the block.
            var kind = Enum.IsDefined(b.Kind) ? b.Kind : PolicyBlockKind.Paragraph;
            if (kind == PolicyBlockKind.Heading) text = Headed(text);
            blocks.Add(new PolicyBlock(PolicyText.NewId(), kind, text));
        }
        return PolicyText.Tidy(blocks);
    }

    /// <summary>
    /// Whether the layout reads as a numbered policy.
    ///
    /// The tell is headings that keep their number: more of them numbered than not means the
    /// numbering reads as structure. A layout with no headings at all answers on whether any clause
    /// starts with a number.
    /// </summary>
    public static bool Numbered(
        IReadOnlyList<PolicySourceLine> lines, IEnumerable<PolicyLaidBlock> layout) {
        var blocks = layout
            .Where(b => b.From >= 0 && b.To < lines.Count && b.From <= b.To)
            .ToList();
        bool Stands(PolicyLaidBlock b) {
            // The first non-furniture line decides. A block that is all furniture gives null and
            // never counts as numbered.
            var line = Enumerable.Range(b.From, b.To - b.From + 1).Select(i => lines[i])
                .FirstOrDefault(l => l.State != PolicyLineState.PageFurniture);
            return line != null && Number().IsMatch(line.Text);
        }
        var headings = blocks.Where(b => b.Kind == PolicyBlockKind.Heading).ToList();
        if (headings.Count > 0)
            return headings.Count(Stands) * 2 > headings.Count;
        return blocks.Any(b => b.Kind == PolicyBlockKind.Clause && Stands(b));
    }

    /// <summary>
    /// The structure a converter would propose: a sub-number starts a clause, a bullet an item, and a
    /// short numbered or all-capitals line is a heading on its own. Other lines run on until a line
    /// ends a paragraph. Furniture is left alone, and a line left out ends the block before it.
    /// </summary>
    public static List<PolicyLaidBlock> Guess(
        IReadOnlyList<PolicySourceLine> lines, IReadOnlyCollection<int> leaveOut = null) {
        var blocks = new List<PolicyLaidBlock>();
        PolicyBlockKind? kind = null;
        var from = -1;
        var prev = -1;
        void Close(int to) {
            // The block runs to the line before the one that closed it. That line may be
            // furniture, so a proposed block can span furniture lines, which Build then drops as
            // text.
            if (kind is { } k && from >= 0 && to >= from) blocks.Add(new PolicyLaidBlock(k, from, to));
            kind = null;
            from = -1;
        }

        for (var i = 0; i < lines.Count; i++) {
            var line = lines[i];
            if (line.State == PolicyLineState.PageFurniture) continue;
            if (leaveOut != null && leaveOut.Contains(i)) {
                // The left-out line closes the open block. The line after it starts a new
                // paragraph because kind is now null.
                Close(i - 1);
                continue;
            }
            var text = line.Text;
            // The first pattern that matches wins. A sub-number is tried before a bullet, and both
            // before the heading checks.
            PolicyBlockKind? mark = SubNumber().IsMatch(text) ? PolicyBlockKind.Clause
                : Bullet().IsMatch(text) ? PolicyBlockKind.Bullet
                : HeadNumber().IsMatch(text) && IsShort(text) ? PolicyBlockKind.Heading
                : IsShort(text) && Capitals(text) ? PolicyBlockKind.Heading
                : null;
            if (mark is { } k) {
                Close(i - 1);
                kind = k;
                from = i;
                // A heading is always a single line. The next unmarked line opens a paragraph
                // because kind is null again.
                if (k == PolicyBlockKind.Heading) Close(i);
            } else if (kind == null || (prev >= 0 && EndsParagraph(lines, prev))) {
                Close(i - 1);
                kind = PolicyBlockKind.Paragraph;
                from = i;
            }
            prev = i;
        }
        // The last block runs to the final line, even when that line is furniture.
        Close(lines.Count - 1);
        return blocks;
    }

    /// <summary>
    /// The front page, read from the title the user gave and the labelled lines on the first and
    /// last page.
    /// </summary>
    public static PolicyFront Front(IReadOnlyList<PolicySourceLine> lines, string title) {
        var live = Enumerable.Range(0, lines.Count).Where(i => lines[i].State != PolicyLineState.PageFurniture).ToList();
        if (live.Count == 0) return new PolicyFront(Array.Empty<int>(), null, null, null, null);
        var notPolicy = new List<int>();
        int? titleLine = null;
        string approvedBy = null;
        DateTime? approved = null, review = null;
        var titleWords = PolicyText.Words(title ?? "").ToHashSet(StringComparer.Ordinal);
        var first = PolicyText.Words(lines[live[0]].Text);
        var head = lines[live[0]].Text;
        // Every word of the first live line must appear in the title. The line must also carry no
        // clause or heading number and no label.
        if (first.Count > 0 && titleWords.Count > 0 && first.All(titleWords.Contains)
            && !SubNumber().IsMatch(head) && !HeadNumber().IsMatch(head) && Label().Matches(head).Count == 0) {
            titleLine = live[0];
            notPolicy.Add(live[0]);
        }
        var first2 = lines[live[0]].Page;
        var last = lines[live[^1]].Page;
        foreach (var i in live) {
            var text = lines[i].Text;
            // Only the first and last pages are searched. A single-page policy makes them the same
            // page.
            if (lines[i].Page != first2 && lines[i].Page != last) continue;
            if (SubNumber().IsMatch(text) || HeadNumber().IsMatch(text)) continue;
            var labels = Label().Matches(text);
            if (labels.Count == 0) continue;
            // A label must open the line, or some label on it must have a colon. This keeps a
            // mid-sentence "approved by" in the body out of the front matter.
            if (labels[0].Index == 0 || labels.Any(l => l.Value.Contains(':'))) {
                if (!notPolicy.Contains(i)) notPolicy.Add(i);
                // The value a label introduces is the same line's, up to the next label, and only
                // the first date found for each is kept.
                for (var j = 0; j < labels.Count; j++) {
                    var start = labels[j].Index + labels[j].Length;
                    var end = j + 1 < labels.Count ? labels[j + 1].Index : text.Length;
                    var value = text[start..end];
                    var key = labels[j].Groups["l"].Value.ToLowerInvariant();
                    // "review" is tested first, because "date of next review" also holds no " by".
                    // An "approved by" value is also searched for a date, so "Approved by the
                    // Board 3 May 2024" fills both fields.
                    if (key.Contains("review")) review ??= Day(value);
                    else if (key.Contains(" by")) { approvedBy ??= Approver(value); approved ??= Day(value); }
                    else approved ??= Day(value);
                }
            }
        }
        notPolicy.Sort();
        return new PolicyFront(notPolicy, titleLine, approvedBy, approved, review);
    }

    private static DateTime? Day(string value) {
        int? Month(string word) {
            if (word.Length < 3) return null;
            var months = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames;
            for (var i = 0; i < 12; i++)
                if (months[i].StartsWith(word.TrimEnd('.'), StringComparison.OrdinalIgnoreCase)) return i + 1;
            return null;
        }
        DateTime? Make(int y, int m, int d) =>
            y is >= 1990 and <= 2100 && m is >= 1 and <= 12 && d >= 1 && d <= DateTime.DaysInMonth(y, m)
                ? new DateTime(y, m, d) : null;
        int I(Group g) => int.Parse(g.Value, CultureInfo.InvariantCulture);
        var iso = IsoDay().Match(value);
        if (iso.Success) return Make(I(iso.Groups["y"]), I(iso.Groups["m"]), I(iso.Groups["d"]));
        var dmy = SlashDay().Match(value);
        if (dmy.Success) {
            var y = I(dmy.Groups["y"]);
            // The day comes first, so 03/04/2024 is 3 April. A two-digit year is taken as 20xx: 24
            // gives 2024.
            return Make(y < 100 ? 2000 + y : y, I(dmy.Groups["m"]), I(dmy.Groups["d"]));
        }
        var named = NamedDay().Match(value);
        if (named.Success && Month(named.Groups["m"].Value) is { } m)
            return Make(I(named.Groups["y"]), m, named.Groups["d"].Success ? I(named.Groups["d"]) : 1);
        return null;
    }

    /// <summary>
    /// Who approved, as a label's value gives it: the dates and the punctuation round them taken off.
    /// Null when no words are left, or more than a name's worth.
    /// </summary>
    public static string Approver(string value) {
        var said = NamedDay().Replace(SlashDay().Replace(IsoDay().Replace(value ?? "", " "), " "), " ");
        said = string.Join(' ', said.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            .Trim(' ', ',', ';', ':', '.', '-', '–', '—', '(', ')');
        return said.Length == 0 || said.Length > PolicyHistory.ApprovedByMax || !said.Any(char.IsLetter) ? null : said;
    }

    /// <summary>
    /// An all-capitals heading in sentence case.
    /// </summary>
    private static string Headed(string text) {
        if (!Capitals(text) || !text.Any(char.IsLetter)) return text;
        // "PURPOSE AND SCOPE" becomes "Purpose and scope".
        return char.ToUpperInvariant(text[0]) + text[1..].ToLowerInvariant();
    }

    /// <summary>
    /// A paragraph ends on a line that ends a sentence and falls short of the widest line on its page.
    /// </summary>
    private static bool EndsParagraph(IReadOnlyList<PolicySourceLine> lines, int at) {
        var line = lines[at];
        if (line.State == PolicyLineState.PageFurniture || !EndsSentence(line.Text)) return false;
        var widest = lines.Where(l => l.Page == line.Page && l.State != PolicyLineState.PageFurniture)
            .Max(l => l.Text.Length);
        // With the widest line at 100 characters, a line of 69 ends a paragraph and a line of 70
        // does not.
        return line.Text.Length < widest * 0.7;
    }

    private static bool IsShort(string text) {
        var words = PolicyText.Words(PolicyCheck.Unnumbered(text)).Count;
        // A line ending in '.', ';' or ':' is never short, so it can never be a heading.
        return words is > 0 and <= 10 && !EndsSentence(text);
    }

    private static bool EndsSentence(string text) =>
        text.TrimEnd().EndsWith('.') || text.TrimEnd().EndsWith(';') || text.TrimEnd().EndsWith(':');

    /// <summary>
    /// A line that is all capitals is a heading. A single letter is not enough, an initial or a
    /// capitalised word the only proof, so it takes at least three letters.
    /// </summary>
    private static bool Capitals(string text) {
        var letters = PolicyCheck.Unnumbered(text).Where(char.IsLetter).ToList();
        return letters.Count >= 3 && letters.All(char.IsUpper);
    }

    /// <summary>
    /// At least two number parts are needed, as in "2.1 Scope" or "(3.1.4) Text". A plain "2 Scope"
    /// is a HeadNumber.
    /// </summary>
    [GeneratedRegex(@"^\(?\d{1,3}\.\d{1,3}(?:\.\d{1,3})*[.)]?\s+\S")]
    private static partial Regex SubNumber();

    [GeneratedRegex(@"^\d{1,3}[.)]?\s+\p{L}")]
    private static partial Regex HeadNumber();

    [GeneratedRegex(@"^\(?\d{1,3}(?:\.\d{1,3})*[.)]?\s*\p{L}")]
    private static partial Regex Number();

    /// <summary>
    /// A letter item needs '.' or ')', and a roman numeral of up to four i/v/x needs ')'.
    /// </summary>
    [GeneratedRegex(@"^(?:[•●▪◦○·\-–—*]\s+|\(?[a-z][.)]\s+|\(?[ivx]{1,4}\)\s+)")]
    private static partial Regex Bullet();

    [GeneratedRegex(@"\b(?<l>approved\s+by|approved\s+on|date\s+approved|approval\s+date|date\s+of\s+approval|date\s+of\s+next\s+review|next\s+review(?:\s+date)?|review\s+date|due\s+for\s+review)\b\s*:?\s*", RegexOptions.IgnoreCase)]
    private static partial Regex Label();

    [GeneratedRegex(@"\b(?<y>\d{4})-(?<m>\d{1,2})-(?<d>\d{1,2})\b")]
    private static partial Regex IsoDay();

    [GeneratedRegex(@"\b(?<d>\d{1,2})[/.](?<m>\d{1,2})[/.](?<y>\d{4}|\d{2})\b")]
    private static partial Regex SlashDay();

    [GeneratedRegex(@"\b(?:(?<d>\d{1,2})(?:st|nd|rd|th)?\s+)?(?<m>[A-Za-z]{3,9})\.?,?\s+(?<y>\d{4})\b")]
    private static partial Regex NamedDay();
}

/// <summary>
/// What the front matter holds: the lines that are not policy text, the title line, and the
/// approval and review details.
/// </summary>
public sealed record PolicyFront(
    IReadOnlyList<int> NotPolicy, int? TitleLine, string ApprovedBy, DateTime? ApprovedOn, DateTime? NextReview);
