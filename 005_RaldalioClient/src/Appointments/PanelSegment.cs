namespace Raldalio.Client.Appointments;

/// <summary>
/// One slice of a <see cref="PanelBar"/>: the key it is drawn by, and its share of the bar.
/// </summary>
public sealed record PanelSegment(string Key, double Percent);
