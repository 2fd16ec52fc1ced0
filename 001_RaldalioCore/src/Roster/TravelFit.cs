/*
 * How well travel fits between visits; every alias reduces to Right, Spare or Tight.
 */
namespace Raldalio.Core.Roster;

public enum TravelFit : byte
{
    Right = 1,
    Spare = 2,
    Tight = 3,
    OnTime = Right,
    TooTight = Tight,
    Road = Right,
    Loose = Spare,
    Long = TooTight,
    Good = Right,
    Bad = TooTight,
    Through = Tight,
}
