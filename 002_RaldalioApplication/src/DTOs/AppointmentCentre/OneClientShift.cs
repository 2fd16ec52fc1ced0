/*
 * Describes a shift record for one client and gives the rules for when such a shift counts as
 * under way and which date range to fetch.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed record ApptOneClientShiftDto(int ClientId, string ClientName, string Key, DateTime Start, DateTime End);

public static class OneClientShiftRules
{
    public const int LeadMinutes = 15;

    /// <summary>
    /// A shift counts as under way from LeadMinutes before its start and stops at its end, which is
    /// excluded. For example, a 09:00–10:00 shift counts at 08:45 but not at 10:00.
    /// </summary>
    public static bool UnderWay(DateTime start, DateTime end, DateTime now) => start.AddMinutes(-LeadMinutes) <= now && now < end;

    /// <summary>
    /// From is midnight of the previous day. To is the midnight after the day on which now plus
    /// LeadMinutes falls. For example, at 23:50 on day 5 the range runs from day 4 00:00 to day 7
    /// 00:00.
    /// </summary>
    public static (DateTime From, DateTime To) Window(DateTime now)
    {
        var today = now.Date;
        var from = today.AddDays(-1);
        var to = now.AddMinutes(LeadMinutes).Date.AddDays(1);
        return (from, to);
    }
}
