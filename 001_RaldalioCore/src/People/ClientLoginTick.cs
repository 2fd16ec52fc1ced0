namespace Raldalio.Core.People;

/// <summary>What a single tick on the provision screen writes: the tick, its
/// group, its label and the keys it stores.</summary>
public sealed record ClientLoginTick(
    ClientLoginTicks Tick,
    string Group,
    string Label,
    IReadOnlyList<string> Keys);
