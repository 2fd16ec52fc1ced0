using System;
using System.Collections.Generic;
using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>Everything the viewer can do on this house — the buttons are drawn from this,
/// not from the role names they were given it for.</summary>
public sealed class HouseViewerDto
{
    /// <summary>
    /// Each flag is set independently; none implies another here, so a viewer may hold a change
    /// flag without the matching see flag unless the server pairs them.
    /// </summary>
    public bool CanCreateOrClose { get; set; }
    public bool CanChangeHouse { get; set; }
    public bool CanDeleteRooms { get; set; }
    public bool CanSeeTenancy { get; set; }
    public bool CanChangeTenancy { get; set; }
    public bool CanChangeResidents { get; set; }
    public bool CanRemovePlacements { get; set; }
    public bool CanChangeAbsences { get; set; }
    public bool CanDeleteAbsences { get; set; }
    public bool CanChangeStaff { get; set; }
    public bool CanWriteNotes { get; set; }
    public bool CanSeeReceipts { get; set; }
    public bool CanChangeSettings { get; set; }
    public bool CanSeeFund { get; set; }
    public bool CanSpend { get; set; }
    public bool CanDecideFund { get; set; }
    // ─── 0121: property (Finance sees · Housing/Admissions change) ─────────
    public bool CanSeeProperty { get; set; }
    public bool CanChangeProperty { get; set; }
    // ─── 0122: safety log (Safety reads, logs and changes) ─────────────────
    public bool CanSeeSafety { get; set; }
    public bool CanLogSafety { get; set; }
    public bool CanChangeSafety { get; set; }
    // ─── 0123: property log (its own users or anyone with safety access) ────
    /// <summary>Safety's subset for property events, complaints, faults and repairs.
    /// Housing/Admissions keep the wider property-maintenance log.</summary>
    public bool CanLogProperty { get; set; }
    // ─── 0125: access codes (house-scoped; read and change are separate) ───
    public bool CanSeeCodes { get; set; }
    public bool CanChangeCodes { get; set; }
    // ─── 0130: medications (house-scoped; their own permission, not codes) ────
    /// <summary>Reads the medicines and the medication-safety questions —
    /// Housing always; Admissions only when they also hold
    /// <c>health.medications.view</c> (0089).</summary>
    public bool CanSeeMedications { get; set; }
    // ─── 0131: listed pharmacies ──
    public bool CanSeePharmacies { get; set; }
    // ─── 0132: medication staffing (Housing and admins; never Admissions) ─
    public bool CanSetStaffing { get; set; }
}

/// <summary>Sites in the strip under the heading, then the houses, then what needs doing.
/// Carries the viewer's permissions, so the page draws its controls from them.</summary>
public sealed class HousesCentreDto
{
    public DateTime Today { get; set; }
    public DateTime Now { get; set; }
    public HouseBriefingMode Briefing { get; set; }

    /// <summary>
    /// Initialised to an empty viewer, so a response that never fills it draws no controls at all,
    /// since every flag defaults to false.
    /// </summary>
    public HouseViewerDto Viewer { get; set; } = new();
    /// <summary>
    /// Lists start empty rather than null, so the page can iterate them without a null check even
    /// when nothing was loaded.
    /// </summary>
    public List<HouseRowDto> Houses { get; set; } = new();
    public List<SiteRowDto> Sites { get; set; } = new();
    public List<HouseAttentionDto> Attention { get; set; } = new();
}

public sealed class HouseRowDto
{
    public int Id { get; set; }
    /// <summary>
    /// ShortCode has no initialiser, unlike Name, so it may arrive null.
    /// </summary>
    public string ShortCode { get; set; }
    /// <summary>Carried so the page can dim a shut house and say *"register no longer held"* (0116).</summary>
    public Core.Houses.HouseStatus Status { get; set; }
    public string Name { get; set; } = "";
    public string Suburb { get; set; }
    /// <summary>The line under the name on the card — street and suburb.</summary>
    public string AddressLine { get; set; }
    /// <summary>
    /// Current, MovingIn and AwayNow are independent counts; nothing here forces Current plus
    /// MovingIn to stay within Capacity.
    /// </summary>
    public int Current { get; set; }
    public int MovingIn { get; set; }
    public int Capacity { get; set; }
    public int AwayNow { get; set; }
    public string HouseManager { get; set; }
    public List<int> TeamIds { get; set; } = new();
    public Core.Houses.HouseCertificationStatus Certification { get; set; }
    public DateTime? CertificationExpiry { get; set; }
    public int StaffCount { get; set; }
    public int PlaceId { get; set; }
    /// <summary>
    /// SiteId is null for a house on no site; SiteName and SiteHouseCount are then meaningless.
    /// </summary>
    public int? SiteId { get; set; }
    public string SiteName { get; set; }
    public int SiteHouseCount { get; set; }
    public int BriefingItems { get; set; }
    public int BriefingPending { get; set; }
}

