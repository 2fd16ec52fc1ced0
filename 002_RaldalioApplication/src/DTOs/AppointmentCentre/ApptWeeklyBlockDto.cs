/*
 * Payloads for availability changes: a repeating weekly block, a single day block, a client away
 * period, stopping a series from a date, and removing a block by key. Each carries an optional
 * RequestId. ApptClientAwayRequest also takes a ResidentialAbsenceKind from Raldalio.Core.Houses.
 */
using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptWeeklyBlockRequest
{
    public int? RequestId { get; set; }
    public int? SeriesId { get; set; }
    public int PersonId { get; set; }
    public int ReasonId { get; set; }

    /// <summary>
    /// StartTime and EndTime are TimeSpan values, kept apart from the From and Until dates.
    /// </summary>
    public TimeSpan StartTime { get; set; }

    public TimeSpan EndTime { get; set; }

    public byte WeekDays { get; set; }

    public DateTime From { get; set; }

    /// <summary>
    /// Until may be null, and so may Interval below; neither has a default.
    /// </summary>
    public DateTime? Until { get; set; }

    public string? Note { get; set; }

    public int? Interval { get; set; }
}

public sealed class ApptDayBlockRequest
{
    public int? RequestId { get; set; }
    public string? Key { get; set; }
    public int PersonId { get; set; }
    public int ReasonId { get; set; }
    public int? ClientShiftTypeId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public string? Note { get; set; }
}

public sealed class ApptClientAwayRequest
{
    public int? RequestId { get; set; }
    public string? Key { get; set; }
    public int ClientId { get; set; }
    public int ReasonId { get; set; }
    public DateTime From { get; set; }
    /// <summary>
    /// To may be null, while From is always present.
    /// </summary>
    public DateTime? To { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// CancelVisits defaults to false. CancelKeys is nullable with no default list.
    /// </summary>
    public bool CancelVisits { get; set; }
    public List<string>? CancelKeys { get; set; }

    public ResidentialAbsenceKind? ResidentialKind { get; set; }
    public int? HouseId { get; set; }
}

public sealed class ApptStopBlockRequest
{
    public int? RequestId { get; set; }
    public int SeriesId { get; set; }
    /// <summary>
    /// SeriesId and FromDate are required, and only RequestId is optional.
    /// </summary>
    public DateTime FromDate { get; set; }
}

public sealed class ApptRemoveBlockRequest
{
    public int? RequestId { get; set; }
    /// <summary>
    /// Key defaults to an empty string.
    /// </summary>
    public string Key { get; set; } = "";
}
