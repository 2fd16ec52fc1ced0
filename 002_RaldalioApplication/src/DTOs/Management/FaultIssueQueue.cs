using Raldalio.Application.DTOs.Common;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// The faults of a period grouped into issues.
/// </summary>
public sealed record FaultIssueQueue(
    IReadOnlyList<FaultIssue> Issues,
    int Days,
    int TotalReports,
    int Ungrouped,
    bool Truncated)
{
    /// <summary>
    /// Queue for a period with no reports: keeps the requested day count, zero totals and no
    /// issues, and is not marked truncated.
    /// </summary>
    public static FaultIssueQueue Empty(int days) =>
        new(Array.Empty<FaultIssue>(), days, 0, 0, false);
}
