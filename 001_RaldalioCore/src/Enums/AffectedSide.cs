namespace Raldalio.Core.Enums;

/// <summary>Which side of the body a condition affects.</summary>
public enum AffectedSide
{
    Left,
    Right,
    Both,
}
