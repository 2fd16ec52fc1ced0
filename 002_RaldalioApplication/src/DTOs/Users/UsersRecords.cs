/*
 * Offboarding shapes. A check carries its key, line, name, OffboardingCheckState, whether it is
 * ticked by hand and whether it can be ticked, and who ticked it and when. A separate record notes
 * offboarding finished early, with its time, person, reason and note.
 */
namespace Raldalio.Application.DTOs.Users;

public sealed class OffboardingCheckDto
{
    public bool ByHand { get; set; }
    public bool CanTick { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public Raldalio.Core.People.OffboardingCheckState State { get; set; }
    public DateTime? TickedAt { get; set; }
    public string TickedByName { get; set; } = string.Empty;
}

public sealed class OffboardingFinishedEarlyDto
{
    public DateTime At { get; set; }
    public string ByName { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}
