using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// A joint visit and planned time asking to share a worker. Its Owner is who owns
/// the roster being looked at, whichever of the pair that is.
/// </summary>
public sealed record SharedRosterSlide(string Owner, ApptShiftCardDto? Card = null, ApptPlannedTimeDto? Planned = null)
    : RosterSlide
{
    /// <summary>
    /// The selection key, so the clicked strip can be held and marked.
    /// </summary>
    public string? Key => Card?.Key ?? (Planned is null ? null : GridVisits.PlannedKey(Planned.Id));
}
