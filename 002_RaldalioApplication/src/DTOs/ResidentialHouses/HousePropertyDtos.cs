using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

public sealed class HousePropertyDto
{
    /// <summary>
    /// Every list starts empty rather than null, so the serializer always emits an array and a
    /// client need not check for null.
    /// </summary>
    public List<HouseItemDto> Assets { get; set; } = [];
    public List<HouseItemDto> Belongings { get; set; } = [];
    public List<MaintenanceTaskDto> Tasks { get; set; } = [];
    public List<HouseUtilityDto> Utilities { get; set; } = [];
    public List<HouseTradeDto> Trades { get; set; } = [];

    public List<HouseChoiceDto> TradeTypes { get; set; } = [];

    /// <summary>Faults reported at this house, which sit outside the two property listings.</summary>
    public List<DamageReportDto> Damage { get; set; } = [];

    /// <summary>The dates the day's colour markers are drawn against.</summary>
    public DateTime Today { get; set; }

    public List<HouseChoiceDto> AssetCategories { get; set; } = [];
    public List<HouseChoiceDto> BelongingCategories { get; set; } = [];
    public List<HouseChoiceDto> MaintenanceCategories { get; set; } = [];
    public List<HouseChoiceDto> UtilityTypes { get; set; } = [];

    /// <summary>Who a belonging's owner is chosen from, which is the organisation's people.</summary>
    public List<HouseChoiceDto> Owners { get; set; } = [];

    /// <summary>Other houses a maintenance task may also be recorded at, unbound ones excluded.</summary>
    public List<HouseChoiceDto> OtherHouses { get; set; } = [];

    /// <summary>Whether the one asking may change anything they see.</summary>
    public bool CanChange { get; set; }

    /// <summary>Whether they may remove one outright, altering-to-history being the only route for the rest.</summary>
    public bool CanDelete { get; set; }

    public bool SeesAccounts { get; set; }

    public bool CanLog { get; set; }
}

public sealed class ItemEventDto
{
    public int Id { get; set; }
    public AssetEventType Type { get; set; }
    public DateTime Date { get; set; }
    public string? Description { get; set; }
    public decimal? Cost { get; set; }
    public string? RecordedBy { get; set; }

    /// <summary>Whether the one reading may remove it, their own entry being the only one they may.</summary>
    public bool CanDelete { get; set; }
}

public sealed class MaintenanceTaskDto
{
    public int Id { get; set; }
    public string TaskName { get; set; } = "";
    public int CategoryId { get; set; }
    public string Category { get; set; } = "";
    public MaintenanceFrequency Frequency { get; set; }
    public DateTime? NextDue { get; set; }
    public MaintenanceStatus Status { get; set; }
    public MaintenanceState State { get; set; }
    /// <summary>
    /// Not nullable, so an unset estimate reads as 0. By contrast, LastCost is null where there has
    /// been no completion.
    /// </summary>
    public decimal EstimatedCost { get; set; }
    public string? Contractor { get; set; }
    public string? ContractorPhone { get; set; }
    public string? Notes { get; set; }

    /// <summary>When the work is booked, and its window, where one is.</summary>
    public DateTime? BookedDate { get; set; }

    /// <summary>
    /// Times of day given as offsets from midnight. Each is nullable on its own, so a start may
    /// appear without an end, or neither with a date.
    /// </summary>
    public TimeSpan? BookedStart { get; set; }
    public TimeSpan? BookedEnd { get; set; }

    /// <summary>The last completion, where there has been one.</summary>
    public DateTime? LastDone { get; set; }

    public decimal? LastCost { get; set; }
    public string? LastDoneBy { get; set; }

    /// <summary>Whether that last completion carries its invoice.</summary>
    public bool HasInvoice { get; set; }

    public List<HouseChoiceDto> Houses { get; set; } = [];

    public DateTime? ModifiedAt { get; set; }

    /// <summary>History newest first.</summary>
    public List<CompletionDto> Completions { get; set; } = [];
}

public sealed class CompletionDto
{
    public int Id { get; set; }
    public CompletionKind Kind { get; set; }
    public DateTime CompletedOn { get; set; }
    public decimal? Cost { get; set; }
    public string? Contractor { get; set; }
    public string? ContractorPhone { get; set; }
    public string? Note { get; set; }
    public string? RecordedBy { get; set; }

    /// <summary>
    /// Whether the kind is one this system no longer records, the Restore probe's orphan
    /// shown honestly rather than coerced to Done.
    /// </summary>
    public bool FromLegacy { get; set; }

    public bool Latest { get; set; }

    public HouseFileDto? Invoice { get; set; }
}

