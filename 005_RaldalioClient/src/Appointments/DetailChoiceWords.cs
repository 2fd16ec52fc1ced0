using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>What is read of a shift's outcome: the label, its one-line description,
/// and whether it is only proposed.</summary>
public sealed record DetailChoiceWords(DetailChoice Choice, string? Label, string? Desc, bool Proposed);
