namespace Raldalio.Client.Appointments;

/// <summary>
/// One of the grey cards under the bars: a small all-caps name, a tone, then a plain ledger of rows.
/// </summary>
public sealed record PanelCard(string Title, string Tone, IReadOnlyList<PanelRow> Rows);
