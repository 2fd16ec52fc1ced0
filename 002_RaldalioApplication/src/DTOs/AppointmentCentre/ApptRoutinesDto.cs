namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>What is supposed to happen for a client today, and what staff wrote down about it
/// afterwards.</summary>
public sealed class ApptRoutinesDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string FirstName { get; set; } = "";
    public DateTime Date { get; set; }

    public List<ApptRoutineDayDto> Week { get; set; } = [];

    public bool HasRoutines { get; set; }

    public List<ApptRoutineWindowDto> Windows { get; set; } = [];
}

/// <summary>One day's recorded counts.</summary>
public sealed class ApptRoutineDayDto
{
    public DateTime Date { get; set; }

    /// <summary>
    /// NotCovered, NotRecorded, Done and NotDone are the day's routines sorted by state, each
    /// counted against Total.
    /// </summary>
    public int Total { get; set; }

    public int NotCovered { get; set; }
    public int NotRecorded { get; set; }

    public int Done { get; set; }

    public int NotDone { get; set; }
}
