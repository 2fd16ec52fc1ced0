using Raldalio.Core.Medications;

namespace Raldalio.Application.DTOs.Medications;

/// <summary>The visit's medicines half — everything the crew needs on the doorstep, as one read.</summary>
public sealed class VisitMedicinesDto
{
    public int PlaceId { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// Worked out by the server for this reader; the screen only hides or shows the recording
    /// controls.
    /// </summary>
    public bool CanRecord { get; set; }

    /// <summary>Lines due at this address.</summary>
    public List<VisitDueDoseDto> Due { get; set; } = new();
    /// <summary>Recorded as-needed doses.</summary>
    public List<VisitAsNeededDto> AsNeeded { get; set; } = new();
    /// <summary>How many of this address's residents are due today — counts, never names.</summary>
    public int DueCount { get; set; }
    /// <summary>How many of this address's residents are not shown — counts, never names.</summary>
    public int Hidden { get; set; }
}

/// <summary>One line due today, at one resident.</summary>
public sealed class VisitDueDoseDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string? Room { get; set; }
    public bool Away { get; set; }

    /// <summary>The client's allergies in words. Empty = nothing known.</summary>
    public string Allergy { get; set; } = "";
    /// <summary>Carried from the chart's read — null when nothing is known.</summary>
    public string? AllergyTone { get; set; }
    public int LineId { get; set; }
    public string Name { get; set; } = "";
    public string Dosage { get; set; } = "";
    public MedicationRoute Route { get; set; }
    public string? Purpose { get; set; }
    public string? Description { get; set; }
    public string? Notes { get; set; }
    /// <summary>The second set of eyes signed this line in.</summary>
    public bool Checked { get; set; }
    public bool Critical { get; set; }
    /// <summary>The round this dose belongs to as a label, or "" when there is none.</summary>
    public string RoundLabel { get; set; } = "";
    public MedicationRound? Round { get; set; }
    /// <summary>The round day this dose falls on.</summary>
    public DateTime RoundOn { get; set; }
    /// <summary>The time span this dose may be given within.</summary>
    public DateTime? WindowFrom { get; set; }
    public DateTime? WindowTo { get; set; }

    /// <summary>What already happened to this dose, or null while nothing has.</summary>
    public DoseStatus? Status { get; set; }
    /// <summary>
    /// Null until a dose is recorded, along with Status and By.
    /// </summary>
    public DateTime? GivenAt { get; set; }
    public string? By { get; set; }
    /// <summary>Why it was not given.</summary>
    public string? Reason { get; set; }
    /// <summary>Whether the dose may be offered again.</summary>
    public bool CanOfferAgain { get; set; }
}

/// <summary>One recorded as-needed dose.</summary>
public sealed class VisitAsNeededDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public int LineId { get; set; }
    public string Name { get; set; } = "";
    public string Dosage { get; set; } = "";
    public MedicationRoute Route { get; set; }
    public string? PrnIndication { get; set; }
    public string? Purpose { get; set; }
    public string? Description { get; set; }
    public bool Checked { get; set; }
}
