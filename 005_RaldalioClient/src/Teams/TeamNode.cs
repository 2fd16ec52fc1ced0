namespace Raldalio.Client.Teams;

/// A team as the hierarchy page draws it - one row only, with no children
/// nested inside it. The tree is built from ParentId and Depth.
public sealed record TeamNode(
    int Id,
    string Name,
    string Abbr,
    int Depth,
    int? ParentId,
    string? LeaderName,
    int StaffCount,
    int ClientCount,
    int ChildCount,
    bool IsCoordination,
    bool ShowSystemTag,
    /// "You" on your own team, "Above you, read only" on one above it,
    /// null for everywhere else.
    string? YourTag)
{
    /// "Led by" and the leader's name, or empty if no leader is recorded.
    public string LeaderLine =>
        LeaderName is not null ? $"Led by {LeaderName}" : string.Empty;

    /// Staff and clients together.
    public int Total => StaffCount + ClientCount;

    /// The staff and client split, as TeamHierarchyRules words it.
    public string Split =>
        TeamHierarchyRules.Split(StaffCount, ClientCount);

    /// "1 team inside" or "N teams inside".
    public string KidLabel =>
        $"{ChildCount} team{(ChildCount == 1 ? "" : "s")} inside";

    /// <summary>
    /// This goes by ChildCount as sent with the row, which can differ from how many children are
    /// actually visible here.
    /// </summary>
    public bool HasChildren => ChildCount > 0;
}
