namespace EvtaRel.UI.Services;

/// <summary>
/// One word on the page, where it is, with the browser's own measurements.
/// </summary>
public readonly record struct PageWord(string Text, double X, double Y, double Width, double Height);
