namespace Raldalio.Client.Import;

/// <summary>
/// How a row that could not be imported fits the program already here — decided from
/// what is on disk, not from the row alone.
///
/// Two questions keep being asked: is this <b>the same client</b> (another service on
/// the authorisation a client is already on), and is this the <b>same service already
/// here</b> within the authorisation, in which case the usual answer is "import
/// anyway" — a program may be added or clipped, and the old one closed.
/// </summary>
public enum ImportFitOutcome
{
    /// <summary>Fine as it reads.</summary>
    Fits,

    /// <summary>
    /// The client is on the file under another name — a name with a provider's name
    /// added in brackets, say. Offered as the authorisation to file it on, which stops
    /// the same name being entered twice.
    /// </summary>
    OtherClient,

    /// <summary>
    /// The same service, the same authorisation, already in the database. Usually a
    /// program added or clipped afterwards — offered as "import anyway".
    /// </summary>
    Duplicate,

    /// <summary>It was read for another client.</summary>
    WrongClient,

    /// <summary>No line in it with a document is of the service type being edited.</summary>
    WrongService,

    /// <summary>It could not be read at all.</summary>
    NotUsable,
}

/// <summary>
/// One row that could not be imported, thought about: how it fits the program already
/// here, the service names beside what was read off the page, and the uncertainties
/// of reading it.
/// </summary>
public record ImportFit(
    ImportFitOutcome Outcome,
    ServiceAuthorisationImportLine? Line = null,
    string? OtherClientName = null,
    IReadOnlyList<string>? ServicesOnPage = null,
    IReadOnlyList<string>? Warnings = null)
{
    /// <summary>True when the row will be filed although a reading was doubtful.</summary>
    public bool NeedsAnswer =>
        Outcome == ImportFitOutcome.Fits && Warnings is { Count: > 0 };
}
