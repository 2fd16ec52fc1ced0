/*
 * Shapes a period's worker availability view and the messages around it. The view holds the
 * period, its bucket columns and one row per worker, and each row keeps its per-bucket values in
 * arrays. The other classes carry the rest of the exchange: a lunch choice for one person, a times
 * request sent to chosen workers, the count sent back, closing a request, the request as a worker
 * sees it, and the worker's answer given day by day.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>When each worker can work across the chosen period.</summary>
public sealed class ApptHoursAvailabilityDto
{
    public ApptPeopleHoursSpan Span { get; set; }
    public DateTime PeriodFrom { get; set; }
    public DateTime PeriodTo { get; set; }
    /// <summary>
    /// CanChange and CanRequest are separate flags, so a view can allow one without the other.
    /// </summary>
    public bool CanChange { get; set; }
    public bool CanRequest { get; set; }
    public List<ApptHoursBucketDto> Buckets { get; set; } = [];
    public List<ApptHoursAvailabilityRowDto> Rows { get; set; } = [];
}

/// <summary>One worker's availability line.</summary>
public sealed class ApptHoursAvailabilityRowDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";
    public string? Position { get; set; }
    public string? LeaderName { get; set; }
    /// <summary>
    /// Defaults to an empty array, so a row built without teams can still be iterated without a
    /// null check.
    /// </summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    public bool TimesSet { get; set; }
    public double CanWorkHours { get; set; }
    /// <summary>
    /// Null here means no figure, which is different from zero hours.
    /// </summary>
    public double? ExpectedHours { get; set; }
    public double? WeeklyExpected { get; set; }
    public int WaitingAsks { get; set; }
    public DateTime? WaitingSince { get; set; }
    public LunchChoice? Lunch { get; set; }
    public List<DateTime> LunchDays { get; set; } = [];
    /// <summary>
    /// These request fields are all nullable, so a row can carry no request details at all.
    /// </summary>
    public int? RequestId { get; set; }
    public TimesRequestState? RequestState { get; set; }
    public DateTime? RequestDue { get; set; }
    public string? AnswerWords { get; set; }
    public double? AnswerWeeklyHours { get; set; }
    public DateTime? AnsweredAt { get; set; }
    /// <summary>
    /// Both per-bucket arrays default to empty, and this type does not check that their lengths
    /// match Buckets.
    /// </summary>
    public double[] BucketCanWork { get; set; } = Array.Empty<double>();
    public bool[] BucketAway { get; set; } = Array.Empty<bool>();
}

public sealed class ApptStaffLunchRequest
{
    public int PersonId { get; set; }
    /// <summary>
    /// Nullable, so the request can carry no lunch choice.
    /// </summary>
    public LunchChoice? Choice { get; set; }
}

/// <summary>Ask workers for their times.</summary>
public sealed class ApptTimesRequestSend
{
    public List<int> PersonIds { get; set; } = [];
    public DateTime Due { get; set; }
    public string? Message { get; set; }
}

public sealed class ApptTimesRequestSentDto
{
    public int Sent { get; set; }
    /// <summary>
    /// Reported alongside Sent, so the caller can see how many of the chosen people were not asked.
    /// </summary>
    public int LeftOut { get; set; }
    public string? Problem { get; set; }
}

public sealed class ApptTimesRequestClose
{
    /// <summary>
    /// A bool, so an omitted value reads as false.
    /// </summary>
    public bool Accept { get; set; }
}

/// <summary>A times request waiting on the worker.</summary>
public sealed class ApptMyTimesRequestDto
{
    public int Id { get; set; }
    public DateTime Due { get; set; }
    public string? Message { get; set; }
    public string? AskedBy { get; set; }
    public bool Overdue { get; set; }
    public LunchChoice? Lunch { get; set; }
    public double? ExpectedWeeklyHours { get; set; }
}

/// <summary>The worker's answer to a times request.</summary>
public sealed class ApptTimesAnswerRequest
{
    public int Id { get; set; }
    /// <summary>
    /// Starts as an empty list, so an answer with no days is an empty list rather than null.
    /// </summary>
    public List<ApptTimesDayDto> Days { get; set; } = [];
    public LunchChoice? Lunch { get; set; }
    public string? SplitNote { get; set; }
    public bool LunchMix { get; set; }
    public string? LunchNote { get; set; }
}

public sealed class ApptTimesDayDto
{
    public int Day { get; set; }
    public TimesDayKind Kind { get; set; }
    /// <summary>
    /// Plain ints: this type enforces no range, and does not require FromMinutes to be less than
    /// ToMinutes.
    /// </summary>
    public int FromMinutes { get; set; }
    public int ToMinutes { get; set; }
}
