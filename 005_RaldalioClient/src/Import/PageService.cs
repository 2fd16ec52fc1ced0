using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Profile;
using System;

namespace Raldalio.Client.Import;

/// <summary>What one transmitted service line is about to become on this line's service.</summary>
public enum PageServiceOutcome
{
    /// <summary>A fresh line of the picked type.</summary>
    NewLine,

    /// <summary>The picked type already has an open line; this one lands on it.</summary>
    AddsTo,

    /// <summary>Left out of the import; when no service type is picked it stays out until one is.</summary>
    LeftOut,

    /// <summary>The picked type's current line already describes what the document says.</summary>
    AlreadyRecorded,

    /// <summary>The picked type's line and this one cover overlapping days.</summary>
    Overlaps,

    /// <summary>The picked type's current line is superseded by the one being imported; some supersedes
    /// need an administrator.</summary>
    Supersedes,

    /// <summary>A newer page for the picked type is already on file.</summary>
    OlderThanRecorded
}

/// <summary>
/// One transmitted service line as the import sheet shows it: its place among the pages, the service type
/// picked for it, and what importing it would do.
/// </summary>
public sealed class PageService
{
    /// <summary>
    /// Zero-based; Position adds one, so index 0 of 3 reads "1 of 3".
    /// </summary>
    public required int Index { get; init; }

    public required int Count { get; init; }

    public required ServiceAuthorisationImportLine Line { get; init; }

    public DateTime? IssuedDate { get; init; }

    public PageServiceOutcome Outcome { get; set; }

    public int? ServiceTypeId { get; set; }

    public string? ServiceTypeName { get; set; }

    public ServiceLineListDto? ExistingLine { get; set; }

    public SupersedePlan? Supersede { get; set; }

    public string OutcomeNote { get; set; } = string.Empty;

    public string Name
    {
        get
        {
            // A blank or whitespace-only description falls back to the code, so Name can be empty
            // when both are missing.
            var description = Line.Source.Description?.Trim();
            return !string.IsNullOrEmpty(description) ? description : Code;
        }
    }

    public string Code => Line.Source.ServiceId?.Trim() ?? string.Empty;

    /// <summary>
    /// With no code the heading is the name alone, avoiding a trailing separator.
    /// </summary>
    public string Heading => Code.Length > 0 ? $"{Name} · {Code}" : Name;

    public string Position => $"{Index + 1} of {Count}";

    public DateTime? Start => Line.Source.StartDate;

    public DateTime? End => Line.Source.ReviewDate;

    /// <summary>
    /// Any outcome without its own arm, LeftOut included, reads as left out; the wording depends on
    /// whether a service type has been picked.
    /// </summary>
    public string OutcomeWord => Outcome switch
    {
        PageServiceOutcome.NewLine => "New service line",
        PageServiceOutcome.AddsTo => "Adds to " + (ExistingLine?.ServiceTypeName ?? ServiceTypeName) + " · " + (ExistingLine?.StatusDisplay ?? "Current"),
        PageServiceOutcome.AlreadyRecorded => "Already recorded",
        PageServiceOutcome.Overlaps => "Overlaps an existing one",

        PageServiceOutcome.Supersedes => Supersede?.AdminRule is not null
            ? "Supersedes · needs an administrator"
            : "Supersedes the service authorisation in force",

        PageServiceOutcome.OlderThanRecorded => "Older page",
        _ => !ServiceTypeId.HasValue ? "Left out until a type is picked" : "Left out"
    };

    /// <summary>
    /// Supersedes turns to "warn" only when an administrator rule is attached; every unlisted
    /// outcome also reads as "warn".
    /// </summary>
    public string Tone => Outcome switch
    {
        PageServiceOutcome.NewLine => "good",
        PageServiceOutcome.AddsTo => "info",
        PageServiceOutcome.AlreadyRecorded => "muted",

        PageServiceOutcome.Supersedes => Supersede?.AdminRule is not null ? "warn" : "info",

        _ => "warn"
    };

    /// <summary>
    /// Only new, adding and superseding rows count as ready; already recorded, overlapping, older
    /// and left-out rows do not.
    /// </summary>
    public bool IsReady => Outcome is PageServiceOutcome.NewLine or PageServiceOutcome.AddsTo or PageServiceOutcome.Supersedes;

    /// <summary>Where the row's service type came from, or why it has none.</summary>
    public string TypeTag => Outcome switch
    {
        PageServiceOutcome.NewLine when Code.Length > 0 => "Matched by code " + Code,
        PageServiceOutcome.NewLine => "Picked by hand",
        PageServiceOutcome.LeftOut when !ServiceTypeId.HasValue => "Required — no service type carries this code",
        _ => "The line's type — cannot change"
    };
}
