namespace Raldalio.Core.Agreements;

/// <summary>How a template section is treated.</summary>
public enum SaSectionKind
{
    Clause,
    PartHeader,
    Plan,
    Structure,
    SectionClause = Clause,
}
