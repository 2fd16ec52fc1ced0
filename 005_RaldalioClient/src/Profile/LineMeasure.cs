namespace Raldalio.Client.Profile;

/// <summary>The line measure values its users name.</summary>
public enum LineMeasure
{
    Band,
    Money,
    Hours,
}
