namespace Raldalio.Client.Property;

/// <summary>The property car range values its users name.</summary>
public enum PropertyCarRange
{
    Day,
    Week,
    Month,
}
