namespace Raldalio.Client.Appointments;

/// <summary>
/// A bar of the panel: its slices, the lines drawn over it, and its words.
/// </summary>
/// <param name="Segments">Drawn in order, each as wide as its share.</param>
/// <param name="Marks">Lines drawn over <paramref name="Segments"/> at their own percentages.</param>
/// <param name="Words">A display string shown with the bar.</param>
public sealed record PanelBar(
    IReadOnlyList<PanelSegment> Segments,
    IReadOnlyList<PanelMark> Marks,
    string Words);
