using Raldalio.Application.DTOs.AppointmentCentre;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// One open thing in the current mode. It may be a visit, a planned shift, an outlook or a booking.
/// </summary>
public abstract record RosterSlide;

/// <summary>An open visit.</summary>
public sealed record VisitSlide(
    string Key,
    int? AsClientId = null,
    VisitStart OpenOn = VisitStart.None,
    int? FocusClientId = null
) : RosterSlide { }

/// <summary>A planned shift.</summary>
public sealed record PlannedSlide(
    int? Id,
    DateTime? Start = null,
    DateTime? End = null,
    bool Edit = false
) : RosterSlide { }

/// <summary>An outlook.</summary>
public sealed record OutlookSlide(int Id) : RosterSlide;

/// <summary>A booking, from its seed.</summary>
public sealed record BookSlide(BookSeed Seed) : RosterSlide;
