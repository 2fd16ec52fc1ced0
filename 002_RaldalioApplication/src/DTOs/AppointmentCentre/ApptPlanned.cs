/*
 * Defines the request and result shapes for saving, removing and recording planned appointment
 * time, and for listing and dropping previously used names. Save and remove requests send a
 * Version with the Id. Each result reports failure through a nullable Problem string and carries
 * an ApptPlannedTimeDto when there is one to return.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptPlannedSaveRequest
{
    /// <summary>
    /// The Id is nullable here but required on the remove request.
    /// </summary>
    public int? Id { get; set; }
    public int Version { get; set; }
    public string Name { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? Notes { get; set; }
}

public sealed class ApptPlannedRemoveRequest
{
    public int Id { get; set; }
    public int Version { get; set; }
}

public sealed class ApptPlannedResultDto
{
    public string? Problem { get; set; }
    public ApptPlannedTimeDto? Planned { get; set; }
}

public sealed class ApptPlannedNameDto
{
    public string Name { get; set; } = "";
    public DateTime LastUsedAt { get; set; }
}

public sealed class ApptPlannedNameDropRequest
{
    public string Name { get; set; } = "";
}

public sealed class ApptPlannedRecordRequest
{
    public int Id { get; set; }
    public int Version { get; set; }
    public int KindId { get; set; }
    public string? Notes { get; set; }
    public int? PlaceId { get; set; }
    /// <summary>
    /// Starts as an empty list, so a request built without entries holds no entries rather than
    /// null.
    /// </summary>
    public List<ApptPlannedEntryDto> Entries { get; set; } = new();
}

public sealed class ApptPlannedEntryDto
{
    public int ClientId { get; set; }
    public int Minutes { get; set; }
}

public sealed class ApptPlannedRecordResultDto
{
    public string? Problem { get; set; }
    public ApptPlannedTimeDto? Left { get; set; }
    /// <summary>
    /// Refusals are kept per client, each with its own Problem. One record result can therefore
    /// report several client-level refusals next to a top-level Problem.
    /// </summary>
    public List<ApptPlannedRefusalDto> Refused { get; set; } = new();

    /// <summary>
    /// Starts empty.
    /// </summary>
    public List<string> Keys { get; set; } = new();
}

public sealed class ApptPlannedRefusalDto
{
    public int ClientId { get; set; }
    public string Problem { get; set; } = "";
}
