namespace Raldalio.Client.Appointments;

/// <summary>
/// A divider on a <see cref="PanelBar"/>, at a percentage of its width, drawn dotted or solid, with a title.
/// </summary>
public sealed record PanelMark(double Percent, bool Dotted, string Title);
