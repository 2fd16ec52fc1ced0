namespace Raldalio.Core.Enums;

/// <summary>
/// Supporter-only checkpoint priority field.
/// Never exposed to SupportServices or family. Acting checkpoints (`ActionRequired=true`) MUST use Urgent.
/// </summary>
public enum MyPlanCheckpointPriority
{
    /// <summary>
    /// Ordered by rising priority; Urgent, the highest, is required for acting checkpoints.
    /// </summary>
    Low = 0,
    Medium = 1,
    High = 2,
    Urgent = 3,
}
