/*
 * Six phone number kinds, numbered one to six; zero names none.
 */
namespace Raldalio.Core.Enums;

public enum PhoneNumberType
{
    Mobile = 1,
    Work = 2,
    Home = 3,
    Emergency = 4,
    Other = 5,
    DDI = 6
}
