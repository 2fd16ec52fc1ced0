namespace Raldalio.Core.Enums;

/// <summary>Whether a pattern marks time as available or not.</summary>
public enum AvailabilityPatternType
{
    Available,
    Unavailable,
}
