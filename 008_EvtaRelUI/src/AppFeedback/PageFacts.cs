namespace EvtaRel.UI.AppFeedback;

/// <summary>What the page measured about the window and its look when feedback was opened.</summary>
public sealed record PageFacts(int Width, int Height, double Scale, int ScreenWidth, int ScreenHeight, string? Theme, string? Accent, string TextSize, string? Typeface);
