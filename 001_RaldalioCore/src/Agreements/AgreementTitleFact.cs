namespace Raldalio.Core.Agreements;

/// <summary>What kind of fact a title-page line of an agreement gives.</summary>
public enum AgreementTitleFact
{
    Identity,
    Contact,
    Other,
}
