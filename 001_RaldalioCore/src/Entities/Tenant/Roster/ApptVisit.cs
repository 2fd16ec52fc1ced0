/*
 * Holds one client visit inside a shift, linked by ShiftId, with its own times, outcome, and pay
 * and billing flags.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

// One client visit within a shift.
public class ApptVisit
{
    public int Id { get; set; }

    public int ShiftId { get; set; }
    public int ClientId { get; set; }
    public int? ServiceLineId { get; set; }

    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public VisitOutcome? Outcome { get; set; }
    public ApptCancelledBy? CancelledBy { get; set; }
    public string? OutcomeReason { get; set; }
    public string? OutcomeNote { get; set; }
    public DateTime? CutAt { get; set; }

    /// <summary>
    /// NotPaid and NotBilled are independent, so a visit can be left out of pay, billing, both or
    /// neither, and ChargedMinutes is optional.
    /// </summary>
    public bool NotPaid { get; set; }
    public bool NotBilled { get; set; }
    public short? ChargedMinutes { get; set; }

    public bool Removed { get; set; }

    public int? ClientShiftTypeId { get; set; }
}