/// <summary>
/// One utility account, the type and provider as this house reads them and what is known
/// of the account itself.
/// </summary>
public sealed class HouseUtilityDto
{
    public int Id { get; set; }
    public int TypeId { get; set; }
    public string Type { get; set; } = "";
    public string Provider { get; set; } = "";
    public string? Account { get; set; }
    public string? Phone { get; set; }
    public UtilityPaymentMethod Method { get; set; }

    /// <summary>The day of the month it comes out on, where DirectDebit.</summary>
    public byte? PaymentDay { get; set; }

    public decimal? Amount { get; set; }
    public string? Notes { get; set; }
}

public sealed class HouseSafetyDto
{
    public DateTime Today { get; set; }

    public List<HazardDto> Hazards { get; set; } = [];
    public EvacuationPlanDto Plan { get; set; } = new();
    public List<FireLogDto> FireLogs { get; set; } = [];

    /// <summary>
    /// The house's codes and whether each is set at all: member existence is the whole of
    /// it, the number behind one is never here.
    /// </summary>
    public List<CodeSlotDto> Codes { get; set; } = [];

    /// <summary>Who a picker may choose: the site's current staff, then any left attached elsewhere.</summary>
    public List<HouseChoiceDto> Staff { get; set; } = [];

    public bool CanChange { get; set; }

    /// <summary>Whether they may close or cancel what exists, which is the coordinator's function rather than anyone's.</summary>
    public bool CanDecide { get; set; }

    /// <summary>Whether they may remove one outright, altering-to-history being the only route for the rest.</summary>
    public bool CanDelete { get; set; }

    /// <summary>Whether they may log an inspection or a drill, which is any staff member's doing.</summary>
    public bool CanLog { get; set; }

    /// <summary>Whether they may ask for the cipher's own, which is the organisation's own reading.</summary>
    public bool CanRevealCodes { get; set; }

    /// <summary>Whether they may have one changed or denied, which is administering the site outright.</summary>
    public bool CanChangeCodes { get; set; }
}

public sealed class HazardDto
{
    public int Id { get; set; }
    public string Code { get; set; } = "";
    public DateTime DateIdentified { get; set; }
    public string Area { get; set; } = "";
    public string Hazard { get; set; } = "";
    public string WhoMayBeHarmed { get; set; } = "";
    public string PossibleHarm { get; set; } = "";
    /// <summary>
    /// Rating is carried beside Likelihood and Consequence. SaveHazardRequest sends only those two,
    /// so the rating is never supplied by the client.
    /// </summary>
    public RiskLevel Likelihood { get; set; }
    public RiskLevel Consequence { get; set; }
    public RiskLevel Rating { get; set; }
    public string? Controls { get; set; }

    public string? FurtherAction { get; set; }
    /// <summary>
    /// Both an id and a name are carried, because the save request accepts a name without a user
    /// id. The id may therefore be null while the name is set.
    /// </summary>
    public int? PersonResponsibleId { get; set; }
    public string? PersonResponsible { get; set; }

    public DateTime? Target { get; set; }
    public DateTime? NextReview { get; set; }
    public HazardStatus Status { get; set; }

    public string? ClosedBy { get; set; }

    public DateTime? ClosedAt { get; set; }
    public string? ActionTaken { get; set; }
    public string? RaisedBy { get; set; }

    /// <summary>
    /// The hazard save request has a matching ModifiedAt field, which a client fills from this
    /// value.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }

    public List<HazardReviewDto> Reviews { get; set; } = [];

    /// <summary>The photographic records that back it in, newest first.</summary>
    public List<HouseFileDto> Photos { get; set; } = [];

    public List<HouseChoiceDto> Houses { get; set; } = [];
}

public sealed class HazardReviewDto
{
    public int Id { get; set; }
    public HazardReviewKind Kind { get; set; }
    public DateTime ReviewedOn { get; set; }
    public string? Note { get; set; }

    /// <summary>
    /// The rating on either side of the review is recorded, so a change of level shows without
    /// replaying earlier reviews.
    /// </summary>
    public RiskLevel RatingBefore { get; set; }

    public RiskLevel RatingAfter { get; set; }

    public bool ControlsUpdated { get; set; }

    public string? By { get; set; }
}

public sealed class EvacuationPlanDto
{
    /// <summary>Whether one has been drawn at all, the shell's absence being the first state.</summary>
    public bool Exists { get; set; }

    public string? AssemblyPoint { get; set; }
    public string? PrimaryExit { get; set; }
    public string? SecondaryExit { get; set; }
    public string? Details { get; set; }

    /// <summary>When it next ought to be gone through, which is what "current, out of date or not yet checked" is read from.</summary>
    public DateTime? NextReviewDue { get; set; }

