namespace Raldalio.Core.Enums;

/// <summary>Where an assessment response stands.</summary>
public enum AssessmentStatus
{
    InProgress,
    Completed,
    Cancelled,
}
