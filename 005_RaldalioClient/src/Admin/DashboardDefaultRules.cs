using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Core;
using Raldalio.Core.Dashboards;

namespace Raldalio.Client.Admin;

/// <summary>The screen's words for a <see cref="DashboardDefaultTargetDto"/>'s current state.</summary>
public static class DashboardDefaultRules
{
    public const string Route = "/admin?tab=positions&view=dashboards";

    public const string Note = "The dashboard people open on until they arrange their own: their position's, failing that their band's, failing that the one Raldalio gives. A default never changes a dashboard someone has arranged, and a card or button a person's permissions do not allow is left off for them. Clients have defaults of their own, at the end.";

    public const string ClientsNote = "A client opens on the default for what their services purchase (flexible support first, when they have more than one), failing that their position's, failing that their own record's dashboard.";

    /// <summary>A band's default and the positions' defaults beneath it.</summary>
    public sealed record Group(DashboardDefaultTargetDto Band, IReadOnlyList<DashboardDefaultTargetDto> Positions);

    /// <summary>The defaults for a purchase and the client positions' defaults.</summary>
    public sealed record ClientGroup(IReadOnlyList<DashboardDefaultTargetDto> Purchases, IReadOnlyList<DashboardDefaultTargetDto> Positions);

    /// <summary>Each band's default and every position's beneath it, in the order the targets
    /// come in.</summary>
    public static IReadOnlyList<Group> Groups(IReadOnlyList<DashboardDefaultTargetDto> targets) => targets
        .Where(t => t.RoleId is null && t.Purchase is null)
        .Select(b => new Group(b, targets.Where(p => p.RoleId is { } && p.Band == b.Band).ToList()))
        .ToList();

    /// <summary>The dashboards clients open on: one default per purchase, and the client
    /// positions' beneath them.</summary>
    public static ClientGroup Clients(IReadOnlyList<DashboardDefaultTargetDto> targets) => new(
        targets.Where(t => t.Purchase is { }).ToList(),
        targets.Where(t => t.RoleId is { } && IsClient(t)).ToList());

    public static bool IsClient(DashboardDefaultTargetDto target) => target.Band == "Client";

    /// <summary>
    /// A SystemAdmin target is treated as holding every key, so the rule sees it with all
    /// permissions; other targets hold exactly their Keys, compared ordinally.
    /// </summary>
    public static Func<string, bool> Holds(DashboardDefaultTargetDto target) =>
        target.Band == "SystemAdmin" ? _ => true : target.Keys.ToHashSet(StringComparer.Ordinal).Contains;

    /// <summary>The built-in dashboard the rule's read of the target's holders would make, if
    /// there is one. A client's own dashboard is its record's, so it has none.</summary>
    public static PersonalDashboard? Role(DashboardDefaultTargetDto target) =>
        IsClient(target) ? null : ManagerRules.DashboardFor(false, target.Band == "SystemAdmin", target.Rank, Holds(target));

    /// <summary>Where those people come to open on, and what that comes to: a target's own, else
    /// its band's, else the dashboard the rule's own reading of its holders would make.</summary>
    public static string Line(DashboardDefaultTargetDto target, DashboardDefaultTargetDto? band)
    {
        // Clients never fall back to a band's default or Raldalio's: a purchase default without
        // tabs defers to the position default, and a position without tabs opens on the record's
        // dashboard.
        if (IsClient(target))
            return target.Tabs is { } own ? $"Its own: {Size(own)}"
                : target.Purchase is null ? "Their own record's dashboard"
                : "Uses the client's position default, or their own record's dashboard";
        // Fallback order is the target's own tabs, then its band's tabs, then Raldalio's built-in;
        // a band with no tabs saved is skipped.
        var where = target.Tabs is { } set ? $"Its own: {Size(set)}"
            : band?.Tabs is not null ? $"Uses the {band.Name} default"
            : "The dashboard Raldalio gives";
        // Role is null when the rule's reading of the holders yields no built-in dashboard; such
        // targets still get the default line, with a note that their people open on People
        // instead.
        return Role(target) is { } gets ? where : $"{where}. No Dashboard yet: its people open on People.";
    }

    /// <summary>The audit line — when, and whose hand — for anything with a dashboard saved.
    /// Null for a target that has none.</summary>
    public static string? SetLine(DashboardDefaultTargetDto target)
    {
        // A target with a timestamp but no saved tabs still gets no audit line, so clearing a
        // default also hides who last set it.
        if (target.Tabs is null || target.UpdatedAt is not { } at) return null;
        var line = $"Set {at.ToLocalTime():d MMM yyyy}";
        // With no name recorded the line ends at the date, e.g. "Set 4 Mar 2025".
        return string.IsNullOrEmpty(target.UpdatedByName) ? line : $"{line} by {target.UpdatedByName}";
    }

    /// <summary>How much space a dashboard takes.</summary>
    public static string Size(DashboardTabs tabs)
    {
        // Cards are counted across all tabs, so two tabs of three and five cells read "2 tabs, 8
        // cards".
        var cells = tabs.Tabs.Sum(t => t.Layout.Cells.Count);
        return $"{Count(tabs.Tabs.Count, "tab", "tabs")}, {Count(cells, "card", "cards")}";
    }

    public static string CountLine(IReadOnlyList<DashboardDefaultTargetDto> targets)
    {
        var set = targets.Count(t => t.Tabs is not null);
        // Counts only targets with tabs saved; an empty list reads "None set".
        return set == 0 ? "None set" : $"{set} set";
    }

    /// <summary>
    /// Only exactly one takes the singular, so zero reads "0 tabs".
    /// </summary>
    private static string Count(int n, string one, string many) => $"{n} {(n == 1 ? one : many)}";
}

/// <summary>A bundle's state in a band's rule: how it is held, how many of its entries are held
/// out of its total, and which are missing.</summary>
public sealed record BundleState(
    BundleDto Bundle,
    BundleHold Hold,
    int Held,
    int Total,
    IReadOnlyList<string> Missing);
