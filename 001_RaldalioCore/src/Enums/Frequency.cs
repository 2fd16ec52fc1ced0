/*
 * Frequency choices; NotSet is three, so a zero default reads as Hourly.
 */
namespace Raldalio.Core.Enums;

public enum Frequency
{
    Hourly = 0,
    Weekly = 1,
    Fortnightly = 2,
    NotSet = 3,
}
