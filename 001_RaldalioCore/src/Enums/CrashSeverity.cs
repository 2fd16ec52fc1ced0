namespace Raldalio.Core.Enums;

/// <summary>
/// Ordered by rising severity, so comparisons such as at least Error depend on these numbers.
/// </summary>
public enum CrashSeverity
{
    Diagnostic = 0,
    Error = 1,
    Crash = 2,
    /// <summary>A problem caught and reported: the same level as Error.</summary>
    Problem = Error
}
