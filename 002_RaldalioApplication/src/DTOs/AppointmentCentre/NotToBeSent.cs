/*
 * Lists, adds and ends per-client rules that name a worker. Each rule records who added it and,
 * once it has ended, when, by whom and why. An add request needs a StartsOn date, while an end
 * request carries only an optional reason.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class NotToBeSentListDto
{
    public int ClientId { get; set; }

    public List<NotToBeSentRuleDto> Rules { get; set; } = new();
}

public sealed class NotToBeSentRuleDto
{
    public int Id { get; set; }
    public int WorkerId { get; set; }
    public string WorkerName { get; set; } = string.Empty;
    public string? Reason { get; set; }
    public bool FromPc3 { get; set; }
    public string? AddedByName { get; set; }
    public DateTime AddedAt { get; set; }
    public DateTime? StartsOn { get; set; }

    /// <summary>
    /// IsCurrent is held as its own flag beside the ended fields rather than worked out from them
    /// here.
    /// </summary>
    public bool IsCurrent { get; set; }

    public DateTime? EndedAt { get; set; }
    public string? EndedByName { get; set; }
    public string? EndReason { get; set; }
}

public sealed class AddNotToBeSentRequest
{
    public int WorkerId { get; set; }
    public string? Reason { get; set; }
    public DateTime StartsOn { get; set; }
}

public sealed class EndNotToBeSentRequest
{
    public string? Reason { get; set; }
}
