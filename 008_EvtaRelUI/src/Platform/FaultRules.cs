namespace EvtaRel.UI.Platform;

using Raldalio.Application.DTOs.Management;

/// <summary>Which failures the fault page means, and how it words them, decided in one place so the page that
/// shows them and the arithmetic under them cannot disagree about what a source is called.</summary>
public static class FaultRules
{
    /// <summary>The selection for the faults this app itself reported. Shown first, always, whatever the provider holds.</summary>
    public const string AppKey = "app";

    /// <summary>Every source: the one choice that asks the server for no <c>source</c> at all.</summary>
    public const string EverythingKey = "all";

    /// <summary>The sources this app's failures are reported under: the desktop client and the API serving it.</summary>
    public static readonly string[] AppSources = ["WPF", "WPF-API"];

    /// <summary>Whether a source name is one of this app's two.</summary>
    public static bool IsAppSource(string source) =>
        source is { Length: > 0 } && AppSources.Contains(source, StringComparer.OrdinalIgnoreCase);

    /// <summary>The selections offered, in order: this app first, then each other named source the provider holds,
    /// most reported first, and always one that means everything.</summary>
    /// <remarks>Taken from what has been reported rather than from a fixed list, so no source gets a button that
    /// matches nothing. Each other source asks for exactly itself and no other.</remarks>
    public static IReadOnlyList<FaultSelection> Selections(IReadOnlyList<CrashSourceCount> counts)
    {
        // Blank or whitespace sources are dropped, so no button is offered with an empty label
        // that would ask for nothing, and the app's own sources are left out because the first
        // selection already covers them.
        var others = counts.Where(c => !IsAppSource(c.Source) && !string.IsNullOrWhiteSpace(c.Source));

        // The order is fixed: this app first, then other sources by total, then Everything last,
        // which carries null sources so that Narrow and ServerIgnoredTheFilter treat it as taking
        // every row.
        return
        [
            new(AppKey, "This app", "The desktop client and the API serving it", AppSources),
            .. others
                .OrderByDescending(c => c.Total)
                .Select(c => new FaultSelection(c.Source, c.Source, $"Only what {c.Source} reported — asked of the server, so a louder system cannot crowd it out", [c.Source])),
            new(EverythingKey, "Everything", "Every system that writes to this provider's failure table", null),
        ];
    }

