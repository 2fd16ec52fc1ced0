using Raldalio.Application.DTOs.Roles;

namespace Raldalio.Client.Admin;

/// <summary>
/// The rules behind the position pane, pure, so they are testable.
/// </summary>
public static class PositionPaneRules
{
    public const string StripCaption = "Raldalio sets what is in each bundle. Tick a bundle to add all its permissions, or tick them one by one.";

    public const string AdministersGives =
        "Its holders have every permission, can give anyone any position, can open and manage anyone whatever their rank, and can break a services rule after a warning.";

    public const string AdministersWho = "Only someone who administers Raldalio";

    public const string FootRule2 =
        "Permissions say what this position's holders may do. Who they can see, and which parts of a record open for them, are set separately above. Narrowing those never takes a permission away. Most permissions do not change who holders can see, but a few do, such as View people who have left.";

    public const string RosteredNote =
        "A position scoped to its roster sees only its holders' own roster in the Roster centre, whatever permissions it holds. It gets no Requests tab in Teams, and nobody can ask its holders to cover a team.";

    public const string BoardYes = "Its holders are the directors in Governance";
    public const string BoardNo = "Its holders are not listed as directors";
    public const string BoardNote =
        "Governance lists the holders of a position that sits on the Board as directors: for meeting attendance, the chair, conflicts and written resolutions.";

    /// <summary>The strip stats: positions, people covered, tenant-added, empty, bundles in use, grantable bundles.</summary>
    public static (int Positions, int People, int Custom, int Empty, int Used, int Planned) Strip(
        IReadOnlyList<PositionSummaryDto> positions, IReadOnlyList<BundleDto> catalogue)
    {
        // Platform-only bundles are not granted anywhere: they do not count as used structure.
        var grantable = catalogue.Where(b => !b.IsPlatformOnly).ToList();
        // The people total adds holder counts, which matches the headcount only while each person
        // holds exactly one position.
        return (
            positions.Count,
            positions.Sum(p => p.HolderCount),
            positions.Count(p => IsTenantAdded(p.Source)),
            positions.Count(p => p.HolderCount == 0),
            grantable.Count(b => b.HeldByPositions > 0),
            grantable.Count);
    }

    /// The meta line under the position heading on the right-hand list.
    public static string CountLine(int positions, int people)
        => $"{(positions == 1 ? "1 position" : $"{positions:N0} positions")} · {People(people)}, one position each";


    /// True for a tenant-added position, stored as "TenantAdded".
    public static bool IsTenantAdded(string? source) =>
        string.Equals(source, "TenantAdded", StringComparison.OrdinalIgnoreCase);

    /// The line above the stacked headcount bar.
    public static string StackLine(int headcount) =>
        $"Each person holds one position, so these {headcount:N0} add up to the headcount. Access follows the position, so different access means a different position.";

    /// <summary>
    /// Counts of 1000 or more are grouped by the current culture through N0, so the text can differ
    /// between cultures.
    /// </summary>
    public static string People(int n) => n == 1 ? "1 person" : $"{n:N0} people";

    /// <summary>
    /// Zero ends with a full stop and the other cases with a colon, because a list of names follows
    /// only when someone holds it.
    /// </summary>
    public static string HolderLabel(int holders) => holders switch
    {
        0 => "Nobody holds it.",
        1 => "1 person holds it:",
        _ => $"{holders:N0} people hold it:",
    };

    /// Overflow for a long holder list, or empty when all are named.
    public static string MoreHolders(int holders, int named)
        => holders <= named ? string.Empty : $"and {holders - named:N0} more";

    /// The meta line under a position's name.
    public static string RowMeta(int rank, int holders, int keys)
        => $"Rank {rank:N0} · {People(holders)} · {(keys == 1 ? "1 permission" : $"{keys:N0} permissions")}";

    /// The strip line under a position's name.
    public static string BundleLine(int bundles, int keys, int twice)
        => $"{bundles} {(bundles == 1 ? "bundle" : "bundles")} · {keys} {(keys == 1 ? "key" : "keys")}"
            + (twice > 0 ? $" ({twice} granted twice)" : string.Empty);


    /// Move is offered whenever someone holds the position.
    public static bool OffersMove(int holders) => holders > 0;

    /// Only an empty tenant-added position can be deleted.
    public static bool OffersDelete(string? source, int holders) => IsTenantAdded(source) && holders == 0;

    /// A position can be managed only below the viewer's rank. Administrators manage everything.
    public static bool MayManage(int positionRank, int viewerRank, bool viewerIsAdministrator)
        => viewerIsAdministrator || positionRank < viewerRank;

    /// Domains in reading order: first bundle's sort order, then name.
    public static IReadOnlyList<string> DomainOrder(IEnumerable<BundleDto> catalogue) =>
        catalogue
            .GroupBy(b => b.Domain, StringComparer.OrdinalIgnoreCase)
            .OrderBy(static g => g.Min(static b => b.SortOrder))
            .ThenBy(static g => g.Key, StringComparer.OrdinalIgnoreCase)
            .Select(static g => g.Key)
            .ToList();

    /// The value shown on the Rostered tile.
    public static string RosteredValue(bool rostered) =>
        rostered ? "Yes · own roster only in the Roster centre, no Requests tab in Teams, not asked to cover" : "No";

    /// The Rostered tile in edit mode offers the choice in plain words.
    public static string RosteredChoice(bool rostered) => rostered
        ? "Own roster only in the Roster centre, no Requests tab in Teams, and not asked to cover"
        : "The Roster centre as their permissions allow, a Requests tab in Teams, and can be asked to cover";

    /// The value shown on the Board tile.
    public static string BoardValue(bool onBoard) =>
        onBoard ? "Yes · its holders are directors in Governance" : "No";
}
