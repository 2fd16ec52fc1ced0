namespace Raldalio.Client.Agreements;

/// <summary>The agreements centre tab values its users name.</summary>
public enum AgreementsCentreTab
{
    Templates,
    Clauses,
    Submit,
}
