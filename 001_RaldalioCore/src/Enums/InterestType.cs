/*
 * Two interest kinds, Claim one and Interested two; zero names neither.
 */
namespace Raldalio.Core.Enums;

public enum InterestType
{
    Claim = 1,
    Interested = 2
}
