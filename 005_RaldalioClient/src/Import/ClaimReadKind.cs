namespace Raldalio.Client.Import;

/// <summary>The claim read kind values its users name.</summary>
public enum ClaimReadKind
{
    Fixed,
    Dismissed,
    CannotRead,
    NotAnInvoice,
    WrongClient,
    ToFix,
}
