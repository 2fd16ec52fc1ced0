namespace Raldalio.Core.Roster;

/// <summary>
/// The three ways a worker can be unavailable or active against one block.
/// Coexistence is allowed; exactly one
/// target carries the operative value (presentation's business, not a rule).
/// </summary>
public enum BlockReasonKind : byte
{
    /// <summary>
    /// Unavailable is 0 and is the default reason.
    /// </summary>
    Unavailable = 0,
    Available = 1,
    CouldCover = 2,
}
