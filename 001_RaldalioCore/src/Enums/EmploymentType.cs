/*
 * Employment kinds; the values skip two, so FixedTerm is three.
 */
namespace Raldalio.Core.Enums;

public enum EmploymentType
{
    FullTime = 0,
    PartTime = 1,
    FixedTerm = 3
}
