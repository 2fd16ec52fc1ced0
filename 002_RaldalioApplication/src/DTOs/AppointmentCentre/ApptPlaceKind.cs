/*
 * Nine place kinds stored as a byte, numbered 1 to 9. No member is zero, so default(ApptPlaceKind)
 * has no name.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public enum ApptPlaceKind : byte
{
    Home = 1,
    Office = 2,
    Saved = 3,
    Other = 4,
    DwellingChild = 5,
    NonDwellingChild = 6,
    House = 7,
    CareSite = 8,
    Activity = 9,
}
