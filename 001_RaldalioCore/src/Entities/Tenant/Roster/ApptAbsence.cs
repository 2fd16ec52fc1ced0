/*
 * Records one period when a worker or client is unavailable, identified by PersonId together with
 * PersonKind. The optional ids name the leave type, block reason or client shift type that
 * applies, and HouseId and ResidentialKind give an optional residential setting.
 */
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;
using AbsenceState = Raldalio.Core.Roster.AbsenceState;

namespace Raldalio.Core.Entities.Tenant.Roster;

// A stretch of time a worker or client is away or unavailable.
public class ApptAbsence
{
    public int Id { get; set; }

    /// <summary>
    /// PersonId alone is ambiguous, and PersonKind says which kind of person it names.
    /// </summary>
    public int PersonId { get; set; }
    public AbsencePersonKind PersonKind { get; set; }

    public AbsenceKind Kind { get; set; }
    public int? LeaveTypeId { get; set; }
    public int? BlockReasonId { get; set; }
    public int? ClientShiftTypeId { get; set; }

    public int? HouseId { get; set; }
    public ResidentialAbsenceKind? ResidentialKind { get; set; }

    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public AbsenceState State { get; set; }
    public string? Note { get; set; }

    public int? LegacyAppointmentId { get; set; }

    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }

    public DateTime? CancelRequestedAt { get; set; }
    public int? CancelRequestedBy { get; set; }
}
