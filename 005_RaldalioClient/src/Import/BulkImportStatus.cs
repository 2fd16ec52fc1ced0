namespace Raldalio.Client.Import;

/// <summary>The bulk import status values its users name.</summary>
public enum BulkImportStatus
{
    NoMatch,
    AlreadyRecorded,
    Ready,
    OpenToFinish,
    Imported,
    TwoPossiblePeople,
    Reissue,
    NoMatchingLine,
    Overlaps,
    NeedsReview,
    NeedsNominating = TwoPossiblePeople,
}
