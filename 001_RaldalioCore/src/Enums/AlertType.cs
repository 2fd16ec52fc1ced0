namespace Raldalio.Core.Enums;

/// <summary>The kind of a client alert.</summary>
public enum AlertType
{
    None,
    Medical,
    Behavioural,
    Safety,
    ContactRestriction,
    Deescalation,
    Allergy,
    Other,
    Risk,
}
