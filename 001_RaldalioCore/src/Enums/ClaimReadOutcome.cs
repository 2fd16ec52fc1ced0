namespace Raldalio.Core.Enums;

/// <summary>What reading a claim document gave.</summary>
public enum ClaimReadOutcome
{
    Read,
    Partial,
    NeedsOcr,
    Unopenable,
    NotAnInvoice,
    WrongClient,
    Garbled = 6
}
