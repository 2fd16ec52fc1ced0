namespace Raldalio.Client.Import;

/// <summary>The claim read stage values its users name.</summary>
public enum ClaimReadStage
{
    Fixed,
    Dismissed,
    CannotRead,
    NeedsAnswers,
    WaitingForFix,
    NeedsAttention,
    Failing,
    Resolved,
    Waiting,
    Reported,
    CatchUp,
    Caught,
}
