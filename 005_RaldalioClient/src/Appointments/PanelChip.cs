namespace Raldalio.Client.Appointments;

/// <summary>
/// A chip shown with the panel: its word, and its CSS tone so the page does not carry a colour
/// word of its own.
/// </summary>
public sealed record PanelChip(string Word, string Tone = "");
