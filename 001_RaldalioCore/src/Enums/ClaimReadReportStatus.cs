namespace Raldalio.Core.Enums;

/// <summary>Where a claim read report stands.</summary>
public enum ClaimReadReportStatus
{
    Open,
    Fixed,
    Dismissed,
}
