using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// A worker's work and preferences selected off the map. SelectKey is the strip it came
/// from, so the line can be marked rather than guessed from the times.
/// </summary>
public sealed record AvailabilitySlide(int PersonId, string? SelectKey = null)
    : RosterSlide;
