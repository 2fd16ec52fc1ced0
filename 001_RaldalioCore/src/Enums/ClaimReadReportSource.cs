namespace Raldalio.Core.Enums;

/// <summary>Where a claim read report came from.</summary>
public enum ClaimReadReportSource
{
    Claims,
    Manual,
    Captured = Claims,
    // A file handed in on the reports tab.
    Handed = Manual
}
