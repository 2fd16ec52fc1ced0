/*
 * Carries one absence of a person, marked as a client by IsClient, between layers as a plain
 * property bag with no behaviour. The alias below ties AbsenceState to the Roster namespace even
 * though Houses is imported as well.
 */
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;
using AbsenceState = Raldalio.Core.Roster.AbsenceState;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptAbsenceDto
{
    public string? Recorded { get; set; }
    public string? Note { get; set; }
    public List<ApptZoneVisitDto>? BookedInside { get; set; }
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Abbreviation { get; set; } = "";
    /// <summary>
    /// Starts as an empty list rather than null, unlike BookedInside, so callers can add to it
    /// without a null check.
    /// </summary>
    public List<ApptTookDto> Took { get; set; } = new();
    /// <summary>
    /// A new absence is in the Absence state and counts as paid until a caller sets otherwise.
    /// </summary>
    public AbsenceState State { get; set; } = AbsenceState.Absence;
    public bool Paid { get; set; } = true;
    public int PersonId { get; set; }
    public bool IsClient { get; set; }
    public AbsenceKind Kind { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public BlockEnforcement? Enforcement { get; set; }
    public bool CancelAsked { get; set; }
    public AbsenceZone Zone { get; set; }
    public int? LeaveTypeId { get; set; }
    public int? BlockReasonId { get; set; }
    /// <summary>Sickness the person had selected instead of this leave, for a couple changing from one to the other.</summary>
    public int? RemoveSickFormId { get; set; }
    public int? FormId { get; set; }
    public int? HouseId { get; set; }
    public ResidentialAbsenceKind? ResidentialKind { get; set; }
}
