using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One non-work kind to choose from when the backup window finds someone
/// put in for a whole day.
/// </summary>
public sealed class ApptLeaveTypeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Abbreviation { get; set; } = "";
}

/// <summary>
/// One reason to block someone off for a spell, to choose from in the
/// backup window.
/// </summary>
public sealed class ApptBlockReasonDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Enforcement and AppliesTo together decide whether a block stops a booking or only warns.
    /// </summary>
    public BlockEnforcement Enforcement { get; set; }
    public BlockAppliesTo AppliesTo { get; set; }
    /// <summary>
    /// Where the block applies.
    /// </summary>
    public AbsenceZone Zone { get; set; }
}
