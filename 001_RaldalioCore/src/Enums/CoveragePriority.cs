namespace Raldalio.Core.Enums;

/// <summary>How urgently a client's visits are covered.</summary>
public enum CoveragePriority
{
    Low,
    Standard,
    High,
}
