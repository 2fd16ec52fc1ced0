namespace Raldalio.Client.Import;

/// <summary>The claim fit outcome values its users name.</summary>
public enum ClaimFitOutcome
{
    NotUsable,
    WrongClient,
    Fits,
    NotAnInvoice = NotUsable,
    OtherClient = WrongClient,
}
