using Raldalio.Core.Roster;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>
/// What the request form opens with: a zone, a date span, and whether it
/// starts on the weekly pattern.
/// </summary>
public sealed record AvailabilityPrefill(
    AbsenceZone? Zone = null, DateTime? Start = null, DateTime? End = null, bool Weekly = false);
