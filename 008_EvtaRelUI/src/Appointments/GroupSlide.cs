using System.Collections.Generic;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// A selected group: the members where connections interlock. The shift-level sections
/// (availability, time off, travel) stay per-member, since a group of more than one
/// carries none of its own.
/// </summary>
public sealed record GroupSlide(IReadOnlyList<ApptShiftCardDto> Members, ApptGroupDto? Group = null)
    : RosterSlide;
