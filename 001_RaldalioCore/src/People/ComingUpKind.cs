/*
 * Kinds of upcoming date: birthdays, which is zero, and anniversaries.
 */
namespace Raldalio.Core.People;

public enum ComingUpKind
{
    Birthday = 0,
    Anniversary = 1,
}
