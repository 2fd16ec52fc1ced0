namespace EvtaRel.UI.Profile.Agreements;

public enum AgreementOpenKind
{
    Generate,
    Record,
    List,
}
