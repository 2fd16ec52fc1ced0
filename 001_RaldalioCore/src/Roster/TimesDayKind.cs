/*
 * Whether a worker can or cannot work on a given day.
 */
namespace Raldalio.Core.Roster;

public enum TimesDayKind : byte
{
    CanWork = 1,
    CannotWork = 2,
}
