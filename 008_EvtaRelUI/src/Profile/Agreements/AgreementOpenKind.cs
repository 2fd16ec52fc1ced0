namespace EvtaRel.UI.Profile.Agreements;

public enum AgreementOpenKind
{
    Generate,
    Record,
    List,
    /// <summary>Straight into generating: the cell whose agreement is still to be generated.</summary>
    Immediate = Generate,
}
