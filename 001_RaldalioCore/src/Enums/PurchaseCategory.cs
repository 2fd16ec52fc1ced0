/*
 * Purchase categories zero to sixteen; DirectSupport is zero, the default, and Misc is another
 * name for Other, eight.
 */
namespace Raldalio.Core.Enums;

public enum PurchaseCategory
{
    DirectSupport = 0,
    OneToOneSupport = 1,
    ThirdPartyService = 2,
    Transport = 3,
    Equipment = 4,
    Leisure = 5,
    PersonalCare = 6,
    Household = 7,
    Other = 8,
    PhysicalTherapy = 9,
    CommunityActivity = 10,
    Respite = 11,
    SelfCare = 12,
    Cleaning = 13,
    GardenMaintenance = 14,
    AlcoholAndDrugs = 15,
    Sleepover = 16,
    Misc = Other,
}
