namespace Raldalio.Core.Enums;

/// <summary>How severe an allergy is.</summary>
public enum AllergySeverity
{
    Mild,
    Moderate,
    Severe,
    LifeThreatening,
}
