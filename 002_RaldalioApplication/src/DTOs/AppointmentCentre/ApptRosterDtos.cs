/*
 * Defines a roster request and its answer. ApptRosterQuery names a date range, an optional team
 * and client, a list of people and a scope that starts as Mine. ApptRosterDto returns a range with
 * the people shown and their shift cards, absences, holidays, outlook events and planned time. The
 * smaller classes are rows for those lists, plus a list of workers with days to review.
 */
using System.ComponentModel.DataAnnotations;

using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptRosterQuery
{
    public DateTime From { get; set; }

    /// <summary>Inclusive.</summary>
    public DateTime To { get; set; }

    /// <summary>Null for everyone.</summary>
    public int? TeamId { get; set; }

    public int? AsClientId { get; set; }

    /// <summary>
    /// People starts as an empty list, not null, so a query built without it still has a list to
    /// read.
    /// </summary>
    public List<int> People { get; set; } = new();

    public bool CannotCome { get; set; }

    public ApptRosterScope Scope { get; set; } = ApptRosterScope.Mine;
}

/// <summary>
/// A worker's roster for a range of days: each day's shifts as cards and
/// the day's absences under them.
/// </summary>
public sealed class ApptRosterDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }

    public ApptOwnRosterDto OwnRoster { get; set; }

    public List<ApptPersonDto> People { get; set; } = new();

    public int LeftOut { get; set; }

    /// <summary>
    /// The answer has its own AsClientId, From and To, the same fields the query sends.
    /// </summary>
    public int? AsClientId { get; set; }

    public List<ApptShiftCardDto> Shifts { get; set; } = new();

    public List<ApptAbsenceDto> Absences { get; set; } = new();

    public List<ApptHolidayDto> Holidays { get; set; } = new();

    public List<ApptOutlookEventDto> Outlook { get; set; } = new();

    public List<ApptPlannedTimeDto> Planned { get; set; } = new();
}

public sealed class ApptHolidayDto
{
    public DateTime Date { get; set; }
    public string Name { get; set; } = "";
    public bool Mondayised { get; set; }
    public DateTime? HolidayDate { get; set; }
}

public sealed class ApptPersonDto
{
    public int Id { get; set; }
    public bool IsClient { get; set; }
    public string Position { get; set; }
    public bool Inert { get; set; }
    public string InertReason { get; set; }

    public int? TeamId { get; set; }
    public string TeamName { get; set; }

    public string Name { get; set; } = "";
    public string Initials { get; set; } = "";

    public bool HoursShown { get; set; }

    public bool RoutinesShown { get; set; }

    public bool SharesRoster { get; set; }

    public string Place { get; set; }
}

public sealed class ApptTookDto
{
    public DateTime Date { get; set; }
    public string Name { get; set; } = "";
}

public sealed class ApptReviewWorkersDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<ApptReviewWorkerDto> Workers { get; set; } = new();
}

/// <summary>
/// Days and ToCheck are set apart from each other; nothing in this class keeps the count equal to
/// the number of days.
/// </summary>
public sealed class ApptReviewWorkerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public List<DateTime> Days { get; set; } = new();
    public int ToCheck { get; set; }

    public DateTime? LeftOn { get; set; }
}