    public DateTime? LastReviewedOn { get; set; }
    public string? LastReviewedBy { get; set; }

    /// <summary>The document that now stands, archived rather than deleted when it was replaced and when the plan is removed.</summary>
    public HouseFileDto? Document { get; set; }

    /// <summary>How many documents it has stood as, the current one included: what the screen says of the ones held below it.</summary>
    public int EarlierDocuments { get; set; }

    /// <summary>Its own review log, newest first; the back-fill is that log line and nothing else.</summary>
    public List<PlanReviewDto> Reviews { get; set; } = [];
}

public sealed class PlanReviewDto
{
    public int Id { get; set; }
    public DateTime ReviewedOn { get; set; }

    /// <summary>Who performed it, by name because a review stays in the log when they leave.</summary>
    public string? Reviewer { get; set; }

    public string? Note { get; set; }

    public DateTime? NextReviewDue { get; set; }

    /// <summary>Whether it carries nothing this system records, proof of addressing it.</summary>
    public bool FromLegacy { get; set; }
}

public sealed class FireLogDto
{
    public int Id { get; set; }
    public FireLogKind Kind { get; set; }
    public DateTime OccurredOn { get; set; }

    /// <summary>Time of day; partial occurrence.</summary>
    public TimeSpan? OccurredAt { get; set; }

    public string? ConductedBy { get; set; }
    /// <summary>
    /// Nullable, as are the drill fields below, because a single log type covers more than one kind
    /// of entry and each kind fills only its own fields.
    /// </summary>
    public FireInspectionResult? Result { get; set; }

    public string? ItemsChecked { get; set; }
    public string? IssuesFound { get; set; }
    public DateTime? NextDueOn { get; set; }
    public int? ParticipantCount { get; set; }
    /// <summary>
    /// Whole minutes only, so any part of a minute cannot be recorded.
    /// </summary>
    public int? EvacuationMinutes { get; set; }
    public string? Observations { get; set; }
    public string? Reason { get; set; }
    public string? Outcome { get; set; }
    public string? ActionRequired { get; set; }

    public string? RecordedBy { get; set; }
    public DateTime RecordedAt { get; set; }

    public bool FromLegacy { get; set; }

    public bool CanEdit { get; set; }

    public bool CanDelete { get; set; }

    /// <summary>
    /// Not nullable, unlike the ModifiedAt on hazards and tasks, so every fire log carries a value.
    /// </summary>
    public DateTime ModifiedAt { get; set; }

    public List<HouseChoiceDto> Houses { get; set; } = [];
}

/// <summary>
/// One slot of the house's code assignment: named, whether set, and when and by whom it
/// last changed. The cipher is never here: the one time it travels is
/// <c>/house-codes/reveal</c>, which the screen asks for and holds.
/// </summary>
public sealed class CodeSlotDto
{
    public string Slot { get; set; } = "";
    public string Label { get; set; } = "";
    public bool Set { get; set; }
    public DateTime? ChangedAt { get; set; }
    public string? ChangedBy { get; set; }
}

public sealed class CodeRevealDto
{
    /// <summary>The number as key in, or <see langword="null"/> where the house has none.</summary>
    public string? Value { get; set; }
}

/// <summary>
/// What the house tiles print, one call: the property counts, the safety counts and
/// whether there is an evacuation plan at all. Everything in it is derived, and every
/// figure in it is told against the same dates the two listings draw from.
/// </summary>
public sealed class HousePropertySummaryDto
{
    public bool CanSeeProperty { get; set; }

    public int MaintenanceOverdue { get; set; }
    public int MaintenanceDueSoon { get; set; }

    public List<HouseBookingDto> BookingsToday { get; set; } = [];

    public List<HouseBookingDto> BookingsAhead { get; set; } = [];

    public bool CanSeeSafety { get; set; }

    /// <summary>Open hazards, both listings, the excepted and the closed counted by neither.</summary>
    public int OpenHazards { get; set; }

    public int HighHazards { get; set; }

    public DateTime? PlanReviewDue { get; set; }
}

public sealed class HouseFundingPlaceDto
{
    public string Funder { get; set; } = "";
    public string? Region { get; set; }
    public string? Identifier { get; set; }
}

/// <summary>One booking, the date with the window where one was given.</summary>
public sealed class HouseBookingDto
{
    public DateTime Date { get; set; }
    public TimeSpan? Start { get; set; }
    public TimeSpan? End { get; set; }
    /// <summary>
    /// Defaults to "Maintenance", so a booking built without naming its kind reads as maintenance.
    /// </summary>
    public string Kind { get; set; } = "Maintenance";
    public string What { get; set; } = "";
    public string? Who { get; set; }
}
