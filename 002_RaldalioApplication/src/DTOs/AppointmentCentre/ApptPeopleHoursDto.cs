using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptPeopleHoursDto
{
    /// <summary>
    /// Offset counts periods away from the current one, so zero means the period that is running
    /// now.
    /// </summary>
    public int Offset { get; set; }
    public ApptPeopleHoursSpan Span { get; set; }
    public string PeriodLabel { get; set; } = "";
    public DateTime PeriodFrom { get; set; }
    public DateTime PeriodTo { get; set; }
    /// <summary>
    /// The fortnight is carried alongside the period, so the two ranges can differ when Span is not
    /// a fortnight.
    /// </summary>
    public string FortnightLabel { get; set; } = "";
    public DateTime FortnightFrom { get; set; }
    public DateTime FortnightTo { get; set; }
    /// <summary>The percentage a funded client's worked hours are measured against.</summary>
    public int ClientTargetPercent { get; set; }

    /// <summary>The heaviest worker's weekly hours.</summary>
    public int MostWeeklyHours { get; set; }

    public List<ApptPeopleHoursLineDto> Lines { get; set; } = [];
    public List<ApptPeopleHoursStaffDto> Staff { get; set; } = [];

    /// <summary>Each period decomposed into buckets. Bucket 0 is the first.</summary>
    public List<ApptHoursBucketDto> Buckets { get; set; } = [];
}

/// <summary>One column of the people and hours grid in absolute terms.</summary>
public sealed class ApptHoursBucketDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public DateTime DayFrom { get; set; }
    public DateTime DayTo { get; set; }
}

/// <summary>One service line with everything working for the chosen period.</summary>
public sealed class ApptPeopleHoursLineDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public string Service { get; set; } = "";
    public string? TeamName { get; set; }
    public string? LeaderName { get; set; }

    /// <summary>The team filter — staff have several teams, so one name was not filterable.</summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();

    public int ServiceLineId { get; set; }
    public string? Funder { get; set; }

    public double[] BucketRostered { get; set; } = Array.Empty<double>();
    /// <summary>
    /// Nullable per bucket, so an unplanned bucket stays distinct from a bucket planned at zero
    /// hours.
    /// </summary>
    public double?[] BucketPlanned { get; set; } = Array.Empty<double?>();
    public double[] BucketLate { get; set; } = Array.Empty<double>();
    /// <summary>How much of <see cref="BucketLate"/> carried a claim.</summary>
    public double[] BucketLateClaimed { get; set; } = Array.Empty<double>();
    public double[] BucketAdvance { get; set; } = Array.Empty<double>();
    public ClientHoursStatus Status { get; set; }
    /// <summary>
    /// Null when the client has no plan, and DifferenceHours is then null as well, since there is
    /// nothing to compare against.
    /// </summary>
    public double? PlannedHours { get; set; }
    public double WorkedHours { get; set; }
    public double RosteredHours { get; set; }
    public double? DifferenceHours { get; set; }
    public double CancelledHours { get; set; }
    public double CancelledNotChargedHours { get; set; }
    public double OpenHours { get; set; }

    public List<ApptHoursMatchDto> Matches { get; set; } = [];

    /// <summary>Per bucket, the provider's accrued, quoted, committed and due hours.</summary>
    public double[] ProviderAccruedHoursByBucket { get; set; } = Array.Empty<double>();
    public double[] ProviderQuotedHoursByBucket { get; set; } = Array.Empty<double>();
    public double[] ProviderCommittedHoursByBucket { get; set; } = Array.Empty<double>();
    public double[] ProviderDueHoursByBucket { get; set; } = Array.Empty<double>();
    public double Planned => PlannedHours ?? 0;
    public double Rostered => RosteredHours;
    public double Worked => WorkedHours;
    public double HoursWorked => WorkedHours;
}

public sealed class ApptHoursMatchDto
{
    public int WorkerId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>What this worker works as.</summary>
    public string? Position { get; set; }

    /// <summary>
    /// Null when the worker's spare hours are not known.
    /// </summary>
    public double? RoomHours { get; set; }

    public string Knows { get; set; } = "";

    public bool SameTeam { get; set; }
}

/// <summary>One worker's actuals for a period: hours recorded against
/// any client, plus hours rostered but not recorded against any client.</summary>
public sealed class ApptPeopleHoursStaffDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>What the worker does.</summary>
    public string? Position { get; set; }
    public string? LeaderName { get; set; }
    /// <summary>Every team the person is in.</summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    public string? Employment { get; set; }
    /// <summary>
    /// EmploymentShown decides whether Employment is displayed at all, and GuaranteedShown does the
    /// same for GuaranteedWeeklyHours.
    /// </summary>
    public bool EmploymentShown { get; set; }
    public double WorkedHours { get; set; }
    public double RosteredHours { get; set; }
    public double[] BucketRostered { get; set; } = Array.Empty<double>();

    public double[] BucketWithClients { get; set; } = Array.Empty<double>();

    public double[] BucketNotAttended { get; set; } = Array.Empty<double>();

    public double[] BucketSick { get; set; } = Array.Empty<double>();

    public double WithClientsHours { get; set; }

    /// <summary>Contract hours.</summary>
    public double? TargetHours { get; set; }

    /// <summary>Leave, public holidays, dates not employed.</summary>
    public double? LeaveHours { get; set; }

    /// <summary>What the worker should be doing for the period — contracted hours
    /// less leave, public holidays and dates not employed.</summary>
    public double? ExpectedHours { get; set; }

    /// <summary>
    /// Null along with the hours it would compare when there is no target; NoTargetReason then says
    /// why.
    /// </summary>
    public StaffHoursStatus? Status { get; set; }

    public double? DifferenceHours { get; set; }
    public double NotAttendedHours { get; set; }
    public double? SickHours { get; set; }
    /// <summary>
    /// Null when free hours cannot be worked out for this worker.
    /// </summary>
    public double? FreeHours { get; set; }

    /// <summary>Why there are no hours to compare.</summary>
    public string? NoTargetReason { get; set; }

    public bool GuaranteedShown { get; set; }
    public double? GuaranteedWeeklyHours { get; set; }

    /// <summary>The residential house the worker is rostered at.</summary>
    public string? HouseName { get; set; }

    /// <summary>How far over the heaviest worker's weekly hours. Null when not over it.</summary>
    public double? OverMostHours { get; set; }

    /// <summary>Per bucket, the provider's accrued, quoted, committed and due hours.</summary>
    public double[] ProviderAccruedHoursByBucket { get; set; } = Array.Empty<double>();
    public double[] ProviderQuotedHoursByBucket { get; set; } = Array.Empty<double>();
    public double[] ProviderCommittedHoursByBucket { get; set; } = Array.Empty<double>();
    public double[] ProviderDueHoursByBucket { get; set; } = Array.Empty<double>();
    public double Expected => ExpectedHours ?? 0;
    public double Rostered => RosteredHours;
    public double Worked => WorkedHours;
    public double PlannedHours => RosteredHours;
}
