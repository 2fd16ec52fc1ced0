namespace EvtaRel.UI.Components;

/// <summary>
/// A note a hosting page shows across the top of a grouped grid — a message about the current
/// grouping that the grid itself cannot know.
/// </summary>
public sealed record GridGroupNote(string Text, string? Title = null, bool Plain = false);
