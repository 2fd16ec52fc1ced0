using Raldalio.Core.Medications;

namespace Raldalio.Application.DTOs.Medications;

/// <summary>Everything this client is taking, as the chart shows it.</summary>
public sealed class ClientChartDto
{
    public int ClientId { get; set; }
    /// <summary>
    /// The server's day and time, so the chart reckons "today" the same way as the board.
    /// </summary>
    public DateTime Today { get; set; }
    public DateTime Now { get; set; }

    /// <summary>The client's allergies in words. Empty = nothing known.</summary>
    public string Allergy { get; set; } = "";

    /// <summary>
    /// Null where nothing is known, matching an empty Allergy.
    /// </summary>
    public string? AllergyTone { get; set; }

    /// <summary>TRUE when the words came from the health record rather than the chart.</summary>
    public bool AllergyFromHealth { get; set; }

    /// <summary>Current prescriptions.</summary>
    public List<ChartPrescriptionDto> Prescriptions { get; set; } = new();

    /// <summary>Older prescriptions — ended, superseded, failed.</summary>
    public List<ChartEndedDto> Ended { get; set; } = new();

    /// <summary>The client's own medications.</summary>
    public List<ChartMedicineDto> Medicines { get; set; } = new();

    /// <summary>Recent doses not given.</summary>
    public List<ChartNotGivenDto> NotGiven { get; set; } = new();

    /// <summary>
    /// What this reader may do on the chart, worked out before it is sent; the screen only hides or
    /// shows the actions.
    /// </summary>
    public bool CanCheck { get; set; }
    public bool CanReview { get; set; }
    public bool CanMarkCritical { get; set; }
}

/// <summary>A recent dose that was not given.</summary>
public sealed class ChartNotGivenDto
{
    public string Medicine { get; set; } = "";
    public MedicationRound? Round { get; set; }
    public DateTime At { get; set; }
    public DoseStatus Status { get; set; }
    public string? Reason { get; set; }
    public string? By { get; set; }
    /// <summary>
    /// Carried on the row so a missed critical dose can be marked out without another read.
    /// </summary>
    public bool Critical { get; set; }
}

/// <summary>A label on a medication — id and text.</summary>
public sealed class ChartLabelDto
{
    public int Id { get; set; }
    public string Text { get; set; } = "";
}

/// <summary>One prescription's instructions, where it came from, and what the chart may do with it.</summary>
public sealed class ChartPrescriptionDto
{
    public int Id { get; set; }
    public string? Prescriber { get; set; }
    public string? Registration { get; set; }
    public DateTime From { get; set; }
    public DateTime? To { get; set; }
    public string? EnteredBy { get; set; }
    public bool CanEdit { get; set; }
    public bool CanEnd { get; set; }
    /// <summary>
    /// Set where the reader has corrected another person's entry on this prescription.
    /// </summary>
    public bool ReaderCorrectedAnothers { get; set; }
    public List<ChartLineDto> Lines { get; set; } = new();
}

/// <summary>One medication — what it is and where it sits in the round.</summary>
public sealed class ChartLineDto
{
    public int Id { get; set; }
    /// <summary>The entry's id.</summary>
    public int EntryId { get; set; }
    public string Name { get; set; } = "";
    public string Dosage { get; set; } = "";
    public MedicationRoute Route { get; set; }
    public MedicationFrequency Frequency { get; set; }
    public bool IsPrn { get; set; }
    public string? PrnIndication { get; set; }
    public string? Purpose { get; set; }
    public string? Description { get; set; }
    public string? Notes { get; set; }
    public bool Critical { get; set; }
    public string? Pack { get; set; }
    public DateTime? NextSupplyOn { get; set; }
    public SupplyPeriod? SupplyPeriod { get; set; }
    /// <summary>
    /// A short, so a count above 32767 cannot be held here.
    /// </summary>
    public short? SuppliesRemaining { get; set; }
    public List<BoardSlotDto> Slots { get; set; } = new();
    public List<ChartLabelDto> Labels { get; set; } = new();
    /// <summary>Today's doses so far.</summary>
    public List<BoardDoseDto> Doses { get; set; } = new();
    public bool Checked { get; set; }
    /// <summary>
    /// Set where the one who checked the line also entered it, so the check was not a second
    /// person's.
    /// </summary>
    public bool CheckedByEnterer { get; set; }
    public string? CheckedBy { get; set; }
    public DateTime? CheckedOn { get; set; }
    public bool EnteredByReader { get; set; }
    public bool CanCheck { get; set; }
    public DateTime? EndsOn { get; set; }
    public bool StopDecided { get; set; }
    /// <summary>
    /// Set where this line cannot carry on without a fresh prescription.
    /// </summary>
    public bool NewPrescriptionNeeded { get; set; }
}

/// <summary>An ended prescription, kept readable.</summary>
public sealed class ChartEndedDto
{
    public int Id { get; set; }
    public string? Prescriber { get; set; }
    public DateTime From { get; set; }
    public DateTime? To { get; set; }
    public PrescriptionStatus Status { get; set; }
    /// <summary>When the next order began. Null if nothing followed.</summary>
    public DateTime? ReplacedByFrom { get; set; }
    public int LineCount { get; set; }
}

/// <summary>A medication the client takes of their own — what it is and where it sits in the day.</summary>
public sealed class ChartMedicineDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Dosage { get; set; } = "";
    public MedicationRoute Route { get; set; }
    public MedicationFrequency Frequency { get; set; }
    public bool IsPrn { get; set; }
    public string? PrnIndication { get; set; }
    public string? Purpose { get; set; }
    public string? Description { get; set; }
    public bool IsCritical { get; set; }
    /// <summary>The next review, or <c>null</c> if none is set.</summary>
    public DateTime? NextReviewOn { get; set; }
    public bool IsActive { get; set; }
    public List<BoardSlotDto> Slots { get; set; } = new();
    public List<ChartLabelDto> Labels { get; set; } = new();
    /// <summary>The latest review's outcome and date, when there has been one.</summary>
    public ReviewOutcome? LastOutcome { get; set; }
    public DateTime? LastReviewedOn { get; set; }
}

/// <summary>Marks an entry critical or not.</summary>
public sealed class MarkCriticalRequest
{
    public bool Critical { get; set; }
}

/// <summary>One review of a medication.</summary>
public sealed class ReviewMedicineRequest
{
    /// <summary>What was decided.</summary>
    public ReviewOutcome? Outcome { get; set; }
    /// <summary>When it was decided.</summary>
    public DateTime? ReviewedOn { get; set; }
    /// <summary>Free text.</summary>
    public string? Notes { get; set; }
    public string? ReviewedBy { get; set; }
    /// <summary>When the next review is wanted.</summary>
    public DateTime? NextReviewOn { get; set; }
    public string? ClientRequestId { get; set; }
}