/// <summary>Something that needs doing, reported by the module that owns the judgement.</summary>
public sealed class HouseAttentionDto
{
    public int HouseId { get; set; }
    public string HouseName { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Title { get; set; } = "";
    public string State { get; set; } = "";
    /// <summary>
    /// Due is optional; an item with no due date still appears in Attention.
    /// </summary>
    public System.DateTime? Due { get; set; }
    /// <summary>
    /// Tab and Pane together say where on the house page the item opens; Pane may be null when the
    /// tab alone is enough.
    /// </summary>
    public string Tab { get; set; } = "";
    public string Pane { get; set; }
}

/// <summary>Everything the house page needs (0114–0117).</summary>
public sealed class HouseDto
{
    public DateTime Today { get; set; }
    public DateTime Now { get; set; }

    /// <summary>The register page's own refresh contract.</summary>
    public DateTime? ModifiedAt { get; set; }

    /// <summary>What the viewer may do on this page — the buttons are drawn from it.</summary>
    public HouseViewerDto Viewer { get; set; } = new();

    public int Id { get; set; }
    public string ShortCode { get; set; }
    public Core.Houses.HouseStatus Status { get; set; }
    public int Capacity { get; set; }

    /// <summary>Rooms in the house, empty rooms included — what is left to put someone in.</summary>
    public int TotalRooms { get; set; }
    /// <summary>The rooms <i>clients</i> use — common rooms excluded, the way uptake counts them.</summary>
    public int ClientRooms { get; set; }

    /// <summary>The telephone number at this house.</summary>
    public string Phone { get; set; }

    /// <summary>Notes about the house. Readable by everyone who opens it — a worker
    /// needs to know — but written by Housing alone.</summary>
    public string Notes { get; set; }

