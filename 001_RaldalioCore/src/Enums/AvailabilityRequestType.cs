namespace Raldalio.Core.Enums;

/// <summary>What a pattern request does.</summary>
public enum AvailabilityRequestType
{
    Add,
    Change,
    End,
}
