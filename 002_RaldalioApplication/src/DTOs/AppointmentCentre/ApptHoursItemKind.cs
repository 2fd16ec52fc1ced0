/*
 * Lists the kinds of item a person's hours summary can show, stored as a byte. Twelve members have
 * their own values from 1 to 12, and the names after them reuse those values.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// What one thing on the person's hours summary is.
/// </summary>
public enum ApptHoursItemKind : byte
{
    AwaitingReview = 1,
    LongDay = 2,
    GuaranteeShortfall = 3,
    KmOverLimit = 4,
    CancelledWithNotice = 5,
    CancelledShortNotice = 6,
    StoodDown = 7,
    NotDelivered = 8,
    Sleepovers = 9,
    PublicHolidayWorked = 10,
    Mileage = 11,
    NotGoneAhead = 12,
    /// <summary>
    /// From here on, each name is an alias. It casts to the same byte as the member it names, so
    /// the two compare equal, and Enum.ToString may return either name.
    /// </summary>
    BelowGuaranteed = GuaranteeShortfall,
    CancelledNotice = CancelledWithNotice,
    ClientAbsentUnpaid = NotGoneAhead,
    HighMileage = KmOverLimit,
    LateCancellation = CancelledShortNotice,
    LongShift = LongDay,
    PhWorked = PublicHolidayWorked,
    Sleepover = Sleepovers,
    AbsenceNoContact = NotDelivered,
}
