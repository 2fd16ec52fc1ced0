namespace Raldalio.Core.Enums;

/// <summary>How strongly a pattern is held to.</summary>
public enum AvailabilityPriority
{
    Low,
    Medium,
    High,
    Preferred,
}
