/*
 * Four pay bases numbered from zero, so Salary is the default value.
 */
namespace Raldalio.Core.Enums;

public enum PayBasis
{
    Salary = 0,
    StandardHours = 1,
    VariedHours = 2,
    Casual = 3,
}