    /// <summary>
    /// The stored certification and the displayed one are kept apart, so the shown value may differ
    /// from what was saved, for example once the expiry has passed.
    /// </summary>
    public Core.Houses.HouseCertificationStatus CertificationStored { get; set; }
    /// <summary>
    /// This is the value the page shows; an edit starts from CertificationStored.
    /// </summary>
    public Core.Houses.HouseCertificationStatus Certification { get; set; }
    public DateTime? CertificationExpiry { get; set; }
    public DateTime? ActiveSince { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string CloseReason { get; set; }
    public int PlaceId { get; set; }

    /// <summary>The summary of the house's fund; the fund itself is read on its own.</summary>
    public HouseFundSummaryDto Fund { get; set; } = new();

    /// <summary>0121: the summary of the house's property file.</summary>
    public HousePropertySummaryDto Property { get; set; } = new();

    public string Name { get; set; } = "";
    public HouseAddressDto Address { get; set; } = new();
    /// <summary>The names of the houses in the team (0115).</summary>
    public List<string> TeamHouses { get; set; } = new();
    /// <summary>The same set with ids — what the edit shows and its save asks for.</summary>
    public List<HouseChoiceDto> TeamChoices { get; set; } = new();

    /// <summary>
    /// TeamId is a plain int, so a house with no team arrives as 0, not null.
    /// </summary>
    public int TeamId { get; set; }
    /// <summary>"Currently belongs to: …".</summary>
    public string TeamName { get; set; }
    /// <summary>0148: the team picker may choose or create team coverage.</summary>
    public bool CanSetTeam { get; set; }
    /// <summary>Team-only viewers may save the team unchanged, or nothing. The server
    /// owns this decision and the DTO carries only the result.</summary>
    public bool CanKeepTeam { get; set; }
    /// <summary>
    /// Null when there is no plan to show; the page must check before reading Add or Remove.
    /// </summary>
    public HouseTeamPlanDto TeamPlan { get; set; }
    public HouseChoiceDto Site { get; set; }
    /// <summary>Other houses on the same site.</summary>
    public List<HouseChoiceDto> SiteHouses { get; set; } = new();
    /// <summary>The site's own house count for the banner.</summary>
    public int SiteHouseCount { get; set; }
    public HousePersonDto HouseManager { get; set; }
    /// <summary>
    /// Null when the viewer may not see tenancy or none is filed; the page cannot tell these apart
    /// from this field alone.
    /// </summary>
    public HouseTenancyDto Tenancy { get; set; }
    /// <summary>
    /// Null leaves the band card undrawn.
    /// </summary>
    public HouseBandsDto Bands { get; set; }
    public HouseFileDto Layout { get; set; }
    /// <summary>
    /// A count only; the earlier layout files themselves are not carried.
    /// </summary>
    public int EarlierLayouts { get; set; }
    public List<HouseFundingPlaceDto> Funding { get; set; } = new();
    public List<ResidentRowDto> Residents { get; set; } = new();
    public List<FormerResidentDto> Former { get; set; } = new();
    public List<RoomRowDto> Rooms { get; set; } = new();
    public List<AbsenceRowDto> Absences { get; set; } = new();
    public List<StintRowDto> Staff { get; set; } = new();
    /// <summary>The houses this one does not have, limited to houses a resident
    /// here is also in, open or ended (0118).</summary>
    public List<HouseChoiceDto> OtherHouses { get; set; } = new();
    /// <summary>Who is away *from here* right now.</summary>
    public List<AwayNowRowDto> AwayNow { get; set; } = new();
    /// <summary>The reasons an absence can be given.</summary>
    public List<HouseReferenceDto> AbsenceReasons { get; set; } = new();
    public List<HouseReferenceDto> EndReasons { get; set; } = new();
    /// <summary>The house checklist (0115), id-bearing so a move can bring it along.</summary>
    public List<HouseReferenceDto> ChecklistItems { get; set; } = new();

}

public sealed class HouseAddressDto
{
    public string Line1 { get; set; }
    public string Line2 { get; set; }
    public string Suburb { get; set; }
    public string City { get; set; }
    public string PostCode { get; set; }

    /// <summary>Where the house is — 0119. Entered on the house card.</summary>
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
}

/// <summary>A person on the house page, by id — the house manager among them.</summary>
public sealed class HousePersonDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Position { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
}

public sealed class HouseTenancyDto
{
    public string Landlord { get; set; }
    public string Reference { get; set; }
    /// <summary>
    /// Rent, Frequency and Method are each optional, so a tenancy may be partly filled, with a rent
    /// but no frequency.
    /// </summary>
    public decimal? Rent { get; set; }
    public Core.Houses.RentFrequency? Frequency { get; set; }
    public Core.Houses.RentPaymentMethod? Method { get; set; }

    /// <summary>Day number within the period.</summary>
    public byte? PaymentDay { get; set; }

    /// <summary>The first rent payment date.</summary>
    public DateTime? FirstPayment { get; set; }

    /// <summary>Rent is paid in advance.</summary>
    public bool InAdvance { get; set; }
    public decimal? Bond { get; set; }

    /// <summary>The tenancy manager — may be another staff member or not (0114).</summary>
    public string ManagerName { get; set; }
    public string ManagerPhone { get; set; }
    public string ManagerEmail { get; set; }
}

public sealed class ResidentRowDto
{
    public int PlacementId { get; set; }
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public int? RoomId { get; set; }
    public string Room { get; set; }

    /// <summary>
    /// EntryDate is not nullable, so every resident row has one, while ExitDate is null for an open
    /// stay.
    /// </summary>
    public DateTime EntryDate { get; set; }
    /// <summary>The day of the exit <i>when the placement is ended</i>.</summary>
    public DateTime? ExitDate { get; set; }

    /// <summary>The placement state — decides what the viewer may do with the row.</summary>
    public Core.Houses.PlacementState State { get; set; }

    /// <summary>The resident's direct phone. The house phone is the other one.</summary>
    public string Phone { get; set; }
    /// <summary>The resident's general note, shown where it is useful (0117).</summary>
    public string Notes { get; set; }

    /// <summary>Away right now — the panel says *where* and *until when* under the name.</summary>
    public bool AwayNow { get; set; }
    public string AwayReason { get; set; }

    /// <summary>From when the absence runs (start date + start time).</summary>
    public DateTime? AwaySince { get; set; }

