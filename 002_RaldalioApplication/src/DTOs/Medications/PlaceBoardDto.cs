using Raldalio.Core.Medications;

namespace Raldalio.Application.DTOs.Medications;

/// <summary>
/// One place's round, laid out for the screen this day. The server does the arithmetic and
/// hands over the shape — the screen only draws it.
/// </summary>
public sealed class PlaceBoardDto
{
    public DateTime Day { get; set; }
    public DateTime Now { get; set; }
    /// <summary>The round the time of day falls in, or null between rounds.</summary>
    public MedicationRound? NowRound { get; set; }
    /// <summary>
    /// Never null, unlike NowRound, so the board always has a round to open on, even between
    /// rounds.
    /// </summary>
    public MedicationRound OpenRound { get; set; }

    public List<BoardRoundDto> Rounds { get; set; } = new();
    public List<BoardResidentDto> Residents { get; set; } = new();
    /// <summary>How many are not shown on the board.</summary>
    public int Hidden { get; set; }
    /// <summary>Recent doses recorded as not given.</summary>
    public List<BoardNotGivenDto> NotGiven { get; set; } = new();
    public bool CanRecord { get; set; }
    /// <summary>The second set of eyes — comparing a line against its prescription.</summary>
    public bool CanCheck { get; set; }
    /// <summary>Receiving a new supply.</summary>
    public bool CanSupply { get; set; }
    /// <summary>A critical medication's review.</summary>
    public bool CanReview { get; set; }
}

public sealed class BoardRoundDto
{
    public string Label { get; set; } = "";
    public MedicationRound Round { get; set; }
    /// <summary>
    /// From and To are times of day, with no date attached.
    /// </summary>
    public TimeSpan From { get; set; }
    public TimeSpan To { get; set; }
    /// <summary>Which of a line's slots fall inside this round.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public BoardRoundWindow Window => new(Round);
}

/// <summary>A round as the slots booked into it.</summary>
public sealed record BoardRoundWindow(MedicationRound Round)
{
    /// <summary>Whether a slot is booked into this round; a slot with no round is in none.</summary>
    public bool IsNow(BoardSlotDto slot) => slot.Round == Round;
}

public sealed class BoardResidentDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public string? Room { get; set; }

    /// <summary>The resident's allergies in words. Empty = nothing known.</summary>
    public string Allergy { get; set; } = "";
    /// <summary>Carried from the chart's read — null when nothing is known.</summary>
    public string? AllergyTone { get; set; }
    /// <summary>
    /// When set, the resident is away and the reason sits in AwayReason.
    /// </summary>
    public bool Away { get; set; }
    public string? AwayReason { get; set; }
    /// <summary>MAR lines due today.</summary>
    public List<BoardLineDto> Lines { get; set; } = new();
}

public sealed class BoardLineDto
{
    public int Id { get; set; }
    /// <summary>
    /// A line belongs to one entry; recorded doses and supplies are tied to the entry through this
    /// id.
    /// </summary>
    public int EntryId { get; set; }
    public string Name { get; set; } = "";
    public string Dosage { get; set; } = "";
    public MedicationRoute Route { get; set; }
    public bool IsPrn { get; set; }
    public string? PrnIndication { get; set; }
    /// <summary>The second set of eyes signed off that this line matches the prescription.</summary>
    public bool Checked { get; set; }
    /// <summary>Set where the person who added the line is also the one who checked it.</summary>
    public bool CheckedByEnterer { get; set; }
    public string? CheckedBy { get; set; }
    public string? EnteredBy { get; set; }
    public DateTime? EnteredOn { get; set; }
    public string? Notes { get; set; }
    /// <summary>This line is critical.</summary>
    public bool Critical { get; set; }
    /// <summary>Each occasion this line comes due.</summary>
    public List<BoardSlotDto> Slots { get; set; } = new();
    /// <summary>
    /// Defaults to true, so a line built without it still shows as active.
    /// </summary>
    public bool EntryActive { get; set; } = true;
    public string? Purpose { get; set; }
    public string? Description { get; set; }
    public string? Pack { get; set; }
    public string? Prescriber { get; set; }
    public DateTime? NextSupplyOn { get; set; }
    /// <summary>
    /// A short, as on the chart line.
    /// </summary>
    public short? SuppliesRemaining { get; set; }
    public bool CanCheck { get; set; }
    /// <summary>Doses already recorded today for this line.</summary>
    public List<BoardDoseDto> Doses { get; set; } = new();
    /// <summary>When this line is next to be reviewed. Null means nothing owes a review.</summary>
    public DateTime? ReviewOn { get; set; }
}

/// <summary>One round a line is booked into, and which days of the week it applies.</summary>
public sealed class BoardSlotDto
{
    /// <summary>
    /// Null means a slot with no round.
    /// </summary>
    public MedicationRound? Round { get; set; }
    /// <summary>Days of the week as bits; 127 is every day.</summary>
    public byte Days { get; set; } = 127;
    /// <summary>Where the slot's dose stands in today's round; null outside one.</summary>
    public Raldalio.Core.Medications.DoseStatus? Effective { get; set; }
}

/// <summary>One line of the not-given log, as a sheet row needs it.</summary>
public sealed class BoardNotGivenDto
{
    public int ClientId { get; set; }
    public string Resident { get; set; } = "";
    public string Medicine { get; set; } = "";
    public DoseStatus Status { get; set; }
    public MedicationRound? Round { get; set; }
    public DateTime At { get; set; }
    public string? Reason { get; set; }
    public string? By { get; set; }
    public bool Critical { get; set; }
}

/// <summary>
/// One dose already on the record — id, status, when, who, the round it is booked to, and the
/// round's own day.
/// </summary>
public sealed class BoardDoseDto
{
    public int Id { get; set; }
    public MedicationRound? Round { get; set; }
    /// <summary>
    /// Held apart from GivenAt because a dose booked to a round may be given after midnight, on the
    /// calendar day after the round's own.
    /// </summary>
    public DateTime? RoundOn { get; set; }
    public DoseStatus Status { get; set; }
    public DateTime GivenAt { get; set; }
    public string? By { get; set; }
    public DoseTimeliness? Timeliness { get; set; }
    public string? Notes { get; set; }
}
