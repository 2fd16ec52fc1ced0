namespace Raldalio.Core.Enums;

/// <summary>How a service type's administration fee is drawn.</summary>
public enum AdminFrequency
{
    OneOff,
    Weekly,
}
