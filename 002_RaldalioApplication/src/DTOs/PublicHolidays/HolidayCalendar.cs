using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.PublicHolidays;

/// <summary>
/// One date in the holiday calendar, shaped for the company calendar UI.
/// </summary>
public class HolidayCalendarDayDto
{
    public DateTime Date { get; set; }

    /// <summary>
    /// Defaults to an empty string, so a day built without a name never carries null.
    /// </summary>
    public string Name { get; set; } = "";

    public HolidayCalendarKind Kind { get; set; }

    /// <summary>The statutory day itself, if it had to be moved off a weekend.</summary>
    public DateTime? Mondayised { get; set; }

    public bool Priced { get; set; }
    public bool Paid { get; set; }

    /// <summary>The underlying public holiday row, if any.</summary>
    public int? RowId { get; set; }
    public bool Recurring { get; set; }
    public bool MovesOffWeekend { get; set; }
}

public enum HolidayCalendarKind
{
    Statutory,
    Company,
    RegionalAnniversaryDay,
    NationalPublicHoliday = Statutory,
    OrganisationHoliday = Company
}

/// <summary>
/// The holiday calendar for a period.
/// </summary>
public class HolidayCalendarDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<HolidayCalendarDayDto> Days { get; set; } = new();

    /// <summary>
    /// Starts empty rather than null, so an absent list and an empty one look the same to the
    /// screen.
    /// </summary>
    public List<string> Missing { get; set; } = new();

    public bool CanChange { get; set; }
}

/// <summary>
/// One company day to create or change.
/// </summary>
public class SaveOwnHolidayRequest
{
    public string Name { get; set; } = "";
    public DateTime Date { get; set; }
    public bool Recurring { get; set; }
    public bool MovesOffWeekend { get; set; }
}

/// <summary>
/// Outcome of a change to a company holiday year, so the screen can see that a save
/// failed rather than being refused silently.
/// </summary>
public class HolidayCalendarWriteResultDto
{
    /// <summary>
    /// Defaults to false, so a result built without setting this reads as a failure.
    /// </summary>
    public bool Ok { get; set; }
    public string? Problem { get; set; }
    public int Added { get; set; }

    /// <summary>
    /// Builds a failed outcome: Ok stays false and Added stays zero, so callers must read Problem
    /// rather than the count to learn why nothing was saved.
    /// </summary>
    public static HolidayCalendarWriteResultDto Refused(string problem) =>
        new() { Ok = false, Problem = problem };
}