    /// <summary>Back with the return date, or <c>null</c> when nobody knows.</summary>
    public DateTime? AwayBack { get; set; }

    /// <summary>Whether the viewer may manage this stay (0144).</summary>
    public bool Manageable { get; set; }

    /// <summary>This house is the resident's <i>primary</i> house (0114).</summary>
    public bool HouseIsPrimary { get; set; }

    /// <summary>The resident's own team (0148).
    /// <c>null</c> means no canonical team member.</summary>
    public OwnStaffDto OwnStaff { get; set; }

    /// <summary>The resident's residential hours. Indicator only.</summary>
    public ResidentHoursDto Hours { get; set; }

    /// <summary>This resident's checklist entries for their placement (0115).</summary>
    public List<ChecklistTickDto> Checklist { get; set; } = new();

    /// <summary>Other teams they have their own staff in (0116). The move dialog asks
    /// about these by name.</summary>
    public List<HouseChoiceDto> OtherTeams { get; set; } = new();
    /// <summary>The resident's client id, as the centre's lists name a resident.</summary>
    [System.Text.Json.Serialization.JsonIgnore] public int Id => ClientId;
}

/// <summary>One checklist item on a resident's card (0115).</summary>
public sealed class ChecklistTickDto
{
    /// <summary>The master item's id — what a tick names.</summary>
    public int ItemId { get; set; }
    public string Item { get; set; } = "";

    public bool Done { get; set; }

    /// <summary>When it was ticked, and by whom.</summary>
    public DateTime? DoneAt { get; set; }
    public string DoneBy { get; set; }
}

/// <summary>Someone who has left. Read-only history.</summary>
public sealed class FormerResidentDto
{
    public int PlacementId { get; set; }
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public DateTime EntryDate { get; set; }
    /// <summary>
    /// ExitDate is non-nullable here, unlike on ResidentRowDto, because a former resident always
    /// has an exit.
    /// </summary>
    public DateTime ExitDate { get; set; }
    public string EndReason { get; set; }
    public string RoomAtExit { get; set; }
    /// <summary>
    /// CanReopen and Manageable are separate; the reopen control needs the stay to be reopenable
    /// and the viewer to be allowed.
    /// </summary>
    public bool CanReopen { get; set; }

    /// <summary>Whether the viewer may reopen/correct this stay — derived from
    /// the same bit that draws the correct button (0144).</summary>
    public bool Manageable { get; set; }
}

public sealed class RoomRowDto
{
    public int Id { get; set; }
    public string Label { get; set; } = "";
    public Core.Houses.RoomAvailability Availability { get; set; }
    public Core.Houses.RoomState State { get; set; }
    public string Notes { get; set; }

    /// <summary>Its own column, never an appendix on <see cref="Notes"/> (0115).</summary>
    public string AccessibilityNotes { get; set; }
    /// <summary>
    /// OccupantId and Occupant are null for an empty room.
    /// </summary>
    public int? OccupantId { get; set; }
    public string Occupant { get; set; }

    /// <summary>
    /// Held marks the bed as kept for someone even when no occupant is set.
    /// </summary>
    public bool Held { get; set; }
    public DateTime? OccupantEntry { get; set; }
}

/// <summary>Someone who is out of the house *now* — the panel on the house page (0116).</summary>
public sealed class AwayNowRowDto
{
    public int AbsenceId { get; set; }
    public int ClientId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>Which house the absence is at — never assumed to be *this* one (0116).</summary>
    public int HouseId { get; set; }
    public string HouseName { get; set; } = "";

    /// <summary>From when the absence runs (start date + start time) —
    /// so an absence tomorrow morning is *not* away *now*.</summary>
    public DateTime Since { get; set; }

    /// <summary>Back with the return date — <c>null</c> when nobody is sure.</summary>
    public DateTime? Back { get; set; }

    /// <summary>The reason of the same absence, shown below the name.</summary>
    public string Reason { get; set; }

