/*
 * Gender options; Female is zero, so an unset value reads as Female.
 */
namespace Raldalio.Core.Enums;

public enum Gender
{
    Female = 0,
    Male = 1,
    NonBinary = 2,
    Other = 3,
    Unknown = 4
}
