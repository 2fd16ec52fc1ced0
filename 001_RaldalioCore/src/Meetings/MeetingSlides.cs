using System.Globalization;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Meetings;

/// <summary>
/// The architecture of a slide (ADR 022), apart from the service that composes the rest.
///
/// A layout is a way of giving the same words - a single body written the way a member writes
/// it, with a <c>#</c> line wherever a column or other part of the slide begins - and the layout
/// decides how much of it becomes the slide and how. <see cref="MeetingRules.SlideLines"/> writes
/// those words out; what <see cref="Points"/>, <see cref="Columns"/> and <see cref="Filled"/> read
/// back here is what the editor and the presentation share, so the one cannot drift from the other.
/// </summary>
public static class MeetingSlides
{
    /// <summary>A callout is held to this many characters or fewer.</summary>
    public const int CalloutMax = 400;

    /// <summary>One point, as the slide writes it: a line in the editor's body.</summary>
    public const int PointMax = 300;

    /// <summary>
    /// The smallest size a slide asks the display for: where the points do not fit the card at any
    /// larger size, this is the size asked for.
    /// </summary>
    public const double FitFloor = 1.7;

    /// <summary>The height the points have to fit within on the card (0131).</summary>
    private const double FitRoom = 33;

    /// <summary>
    /// Layouts is searched before Filled. A layout in neither list falls through to the default
    /// tuple, whose Label is null, so the name given is "Points".
    /// </summary>
    public static string Name(MeetingSlideLayout layout) =>
        Layouts.Concat(Filled).FirstOrDefault(l => l.Layout == layout).Label ?? "Points";

    /// <summary>Whether a member may build a slide of this layout from within an app (0128).</summary>
    public static bool CanBuild(MeetingSlideLayout layout) =>
        layout is MeetingSlideLayout.Points or MeetingSlideLayout.TwoColumns;

    /// <summary>
    /// Whether a layout's pattern comes from the programme rather than from an app (0133): a slide a
    /// member builds takes whatever pattern the organisation chose.
    /// </summary>
    public static bool TakesPattern(MeetingSlideLayout layout) =>
        layout is MeetingSlideLayout.Title or MeetingSlideLayout.Welcome
            or MeetingSlideLayout.Section or MeetingSlideLayout.Statement or MeetingSlideLayout.ThankYou;

    /// <summary>The words a section begins with when a member has not written any: a member may write one, and where they do that is what the slide says (0158).</summary>
    public static string StartTitle(MeetingSlideLayout layout) => layout switch
    {
        MeetingSlideLayout.Welcome => "Welcome",
        MeetingSlideLayout.Agenda => "Agenda",
        MeetingSlideLayout.ThankYou => "Thank you",
        _ => "",
    };

    /// <summary>
    /// The body's content, in the order a member wrote it: the points a Points slide spells out,
    /// both columns' of a Two-column slide, the lines of the body for any other. The two sides share
    /// the one edit box between them - where that box's other side begins is a <c>#</c> line
    /// (<see cref="JoinColumns"/>).
    /// </summary>
    public static IReadOnlyList<string> Lines(MeetingSlideLayout layout, string? body, Facts facts) => layout switch
    {
        MeetingSlideLayout.Welcome =>
            (IReadOnlyList<string>)new[] { When(facts.StartsAt), string.IsNullOrWhiteSpace(facts.Host) ? null : "Hosted by " + facts.Host, facts.Place }
                .Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l!.Trim()).ToList(),

        MeetingSlideLayout.Agenda => facts.Agenda,

        MeetingSlideLayout.TwoColumns => ((Func<IReadOnlyList<string>>)(() =>
        {
            // The headings are dropped and the left column's points come before the right's, so
            // Lines returns the same order as Carry.
            var (left, right) = Columns(body);
            return left.Points.Concat(right.Points).ToArray();
        }))(),

        MeetingSlideLayout.Points => Points(body),

