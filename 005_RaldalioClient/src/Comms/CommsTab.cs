namespace Raldalio.Client.Comms;

/// <summary>
/// A tab on the communications strip: the key it goes to, the word it shows
/// and its glyph.
/// </summary>
public sealed record CommsTab(string Key, string Label, string Glyph);
