namespace EvtaRel.UI.Teams.Workflows;

/// <summary>A person, as the tester picks one.</summary>
public sealed record TesterPerson(int UserId, string Name, string Abbr, string Role);

/// <summary>One line to confirm: its kind and its text.</summary>
public sealed record ConfirmLine(string Kind, string Text);

/// <summary>One tile: a key, its value and a note.</summary>
public sealed record ImpactTile(string Key, string Value, string Note);