        _ => MeetingRules.SlideLines(body),
    };

    /// <summary>
    /// The body read by line and indentation rather than by blank line: an editor puts nothing between
    /// its lines (ADR 0124) - where tabbing a line in is how to tell what belongs with it.
    /// </summary>
    public static IReadOnlyList<PointLine> PointLines(string? body)
    {
        var lines = new List<PointLine>();
        // Line endings are made "\n" first, so a body written with "\r\n" splits into the same
        // lines.
        foreach (var written in (body ?? "").ReplaceLineEndings("\n").Split('\n'))
        {
            // A line that SlideLines makes nothing of is skipped and never becomes a point.
            var text = MeetingRules.SlideLines(written).FirstOrDefault();
            if (text is null)
            {
                continue;
            }
            // Only two leading spaces or a tab mark a line as set under. The first line kept is
            // never under, since there is nothing above it to run on from.
            var under = lines.Count > 0 && (written.StartsWith("  ") || written.StartsWith('\t'));
            lines.Add(new PointLine(text, under));
        }
        return lines;
    }

    /// <summary>
    /// Written back the way <see cref="PointLines"/> reads it: a member's point is one line,
    /// and a line set under the one above starts with two spaces.
    /// </summary>
    public static string? JoinPointLines(IEnumerable<PointLine> lines)
    {
        var written = new List<string>();
        foreach (var line in lines)
        {
            // A null text is read as empty. Empty and blank lines are dropped, not written out.
            var text = (line.Text ?? "").Trim();
            if (text.Length > 0)
            {
                // The first line written never gets the indent, even when marked Under, which
                // matches how PointLines reads it back.
                written.Add(line.Under && written.Count > 0 ? "  " + text : text);
            }
        }
        // Null, not an empty string, when no line had any text.
        return written.Count == 0 ? null : string.Join("\n", written);
    }

    /// <summary>
    /// A point runs on to the lines set under it: what the editor keeps of a
    /// line a member tabbed in (ADR 0130). A slide opens with its points, so one set under a
    /// line with nothing above it is a point of its own after all.
    /// </summary>
    public static IReadOnlyList<string> Points(string? body)
    {
        var points = new List<string>();
        foreach (var line in PointLines(body))
        {
            // A line set under is joined to the previous point with "\n". Split later reads that
            // back as the head and its runs.
            if (line.Under && points.Count > 0)
            {
                points[^1] += "\n" + line.Text;
            }
            else
            {
                points.Add(line.Text);
            }
        }
        return points;
    }

    /// <summary>A point's lines as the editor holds them, one per row: its own first, each set under it indented (ADR 0131).</summary>
    public static IReadOnlyList<string> Group(IEnumerable<PointLine> lines) => Points(JoinPointLines(lines));

    /// <summary>One point from the editor as its own line with what runs on set under it, each indented (ADR 0131).</summary>
    public static IReadOnlyList<PointLine> Ungroup(IEnumerable<string> points) =>
        points.SelectMany(p =>
        {
            // A point with no head is dropped along with anything that runs on from it.
            var (head, runs) = Split(p);
            return head.Length == 0
                ? Array.Empty<PointLine>()
                : runs.Select(u => new PointLine(u, true)).Prepend(new PointLine(head, false));
        }).ToList();

    /// <summary>A point as its head and what runs on: the one rule both ends of the editor use, so their counts cannot differ (ADR 0135).</summary>
    public static (string Head, IReadOnlyList<string> Runs) Split(string? line)
    {
        // Blank and whitespace-only lines are removed and the rest are trimmed. For example,
        // "a\n\n  b" gives head "a" and runs ["b"].
        var lines = (line ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return lines.Length == 0 ? ("", Array.Empty<string>()) : (lines[0], lines[1..]);
    }

    /// <summary>How many lines a point writes out to, its own line with each of what runs on: the height a point takes in the rows the editor gives every one (ADR 0135).</summary>
    public static int Rows(IEnumerable<string> points) => points.Sum(p => Split(p).Runs.Count + 1);

    /// <summary>
    /// The size the points fit at within what the card holds (0131): the largest, stepping down by
    /// tenths from the size asked for, at which every point, at the width its column can hold and on
    /// the lines it writes out to, lives within the card, and <see cref="FitFloor"/> where nothing
    /// does. The lines a point runs on are weighed at a scale of their own (0133).
    /// </summary>
    public static double FitSize(IReadOnlyList<string> points, bool aside, bool large)
    {
        // Stepping by 0.1 leaves values such as 2.500000000000001, so the size is rounded to tenths.
        for (var size = large ? 4.2 : 3.4; size > FitFloor + 0.001; size -= 0.1)
        {
            // Sizes are tried from 4.2 (large) or 3.4 down to 1.8. The margin of 0.001 stops
            // floating-point drift from testing a size at the floor itself.
            if (FitHeight(points, aside, size) <= FitRoom)
            {
                // Rounded so a size reached by repeated subtraction comes back as a clean tenth.
                return Math.Round(size, 1);
            }
        }
        // Reached when even 1.8 does not fit, and also when the points are empty but the gaps
        // alone overflow, which cannot happen because an empty list has height 0 and returns at
        // the first size.
        return FitFloor;
    }

    /// <summary>How tall the points run to at a size: the lines each point writes out to at the width it has, the lines that run on at a smaller scale, and a gap between points.</summary>
    private static double FitHeight(IReadOnlyList<string> points, bool aside, double size)
    {
        var width = aside ? 50.0 : 86;
        // This is the number of characters a line holds at this size. For example, at width 86 and
        // size 2, 86 / 0.88 ≈ 97.7 characters. The floor of 8 keeps very large sizes from giving
        // tiny or zero widths.
        var perLine = Math.Max(8, width / (size * 0.44));
        // Run-on lines are drawn at 0.84 of the size and lose 2.2 of width to their indent. At
        // size 2 that gives 83.8 / 0.7392 ≈ 113 characters.
        var narrower = Math.Max(8, (width - 2.2) / (size * 0.84 * 0.44));
        double height = 0;
        foreach (var point in points)
        {
            var (head, runs) = Split(point);
            // Length is measured on Plain text, so ** markers take no width. For example, 120
            // characters at 97.7 per line is 2 lines, and 2 × 2 × 1.4 = 5.6 of height.
            height += Math.Ceiling(Plain(head).Length / perLine) * size * 1.4;
            foreach (var run in runs)
            {
                // Each run-on line adds a fixed 0.45 before its own wrapped lines.
                height += 0.45 + Math.Ceiling(Plain(run).Length / narrower) * size * 0.84 * 1.35;
            }
        }
        // There is one gap between each pair of points. Max keeps an empty list at 0 rather than
        // at a negative gap.
        return height + Math.Max(0, points.Count - 1) * size * 0.45;
    }

    /// <summary>
    /// A point's letters as written, split at each pair of <c>**</c> markers: what lies between a pair
    /// is marked, what lies outside is not (0133). An odd marker left over is one of the letters.
    /// </summary>
    public static IReadOnlyList<(string Text, bool Marked)> Runs(string? text)
    {
        var runs = new List<(string Text, bool Marked)>();
        var source = text ?? "";
        var index = 0;
        while (index < source.Length)
        {
            var open = source.IndexOf("**", index, StringComparison.Ordinal);
            // The search for the closing marker starts after the opening pair, so "***" does not
            // count as an open and a close.
            var close = open < 0 ? -1 : source.IndexOf("**", open + 2, StringComparison.Ordinal);
            if (open < 0 || close < 0)
            {
                // With no full pair left, the rest is unmarked text, including any single stray
                // "**". For example, "a **b** c **d" gives ("a ", false), ("b", true), (" c **d",
                // false).
                runs.Add((source[index..], false));
                break;
            }
            if (open > index)
            {
                runs.Add((source[index..open], false));
            }
            // An empty pair such as "****" adds no run at all.
            if (close > open + 2)
            {
                runs.Add((source[(open + 2)..close], true));
            }
            index = close + 2;
        }
        return runs;
    }

    /// <summary>The letters as the display receives them: what the breaking measures, and what a caller that does not take markup at all shows.</summary>
    public static string Plain(string? text) => string.Concat(Runs(text).Select(r => r.Text));

    /// <summary>What an announcement, a vote and a piece of scripture write as their points (ADR 0128), a line each.</summary>
    public static IReadOnlyList<string> CalloutLines(string? callout) => MeetingRules.SlideLines(callout);

    /// <summary>Whether a layout sets anything in the brand colour - the aside a Points slide has, and only that (0157).</summary>
    public static bool TakesAside(MeetingSlideLayout layout) => layout == MeetingSlideLayout.Points;

    /// <summary>How many points a slide makes of the body: the editor reports it as the letter-counter does, over the point.</summary>
    public static int PointCount(MeetingSlideLayout layout, string? body) => layout switch
    {
        MeetingSlideLayout.Points => Points(body).Count,
        MeetingSlideLayout.TwoColumns => ((Func<int>)(() =>
        {
            var (left, right) = Columns(body);
            return left.Points.Count + right.Points.Count;
        }))(),
        _ => 0,
    };

    /// <summary>
    /// The two columns, left then right, a body can carry: the first <c>#</c> line opens and names the
    /// left column, the second the right, after which any later heading is a point of the right
    /// column; and a point's own leading tab is read the way <see cref="PointLines"/> reads one.
    /// </summary>
    public static (Column Left, Column Right) Columns(string? body)
    {
        string? left = null;
        string? right = null;
        var leftPoints = new List<string>();
        var rightPoints = new List<string>();
        var headings = 0;

        // A normalised split, as in PointLines, so both read a body's lines the same way.
        foreach (var written in (body ?? "").ReplaceLineEndings("\n").Split('\n'))
        {
            var line = written.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            // The line is trimmed first, so an indented "# " still opens a column. "#x" is not a
            // heading and is read as a point.
            if (line.StartsWith("# ") || line == "#")
            {
                var heading = line.TrimStart('#').Trim();
                if (headings < 1)
                {
                    // An empty heading is kept as null, but it still counts as a heading, so it
                    // still moves the split between columns.
                    left = heading.Length == 0 ? null : heading;
                    headings = 1;
                }
                else if (headings == 1)
                {
                    right = heading.Length == 0 ? null : heading;
                    headings = 2;
                }
                else
                {
                    (headings == 2 ? rightPoints : leftPoints).Add(heading);
                }
                continue;
            }
            var point = MeetingRules.SlideLines(line).FirstOrDefault();
            if (point is null)
            {
                continue;
            }
            var into = headings == 2 ? rightPoints : leftPoints;
            // Indentation is tested on the untrimmed line, since the trimmed one has lost it. A
            // tabbed line that opens a column still stands as its own point.
            if (into.Count > 0 && (written.StartsWith("  ") || written.StartsWith('\t')))
            {
                into[^1] += "\n" + point; // a line the editor tabbed in runs on what it sits under, as a point does (ADR 0130)
            }
            else
            {
                into.Add(point);
            }
        }

        return (new Column(left, leftPoints), new Column(right, rightPoints));
    }

    /// <summary>
    /// Two columns written back as one body: a <c>#</c> line to open each, and to split them - so
    /// <see cref="Columns"/> reads what this wrote the way a member's own; where a column's heading is empty the
    /// <c>#</c> line has to go all the same, since it is what tells the two apart.
    /// </summary>
    public static string JoinColumns(Column left, Column right)
    {
        IEnumerable<string> Written(IReadOnlyList<string> points) => points.SelectMany(p =>
        {
            var (head, runs) = Split(p);
            return head.Length == 0
                ? Array.Empty<string>()
                : runs.Select(u => "  " + u).Prepend(head); // what runs on sits under its point, tabbed as one the editor tabs (ADR 0130)
        });

        // The "# " is written even when the heading is empty. Columns reads that back (trimmed to
        // "#") as a heading, so the left and right split survives the round trip.
        var lines = new List<string> { "# " + (left.Heading ?? "").Trim() };
        lines.AddRange(Written(left.Points));
        lines.Add("# " + (right.Heading ?? "").Trim());
        lines.AddRange(Written(right.Points));
        return string.Join("\n", lines);
    }

    /// <summary>
    /// The body a member's words make the move to another layout with, so that changing which a slide
    /// uses does not throw its points away: moving to two columns puts every point in the left column;
    /// moving from two columns writes the points of both, in order, as one list (0174).
    /// </summary>
    public static string? Carry(MeetingSlideLayout from, MeetingSlideLayout to, string? body)
    {
        // The same layout or a blank body is returned unchanged, null included.
        if (from == to || string.IsNullOrWhiteSpace(body))
        {
            return body;
        }
        if (to == MeetingSlideLayout.TwoColumns && from != MeetingSlideLayout.TwoColumns)
        {
            // From Points the run-on lines stay with their point. From any other layout each line
            // becomes a point of its own, and the right column is left empty.
            var points = from == MeetingSlideLayout.Points ? Points(body) : MeetingRules.SlideLines(body);
            return JoinColumns(new Column(null, points), new Column(null, Array.Empty<string>()));
        }
        if (from == MeetingSlideLayout.TwoColumns)
        {
            var (left, right) = Columns(body);
            // Points from both columns become head lines followed by their run-on lines marked
            // Under, which JoinPointLines writes back indented.
            return JoinPointLines(left.Points.Concat(right.Points).SelectMany(p =>
            {
                var (head, runs) = Split(p);
                return runs.Select(u => new PointLine(u, true)).Prepend(new PointLine(head, false));
            }));
        }
        // Moves between layouts other than two columns leave the body as it is.
        return body;
    }

    /// <summary>When a meeting begins, as a slide's welcome says it (0100): "Thursday 4 June · 10:30am".</summary>
    public static string When(DateTime at)
    {
        // GetCultureInfo, not CreateCulture: trimming removes the culture tables CreateCulture reads.
        var culture = CultureInfo.GetCultureInfo("en-NZ");
        // An hour on the dot drops the minutes, so 10:00 gives "10" and 10:30 gives "10:30". "%h"
        // is needed because a lone "h" would be read as a standard format.
        var time = at.Minute == 0 ? at.ToString("%h", culture) : at.ToString("h:mm", culture);
        // am and pm are added from Hour rather than taken from the culture, so the suffix is
        // always lower case with no space. For example: "Thursday 4 June · 10:30am".
        return at.ToString("dddd d MMMM", culture) + " · " + time + (at.Hour < 12 ? "am" : "pm");
    }

    /// <summary>
    /// The programme a slide sets out: each item's name in order, leaving out the item the meeting is
    /// at and any item marked as requested. Where the meeting is at an item, the focus is the first
    /// line that comes after it (0128).
    /// </summary>
    public static (IReadOnlyList<string> Lines, int? Focus) AgendaOf(
        IReadOnlyList<(int Id, string Name, bool Requested)> items, int? atItemId)
    {
        var lines = new List<string>();
        int? focus = null;
        // With no current item, every item is listed, but focus stays null because of the HasValue
        // test below.
        var willCome = !atItemId.HasValue;
        foreach (var (id, name, requested) in items)
        {
            // The current item is never listed. Only the items after it can take the focus.
            if (id == atItemId)
            {
                willCome = true;
                continue;
            }
            // Requested items are skipped before the focus is set, so the focus falls on the first
            // item after the current one that is not requested.
            if (requested)
            {
                continue;
            }
            if (willCome && focus is null && atItemId.HasValue)
            {
                // The focus is an index into lines, not an item id. It stays null when atItemId
                // matches no item or nothing follows it.
                focus = lines.Count;
            }
            lines.Add(name);
        }
        return (lines, focus);
    }

    /// <summary>
    /// The patterns the programme writes, which a slide takes from
    /// <see cref="Organisation.MeetingSlideLayout"/>. The label is what an app builds on
    /// (<c>TemplateName</c>) and holds across names.
    /// </summary>
    public static readonly IReadOnlyList<(MeetingSlideLayout Layout, string Label, string Description)> Layouts =
    [
        (MeetingSlideLayout.Title, "Title", "A title, and a line under it"),
        (MeetingSlideLayout.Points, "Points", "A title and points, a line each"),
        (MeetingSlideLayout.TwoColumns, "Two columns", "A heading and points on each side"),
        (MeetingSlideLayout.Statement, "Statement", "A few words drawn large, and who said them"),
        (MeetingSlideLayout.Section, "Section", "A divider between parts"),
    ];

    /// <summary>
    /// The slides a meeting puts up without anyone writing them: filled from what the meeting says,
    /// not from what the organisation chose as a pattern (0128).
    /// </summary>
    public static readonly IReadOnlyList<(MeetingSlideLayout Layout, string Label, string Description)> Filled =
    [
        (MeetingSlideLayout.Welcome, "Welcome", "The meeting's name, day and time, host and venue"),
        (MeetingSlideLayout.Agenda, "Agenda", "The programme in order, what comes next marked"),
        (MeetingSlideLayout.ThankYou, "Thank you", "Thanks, and a line or two to finish on"),
    ];

    /// <summary>What a filled slide is made from: the meeting, when and where it is, who hosts it, and its programme.</summary>
    public sealed record Facts(string Meeting, DateTime StartsAt, string? Host, string? Place,
        IReadOnlyList<string> Agenda, int? AgendaNext);

    /// <summary>One column as the body writes it: its heading, which may be empty and is still its column, and its points.</summary>
    public sealed record Column(string? Heading, IReadOnlyList<string> Points);

    /// <summary>One line as the body writes it, and whether it is set under the line above (ADR 0124).</summary>
    public sealed record PointLine(string Text, bool Under);
}
