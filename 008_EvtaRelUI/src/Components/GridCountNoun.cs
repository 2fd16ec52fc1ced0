namespace EvtaRel.UI.Components;

/// <summary>
/// How a grid's footer reads its row count — <c>"1 calculator"</c>,
/// <c>"95 calculators"</c>.
/// </summary>
public sealed record GridCountNoun(string One, string Many);
