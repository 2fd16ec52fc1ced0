namespace Raldalio.Client.Comms;

/// <summary>
/// Which letter a step of the letter pipeline is about.
/// <paramref name="FromMerge"/> is whether the step was reached from a merge.
/// </summary>
public sealed record CommsLetterOpen(int Serial, int? LetterId, bool FromMerge = false);