    /// <summary>How the stay is funded while they are away (0116), and whether
    /// to warn about it.</summary>
    public string Funding { get; set; }
    /// <summary>
    /// FundingWarn is a separate flag, so the page does not need to read the Funding text to decide
    /// on a warning.
    /// </summary>
    public bool FundingWarn { get; set; }
}

/// <summary>One absence, with the record fields the page needs (0116).</summary>
public sealed class AbsenceRowDto
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public string Resident { get; set; } = "";
    public int ReasonId { get; set; }
    public string Reason { get; set; } = "";
    /// <summary>
    /// ReasonHidden marks a reason no longer offered; the absence still keeps its ReasonId and
    /// name.
    /// </summary>
    public bool ReasonHidden { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// The time parts are optional, so a whole-day absence has a date with no time.
    /// </summary>
    public TimeSpan? StartTime { get; set; }
    public DateTime? ReturnDate { get; set; }
    public TimeSpan? ReturnTime { get; set; }
    public Core.Houses.AbsenceState State { get; set; }
    public string Notes { get; set; }
    public string RecordedBy { get; set; }
    public DateTime RecordedAt { get; set; }

    /// <summary>Whether the viewer may change or delete it — the same bit that
    /// draws the buttons (0144).</summary>
    public bool Manageable { get; set; }
}

/// <summary>Staff rostered at the house (0119).</summary>
public sealed class StintRowDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// For a contractor, Company names who they come through; it may be null otherwise.
    /// </summary>
    public bool Contractor { get; set; }
    public string Name { get; set; } = "";
    public string Company { get; set; }
    public string Position { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }

    /// <summary>Which day the stint *runs from*.</summary>
    public DateTime? StartDate { get; set; }

    /// <summary>Blank means the stint goes on; otherwise the card says **ending {d}**.</summary>
    public DateTime? EndDate { get; set; }

    /// <summary>**This house is this person's own** — their primary house (0148).</summary>
    public bool HouseIsPrimary { get; set; }

    /// <summary>Ending this stint leaves the staffer with nowhere.</summary>
    public bool HouseIsOnlyTeam { get; set; }

    /// <summary>Other houses the same person staffs — *"also at"*.</summary>
    public List<string> AlsoAt { get; set; } = new();
    /// <summary>The same facts by id.</summary>
    public List<HouseChoiceDto> OtherTeams { get; set; } = new();

    /// <summary>Whether the viewer may make the changes (0144).</summary>
    public bool Manageable { get; set; }
    /// <summary>This staff member's own ended record at the house can be reopened.</summary>
    public bool Openable { get; set; }
    /// <summary>
    /// StintState has no Core.Houses qualifier; it comes in through the using for
    /// Raldalio.Core.Houses, like HouseStatus in the requests.
    /// </summary>
    public StintState State { get; set; }
}

/// <summary>The band card under the residents grid (0116).</summary>
public sealed class HouseBandsDto
{
    /// <summary>Current placements the view cannot draw — no qualifying band row.</summary>
    public int NotShown { get; set; }

    public List<HouseBandRowDto> Rows { get; set; } = new();
}

public sealed class HouseBandRowDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>The registration date — the timeline starts here (0116).</summary>
    public DateTime EntryDate { get; set; }
    public Core.Houses.PlacementState Placement { get; set; }
    /// <summary>The <i>living</i> answer — the timeline draws from this.</summary>
    public HouseBandState State { get; set; }
    /// <summary>The winning row — null when placed with no qualifying band. Resolved
    /// to its band here, so the card never renders a bare id.</summary>
    public int? ServiceLineId { get; set; }
    /// <summary>The band and disability type the card leads with.</summary>
    public Core.Enums.ResidentialBand? Band { get; set; }
    public Core.Enums.ResidentialDisabilityType? DisabilityType { get; set; }
    /// <summary>Contract provenance, when admin has filed one here.</summary>
    public string PurchaseUnitCode { get; set; }
    public DateTime? AuthorisedFrom { get; set; }
    public DateTime? AuthorisedTo { get; set; }

    /// <summary>The daily rate from the master row.</summary>
    public decimal? DailyRate { get; set; }
}

/// <summary>A reason, ending-reason or checklist item.</summary>
public sealed class HouseReferenceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public bool IsHealth { get; set; }
    public bool IsMove { get; set; }
    public bool IsDeath { get; set; }
}

public sealed class HouseChoiceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>One of the house's operational history events.</summary>
public sealed class HouseHistoryRowDto
{
    /// <summary>
    /// A long id, unlike the int ids elsewhere.
    /// </summary>
    public long Id { get; set; }
    public string Kind { get; set; } = "";
    public string What { get; set; } = "";
    public DateTime At { get; set; }
    public string By { get; set; }
    public string Note { get; set; }

    /// <summary>The row was migrated from the old records.</summary>
    public bool FromLegacy { get; set; }
}

