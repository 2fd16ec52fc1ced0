namespace Raldalio.Client.Admin;

public sealed record CapabilityRow(string Key, string Line, string Head, bool IsUndescribed)
{
    public const string UndescribedLine = "This permission has no description yet.";

    /// True when this row carries a service heading: the first row of a service.
    public bool HasHead => Head.Length > 0;
}

/// <summary>
/// Builds the rows of a capability list. Rows are grouped by service, each service placed
/// where it first appears and its codes kept in their given order; a heading appears only
/// past the short-list threshold; a heading is the service, or Not described when it has
/// none; unmapped codes go last under that same Not described heading; the key stays on
/// every row so a description that does not arrive never hides the permission.
/// </summary>
public static class CapabilityRows
{
    public const int HeadsFrom = 8;

    public static IReadOnlyList<CapabilityRow> Build(
        IEnumerable<string> keys,
        Func<string, Application.DTOs.Roles.PermissionLineDto?> lookup,
        int headsFrom = HeadsFrom)
    {
        // Build placement order first: the first position of a service, and the codes by
        // position, are what the rows are sorted on. Unmapped codes sort last.
        var firstSeen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Each key is looked up once here to find its service; ToList runs that projection fully,
        // so every service has its first position recorded before the sort reads firstSeen.
        var ordered = keys
            .Select((k, i) =>
            {
                var line = lookup(k);
                // A lookup that returns null, or a line with no text, counts as unmapped, so it
                // sorts last and shows the undescribed line.
                var mapped = line is { Line.Length: > 0 };
                // A mapped code with no subject groups under the empty string, which later
                // displays as Not described, the same heading unmapped codes get.
                var service = mapped ? (line!.Subject ?? string.Empty) : string.Empty;
                if (mapped && !firstSeen.ContainsKey(service))
                {
                    firstSeen[service] = i;
                }

                return (Key: k, Index: i, Mapped: mapped, Service: service);
            })
            .ToList()
            .OrderBy(x => x.Mapped ? 0 : 1)
            .ThenBy(x => x.Mapped ? firstSeen[x.Service] : int.MaxValue)
            .ThenBy(x => x.Index)
            .Select(x => x.Key)
            .ToList();

        // Headings appear only when there are more rows than the threshold, so exactly 8 rows stay
        // unheaded and 9 rows get headings.
        bool headed = ordered.Count > headsFrom;
        string? previous = null;
        var rows = new List<CapabilityRow>(ordered.Count);
        foreach (var k in ordered)
        {
            // The lookup is called a second time per key, so it should return the same answer both
            // times or the grouping and the shown text can disagree.
            var line = lookup(k);
            var mapped = line is { Line.Length: > 0 };
            var service = mapped ? (line!.Subject is { Length: > 0 } s ? s : "Not described") : "Not described";
            // A heading appears only where the service changes from the row before; the comparison
            // is ordinal, while the grouping above ignores case.
            var head = headed && !string.Equals(service, previous, StringComparison.Ordinal) ? service : string.Empty;
            previous = service;
            rows.Add(new CapabilityRow(
                k,
                mapped ? line!.Line! : CapabilityRow.UndescribedLine,
                head,
                !mapped));
        }

        return rows;
    }
}

/// <summary>
/// The tag on a bundle card: Manage / View / Restricted / Platform / Baseline, each with
/// its own tone.
/// </summary>
public static class BundleTags
{
    /// The concept a catalogue tag names, and which colour pair it uses.
    public static string Tone(string tag) => (tag ?? string.Empty).Trim().ToLowerInvariant() switch
    {
        "baseline" => "baseline",
        "view" => "view",
        "restricted" => "restricted",
        "platform" => "platform",
        _ => "manage",
    };

    /// <summary>
    /// Label goes through Tone, so an unknown, blank or null tag reads Manage.
    /// </summary>
    public static string Label(string tag) => Tone(tag) switch
    {
        "baseline" => "Baseline",
        "view" => "View",
        "restricted" => "Restricted",
        "platform" => "Platform",
        _ => "Manage",
    };
}
