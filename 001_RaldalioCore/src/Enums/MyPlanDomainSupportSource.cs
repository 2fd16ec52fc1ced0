namespace Raldalio.Core.Enums;

/// <summary>
/// Flags enum: a domain may have one or more support sources ticked.
/// </summary>
[System.Flags]
public enum MyPlanDomainSupportSource
{
    /// <summary>
    /// Each source takes its own bit, so Family with SelfSufficient is 12.
    /// </summary>
    None = 0,
    VelneRex = 1 << 0,
    AnotherProvider = 1 << 1,
    Family = 1 << 2,
    SelfSufficient = 1 << 3,
}
