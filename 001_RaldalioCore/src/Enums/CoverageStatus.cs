/*
 * Names the four states a piece of coverage can be in, numbered from one, so a default zero
 * matches no member.
 */
namespace Raldalio.Core.Enums;

public enum CoverageStatus
{
    Unclaimed = 1,
    InterestExpressed = 2,
    Covered = 3,
    NotRequired = 4
}