/// <summary>Someone the move dialog can offer — a resident of another house (with
/// where they are *right now*) or a registered client who does not live at this
/// one yet (0119).</summary>
public sealed class HouseCandidateDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";

    /// <summary>*"at Westside, fifteen days in"* — where the person is now.
    /// <c>null</c> for someone not at a house at all.</summary>
    public string Line { get; set; }

    /// <summary>The house still holding the open stay, or <c>null</c>.</summary>
    public int? PlacedAtHouseId { get; set; }
    /// <summary>
    /// Blocked keeps the person listed but not choosable in the move dialog.
    /// </summary>
    public bool Blocked { get; set; }
}

/// <summary>One verb at one house. The page decides what to draw from *this*.</summary>
public sealed class HouseWriteResultDto
{
    /// <summary>
    /// Ok is computed, never stored, so a result is successful only when it carries neither a
    /// refusal nor a question; setting Id or Note alone does not change it.
    /// </summary>
    public bool Ok => Problem is null && Ask is null;

    /// <summary>A refusal that stands on its own.</summary>
    public string Problem { get; set; }

    /// <summary>A decision the person may make (0118). Answered by saying so;
    /// nothing is done without that.</summary>
    public string Ask { get; set; }

    /// <summary>The thing that came back — a new house's ID.</summary>
    public int? Id { get; set; }

    /// <summary>
    /// Note rides alongside the outcome and does not affect Ok, so a successful result may still
    /// carry one.
    /// </summary>
    public string Note { get; set; }

    /// <summary>
    /// Done leaves Problem and Ask null, so Ok is true; Refused and Asking each set exactly one of
    /// the two, so Ok is false.
    /// </summary>
    public static HouseWriteResultDto Done(int? id = null) => new() { Id = id };
    public static HouseWriteResultDto Refused(string problem) => new() { Problem = problem };
    public static HouseWriteResultDto Asking(string ask) => new() { Ask = ask };
}

// ───────────────────── requests ─────────────────────

public sealed class SaveHouseRequest
{
    public string Name { get; set; }
    public string ShortCode { get; set; }
    /// <summary>
    /// Nullable numbers so a request can leave a field unset; whether null means unchanged or
    /// cleared is decided by the server.
    /// </summary>
    public int? Capacity { get; set; }
    public int? TotalRooms { get; set; }
    public int? ClientRooms { get; set; }

    public string Phone { get; set; }
    public string Notes { get; set; }

    /// <summary>Open or shut (0119).</summary>
    public HouseStatus? Status { get; set; }
    public HouseCertificationStatus? Certification { get; set; }
    public DateTime? CertificationExpiry { get; set; }

    /// <summary>The address rides on *this* request (0119).</summary>
    public HouseAddressDto Address { get; set; }

    /// <summary>The house leader, by user id.</summary>
    public int? LeaderId { get; set; }

    /// <summary>The site the house belongs to.</summary>
    public int? SiteId { get; set; }
    /// <summary>
    /// The edit token from HouseDto.ModifiedAt, sent back so a save against a stale page can be
    /// refused.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
}

public sealed class SaveTenancyRequest
{
    /// <summary>
    /// Starts empty rather than null, so a request with no tenancy body still carries an object
    /// with every field null.
    /// </summary>
    public HouseTenancyDto Tenancy { get; set; } = new();
    public DateTime? ModifiedAt { get; set; }
}

public sealed class HouseReasonRequest
{
    public string Reason { get; set; }
}

public sealed class SaveRoomRequest
{
    public string Label { get; set; }
    /// <summary>
    /// Null availability leaves the choice to the server rather than forcing a state.
    /// </summary>
    public RoomAvailability? Availability { get; set; }
    public string Notes { get; set; }
    public string AccessibilityNotes { get; set; }
}

public sealed class AssignRoomRequest { public int ClientId { get; set; } }

public sealed class UnassignRoomRequest
{
    /// <summary>What to do with the bed — *free*, *cleaning*, *held* or left alone (0116).</summary>
    public RoomAvailability? Availability { get; set; }
}

/// <summary>The move dialog's request (0118).</summary>
public sealed class PlaceResidentRequest
{
    public int ClientId { get; set; }
    public DateTime? EntryDate { get; set; }
    public int? RoomId { get; set; }
    public string Notes { get; set; }

