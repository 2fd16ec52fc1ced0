namespace Raldalio.Core.Agreements;

/// <summary>What a part of an agreement document holds.</summary>
public enum AgreementPartKind
{
    Heading,
    About,
    Domain,
    Group,
    Clause,
    Loose,
    Other = Loose,
    Service = 6,
}
