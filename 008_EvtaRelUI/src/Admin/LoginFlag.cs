namespace EvtaRel.UI.Admin;

/// <summary>One small marker on a row — Test, or Held.</summary>
public sealed record LoginFlag(string Text, bool Warns);
