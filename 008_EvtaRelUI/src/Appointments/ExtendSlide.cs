using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// A shift turned into overtime by dragging its right edge, waiting for the reason.
/// </summary>
public sealed record ExtendSlide(string Key)
    : RosterSlide;
