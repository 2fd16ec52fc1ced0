using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>One key of a chart: its key, its label, and its tone.</summary>
public sealed record DsChartKey(string Key, string Label, string Tone);

/// <summary>
/// One part of a chart: the key it belongs to, the amount it counts for, and optional
/// <see cref="Text"/> of its own.
/// </summary>
public sealed record DsChartPart(string Key, double Value, string? Text = null);
