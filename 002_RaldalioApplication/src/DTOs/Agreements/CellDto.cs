/*
 * Holds display data for two kinds of cell, one for an agreement and one for a hazard, as plain
 * settable properties. Strings default to empty, so readers need no null checks on them, while
 * nullable members mark values that may be absent.
 */
namespace Raldalio.Application.DTOs.Agreements;

public class AgreementCellDto
{
    /// <summary>
    /// AgreementId is nullable, so a cell can exist without an agreement id.
    /// </summary>
    public int? AgreementId { get; set; }
    public string Word { get; set; } = string.Empty;
    public string Tone { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
    public bool Generates { get; set; }
    public bool HasAct { get; set; }
    public bool ActIsPrimary { get; set; }
    public string ActLabel { get; set; } = string.Empty;

    public int SupersededCount { get; set; }
    public int EarlierCount { get; set; }
}

public class HazardCellDto
{
    public string Tone { get; set; } = string.Empty;
    public string Word { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
    public string? Warn { get; set; }
    public string? Note { get; set; }
    public bool Fresh { get; set; }
    public bool Exists { get; set; }
    /// <summary>
    /// Stays null when no effective date is set.
    /// </summary>
    public DateTime? EffectiveOn { get; set; }
    public string Address { get; set; } = string.Empty;
    public bool NoAddress { get; set; }
    public string? House { get; set; }
}
