using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One kind a worker can be recorded against in their roster, in the
/// plain form this page draws it in.
/// </summary>
public sealed class ApptKindDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Colour { get; set; } = "";
    public WorkCategory Category { get; set; }
    public bool Paid { get; set; }
    public bool Billable { get; set; }
    /// <summary>
    /// Defaults to true, so a kind left unset can still be booked as a repeat.
    /// </summary>
    public bool CanRepeat { get; set; } = true;
    public WorkCheckIn CheckIn { get; set; }

    /// <summary>
    /// Says whether a client must, may or must not be named on this kind.
    /// </summary>
    public WorkClientRule ClientRule { get; set; }
    public bool AtHouse { get; set; }
    public bool CountsTowardSite { get; set; }

    public List<string> Tags { get; set; } = new();
    /// <summary>
    /// When true, this kind can be changed without the usual cut-off.
    /// </summary>
    public bool ChangedFreely { get; set; }
    public bool StartsAtOffice { get; set; }

    public bool TravelInside { get; set; }
    /// <summary>
    /// How kilometres on this kind are paid or charged.
    /// </summary>
    public WorkKmPolicy KmPolicy { get; set; }
    public bool TravelApplies { get; set; }
    public bool DoneAtHome { get; set; }
    public WorkOnLeave OnLeave { get; set; }
}
