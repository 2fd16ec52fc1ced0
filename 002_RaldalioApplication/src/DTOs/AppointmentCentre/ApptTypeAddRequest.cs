/*
 * Carries the input for adding an appointment type. Name, colour, category and tag ids are plain
 * values, while every other setting is nullable so a caller can leave it unset. The enum-typed
 * settings come from Raldalio.Core.Roster.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptTypeAddRequest
{
    public string Name { get; set; } = "";
    public string Colour { get; set; } = "";
    public WorkCategory Category { get; set; }
    public WorkClientRule? ClientRule { get; set; }
    /// <summary>
    /// Starts as an empty list, so the default is no tags.
    /// </summary>
    public List<int> TagIds { get; set; } = new();
    /// <summary>
    /// From here on, each nullable flag has three states: true, false, or null for not supplied.
    /// </summary>
    public bool? AtHouse { get; set; }
    public bool? CountsTowardSite { get; set; }
    public bool? CanRepeat { get; set; }
    public bool? ChangedFreely { get; set; }
    public bool? TravelInside { get; set; }
    public bool? NoCheckOutNote { get; set; }
    public bool? DoneAtHome { get; set; }
    public bool? ShownToClient { get; set; }
    public bool? OnTheDayCorrections { get; set; }
    public WorkOnLeave? OnLeave { get; set; }
    public bool? Paid { get; set; }
    public WorkPayCodeFrom? PayFrom { get; set; }
    public int? PayCode { get; set; }
    public WorkCheckIn? CheckIn { get; set; }
    public bool? MeasuresPlace { get; set; }
    public WorkKmPolicy? Km { get; set; }
    public bool? Travel { get; set; }
    public bool? NoTimePenalty { get; set; }
    public bool? MedicationTick { get; set; }
}
