using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

/// <summary>
/// One row of a disabilities card: what it is, optionally what it means in plain English,
/// and the secondary context.
/// </summary>
/// <param name="Name">The primary label (for example "Down Syndrome").</param>
/// <param name="PlainEnglish">An optional plain-English expansion shown beneath the name.</param>
/// <param name="TypeLabel">The secondary context (for example "Congenital" or "Major").</param>
/// <param name="IsPrimary">Whether the row is flagged primary.</param>
public sealed record DisabilityRow(
    string Name,
    string? PlainEnglish = null,
    string? TypeLabel = null,
    bool IsPrimary = false,
    int Id = 0)
{
    /// <summary>
    /// A value that is only whitespace counts as none, so the card shows no empty line under the
    /// name.
    /// </summary>
    public bool HasPlainEnglish => !string.IsNullOrWhiteSpace(PlainEnglish);

    public bool HasTypeLabel => !string.IsNullOrWhiteSpace(TypeLabel);

    /// <summary>Whether the entry can be set as primary.</summary>
    public bool CanSetPrimary => !IsPrimary;

    /// <summary>The scope a note on this row is kept under.</summary>
    public string EditScope => $"disability:{Id}";
}

/// <summary>
/// One row of the diagnoses or clinical-detail card.
/// </summary>
/// <param name="Name">The primary label.</param>
/// <param name="PlainEnglish">A description, shown beneath the name.</param>
/// <param name="Id">The row, so what carries the note can be told from another of the same
/// client's rows.</param>
/// <param name="Card">Which card the row is shown on.</param>
public sealed record HealthEntryRow(
    string Name,
    string? PlainEnglish = null,
    int Id = 0,
    HealthEntryCard Card = HealthEntryCard.Diagnoses)
{
    /// <summary>
    /// Whitespace only counts as no description, so nothing is shown beneath the name.
    /// </summary>
    public bool HasPlainEnglish => !string.IsNullOrWhiteSpace(PlainEnglish);

    /// <summary>The scope a note on this row is kept under, prefixed by the card so that
    /// rows of different cards sharing an id do not share a note.</summary>
    public string EditScope => $"{ClientHealthRules.ScopePrefix(Card)}:{Id}";
}

/// <summary>
/// One row of the allergies card: what the client reacts to and how.
/// </summary>
/// <param name="Allergen">What the client reacts to.</param>
/// <param name="Detail">The reaction, as the source recorded it.</param>
/// <param name="SeverityLabel">The severity as a label; null when none was recorded.</param>
/// <param name="IsLifeThreatening">Whether the reaction is recorded as life-threatening,
/// so the card can mark those rows.</param>
public sealed record AllergyRow(
    string Allergen,
    string? Detail = null,
    string? SeverityLabel = null,
    bool IsLifeThreatening = false,
    int Id = 0)
{
    /// <summary>
    /// Whitespace only counts as no recorded reaction.
    /// </summary>
    public bool HasDetail => !string.IsNullOrWhiteSpace(Detail);

    /// <summary>
    /// A blank label reads as no severity recorded, the same as null.
    /// </summary>
    public bool HasSeverity => !string.IsNullOrWhiteSpace(SeverityLabel);

    /// <summary>The scope a note on this row is kept under.</summary>
    public string EditScope => $"allergy:{Id}";
}
