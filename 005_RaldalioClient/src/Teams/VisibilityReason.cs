namespace Raldalio.Client.Teams;

/// <summary>The visibility reason values its users name.</summary>
public enum VisibilityReason
{
    Member,
    UnderTheirTeam,
    Granted,
    Covering,
    UnderAGrant,
}
