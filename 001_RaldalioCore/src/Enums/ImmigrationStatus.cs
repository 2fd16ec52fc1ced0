/*
 * Immigration statuses from zero; NzCitizen is another name for Citizen, zero.
 */
namespace Raldalio.Core.Enums;

public enum ImmigrationStatus
{
    Citizen = 0,
    PermanentResident = 1,
    WorkVisa = 2,
    StudentVisa = 3,
    PartnerVisa = 4,
    Other = 5,
    NzCitizen = Citizen,
}
