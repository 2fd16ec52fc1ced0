using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>
/// Which appointment kinds count toward house cover, and which are held
/// by the named staff member rather than by the house.
/// </summary>
public static class HouseRosterKinds
{
    /// <summary>
    /// "At the house" alone is not the rule: a community appointment counts
    /// too — the house carries it even though the visit is in the community.
    /// </summary>
    public static bool CountsForCover(bool atHouse, bool countsTowardSite)
        => atHouse || countsTowardSite;

    /// <summary>A missing kind does not count for cover.</summary>
    public static bool CountsForCover(ApptWorkKind? kind)
        => kind is not null && CountsForCover(kind.AtHouse, kind.CountsTowardSite);
}
