namespace Raldalio.Core.Roster;

/// <summary>
/// A conflict rule's scope. A worker rule and a client rule may share one logical rule
/// id — a "both" rule lives as two instances sharing a <c>SeriesId</c>.
/// </summary>
public enum BlockAppliesTo : byte
{
    /// <summary>
    /// Both is its own value. A "both" rule is still stored as two instances.
    /// </summary>
    Worker = 1,
    Client = 2,
    Both = 3,
}
