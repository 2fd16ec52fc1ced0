using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>
/// The slide for one own-roster shift, optionally opened to ask about cancelling it.
/// </summary>
public sealed record OwnShiftSlide(int ShiftId, bool AskCancel = false) : RosterSlide;
