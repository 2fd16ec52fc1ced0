using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Import;

/// <summary>
/// One service row of the authorisation's table.
/// </summary>
public class ServiceAuthorisationLine
{
    /// <summary>
    /// The row's service description — the words a row is matched to a
    /// service type by.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// The service code this row was priced under, where the form prints one.
    /// </summary>
    public string? ServiceId { get; set; }

    /// <summary>
    /// The row's units, how they are counted and its rate, as printed.
    /// </summary>
    public decimal? Units { get; set; }
    /// <summary>
    /// The frequency is kept as the printed text, not parsed.
    /// </summary>
    public string? Frequency { get; set; }
    /// <summary>
    /// Null when the form prints no rate; it is not defaulted to zero.
    /// </summary>
    public decimal? Rate { get; set; }

    /// <summary>
    /// Each date is null when the row prints none.
    /// </summary>
    public DateTime? StartDate { get; set; }
    public DateTime? ReviewDate { get; set; }
}

/// <summary>
/// The preview the window renders and confirms.
/// </summary>
public class ServiceAuthorisationImportPreview
{
    /// <summary>
    /// Defaults to an empty instance, so Source is never null on a new preview.
    /// </summary>
    public ServiceAuthorisationPdf Source { get; set; } = new();

    /// <summary>The client this file belongs to, or none.</summary>
    public string? MatchedClientName { get; set; }
    
    /// <summary>
    /// Null when no client was matched.
    /// </summary>
    public int? ServiceClientId { get; set; }
    public bool ClientNameMismatch { get; set; }

    public string? MatchedName { get; set; }
    public bool DateOfBirthMismatch { get; set; }

    /// <summary>
    /// Starts empty; with no rows, CanImport is false.
    /// </summary>
    public List<ServiceAuthorisationImportLine> Lines { get; set; } = [];

    /// <summary>Reasons this file cannot be imported as it stands.</summary>
    public List<string> Problems { get; set; } = [];

    /// <summary>Things worth noting that do not block the import.</summary>
    public List<string> Warnings { get; set; } = [];

    /// <summary>True when nothing blocks the file and at least one row has an action.</summary>
    public bool CanImport => Problems.Count == 0 && Lines.Exists(l => l.Action != default);
}
