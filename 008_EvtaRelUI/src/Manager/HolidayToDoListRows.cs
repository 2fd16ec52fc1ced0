using Raldalio.Application.DTOs.Manager;
using Raldalio.Client.Funding;
using Raldalio.Core.Plan;

namespace EvtaRel.UI.Manager;

/// <summary>The public holiday to-do row from ManagerToDoListRowDto — HolidayShort with EndsOn as the holiday.</summary>
public static class HolidayToDoListRows
{
    public const string Kind = "holidayshort";
    public const string What = "Public holiday cover";
    public const string Tile = "Public holidays";
    public const int UrgentWithinDays = 14;

    /// <summary>The holiday falls back to today when the row has no end date; it is urgent within two weeks.</summary>
    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // A row without an end date is treated as a holiday today, which makes it urgent and keyed
        // to today's date.
        DateTime on = (dto.EndsOn ?? today).Date;
        int daysLeft = (on - today.Date).Days;
        // Zero or negative days also count as urgent, so a holiday that is today or already past
        // stays at the top.
        bool urgent = daysLeft <= UrgentWithinDays;
        // The key holds client and holiday date, so one client with two holidays gives two
        // distinct rows.
        return new ToDoListRow(
            Key: $"{Kind}:{dto.ClientId}:{on:yyyyMMdd}",
            What: What,
            ClientId: dto.ClientId,
            Client: dto.ClientName,
            Team: dto.PrimaryTeamName ?? string.Empty,
            TeamIds: dto.TeamIds,
            Record: $"{dto.ServiceName ?? "Public holiday"} · {on:ddd d MMM}",
            RecordSub: Sub(dto),
            Who: "Must cover",
            Since: dto.SubmittedOn,
            SinceLabel: FundingText.Stamp(dto.SubmittedOn),
            Why: Why(daysLeft),
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age, urgent),
            Urgent: urgent,
            Route: $"/appointments?holiday={on:yyyy-MM-dd}");
    }

    /// <summary>"N h of M h short", with missing hours read as none.</summary>
    public static string Sub(ManagerToDoListRowDto dto) => $"{Hours(dto.HolidayShortHours ?? 0)} of {Hours(dto.HolidayUsualHours ?? 0)} short";

    /// <summary>
    /// Arms are tried in order: 1 reads as tomorrow, anything at or below zero reads as today, and
    /// every other count gives the day number.
    /// </summary>
    public static string Why(int daysLeft) => daysLeft switch
    {
        1 => $"The holiday is tomorrow and their day is not covered. Tick who is available and accept a roster.",
        <= 0 => "The holiday is today and their day is not covered. Plan it on Roster › Public holidays.",
        _ => $"The holiday is in {daysLeft} days. Tick who is available and accept a roster that covers their day."
    };

    /// <summary>
    /// Rounded to one place and printed without a trailing zero: 7.25 gives "7.2 h" and 8 gives "8
    /// h".
    /// </summary>
    private static string Hours(double h) => $"{Math.Round(h, 1):0.#} h";
}
