namespace Raldalio.Client.Appointments;

/// <summary>
/// One row of a panel card: a coloured mark, a name, a line under it, and a figure on the right.
/// <see cref="Warn"/> marks a row to be drawn as a warning.
/// </summary>
public sealed record PanelRow(string Swatch, string Label, string Sub, string Figure, bool Warn = false);
