using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>One plan step as a shift tile reads it.</summary>
public sealed record ShiftRoutineRow(
    string State,
    string Mark,
    string StateWords,
    string Name,
    string Priority,
    bool Must,
    string Window,
    string Why,
    bool Missed);
