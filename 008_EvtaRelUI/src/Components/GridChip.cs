namespace EvtaRel.UI.Components;

/// <summary>
/// One inline filter in the grid's filter summary.
/// </summary>
/// <param name="Drop">What pressing the chip's remove button does.</param>
public sealed record GridChip(string Key, string Value, Func<Task> Drop);
