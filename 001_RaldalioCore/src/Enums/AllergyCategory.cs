namespace Raldalio.Core.Enums;

/// <summary>The kind of an allergy.</summary>
public enum AllergyCategory
{
    Food,
    Medication,
    Environmental,
    Insect,
    Other,
}