    /// <summary>Narrows a page of reports to a selection, client-side — but only as a backstop.</summary>
    /// <remarks>
    /// Every selection is normally narrowed on the server. This keeps the page right against a server that has not
    /// been taught the request yet, with <see cref="ServerIgnoredTheFilter"/> marking the page when that happens.
    /// </remarks>
    public static IReadOnlyList<CrashReportDto> Narrow(IReadOnlyList<CrashReportDto> rows, FaultSelection selection)
    {
        // A list names its sources; an empty or absent one means everything.
        System.Collections.Generic.IReadOnlyList<string>? wanted = selection.Sources;
        // A null or empty source list returns the same rows untouched; otherwise source names
        // match without regard to case, so "wpf" and "WPF" count as one source.
        return wanted is not { Count: > 0 }
            ? rows
            : rows.Where(r => wanted.Contains(r.Source, StringComparer.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>Whether the server returned failures from outside the selection — which tells the page the server
    /// is older than it and filtered nothing.</summary>
    public static bool ServerIgnoredTheFilter(FaultSelection selection, IReadOnlyList<CrashReportDto> raw)
    {
        // The check is made on the raw page before narrowing, because after Narrow no row from
        // outside the selection would be left to show it.
        System.Collections.Generic.IReadOnlyList<string>? wanted = selection.Sources;

        // A selection without sources can never show the filter as ignored, since every row
        // belongs to it.
        return wanted is { Count: > 0 } && raw.Any(r => !wanted.Contains(r.Source, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>What to say on the page when <see cref="ServerIgnoredTheFilter"/>, with how many of the selection's
    /// failures fell inside the page.</summary>
    public static string FilterNotApplied(FaultSelection selection, int shown) =>
        $"The server ignored the filter and returned every system's failures, so it is running a build older " +
        $"than this screen. {(shown == 1 ? "1 failure" : $"{shown:N0} failures")} from {Subject(selection)} fell inside " +
        "that page — there may be older ones it did not reach. Restart the API to filter properly.";

    /// <summary>
    /// The app selection is worded "this app" rather than its label, so the sentences read
    /// naturally; any other selection uses its label, which is the source name.
    /// </summary>
    private static string Subject(FaultSelection selection) =>
        selection.Key == AppKey ? "this app" : selection.Label;

    /// <summary>The band above the page: what the provider holds, how long it is kept, and how many rows the
    /// organisation's database holds.</summary>
    public static string BandLine(IReadOnlyList<CrashSourceCount> counts, int? crashRetentionDays, long? rowsHeld)
    {
        // The trailing full stop is trimmed so more clauses can follow, for example "12 failures
        // from this app on file, kept 30 days then deleted".
        string line = Holdings(counts).TrimEnd('.');

        // Retention is only mentioned when something is on file and the days are positive; saying
        // how long nothing is kept would mislead.
        if (counts.Count > 0 && crashRetentionDays is { } days && days > 0)
        {
            line += $", kept {days} days then deleted";
        }

        // A null or zero row count adds nothing to the band.
        if (rowsHeld is { } held && held > 0)
        {
            line += " · " + CompactRows(held) + " rows held in this organisation's database";
        }

        return line;
    }

    /// <summary>
    /// Counts below 10,000 print in full (9,999), 10,000 to 999,999 print in thousands (12,345
    /// gives 12.3K), and 1,000,000 or more in millions (2,500,000 gives 2.5M).
    /// </summary>
    private static string CompactRows(long n) =>
        n >= 1_000_000 ? $"{n / 1e6:0.#}M"
        : n >= 10_000 ? $"{n / 1000d:0.#}K"
        : n.ToString("N0");

    /// <summary>What the provider's failure table holds, split into this app's and other systems'.</summary>
    public static string Holdings(IReadOnlyList<CrashSourceCount> counts)
    {
        // With no counts at all, the sums below would both be zero, so this message is returned
        // first.
        if (counts.Count == 0)
        {
            return "Nothing has reported a failure in this provider.";
        }

        // A blank source is neither of this app's sources, so its failures count under other
        // systems.
        int app = counts.Where(c => IsAppSource(c.Source)).Sum(c => c.Total);
        int other = counts.Where(c => !IsAppSource(c.Source)).Sum(c => c.Total);

        // When only one side holds failures, just that side is named; the combined sentence
        // appears only when both are non-zero.
        if (other == 0)
        {
            return Count(app, "from this app") + " on file.";
        }

        if (app == 0)
        {
            return Count(other, "from other systems") + " on file. This app has reported none.";
        }

        return Count(app, "from this app") + ", " + Count(other, "from other systems") + ".";
    }

    /// <summary>The caption above a page: all of the failures asked for, or only the newest with more behind them.</summary>
    public static string Coverage(FaultSelection selection, int shown, bool truncated, bool unreviewedOnly)
    {
        // Everything is worded as "in this provider"; any other selection is worded as "from" its
        // subject.
        string whose = selection.Key == EverythingKey ? "in this provider" : $"from {Subject(selection)}";
        string unread = unreviewedOnly ? "unreviewed " : string.Empty;

        // Truncated means the server had more than it returned, so the caption claims only the
        // newest, never all of them.
        return truncated ? $"The newest {shown:N0} {unread}failures {whose} — there are more behind them."
                         : $"All {shown:N0} {unread}failures {whose}.";
    }

    /// <summary>The confirmation before marking failures reviewed: which failures, how many, and that nothing is deleted.</summary>
    public static string ClearBody(FaultSelection selection, int unreviewed)
    {
        // The subject wording matches Coverage, so the confirmation names the same failures the
        // caption did.
        string whose = selection.Key == EverythingKey ? "in this provider" : $"from {Subject(selection)}";
        string noun = unreviewed == 1 ? "fault" : "faults";
        string are = unreviewed == 1 ? "is" : "are";

        return $"The {unreviewed:N0} unread {noun} {whose} {are} marked reviewed, so Unreviewed shows " +
               "only the ones that arrive from now on. Nothing is deleted: All failures, Issues and Find by reference still have them. A fault that arrives while this runs stays unread.";
    }

    /// <summary>The confirmation before deleting reviewed failures for good.</summary>
    public static string DeleteBody(FaultSelection selection, int reviewed)
    {
        // Noun and verb both follow the count, so one reads "The 1 reviewed fault ... is deleted"
        // and every other count uses the plural, zero included.
        string whose = selection.Key == EverythingKey ? "in this provider" : $"from {Subject(selection)}";
        string noun = reviewed == 1 ? "fault" : "faults";
        string are = reviewed == 1 ? "is" : "are";

        return $"The {reviewed:N0} reviewed {noun} {whose} {are} deleted for good, and Issues and Find by reference " +
               "will no longer have them. Unread faults stay, and so do fixed-in versions. This cannot be undone.";
    }

    /// <summary>What an empty page means, under the Unreviewed filter or without it.</summary>
    public static string EmptyNote(FaultSelection selection, bool unreviewedOnly) =>
        unreviewedOnly ? $"Everything {(selection.Key == EverythingKey ? "on file" : $"{Subject(selection)} reported")} has been looked at."
                       : selection.Key switch
                       {
                           AppKey => "This app has reported no failures in this provider.",
                           EverythingKey => "Nothing has reported a failure in this provider.",
                           _ => $"{selection.Label} has reported no failures in this provider.",
                       };

    /// <summary>Normalises what was typed to the canonical form that was shown when the fault was reported.</summary>
    public static string? ReferenceToFind(string typed) => CrashReference.Canonical(typed);

    /// <summary>The answer to something that is not a reference at all.</summary>
    public static string NotAReference(string typed) =>
        $"\"{typed.Trim()}\" is not a fault reference. A reference is eight letters and digits, shown as XXXX-XXXX, " +
        "and never contains O, 0, I, 1, B or U — if it was read out, ask for it again.";

    /// <summary>The answer when the reference is well formed and still nothing is on file.</summary>
    public static string NotOnFile(string reference) =>
        $"No fault with reference {reference} is on file in this provider. The reference is shown before the report " +
        "is sent, so it may never have reached Raldalio — on that person's computer, Settings → This computer lists " +
        "it as \"Not sent\" if so. Also check they are signed into this provider, not another.";

    /// <summary>One report, stated plainly: which it is and whether it has been looked at.</summary>
    public static string Found(CrashReportDto report) =>
        $"Reference {report.Reference} — {(report.Reviewed ? "already reviewed" : "not yet reviewed")}, " +
        $"reported by {report.Source}.";

    /// <summary>
    /// A count of exactly 1 reads "1 failure"; every other count, zero included, takes the plural
    /// with thousands separators.
    /// </summary>
    private static string Count(int n, string what) => n == 1 ? $"1 failure {what}" : $"{n:N0} failures {what}";
}
