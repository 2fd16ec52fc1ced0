namespace Raldalio.Core.Agreements;

/// <summary>Where one client agreement stands, from no agreement yet to closed.</summary>
public enum AgreementStep
{
    None,
    Draft,
    Published,
    Signing,
    Signed,
    Finalised,
    Active,
    Closed,
    /// <summary>Published and waiting on the person's signature.</summary>
    YouSign = Published,
    /// <summary>Signed by the person and waiting on the provider's countersignature.</summary>
    TheyCounter = Signing
}
