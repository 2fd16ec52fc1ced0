/*
 * Public holiday kinds: None is zero, FixedDate is one, named national holidays run two to twelve
 * and regional anniversary days thirteen to twenty-four, so among these members a value from
 * thirteen up marks a regional day.
 */
namespace Raldalio.Core.Enums;

public enum PublicHolidayType
{
    None = 0,
    FixedDate = 1,
    NewYearsDay = 2,
    DayAfterNewYearsDay = 3,
    WaitangiDay = 4,
    GoodFriday = 5,
    EasterMonday = 6,
    AnzacDay = 7,
    KingsBirthday = 8,
    Matariki = 9,
    LabourDay = 10,
    BoxingDay = 11,
    ChristmasDay = 12,
    AucklandAnniversary = 13,
    CanterburySouthAnniversary = 14,
    CanterburyAnniversary = 15,
    ChathamIslandsAnniversary = 16,
    HawkesBayAnniversary = 17,
    MarlboroughAnniversary = 18,
    NelsonAnniversary = 19,
    OtagoAnniversary = 20,
    SouthlandAnniversary = 21,
    TaranakiAnniversary = 22,
    WellingtonAnniversary = 23,
    WestlandAnniversary = 24
}
