using System;
using System.Collections.Generic;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A leaf on the profile's decorative tree map — one per risk-of-harm domain, with where
/// its digit and label sit.
/// </summary>
public sealed record DashboardLeaf(
    int LifeDomainId,
    string Name,
    int Rating,
    string StageWord,
    string DomainKey,
    string Path,
    string TargetPath,
    bool IsGhost,
    double DigitX,
    double DigitY,
    double LabelLeft,
    double LabelTop,
    bool IsEastWest);

/// <summary>
/// One funding line folded for the dashboard: spent and pending as percentages of the
/// total.
/// </summary>
public sealed record DashboardLine(
    int LineId,
    string Rank,
    string Service,
    string Code,
    string Status,
    string StatusTone,
    string Term,
    bool IsFunded,
    IReadOnlyList<FundingFact> Facts,
    double SpentPercent,
    double PendingPercent,
    bool CanAddClaims,
    int? CurrentDocumentId,
    string LoadFailure)
{
    /// <summary>
    /// Unrounded remaining amount for the line, kept apart from the percentage fields that fold it
    /// for display.
    /// </summary>
    public decimal RemainingRaw { get; init; }
    /// <summary>
    /// Set by whoever builds the line; nothing in this record derives it from the percentages.
    /// </summary>
    public bool IsOverspending { get; init; }
    public string? Between { get; init; }
    public bool ClaimsClosed { get; init; }
    /// <summary>
    /// Null when no end date is known, so an absent date never reads as a real one.
    /// </summary>
    public DateTime? EndedOn { get; init; }

    /// <summary>
    /// The projected share of the total for the line.
    /// </summary>
    public double ProjectedPercent { get; init; }
}

/// <summary>One contact on the card, shaped for it.</summary>
public sealed record DashboardContact(
    string Name,
    string Relationship,
    string Phone,
    IReadOnlyList<string> Chips);
