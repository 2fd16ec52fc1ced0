/*
 * Lists the states a bulk claim line can be in. The last five members are second names that share
 * the values of earlier members, so a switch cannot list both names of one value.
 */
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
    Ambiguous = TwoPossiblePeople,
    UnmatchedClient = NoClient,
    ReadyWithoutAuthorisation = NoAuthorisation,
    NeedsChoice = ChooseAuthorisation,
    WaitingForMatch = CheckPayee,
}
