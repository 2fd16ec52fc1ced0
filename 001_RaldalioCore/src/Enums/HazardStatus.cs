/*
 * A hazard is open or closed, numbered one and two; zero names neither.
 */
namespace Raldalio.Core.Enums;

public enum HazardStatus
{
    Open = 1,
    Closed = 2
}