    /// <summary>Said once. When this is absent the server returns the Ask and
    /// writes nothing at all.</summary>
    public bool Acknowledged { get; set; }
    public string AcknowledgeReason { get; set; }
}

public sealed class ExitResidentRequest
{
    public DateTime? ExitDate { get; set; }
    public int? EndReasonId { get; set; }
    public string Note { get; set; }

    /// <summary>Names another team the resident has a stake in, to become primary (0118).</summary>
    public int? NewPrimaryTeamId { get; set; }

    /// <summary>Cancels this resident's planned absences after the exit (0118).</summary>
    public bool CancelPlannedAbsences { get; set; }
}

public sealed class MoveResidentRequest
{
    /// <summary>
    /// Nullable so a missing destination can be refused rather than read as house 0.
    /// </summary>
    public int? ToHouseId { get; set; }
    public DateTime? MoveDate { get; set; }
    public int? RoomId { get; set; }

    /// <summary>The same new-team decisions as exit (0118).</summary>
    public int? NewPrimaryTeamId { get; set; }
    public bool CancelPlannedAbsences { get; set; }

    /// <summary>Said once — the move is then made as asked, never guessed (0118).</summary>
    public bool Acknowledged { get; set; }
    public string AcknowledgeReason { get; set; }
}

/// <summary>Corrects a stay's dates, clears a planned exit or reopens it (0118).</summary>
public sealed class CorrectStayRequest
{
    public DateTime? EntryDate { get; set; }
    public DateTime? ExitDate { get; set; }

    /// <summary>0116: clear the planned leaving date on someone who is *still here*.</summary>
    public bool ClearPlannedExit { get; set; }

    /// <summary>Open the stay again — wanted when the ending was wrong.</summary>
    public bool Reopen { get; set; }

    public string Reason { get; set; }
}

public sealed class ChecklistTickRequest { public bool Done { get; set; } }

public sealed class SaveAbsenceRequest
{
    public int ClientId { get; set; }
    public int? ReasonId { get; set; }
    public DateTime? StartDate { get; set; }
    public TimeSpan? StartTime { get; set; }

    public DateTime? ReturnDate { get; set; }
    public TimeSpan? ReturnTime { get; set; }
    public string Notes { get; set; }
}

public sealed class AbsenceReturnedRequest
{
    public DateTime? ReturnDate { get; set; }
    public TimeSpan? ReturnTime { get; set; }
}
public sealed class AddStaffRequest
{
    public int UserId { get; set; }
    public DateTime? StartDate { get; set; }
}

/// <summary>Ending a stint ends the record rather than deleting it (0116).</summary>
public sealed class EndStaffRequest
{
    /// <summary>
    /// Null EndDate leaves the end date to the server.
    /// </summary>
    public DateTime? EndDate { get; set; }

    /// <summary>The team to hand the stint's coverage to, if any.</summary>
    public int? ReplacementTeamId { get; set; }
}

/// <summary>Whether the house has a fund, whether it is on, and its headline figures.</summary>
public sealed class HouseFundSummaryDto
{
    /// <summary>
    /// Exists and On are separate, so a fund can exist and be switched off; with Exists false, On
    /// and the figures mean nothing.
    /// </summary>
    public bool Exists { get; set; }
    public bool On { get; set; }
    public string Name { get; set; }
    public decimal Allocated { get; set; }

    /// <summary>What is actually left — the headline's number (0121).</summary>
    public decimal? Remaining { get; set; }

    /// <summary>
    /// Defaults to Weekly, so a fund never sent with a frequency still reads as Weekly.
    /// </summary>
    public HouseFundFrequency Frequency { get; set; } = HouseFundFrequency.Weekly;
    public DateTime? NextTopUp { get; set; }
    public DateTime? LastSpend { get; set; }
    public DateTime? Latest { get; set; }
    public bool Stopped { get; set; }
    public int Entries { get; set; }
}

/// <summary>The house's team and the houses that bringing it up to date would add or remove.</summary>
public sealed class HouseTeamPlanDto
{
    public int TeamId { get; set; }
    public string TeamName { get; set; } = "";
    public List<string> Houses { get; set; } = new();
    public bool UpToDate { get; set; }
    public bool CanBringUpToDate { get; set; }
    public List<HouseChoiceDto> Add { get; set; } = new();
    public List<HouseChoiceDto> Remove { get; set; } = new();
}

