namespace Raldalio.Core.Roster;

/// <summary>What happened to a claim, for its notification.</summary>
public enum ClaimOutcome
{
    Paid,
    Returned,
    Declined,
}
