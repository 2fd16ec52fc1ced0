namespace Raldalio.Core.Audit;

/// <summary>The profile area a changed field belongs to.</summary>
public enum ProfileArea
{
    Unrecorded,
    Information,
    Health,
    HumanResources,
    Payroll,
}