public sealed class SetHouseTeamRequest { public int TeamId { get; set; } }

/// <summary>The fund (0120 / 0125). CanChange/CanDecide are what the cabinet may offer.</summary>
public sealed class HouseFundDto
{
    public bool Exists { get; set; }
    public string Name { get; set; }
    public bool HasBankReference { get; set; }
    public decimal Allocated { get; set; }
    public bool On { get; set; }

    public HouseFundFrequency Frequency { get; set; } = HouseFundFrequency.Weekly;
    public DateTime? NextTopUp { get; set; }
    public DateTime? PeriodStart { get; set; }
    public bool Stopped { get; set; }
    /// <summary>
    /// Balance is always present, while Remaining is stored and may be null; the two are not
    /// assumed equal.
    /// </summary>
    public decimal Balance { get; set; }

    /// <summary>Stored, never derived (0121).</summary>
    public decimal? Remaining { get; set; }
    public DateTime? LastSpend { get; set; }

    /// <summary>The number of entries still missing a receipt.</summary>
    public int MissingReceipts { get; set; }
    public List<FundEntryDto> Entries { get; set; } = new();
    /// <summary>0147: the edit token.</summary>
    public DateTime? ModifiedAt { get; set; }
    public DateTime Today { get; set; }
    public bool CanChange { get; set; }
    public bool CanDecide { get; set; }
}

public sealed class FundEntryDto
{
    public int Id { get; set; }
    public DateTime Date { get; set; }

    /// <summary>When the row was recorded — the order within a day (0120).</summary>
    public DateTime RecordedAt { get; set; }
    public HouseFundEntryType Type { get; set; }
    public HouseFundEntryOrigin Origin { get; set; }
    public decimal Amount { get; set; }
    public string Description { get; set; } = "";

    /// <summary>0148: the staff member the entry belongs to.</summary>
    public int? StaffUserId { get; set; }
    public string StaffName { get; set; }

    /// <summary>After this row, in order — the running total under every row.</summary>
    public decimal Balance { get; set; }

    /// <summary>Who recorded it — *named*, never an id.</summary>
    public string RecordedBy { get; set; }
    public bool Mine { get; set; }
    public string Reason { get; set; }

    /// <summary>The receipts on this row — a spend may carry several (0125).</summary>
    public List<FundReceiptDto> Receipts { get; set; } = new();

    /// <summary>
    /// Set for the row even when Receipts holds only removed receipts, so it need not be worked out
    /// from the list.
    /// </summary>
    public bool ReceiptMissing { get; set; }

    public bool CanCorrect { get; set; }
    public bool CanReverse { get; set; }
    public bool CanAddReceipt { get; set; }

    /// <summary>0125: the reversal chain pointers.</summary>
    public int? Reverses { get; set; }
    public int? ReversedBy { get; set; }

    /// <summary>0125: the correction chain pointers.</summary>
    public int? Replaces { get; set; }
    public int? ReplacedBy { get; set; }

    /// <summary>The migrated site expense this row came from, if any.</summary>
    public int? LegacySiteExpenseId { get; set; }
}

public sealed class FundReceiptDto
{
    public int Id { get; set; }
    public int EntryId { get; set; }
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public long Size { get; set; }
    public DateTime UploadedAt { get; set; }
    public string UploadedBy { get; set; }

    /// <summary>A removed receipt keeps its name against the row (0125),
    /// with who removed it and why.</summary>
    public bool Removed { get; set; }
    public string RemovedBy { get; set; }
    public string RemovedReason { get; set; }
    public bool CanRemove { get; set; }
}

/// <summary>0120: a new fund entry.</summary>
public sealed class FundEntryRequest
{
    public HouseFundEntryType? Type { get; set; }
    public DateTime? Date { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Nullable so a missing amount can be refused rather than read as 0.
    /// </summary>
    public decimal? Amount { get; set; }

    /// <summary>0148: the staff member the entry belongs to, if any.</summary>
    public int? StaffUserId { get; set; }
}

/// <summary>0145: corrects a fund entry; the note is the reason for the change.</summary>
public sealed class FundCorrectRequest
{
    public DateTime? Date { get; set; }
    public string Description { get; set; }
    public decimal? Amount { get; set; }
    /// <summary>
    /// The reason for the correction travels with the new values.
    /// </summary>
    public string Reason { get; set; }
    public int? StaffUserId { get; set; }
}
