namespace Raldalio.Core.Roster;

/// <summary>
/// The three ways a worker can be unavailable or active against one block
/// (part-2D Decisions 2D.3 and 2D.20; WB179 pp.6-7 corrected). Coexistence is allowed; exactly one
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
