using Raldalio.Client.Funding;

namespace EvtaRel.UI.Funding;

/// <summary>
/// One labelled reading in a panel.
/// </summary>
public sealed record PanelField(string Label, string Value, bool Mono = false, bool IsAnswer = false, string? When = null, string? Copyable = null)
{
    /// <summary>
    /// A reading, trimmed; a blank or absent one reads as "Not recorded".
    /// </summary>
    public static PanelField Of(string label, string? value, bool mono = false)
        => string.IsNullOrWhiteSpace(value)
            ? new PanelField(label, "Not recorded", IsAnswer: true)
            : new PanelField(label, value.Trim(), mono);

    /// <summary>
    /// A reading for which no field exists yet, told apart from an ordinary blank.
    /// </summary>
    public static PanelField Gap(string label)
        => new(label, "No field exists yet", IsAnswer: true);
}

/// <summary>
/// One tag in a row of them.
/// </summary>
public sealed record PanelFlag(string Label, FundingTone Tone = FundingTone.Neutral);

/// <summary>
/// A linked record.
/// </summary>
public sealed record PanelLink(string Abbr, string Title, string Meta, int Id = 0);
