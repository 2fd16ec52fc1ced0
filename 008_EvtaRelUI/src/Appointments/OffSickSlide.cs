using System;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// A selected time off or sick leave from the map: read there, ended or deleted from
/// the button. Key is the stack strip for leave, the shift's own key for off, so the
/// chip stays marked whichever it is within its own card.
/// </summary>
public sealed record OffSickSlide(int PersonId, DateTime From, string? Key = null)
    : RosterSlide;
