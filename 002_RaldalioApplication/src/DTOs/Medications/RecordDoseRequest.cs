using Raldalio.Core.Medications;

namespace Raldalio.Application.DTOs.Medications;

/// <summary>
/// One recorded dose. Defaults are null/false deliberately: a request that sent nothing of
/// substance must not read as a recorded, checked dose.
/// </summary>
public sealed class RecordDoseRequest
{
    /// <summary>
    /// Null rather than a default status, so an empty request never reads as a given dose.
    /// </summary>
    public DoseStatus? Status { get; set; }
    public DateTime? GivenAt { get; set; }
    public MedicationRound? Round { get; set; }
    /// <summary>The round's own calendar day.</summary>
    public DateTime? RoundOn { get; set; }
    /// <summary>
    /// The five "rights" each start false and must be set to true on purpose; a request that omits
    /// them has not confirmed them.
    /// </summary>
    public bool RightPatient { get; set; }
    public bool RightMedication { get; set; }
    public bool RightDose { get; set; }
    public bool RightRoute { get; set; }
    public bool RightTime { get; set; }
    public string? PrnIndication { get; set; }
    public string? Notes { get; set; }
    /// <summary>Why the dose goes ahead despite a documented allergy.</summary>
    public string? AllergyOverrideReason { get; set; }
    /// <summary>
    /// A key the sender makes up, so a retried send can be told apart from a second dose.
    /// </summary>
    public string? ClientRequestId { get; set; }
    public DoseChannel? Channel { get; set; }
}

/// <summary>
/// A line compared against its prescription — the second set of eyes. The body says whether
/// the comparison was actually made.
/// </summary>
public sealed class CheckLineRequest
{
    /// <summary>
    /// False unless the sender says so, so an empty body does not count as a check.
    /// </summary>
    public bool Compared { get; set; }
    public string? ClientRequestId { get; set; }
}

/// <summary>A new supply arriving for one entry.</summary>
public sealed class RecordSupplyRequest
{
    public DateTime? ReceivedOn { get; set; }
    public SupplyPeriod? Covers { get; set; }
    /// <summary>How many the supply holds.</summary>
    public int? Received { get; set; }
    /// <summary>What was left when the new supply arrived.</summary>
    public int? RemainingBefore { get; set; }
    public string? ClientRequestId { get; set; }
}
