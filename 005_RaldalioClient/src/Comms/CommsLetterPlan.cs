namespace Raldalio.Client.Comms;

/// <summary>
/// A value the letter page offers, and what it reads as.
/// </summary>
public sealed record CommsFigure(string Value, string Label);

/// <summary>
/// What printing a letter would be: the copies, the people, the shared
/// households and the parts of text.
/// </summary>
public sealed record CommsPlan(int Copies, int People, int Shared, int TextParts);
