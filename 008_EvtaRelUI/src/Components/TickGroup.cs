namespace EvtaRel.UI.Components;

/// <summary>
/// A related run of a grid's rows, identified by <see cref="Key"/>, shown as <see cref="Name"/>, holding the
/// row indices in <see cref="Members"/>.
/// </summary>
public sealed record TickGroup(string Key, string Name, IReadOnlyList<int> Members);
