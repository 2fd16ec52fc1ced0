using Raldalio.Application.DTOs.Updates;
using Raldalio.Application.Help;

namespace Raldalio.Application.Updates;

/// <summary>
/// The pure half of "What's new" - everything about which lines a person gets, which are new, and
/// how the page says so, with no database and no clock; tested on their own. The host picks the
/// build and remembers what was seen.
/// </summary>
public static class WhatsNewRules
{
    /// <summary>Older than this is history, not news.</summary>
    public const int WindowDays = 60;

    /// <summary>A line is marked new for this long, or until it has been seen.</summary>
    public const int NewForDays = 30;

    /// <summary>A first visit shows the recent changes rather than a clean slate.</summary>
    public const int FirstTimeDays = 7;

    /// <summary>
    /// Anything that is not the phone sheet is spoken of as "pc", so this gives the word SheetOf
    /// reads back.
    /// </summary>
    public static string Word(WhatsNewSheet sheet) => sheet == WhatsNewSheet.Phone ? "phone" : "pc";

    /// <summary>
    /// Matching ignores case, so "PC" and "Phone" both resolve; any other word, including an empty
    /// one, gives null rather than a default sheet.
    /// </summary>
    public static WhatsNewSheet? SheetOf(string word)
    {
        if (string.Equals(word, "pc", StringComparison.OrdinalIgnoreCase))
        {
            return WhatsNewSheet.Pc;
        }

        if (string.Equals(word, "phone", StringComparison.OrdinalIgnoreCase))
        {
            return WhatsNewSheet.Phone;
        }

        return null;
    }

    /// <summary>Which sheet a guide belongs on - the side of the Library it sits under.</summary>
    public static WhatsNewSheet? SheetOfGuide(string guideId)
    {
        string? centre = HelpGuides.CentreOfId(guideId);
        // Only a centre named exactly "Phone" maps to the phone sheet; every other known centre
        // lands on the PC sheet, and an unknown guide gives null, which never equals a sheet and
        // so keeps the line off both pages.
        return centre == null ? null : centre == "Phone" ? WhatsNewSheet.Phone : WhatsNewSheet.Pc;
    }

    /// <summary>
    /// Which part a sheet's lines are found under: the sheet's own when the branch has one,
    /// otherwise the shared Api part, otherwise none.
    /// </summary>
    public static string? HomePart(WhatsNewSheet sheet, IReadOnlyCollection<string> branchParts)
    {
        string own = sheet == WhatsNewSheet.Phone ? "Phone" : "Pc";
        // Case is ignored, so a branch part spelled "pc" still counts as the PC sheet's own.
        if (branchParts.Contains(own, StringComparer.OrdinalIgnoreCase))
        {
            return own;
        }

        return branchParts.Contains("Api", StringComparer.OrdinalIgnoreCase) ? "Api" : null;
    }

    /// <summary>
    /// Whether a line can be read by someone: its guide has to exist, be allowed for them, and its
    /// narrow - when it has one - has to pass. A line written against a guide nobody may read, or
    /// against guidance that is not written, answers on the page nobody can reach and so is left
    /// off rather than shown broken.
    /// </summary>
    public static bool Reaches(HelpReader reader, string guideId, string? narrow)
    {
        ArgumentNullException.ThrowIfNull(reader);
        HelpGuide? guide = HelpGuides.Find(guideId);
        if (guide == null || !reader.MayRead(guide))
        {
            return false;
        }

        // A blank narrow places no further condition; only a real one has to pass for this reader.
        return string.IsNullOrWhiteSpace(narrow) || reader.Passes([narrow]);
    }

    /// <summary>
    /// What belongs on the page: the lines on that sheet that are carried to the build and that the
    /// reader can reach. One written again on the same branch with the same wording is shown once,
    /// as its earliest copy. The lines fall in the Library's order of guides, then by when they went
    /// live, then by id.
    /// </summary>
    public static IReadOnlyList<WhatsNewLineDto> For(HelpReader reader, IEnumerable<WhatsNewLineDto> lines, WhatsNewSheet sheet, Version? version)
    {
        ArgumentNullException.ThrowIfNull(lines);

        // The same wording on the same branch is kept once, as its lowest id, before sorting.
        // Duplicates are collapsed after filtering, so a copy the reader cannot reach never stands
        // in for one they can.
        return lines
            .Where(l => SheetOfGuide(l.Guide) == sheet && Carried(l, sheet, version) && Reaches(reader, l.Guide, l.Narrow))
            .GroupBy(l => (l.Branch, l.Text))
            .Select(g => g.OrderBy(l => l.Id).First())
            .OrderBy(l => CentreRank(l.Guide))
            .ThenBy(l => l.LiveAt)
            .ThenBy(l => l.Id)
            .ToList();
    }

