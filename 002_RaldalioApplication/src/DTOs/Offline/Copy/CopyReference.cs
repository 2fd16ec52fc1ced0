namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Instance-wide reference data for offline use. Everything here is a copy of
/// the server's master data at mint time.
/// </summary>
public sealed record CopyReference
{
    /// <summary>Category lookup for notes.</summary>
    public IReadOnlyList<CopyReferenceNoteCategory> NoteCategories { get; init; } = [];

    /// <summary>Visibility tier names, so the client can map ids to names.</summary>
    public IReadOnlyList<CopyReferenceNoteTier> NoteTiers { get; init; } = [];

    /// <summary>
    /// Region names.
    /// </summary>
    public IReadOnlyList<CopyReferenceRegion> Regions { get; init; } = [];

    /// <summary>Language names.</summary>
    public IReadOnlyList<CopyReferenceLanguage> Languages { get; init; } = [];

    /// <summary>Ethnicity names.</summary>
    public IReadOnlyList<CopyReferenceEthnicity> Ethnicities { get; init; } = [];

    /// <summary>Disability names.</summary>
    public IReadOnlyList<CopyReferenceDisability> Disabilities { get; init; } = [];

    /// <summary>
    /// Role names for positions.
    /// </summary>
    public IReadOnlyList<CopyReferencePosition> Positions { get; init; } = [];

    /// <summary>
    /// Team names.
    /// </summary>
    public IReadOnlyList<CopyReferenceTeam> Teams { get; init; } = [];
}
