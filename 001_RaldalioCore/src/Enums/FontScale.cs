/*
 * Four text sizes numbered from zero, so Small is the default value.
 */
namespace Raldalio.Core.Enums;

public enum FontScale
{
    Small = 0,
    Medium = 1,
    Large = 2,
    ExtraLarge = 3
}
