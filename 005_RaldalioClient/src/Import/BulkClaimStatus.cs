namespace Raldalio.Client.Import;

/// <summary>The bulk claim status values its users name.</summary>
public enum BulkClaimStatus
{
    TwoPossiblePeople,
    NotAnInvoice,
    NotRead,
    NoClient,
    NoAuthorisation,
    ChooseAuthorisation,
    AlreadyClaimed,
    CheckPayee,
    Ready,
    Added,
    Ambiguous,
    UnmatchedClient,
    ReadyWithoutAuthorisation,
    NeedsChoice,
    WaitingForMatch,
}