    /// <summary>
    /// Whether a line is carried to the sheet and build being shown: the Api part goes to every
    /// sheet, the sheet's own part goes from the version it names (or always, when either version
    /// is unknown), and the rest not at all.
    /// </summary>
    public static bool Carried(WhatsNewLineDto line, WhatsNewSheet sheet, Version? version)
    {
        ArgumentNullException.ThrowIfNull(line);
        if (string.Equals(line.Part, "Api", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        string own = sheet == WhatsNewSheet.Phone ? "Phone" : "Pc";
        if (!string.Equals(line.Part, own, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return version == null || !Version.TryParse(line.Version, out Version? min) || Trim(version) >= Trim(min);
    }

    /// <summary>A four-part version to the three parts people quote.</summary>
    private static Version Trim(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0));

    /// <summary>
    /// Which lines should be flagged new: those whose ids are not in <paramref name="seen"/> and
    /// that went live within the last <see cref="NewForDays"/> days, and not before
    /// <paramref name="since"/> when that is later.
    /// </summary>
    public static IReadOnlyList<WhatsNewLineDto> Fresh(
        IReadOnlyList<WhatsNewLineDto> mine,
        IReadOnlyCollection<long> seen,
        DateTime? since,
        DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(mine);
        // The later of the two bounds wins. For example, with now on 30 June and since on 20 June,
        // only lines live from 20 June on are flagged; with since on 1 May, the 30-day bound of 31
        // May applies.
        DateTime from = nowUtc.AddDays(-NewForDays);
        if (since is DateTime s && s > from)
        {
            from = s;
        }

        var shown = seen.ToHashSet();
        // A line already seen is never flagged again, however recent it is.
        return mine.Where(l => !shown.Contains(l.Id) && l.LiveAt >= from).ToList();
    }

    /// <summary>Where a guide sits in the Library's own order, so the lines under each heading fall in the same order as the guides do there.</summary>
    public static int CentreRank(string guideId)
    {
        HelpGuide? guide = HelpGuides.Find(guideId);
        string? prefix = guide == null ? null : HelpGuides.PrefixOf(guide.Centre);
        if (prefix == null)
        {
            // Guides with no known centre sort after every ranked one.
            return int.MaxValue;
        }

        int rank = 0;
        // The rank is the position of the centre in the Centres key order, so that order has to
        // stay stable for the page order to hold.
        foreach (string key in HelpGuides.Centres.Keys)
        {
            if (string.Equals(key, prefix, StringComparison.OrdinalIgnoreCase))
            {
                return rank;
            }

            rank++;
        }

        return int.MaxValue;
    }

    /// <summary>
    /// The line above the title. <paramref name="lines"/> is what is listed and
    /// <paramref name="recent"/> says which view was asked for. <paramref name="zone"/> is the time
    /// a day is counted in, and the machine's own zone when none is given.
    /// </summary>
    public static string Eyebrow(IReadOnlyList<WhatsNewLineDto> lines, bool recent, TimeZoneInfo? zone = null)
    {
        ArgumentNullException.ThrowIfNull(lines);
        string count = lines.Count == 1 ? "1 change for you" : $"{lines.Count} changes for you";

        // An empty list gives only the heading, with no days or count.
        if (lines.Count == 0)
        {
            return recent ? "Recent changes" : "Updated";
        }

        // The local days the changes went live on, earliest first.
        List<DateTime> days = lines.Select(l => Local(l.LiveAt, zone).Date).Distinct().Order().ToList();
        string head = recent ? "Recent changes" : "Updated";
        return $"{head} · {Days(days)} · {count}";
    }

    /// <summary>When the days named in the title are spoken of - in the time they were in.</summary>
    private static DateTime Local(DateTime utc, TimeZoneInfo? zone) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone ?? TimeZoneInfo.Local);

    /// <summary>
    /// Which days a title names: one day alone, two days joined by "and", and more as a span from
    /// the first to the last. A month is said once when both ends fall in it.
    /// </summary>
    public static string Days(IReadOnlyList<DateTime> days)
    {
        ArgumentNullException.ThrowIfNull(days);
        if (days.Count == 0)
        {
            return string.Empty;
        }

        // Dates are always written in en-NZ, day before month, whatever the machine's culture is,
        // e.g. "3 March".
        System.Globalization.CultureInfo nz = System.Globalization.CultureInfo.GetCultureInfo("en-NZ");
        string Day(DateTime e) => e.Day.ToString(nz);
        string DayMonth(DateTime g) => g.ToString("d MMMM", nz);

        DateTime first = days[0];
        DateTime last = days[^1];

        if (first == last)
        {
            return DayMonth(last);
        }

        bool sameMonth = first.Month == last.Month && first.Year == last.Year;

        if (days.Count == 2)
        {
            // Two days in one month give "3 and 9 March"; across months, "28 February and 2
            // March".
            return sameMonth ? Day(first) + " and " + DayMonth(last) : DayMonth(first) + " and " + DayMonth(last);
        }

        // Three or more days are given as a span from the first to the last, and the days in
        // between are not named, e.g. "3 to 20 March".
        return sameMonth ? Day(first) + " to " + DayMonth(last) : DayMonth(first) + " to " + DayMonth(last);
    }
}
