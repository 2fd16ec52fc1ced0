/*
 * Proficiency runs from Native at zero to Basic at three; NotStated is four, not zero.
 */
namespace Raldalio.Core.Enums;

public enum ProficiencyLevel
{
    Native = 0,
    Fluent = 1,
    Conversational = 2,
    Basic = 3,
    NotStated = 4
}
