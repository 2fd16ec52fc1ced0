namespace Raldalio.Client.Property;

/// <summary>The property car view values its users name.</summary>
public enum PropertyCarView
{
    Cars,
    Calendar,
    Sheet,
}
