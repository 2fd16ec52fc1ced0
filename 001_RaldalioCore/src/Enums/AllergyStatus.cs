namespace Raldalio.Core.Enums;

/// <summary>Whether an allergy still applies.</summary>
public enum AllergyStatus
{
    Active,
    Resolved,
}
