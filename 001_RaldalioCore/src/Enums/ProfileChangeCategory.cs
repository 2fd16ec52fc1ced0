/*
 * Four profile change areas, numbered one to four; zero names none.
 */
namespace Raldalio.Core.Enums;

public enum ProfileChangeCategory
{
    ContactInfo = 1,
    Address = 2,
    Banking = 3,
    PersonalInfo = 4
}
