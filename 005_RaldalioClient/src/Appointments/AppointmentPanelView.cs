using System;
using System.Collections.Generic;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Display shape of an appointment's PAID side - the pre-formatted strings the visit panel renders
/// without doing any arithmetic: `Headline` is the big number, `Measure` the unit beside it,
/// `TargetMark` the tick column, `GuaranteedMark` the held block.
/// </summary>
public sealed record PanelPaid
{
    public PanelChip Chip { get; init; }
    public string NoTarget { get; init; }
    public string Tone { get; init; }
    /// <summary>
    /// Headline and Measure default to the empty string, so the big number and its unit always have
    /// text to render.
    /// </summary>
    public string Headline { get; init; } = "";
    public string Measure { get; init; } = "";
    public string StatusLine { get; init; }
    public PanelBar Bar { get; init; }
    public string TargetMark { get; init; }
    public string GuaranteedMark { get; init; }
    public string Persistence { get; init; }
    /// <summary>
    /// Parts and Basis start as an empty array rather than null, so the panel can loop over them
    /// when no rows are given.
    /// </summary>
    public IReadOnlyList<PanelRow> Parts { get; init; } = Array.Empty<PanelRow>();
    public IReadOnlyList<PanelRow> Basis { get; init; } = Array.Empty<PanelRow>();
}

/// <summary>
/// One row of the visit panel: an appointment and "what's being paid". `Service` is the
/// appointment's service; `Left` is "where it is" (the time span); `Chip` is its status;
/// `Bar`, `Rows` and `Kinds` are the proportion breakdown; `Ends` is the appointment's END time;
/// `Empty` is the grey filler word.
/// </summary>
public sealed record PanelLine
{
    public string Service { get; init; } = "";
    public string FullName { get; init; } = "";
    /// <summary>
    /// When no status is set, the default chip carries empty text, so every row still has a chip.
    /// </summary>
    public PanelChip Chip { get; init; } = new PanelChip("", null);
    /// <summary>
    /// Ends is the only string here declared as nullable.
    /// </summary>
    public string? Ends { get; init; }
    public string Empty { get; init; }
    public string Headline { get; init; }
    public string Left { get; init; }
    public PanelBar Bar { get; init; }
    public IReadOnlyList<PanelRow> Rows { get; init; } = Array.Empty<PanelRow>();
    public IReadOnlyList<PanelRow> Kinds { get; init; } = Array.Empty<PanelRow>();
}
