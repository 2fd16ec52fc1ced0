/*
 * Four severity levels ranked one to four, so comparing values orders them from Minor to Critical.
 */
namespace Raldalio.Core.Enums;

public enum DamageSeverity
{
    Minor = 1,
    Moderate = 2,
    Major = 3,
    Critical = 4
}
