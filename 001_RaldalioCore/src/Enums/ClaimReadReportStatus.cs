namespace Raldalio.Core.Enums;

/// <summary>Where a claim read report stands.</summary>
public enum ClaimReadReportStatus
{
    Open,
    Fixed,
    Dismissed,
    // The names the report screen reads: an open report, and one closed as fixed.
    None = Open,
    Closed = Fixed,
}
