namespace EvtaRel.UI.Shell;

/// <summary>
///   One thing Up next wants a person to know about.
/// </summary>
public sealed record UpNextItem(
    string Key,
    string Kind,
    string Name,
    string When,
    bool Urgent,
    string Title,
    string Route,
    /// <summary>
    /// Whether the card can be ticked off without opening it.
    /// </summary>
    bool CanTick = false,
    /// <summary>
    /// The task to tick, when this card is one; otherwise null.
    /// </summary>
    string? TaskKey = null,
    /// <summary>
    /// The cycle the card belongs to, when it has one.
    /// </summary>
    string? CycleKey = null);
