namespace Raldalio.Core.Agreements;

/// <summary>How a block of agreement text is shown.</summary>
public enum AgreementBlockTone
{
    Body,
    Label,
    Meta,
    Outcome,
    Safeguards,
    Muted = Meta,
    Safeguard = Safeguards,
    Pair = Outcome,
}
