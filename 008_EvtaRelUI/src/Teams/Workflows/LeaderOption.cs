namespace EvtaRel.UI.Teams.Workflows;

/// <summary>A person who can be picked as a leader.</summary>
public sealed record LeaderOption(int UserId, string Name, string Abbr, string Role);
