namespace EvtaRel.UI.Teams.Workflows;

/// <summary>A person who can take on a role — a member of the team, or any user.</summary>
/// <param name="Tag">A short qualifier shown beside their role.</param>
/// <param name="IsMember">Whether the person is already in the team.</param>
public sealed record LeaderCandidate(int UserId, string Name, string Abbr, string Role, string Tag, bool IsMember);
