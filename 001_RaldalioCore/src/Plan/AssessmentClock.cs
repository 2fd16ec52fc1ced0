namespace Raldalio.Core.Plan;

/// <summary>
/// The central's third clock — the report findable in SQL, here because the
/// database does the comparing: it cannot contact a device whose clock is broken.
/// Nothing is switched off or stamped from it.
/// </summary>
public enum AssessmentClock
{
    /// <summary>No next due date to speak of: never done, or planned.</summary>
    None = 0,

    /// <summary>Inside the twenty-one-day period.</summary>
    Due = 1,

    /// <summary>Past the next due date.</summary>
    Overdue = 2
}
