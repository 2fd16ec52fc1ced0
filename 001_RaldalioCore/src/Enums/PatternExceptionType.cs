namespace Raldalio.Core.Enums;

/// <summary>The reason a generated off-day was skipped, recorded for the audit trail.</summary>
public enum PatternExceptionType
{
    /// <summary>
    /// Values start at 1; zero is not a valid reason.
    /// </summary>
    Skip = 1,
    Holiday = 2,
    StaffLeave = 3,
    ClientUnavailable = 4
}
