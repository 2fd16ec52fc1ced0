namespace Raldalio.Application.DTOs.Dashboard.Charts;

/// <summary>On-time/late check-ins per client per calendar week (Monday first).</summary>
public sealed class CheckInsChartDto
{
    /// <summary>
    /// From and To bound the weeks the rows cover; each row belongs to a Monday-first calendar week
    /// inside them.
    /// </summary>
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// A check-in counts as late only past this many minutes, so a value of 10 leaves one 10
    /// minutes after the due time on time and one 11 minutes after late.
    /// </summary>
    public int LateAfterMinutes { get; set; }
    public List<CheckInsWeekRowDto> Rows { get; set; } = new();
}

/// <summary>Routine check-ins done, per client — one bar per client, since they belong together.</summary>
public sealed class RoutinesDoneChartDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<RoutinesDoneClientDto> Clients { get; set; } = new();
}

public sealed class RoutinesDoneClientDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    /// Every team this client's services are dealt in (usually one).
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    /// When this client's own service started, UTC. Doing no routines is only a
    /// gap when the client was already in service when the routine was due.
    public DateTime Since { get; set; }
    /// Routine check-ins scheduled to happen in the range so far.
    public int Routines { get; set; }
    /// <summary>
    /// Done, NotDone, NotAnswered and NoShift split Routines by outcome; a routine due before Since
    /// is no gap, so these need not add up to Routines.
    /// </summary>
    public int Done { get; set; }
    public int NotDone { get; set; }
    /// Due, but the worker never said — forgotten, not refused.
    public int NotAnswered { get; set; }
    /// <summary>
    /// Due with no shift rostered to do it, told apart from NotAnswered so a gap in the roster is
    /// not read as a forgotten routine.
    /// </summary>
    public int NoShift { get; set; }
}

/// <summary>Scheduled, rostered and actually-worked hours over a range of weeks.</summary>
public sealed class HoursTrendChartDto
{
    /// <summary>One bar per week, oldest first — the chart's category axis.</summary>
    public List<HoursTrendPeriodDto> Periods { get; set; } = new();
    /// <summary>
    /// Rows match Periods by Offset, not by list position; a week can have several rows, one per
    /// set of TeamIds.
    /// </summary>
    public List<HoursTrendRowDto> Rows { get; set; } = new();
}

/// <summary>One week on the hours trend chart.</summary>
public sealed class HoursTrendPeriodDto
{
    /// <summary>
    /// Offset links this week to its rows in HoursTrendChartDto.Rows.
    /// </summary>
    public int Offset { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// True for the week still under way, whose hours are incomplete.
    /// </summary>
    public bool Running { get; set; }
    public string Label { get; set; } = "";
}

public sealed class HoursTrendRowDto
{
    public int Offset { get; set; }
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    public double PlannedHours { get; set; }
    public double RosteredHours { get; set; }
    public double WorkedHours { get; set; }
    /// <summary>
    /// Hours worked outside the plan, kept apart so PlannedHours against WorkedHours does not hide
    /// unplanned work.
    /// </summary>
    public double NotPlannedHours { get; set; }
}

/// A team's worked hours (check-ins) against its rostered hours, by origin.
public sealed class RosterHoursByKindDto
{
    /// <summary>
    /// ThisWeek marks which entry in Weeks is the current, still open, week.
    /// </summary>
    public DateTime ThisWeek { get; set; }
    public List<DateTime> Weeks { get; set; } = new();
    public List<RosterHoursByKindRowDto> Rows { get; set; } = new();
}

public sealed class RosterHoursByKindRowDto
{
    public DateTime WeekFrom { get; set; }
    public int TeamId { get; set; }
    /// <summary>
    /// Defaults to "other" when a shift's origin matches no named group.
    /// </summary>
    public string Group { get; set; } = "other";
    public double WorkedHours { get; set; }
    public double RosteredHours { get; set; }
}

/// Shifts cancelled, per team, and whether any worker claimed one up.
public sealed class RosterCancellationsDto
{
    public DateTime ThisWeek { get; set; }
    public List<DateTime> Weeks { get; set; } = new();
    public List<RosterCancellationRowDto> Rows { get; set; } = new();
}

public sealed class RosterCancellationRowDto
{
    public DateTime WeekFrom { get; set; }
    public int TeamId { get; set; }
    public string Group { get; set; } = "other";
    /// <summary>
    /// Claimed counts the cancelled Shifts a worker took up, so Claimed is at most Shifts; 5 shifts
    /// with 2 claimed leaves 3 unclaimed.
    /// </summary>
    public int Shifts { get; set; }
    public int Claimed { get; set; }
}

/// The cancelled shifts behind one cell of
/// <see cref="RosterCancellationsDto"/> — which shifts they were, and whether a
/// worker claimed each one up.
public sealed class RosterCancellationShiftsDto
{
    public DateTime WeekFrom { get; set; }
    public List<RosterCancellationShiftDto> Shifts { get; set; } = new();
}

public sealed class RosterCancellationShiftDto
{
    public int ShiftId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int? ClientId { get; set; }
    /// Only the first, like every other client list on the dashboard.
    public string? ClientName { get; set; }
    /// <summary>
    /// Clients on the shift beyond ClientName; 3 clients gives one name and OtherClients = 2.
    /// </summary>
    public int OtherClients { get; set; }
    public int? StaffId { get; set; }
    public string? StaffName { get; set; }
    /// A shift is rostered, overtime or additional.
    public string? Kind { get; set; }
    /// The team the shift was rostered under.
    public int TeamId { get; set; }
    public string Group { get; set; } = "other";
    /// <summary>
    /// Kept next to Outcome for the Claimed counts; Outcome is what tells a claim from a handover.
    /// </summary>
    public bool Claimed { get; set; }
    /// <c>"claimed"</c>, <c>"reassigned"</c> or <c>"shed"</c> — a claim and a
    /// handover to other staff are worth telling apart on the chart: they are
    /// two different results of a swap that both emptied the shift.
    public string Outcome { get; set; } = "";
}

/// <summary>Mandatory-course completion per team.</summary>
public sealed class TrainingRequiredChartDto
{
    public List<TrainingRequiredRowDto> Rows { get; set; } = new();
}

public sealed class TrainingRequiredRowDto
{
    /// <summary>
    /// One row per course and team pair, so a course appears once for every team it is required in.
    /// </summary>
    public int CourseId { get; set; }
    /// <summary>0 → Whole organisation (only on an "all teams (roll-up)" block).</summary>
    public int TeamId { get; set; }
    public string CourseName { get; set; } = string.Empty;
    public int Complete { get; set; }
    public int InProgress { get; set; }
    public int Expired { get; set; }
    /// <summary>
    /// Complete, InProgress, Expired and NotStarted are separate counts per row.
    /// </summary>
    public int NotStarted { get; set; }
}
