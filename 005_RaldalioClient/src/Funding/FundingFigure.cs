namespace Raldalio.Client.Funding;

/// <summary>
/// One figure on a Funding register's summary line: a label, its value and its tone.
/// </summary>
public sealed record FundingFigure(string Label, string Value, string? Tone = null);
