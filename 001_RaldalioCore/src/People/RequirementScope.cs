/*
 * Which people a requirement covers, with All as the zero default.
 */
namespace Raldalio.Core.People;

public enum RequirementScope
{
    All = 0,
    OnVisa = 1,
    Positions = 2,
    ActiveServiceLine = 3,
}
