using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;

using Raldalio.Core.Enums;
namespace Raldalio.Client.Profile;

/// <summary>
/// Whether a service authorisation's dates fit the payroll week, and what to say when they do not.
///
/// Invoicing is weekly, so where the line asks for it an authorisation starts on a Monday and ends on a
/// Sunday.
/// </summary>
public static class AuthorisationWeek
{
    /// <summary>
    /// The sentence to show when the dates cannot be sent as typed, or <c>null</c> when they can.
    /// </summary>
    /// <param name="wasStart">The start the record already had; a start left as it was is not reported
    /// again. Likewise <paramref name="wasEnd"/> for the end.</param>
    public static string? Check(ServiceLineListDto line, DateTime start, DateTime end,
                                DateTime? wasStart = null, DateTime? wasEnd = null)
        => Check(line.MondayizeStartDate, line.SundayizeEndDate, line.ServiceTypeName, start, end, wasStart, wasEnd);

    /// <inheritdoc cref="Check(ServiceLineListDto,DateTime,DateTime,DateTime?,DateTime?)"/>
    public static string? Check(bool mondayizeStart, bool sundayizeEnd, string serviceTypeName,
                                DateTime start, DateTime end,
                                DateTime? wasStart = null, DateTime? wasEnd = null)
    {
        // A start equal to the one already stored is not reported, so an existing off-week record
        // can be edited without being refused over dates nobody changed.
        bool startOffWeek = mondayizeStart && start.Date.DayOfWeek != DayOfWeek.Monday
                            && wasStart?.Date != start.Date;
        bool endOffWeek = sundayizeEnd && end.Date.DayOfWeek != DayOfWeek.Sunday
                          && wasEnd?.Date != end.Date;
        if (!startOffWeek && !endOffWeek)
        {
            return null;
        }

        var says = startOffWeek
            ? $"This period starts on a {start.DayOfWeek}" + (endOffWeek ? $" and ends on a {end.DayOfWeek}" : "")
            : $"This period ends on a {end.DayOfWeek}";
        var needs = startOffWeek
            ? "start on a Monday" + (endOffWeek ? " and end on a Sunday" : "")
            : "end on a Sunday";

        return $"A service authorisation for {serviceTypeName} runs in whole payroll weeks. {says}, " +
               $"and it has to {needs}.";
    }

    /// <summary>
    /// What to show when a period will not stand as typed — <see cref="Check(ServiceLineListDto,DateTime,DateTime,DateTime?,DateTime?)"/>
    /// says what is wrong, this adds a way out: the whole weeks inside the dates where there are any.
    /// <c>null</c> when the dates stand.
    /// </summary>
    public static string? Refusal(ServiceLineListDto line, DateTime start, DateTime end,
                                  DateTime? wasStart = null, DateTime? wasEnd = null)
    {
        var finding = Check(line, start, end, wasStart, wasEnd);
        if (finding == null)
        {
            return null;
        }

        // The suggestion shrinks the typed range to the first Monday on or after the start and the
        // last Sunday on or before the end. Example: Wed 3 Jan to Tue 16 Jan gives Mon 8 Jan to
        // Sun 14 Jan.
        var windowFrom = line.MondayizeStartDate ? NextOrSame(start, DayOfWeek.Monday) : start.Date;
        var windowTo = line.SundayizeEndDate ? PreviousOrSame(end, DayOfWeek.Sunday) : end.Date;
        return Closing(finding, windowFrom, windowTo);
    }

    /// <inheritdoc cref="Refusal(ServiceLineListDto,DateTime,DateTime,DateTime?,DateTime?)"/>
    public static string? Refusal(bool mondayizeStart, bool sundayizeEnd, string serviceTypeName,
                                  DateTime start, DateTime end)
    {
        var finding = Check(mondayizeStart, sundayizeEnd, serviceTypeName, start, end);
        if (finding == null)
        {
            return null;
        }

        return Closing(finding,
            mondayizeStart ? NextOrSame(start, DayOfWeek.Monday) : start.Date,
            sundayizeEnd ? PreviousOrSame(end, DayOfWeek.Sunday) : end.Date);
    }

    private static string Closing(string finding, DateTime from, DateTime to)
        => to >= from
            ? $"{finding} The whole weeks inside it are {FundingText.Range(from, to)} — use those, or correct the dates against the funder's page."
            : $"{finding} Correct the dates against the funder's page.";

    /// <summary>The status tone for an inline sentence — a refusal is a fault.</summary>
    public static string? Tone(string? refusal)
        => refusal == null ? null : "bad";

    /// <summary>
    /// The +7 keeps the modulus non-negative. Example: from Wednesday (3) to Monday (1) gives (1 -
    /// 3 + 7) % 7 = 5 days ahead, and a Monday stays put.
    /// </summary>
    private static DateTime NextOrSame(DateTime date, DayOfWeek day)
        => date.Date.AddDays(((int)day - (int)date.Date.DayOfWeek + 7) % 7);

    /// <summary>
    /// The step goes back 0 to 6 days. Example: from Tuesday (2) back to Sunday (0) gives (2 - 0 +
    /// 7) % 7 = 2 days back.
    /// </summary>
    private static DateTime PreviousOrSame(DateTime date, DayOfWeek day)
        => date.Date.AddDays(-(((int)date.Date.DayOfWeek - (int)day + 7) % 7));
}
