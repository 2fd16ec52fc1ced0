/*
 * Three holiday calendar kinds, numbered 0 to 2 in declared order.
 */
namespace Raldalio.Application.DTOs.PublicHolidays;

public enum HolidayCalendarKind
{
    National,
    Regional,
    Own
}
