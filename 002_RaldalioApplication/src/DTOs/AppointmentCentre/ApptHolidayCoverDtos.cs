using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One member of staff on the holiday panel — the staff each client's
/// records say the holiday leaves short.
/// </summary>
public sealed class ApptHolidayStaffDto
{
    /// <summary>
    /// Echoed back on a holiday accept pick as its WorkerId, so it must be the same id the
    /// suggestion used.
    /// </summary>
    public int WorkerId { get; set; }
    public string Name { get; set; } = "";
    public string? Position { get; set; }
    public ApptHolidayStaffState State { get; set; }

    public string? Knows { get; set; }
    /// <summary>Their usual week of this day.</summary>
    public double UsualHours { get; set; }
    /// <summary>Would they be on this day on any ordinary week?</summary>
    public bool OrdinaryDay { get; set; }
    /// <summary>
    /// The five states collapsed to the one the screen reads off.
    /// </summary>
    public string StateWords { get; set; } = "";
    /// <summary>
    /// They stand in for a member of staff who is away on this holiday
    /// AND would not be rostered at all on this day — they are required
    /// because of that absence, so moving them is refused rather than
    /// shown as a choice.
    /// </summary>
    public bool Mondayised { get; set; }
    /// <summary>
    /// Can they be put down on this day at all?  False when moving them
    /// would leave a client short of someone holding that service's
    /// worker type annotation — the worker you may not move, and why.
    /// </summary>
    public bool CanTick { get; set; }
}

/// <summary>
/// Staff is a fresh list by default, so an empty day arrives as an empty list rather than null.
/// </summary>
public sealed class ApptHolidayStaffListDto
{
    public DateTime Date { get; set; }
    public List<ApptHolidayStaffDto> Staff { get; set; } = new();
}

/// <summary>
/// Ask for who could cover a day: the people who made that day work at
/// all, anywhere in the company.
/// </summary>
public sealed class ApptHolidaySuggestRequest
{
    /// <summary>
    /// Only the date part is shown to matter to the panel; the time of day travels with it as
    /// given.
    /// </summary>
    public DateTime Date { get; set; }
    /// <summary>Staff backing the ticked clients; empty means all of them.</summary>
    public List<int> WorkerIds { get; set; } = new();
}

/// <summary>
/// Problem is null when the combination was accepted; the counts and clients still describe what
/// was tried.
/// </summary>
public sealed class ApptHolidaySuggestionDto
{
    public DateTime Date { get; set; }
    /// <summary>How many staff would be needed first to make the day work.</summary>
    public int Workers { get; set; }
    /// <summary>How many of those tick-marked staff were on.</summary>
    public int UsualWorkers { get; set; }
    public double Hours { get; set; }
    /// <summary>The hours a client's records say cannot be worked.</summary>
    public double NeededHours { get; set; }
    /// <summary>Why this combination was refused, when it was.</summary>
    public string? Problem { get; set; }
    /// <summary>
    /// Each client lists its own picks, so one worker may appear under several clients on the same
    /// day.
    /// </summary>
    public List<ApptHolidaySuggestedClientDto> Clients { get; set; } = new();
}

public sealed class ApptHolidaySuggestedClientDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public double ShortHours { get; set; }
    public List<ApptHolidayPickDto> Picks { get; set; } = new();
}

/// <summary>One stretch of cover, with the reasons it was put where it was.</summary>
public sealed class ApptHolidayPickDto
{
    /// <summary>
    /// ShiftKey and Version travel together; the version lets a write be refused when the shift has
    /// changed since it was read.
    /// </summary>
    public string ShiftKey { get; set; } = "";
    public int Version { get; set; }
    public int WorkerId { get; set; }
    public string WorkerName { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>"usual", "their seat", "main carer", "right gender" or "longest seated".</summary>
    public List<string> Reasons { get; set; } = new();
}

/// <summary>
/// Picks are sent back grouped by client in the same shape they were suggested in.
/// </summary>
public sealed class ApptHolidayAcceptRequest
{
    public DateTime Date { get; set; }
    public List<ApptHolidayAcceptClientDto> Clients { get; set; } = new();
}

public sealed class ApptHolidayAcceptClientDto
{
    public int ClientId { get; set; }
    public List<ApptHolidayPickDto> Picks { get; set; } = new();
}

public sealed class ApptHolidayAcceptResultDto
{
    /// <summary>
    /// Refused holds words, one per pick that was not taken, so Worked and Taken need not add up to
    /// the number of picks sent.
    /// </summary>
    public int Worked { get; set; }
    public int Taken { get; set; }
    public List<string> Refused { get; set; } = new();
}

/// <summary>Turn a client's must-cover flag on or off.</summary>
public sealed class ApptMustCoverRequest
{
    public int ClientId { get; set; }
    public bool MustCover { get; set; }
}

/// <summary>
/// Write the chosen answer back for one staff member two-way shift.
/// </summary>
public sealed class ApptHolidayDecideRequest
{
    /// <summary>
    /// Key and Version identify the shift and the state of it the answer was chosen against.
    /// </summary>
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public HolidayDecision Decision { get; set; }
}
