/*
 * Email address kinds; WorkEmail is the same value as Work, two.
 */
namespace Raldalio.Core.Enums;

public enum EmailAddressType
{
    Personal = 1,
    Work = 2,
    Secondary = 3,
    Other = 4,
    WorkEmail = Work,
}
