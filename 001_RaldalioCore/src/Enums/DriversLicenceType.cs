/*
 * Licence kinds; None is zero, so an unset value reads as no licence.
 */
namespace Raldalio.Core.Enums;

public enum DriversLicenceType
{
    None = 0,
    Full = 1,
    Restricted = 2,
    Learners = 3
}
