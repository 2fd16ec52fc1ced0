namespace Raldalio.Client.Profile;

/// <summary>The continuity problem kind values its users name.</summary>
public enum ContinuityProblemKind
{
    AlreadyHeld,
    LeavesUncovered,
    Duplicate,
    Overlap,
    Gap,
}
