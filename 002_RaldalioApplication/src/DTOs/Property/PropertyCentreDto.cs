using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Property;

namespace Raldalio.Application.DTOs.Property;

/// <summary>
/// Everything the property screen needs to paint, in one trip: who is
/// looking, the kinds and their items, the people and what they hold, what
/// needs attention, and whether anything is waiting to be set right.
/// 
/// It is one payload rather than several because the screen is one screen.
/// Pulling the kinds and then the items then the people would be three
/// awaits and three ways to be caught mid-edit; one query gives one picture.
/// </summary>
public sealed class PropertyCentreDto
{
    /// <summary>Who is looking - and so what the screen draws at all.</summary>
    public PropertyViewerDto Viewer { get; set; } = new();

    /// <summary>Everything the company holds, how many of them.</summary>
    public List<PropertyKindDto> Kinds { get; set; } = new();

    /// <summary>The places things can be held.</summary>
    public List<PropertyOfficeDto> Offices { get; set; } = new();

    /// <summary>
    /// Rows point at their kind by KindId, so each should match an Id in Kinds.
    /// </summary>
    public List<PropertyItemRowDto> Items { get; set; } = new();

    /// <summary>
    /// HolderUserId on an item row is expected to match an Id here.
    /// </summary>
    public List<PropertyPersonDto> People { get; set; } = new();

    /// <summary>
    /// What wants doing, already in the order it should be read top to
    /// bottom.
    /// </summary>
    public List<PropertyAttentionDto> Attention { get; set; } = new();

    /// <summary>How a service falling due is warned of.</summary>
    public VehicleServiceSettingsDto Service { get; set; } = new();

    /// <summary>How many tidy-up jobs are still waiting.</summary>
    public int TidyJobsLeft { get; set; }

    /// <summary>The line the foot of the settings shelf carries, in words.</summary>
    public string? TidyLine { get; set; }
}

/// <summary>How the property screen should warn of a service falling due.</summary>
public sealed class VehicleServiceSettingsDto
{
    /// <summary>
    /// Either, 1000 km and 30 days are what a payload without these fields binds to.
    /// </summary>
    public VehicleServiceRule Rule { get; set; } = VehicleServiceRule.Either;
    public int WarnKm { get; set; } = 1000;
    public int WarnDays { get; set; } = 30;

    /// <summary>
    /// Built fresh on every read from the two settable numbers, so with the defaults it carries
    /// 1000 km and 30 days, and changing either property shows up here next time.
    /// </summary>
    public VehicleServiceWarn Warn => new(WarnKm, WarnDays);
}

/// <summary>
/// Who a caller is to the property system, for what it lets them do.
/// </summary>
public sealed class PropertyViewerDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>Somebody here it is worth seeing one of: their own card, or,
    /// for an office manager, the people at their office.</summary>
    public bool CanView { get; set; }

    /// <summary>Who may tap things, relabel them and take more people on.</summary>
    public bool CanChange { get; set; }

    public bool CanDelete { get; set; }

    public bool CanBook { get; set; }

    /// <summary>The office they are in, if any.</summary>
    public int? OfficeId { get; set; }
}

public sealed class PropertyKindDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";

    /// <summary>What to label the identifier box: TSN, IMEI, Number as the case may be.</summary>
    public string IdentLabel { get; set; } = "";

    public bool IsActive { get; set; } = true;

    /// <summary>The system made key of the kind, or null for a kind a manager
    /// made. A name a manager types is never matched on.</summary>
    public string? ReadyKey { get; set; }

    /// <summary>Whether the kind was made by the system rather than by a manager.</summary>
    public bool IsReadyMade { get; set; }

    /// <summary>
    /// Matched only on the system key, never on Name, so a manager's kind named "vehicle" is not a
    /// car; a null key makes all three false.
    /// </summary>
    public bool IsVehicle => ReadyKey == "vehicle";
    public bool IsPhone => ReadyKey == "phone";
    public bool IsNumber => ReadyKey == "number";

    public int SortOrder { get; set; }
    public List<PropertyDetailDto> Details { get; set; } = new();
}

public sealed class PropertyDetailDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public PropertyDetailType Type { get; set; }

    /// <summary>For a date, how many days before it falls due to warn.</summary>
    public int? WarnDays { get; set; }

    /// <summary>Marked redundant - switched off, but left where it is so an
    /// item that had a value here still names what that value would be.</summary>
    public bool IsRetired { get; set; }

    public int SortOrder { get; set; }

    /// <summary>Part of a kind's skeleton, set once and locked - so it is the
    /// one thing it is safe for a kind's items to hang together on.</summary>
    public bool IsModel { get; set; }

    /// <summary>Part of a system kind's skeleton.</summary>
    public bool IsFixed { get; set; }
}

/// <summary>A place things may be held, for the filter and the address card.</summary>
public sealed class PropertyOfficeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// One thing the company holds, just enough to draw its row.
/// 
/// <para>
/// <see cref="Ident"/> is the short form shown in a row;
/// <see cref="IdentLong"/> names the identifier in full.
/// </para>
/// </summary>
public sealed class PropertyItemRowDto
{
    public int Id { get; set; }
    public int KindId { get; set; }
    public string Ident { get; set; } = "";
    public string? IdentLong { get; set; }
    public string? Model { get; set; }
    public PropertyStatus Status { get; set; }
    public int? OfficeId { get; set; }

    /// <summary>Who is holding it right now, or null.</summary>
    public int? HolderUserId { get; set; }

    /// <summary>
    /// Set where the office, not a person, holds the item; HolderUserId is then the one to leave
    /// null.
    /// </summary>
    public bool HeldByOffice { get; set; }

    /// <summary>When the holder got it, if held; otherwise the day it left.</summary>
    public DateTime? Since { get; set; }

    public int? LostByUserId { get; set; }

    /// <summary>Whether a car is a pool car, carried on the row so the screen
    /// can answer "why is this amber" without a trip per car. Null where it is
    /// not a car at all.</summary>
    public bool? IsPool { get; set; }

    /// <summary>A car's warrant and registration due dates. Null off a car.</summary>
    public DateTime? WofDue { get; set; }
    public DateTime? RegoDue { get; set; }

    /// <summary>
    /// Carried into the service record alongside the rule, so a car on an older fixed due date
    /// still has it to go by.
    /// </summary>
    public DateTime? LegacyServiceDue { get; set; }

    public int? OdometerKm { get; set; }
    public DateTime? OdometerAt { get; set; }
    public int? OdometerByUserId { get; set; }

    /// <summary>The rule a car's service warns to, carried so the service
    /// record can be rebuilt.</summary>
    public VehicleServiceRule? ServiceRule { get; set; }
    public int? ServiceEveryKm { get; set; }
    public int? ServiceEveryMonths { get; set; }
    public int? LastServiceKm { get; set; }
    public DateTime? LastServiceAt { get; set; }

    /// <summary>The car's service record built from the row; null where no
    /// rule is kept.</summary>
    public VehicleServiceRecord? ServiceRecord()
    {
        // A row with no rule gives no record even if the interval, last-service or odometer fields
        // are filled.
        if (ServiceRule is not { } rule)
            return null;
        // The constructor takes these positionally; keep the argument order in step with
        // VehicleServiceRecord if either side changes.
        return new VehicleServiceRecord(rule, ServiceEveryKm, ServiceEveryMonths,
            LastServiceKm, LastServiceAt, OdometerKm, LegacyServiceDue);
    }

    /// <summary>The kind's detail values for this item, by detail name.</summary>
    public Dictionary<string, string> Details { get; set; } = new();
}

public sealed class PropertyPersonDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int? OfficeId { get; set; }

    /// <summary>Their position, when they have one.</summary>
    public string? Position { get; set; }

    /// <summary>Their leaving date, where they are going; null where they
    /// are staying.</summary>
    public string? Leaving { get; set; }
}

/// <summary>
/// Something on the attention shelf: why it is there and which row it is on.
/// </summary>
public sealed class PropertyAttentionDto
{
    /// <summary>
    /// A string rather than an int, unlike the item and booking keys it sits beside.
    /// </summary>
    public string Id { get; set; } = "";
    public string Group { get; set; } = "";
    public string Need { get; set; } = "";
    public string Tone { get; set; } = "";
    public string When { get; set; } = "";
    public int ItemId { get; set; }
    /// <summary>
    /// Null where the attention line is about the item itself rather than a booking of it.
    /// </summary>
    public int? BookingId { get; set; }

    /// <summary>The order they are drawn in.</summary>
    public int Order { get; set; }
}

/// <summary>
/// One property, opened up: the row as the screen has it, who has
/// had it and how long, and what has been done to it.
/// </summary>
public sealed class PropertyItemDetailDto
{
    public PropertyItemRowDto Item { get; set; } = new();

    /// <summary>Whose odometer figure it is, if there is one.</summary>
    public string? OdometerBy { get; set; }

    /// <summary>Whose work it was, if the last service was recorded on one.</summary>
    public string? LastServiceBy { get; set; }

    /// <summary>Who held it, when for how long.</summary>
    public List<PropertyHolderSpanDto> Holders { get; set; } = new();

    /// <summary>One line per thing done to it.</summary>
    public List<PropertyHistoryDto> History { get; set; } = new();
}

public sealed class PropertyHolderSpanDto
{
    /// <summary>The person, as the dropdown keys them.</summary>
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    public DateTime From { get; set; }

    /// <summary>When it ended; null where this is who has it now.</summary>
    public DateTime? To { get; set; }

    /// <summary>
    /// A string rather than a bool, so it can say how it came back, not only whether.
    /// </summary>
    public string? CameBack { get; set; }

    public string Tone { get; set; } = "";
}

/// <summary>One thing done to a property.</summary>
public sealed class PropertyHistoryDto
{
    public DateTime Date { get; set; }

    /// <summary>What sort of line it is, so the screen words the line itself.</summary>
    public string Kind { get; set; } = "";

    public string Text { get; set; } = "";
    public string Who { get; set; } = "";

    /// <summary>The invoice's money, for a service or a fix that was charged.</summary>
    public decimal? Cost { get; set; }

    public string? Repairer { get; set; }
}

/// <summary>
/// How a write answered. Validation comes back as a reason rather than as a
/// bare 400 because the reason is the same speech in the banner, the toast
/// and the log.
/// </summary>
public sealed class PropertyWriteResultDto
{
    /// <summary>
    /// Ok false goes with Problem set and Id left null; Ok true goes with Problem null.
    /// </summary>
    public bool Ok { get; set; }
    public string? Problem { get; set; }
    public int? Id { get; set; }

    /// <summary>What the caller was told, for actions that wrote a message.</summary>
    public string? Said { get; set; }

    /// <summary>
    /// With no id passed, Id is null, for a write that made nothing new to point at.
    /// </summary>
    public static PropertyWriteResultDto Done(int? id = null) => new() { Ok = true, Id = id };

    public static PropertyWriteResultDto Refused(string problem) => new() { Ok = false, Problem = problem };
}

public sealed class IssuePropertyRequest
{
    /// <summary>
    /// Null goes with OfficeOnly, where the items go to the office rather than to a person.
    /// </summary>
    public int? UserId { get; set; }
    public bool OfficeOnly { get; set; }
    public int OfficeId { get; set; }

    /// <summary>Remember the chosen office on the person, so they are not
    /// asked next time.</summary>
    public bool SaveOfficeToProfile { get; set; }

    public DateTime Date { get; set; }
    /// <summary>
    /// An empty list binds without error, so whatever handles it has to decide what issuing nothing
    /// means.
    /// </summary>
    public List<int> ItemIds { get; set; } = new();
}

public sealed class ReturnPropertyRequest
{
    public int ItemId { get; set; }
    public PropertyReturnOutcome Outcome { get; set; }
    public DateTime Date { get; set; }
    public string? Reason { get; set; }
}

public sealed class ReturnAllPropertyRequest
{
    public int UserId { get; set; }
    public DateTime Date { get; set; }
    public List<ReturnAllLine> Lines { get; set; } = new();
}

public sealed class ReturnAllLine
{
    public int ItemId { get; set; }
    public PropertyReturnOutcome Outcome { get; set; }
}

public sealed class AddPropertyItemRequest
{
    /// <summary>Set to put the thing in a kind that already exists.</summary>
    public int? KindId { get; set; }

    /// <summary>Set instead to make the kind, with these details, and put the
    /// item in it.</summary>
    public string? NewKindName { get; set; }
    /// <summary>
    /// Read only alongside NewKindName; ignored where KindId names an existing kind.
    /// </summary>
    public List<NewPropertyDetail> NewKindDetails { get; set; } = new();

    public string Ident { get; set; } = "";

    /// <summary>What the row is called, beside its identifier. Optional.</summary>
    public string? Model { get; set; }

    /// <summary>Answers for the rest of the kind's skeleton, keyed by detail
    /// name.</summary>
    public Dictionary<string, string?> Values { get; set; } = new();

    /// <summary>The place the item belongs.</summary>
    public int OfficeId { get; set; }

    /// <summary>Whether it is a pool item; null where the kind's nature
    /// decides it.</summary>
    public bool? IsPool { get; set; }
}

public sealed class NewPropertyDetail
{
    public string Name { get; set; } = "";
    public PropertyDetailType Type { get; set; }
    public int? WarnDays { get; set; }
}

/// <summary>
/// Changes an existing item: its identifier, its model line, whether it is a
/// pool item, and its answers for the kind's details.
/// </summary>
public sealed class EditPropertyItemRequest
{
    public string Ident { get; set; } = "";

    public string? Model { get; set; }

    /// <summary>Answers keyed by detail name.</summary>
    public Dictionary<string, string?> Values { get; set; } = new();

    /// <summary>
    /// Null here leaves the pool setting to the kind's nature, the same as on add.
    /// </summary>
    public bool? IsPool { get; set; }
}

public sealed class EditPropertyKindRequest
{
    public string Name { get; set; } = "";
    public List<EditPropertyKindDetail> Details { get; set; } = new();
}

public sealed class EditPropertyKindDetail
{
    /// <summary>Null on a detail that did not exist, so it arrives as new.</summary>
    public int? Id { get; set; }
    public string Name { get; set; } = "";
    public PropertyDetailType Type { get; set; }

    /// <summary>Dates only, for that detail.</summary>
    public int? WarnDays { get; set; }

    /// <summary>Switch off a detail that is no longer needed.</summary>
    public bool IsRetired { get; set; }
}

public sealed class PropertyStatusRequest
{
    public PropertyStatusAct Act { get; set; }
    public DateTime Date { get; set; }

    /// <summary>Where Repaired comes back to. Optional.</summary>
    public int? OfficeId { get; set; }
    /// <summary>
    /// Defaults to empty rather than null, so an omitted reason arrives as "".
    /// </summary>
    public string Reason { get; set; } = "";
    public int? RepairerId { get; set; }

    /// <summary>What the work and any parts cost.</summary>
    public decimal? Cost { get; set; }
}

/// <summary>Recording a car's service, and the rule it is serviced by from
/// here on.</summary>
public sealed class RecordServiceRequest
{
    public DateTime Date { get; set; }
    public int? OdometerKm { get; set; }
    public int? RepairerId { get; set; }
    public decimal? Cost { get; set; }

    /// <summary>What was done, in somebody's own words.</summary>
    public string? Done { get; set; }

    /// <summary>
    /// This rule replaces the car's old one from this service on; EveryKm and EveryMonths give its
    /// two intervals.
    /// </summary>
    public VehicleServiceRule Rule { get; set; }
    public int? EveryKm { get; set; }
    public int? EveryMonths { get; set; }
}

/// <summary>Recording an odometer reading.</summary>
public sealed class RecordOdometerRequest
{
    public DateTime Date { get; set; }
    public int Km { get; set; }
}

/// <summary>Adding a repair or service record without changing status -
/// free text, who did it, and what it cost.</summary>
public sealed class AddPropertyNoteRequest
{
    /// <summary>When the work happened, not when somebody typed it in.</summary>
    public DateTime Date { get; set; }

    /// <summary>What was done, in somebody's own words.</summary>
    public string Text { get; set; } = "";
    public decimal? Cost { get; set; }
    public int? RepairerId { get; set; }
}

// ─── Car bookings ──

public sealed class PropertyBookingDto
{
    public int Id { get; set; }
    public int CarItemId { get; set; }
    public string CarIdent { get; set; } = "";
    public int BookedByUserId { get; set; }
    public string BookedBy { get; set; } = "";

    /// <summary>The journey's own words. Empty where there are none to give.</summary>
    public string Purpose { get; set; } = "";
    public DateTime Start { get; set; }
    /// <summary>
    /// Nothing here makes End come after Start; that order is for whoever writes the booking.
    /// </summary>
    public DateTime End { get; set; }
    public int? OfficeId { get; set; }

    /// <summary>Where the booking is in its life.</summary>
    public PropertyBookingState State { get; set; }

    /// <summary>
    /// Set when a booking ran past its end without a return being recorded.
    /// </summary>
    public bool NotBroughtBack { get; set; }

    /// <summary>Asked about when it was returned.</summary>
    public bool NeedsAnotherCar { get; set; }
    public string? NeedsReason { get; set; }

    public DateTime? PickedUpAt { get; set; }
    public int? PickupOdometer { get; set; }
    public DateTime? ReturnedAt { get; set; }
    /// <summary>
    /// Set on return; with PickupOdometer it gives the trip's distance, so 12000 at pickup and
    /// 12150 back is 150 km.
    /// </summary>
    public int? ReturnOdometer { get; set; }

    /// <summary>Whether the caller may cancel or finish this booking.</summary>
    public bool CanAct { get; set; }

    /// <summary>Where this was asked for repeatedly rather than once -
    /// shared by every entry a repeat wrote. Null for one that stands alone.</summary>
    public int? RepeatId { get; set; }

    /// <summary>The repeat, in words; null for one that stands alone.</summary>
    public string? RepeatWords { get; set; }
}

public sealed class BookCarRequest
{
    public int CarItemId { get; set; }
    public string Purpose { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    /// <summary>The office the car is collected from.</summary>
    public int OfficeId { get; set; }

    /// <summary>Whether, and how often, this is to happen.</summary>
    public ApptRecurrenceDto? Repeat { get; set; }

    /// <summary>Whether later entries in the same run are meant too.
    /// Only meaningful while <see cref="Repeat"/> is carried.</summary>
    public bool AndLater { get; set; }
}

/// <summary>Picking the car up or bringing it back.</summary>
public sealed class BookingTripRequest
{
    public DateTime At { get; set; }

    /// <summary>
    /// Null where no reading was taken at pickup or return.
    /// </summary>
    public int? Odometer { get; set; }
    public string? Note { get; set; }

    /// <summary>Return only: send the car for repair in the same call.</summary>
    public bool SendForRepair { get; set; }
}

/// <summary>
/// One person's card on the page behind a double click on their name.
/// </summary>
public sealed class PropertyPersonCardDto
{
    /// <summary>
    /// False means the caller may not see this person, and the rest of the card is left at its
    /// defaults.
    /// </summary>
    public bool Visible { get; set; }

    public bool IsOwn { get; set; }
    public bool CanChange { get; set; }

    public int? OfficeId { get; set; }
    public string? Leaving { get; set; }
    public List<PropertyPersonCardRowDto> Rows { get; set; } = new();

    /// <summary>The car bookings somebody holds.</summary>
    public List<PropertyBookingDto> Bookings { get; set; } = new();
}

public sealed class PropertyPersonCardRowDto
{
    public int ItemId { get; set; }
    public string Kind { get; set; } = "";
    public string Ident { get; set; } = "";
    public string? Model { get; set; }
    public DateTime? Since { get; set; }
    public string? Office { get; set; }
    public string? Due { get; set; }
    public string? DueTone { get; set; }
}

/// <summary>What the settings shelf owns - the places, the repairers and how
/// services are warned of.</summary>
public sealed class PropertySettingsDto
{
    /// <summary>Every place a thing may be held - the estate houses too.</summary>
    public List<PropertyPlaceDto> Places { get; set; } = new();
    public List<PropertyRepairerDto> Repairers { get; set; } = new();

    /// <summary>How the service counter is worked.</summary>
    public VehicleServiceSettingsDto Service { get; set; } = new();
}

public sealed class PropertyPlaceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";

    /// <summary>Where the estate puts this one, where it puts one at all. Null
    /// on the places that are not houses.</summary>
    public string? Address { get; set; }

    /// <summary>Whether it is one of the estate's staffed offices.</summary>
    public bool IsOffice { get; set; }

    /// <summary>The name the recruitment CSV gives the house,
    /// where it is one.</summary>
    public string? HouseName { get; set; }

    /// <summary>How many people the house says it has.</summary>
    public int Staff { get; set; }
}

/// <summary>Set up a named house with its address and coordinates.</summary>
public sealed class AddOfficeRequest
{
    public string Name { get; set; } = "";
    public string? AddressLine1 { get; set; }
    public string? Suburb { get; set; }
    public string? City { get; set; }
    public string? PostCode { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
}

public sealed class PropertyRepairerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public bool IsActive { get; set; }
    public int Services { get; set; }
    public int Repairs { get; set; }
}

/// <summary>
/// The tidy-up jobs watching over the property system.
/// </summary>
public sealed class PropertyTidyDto
{
    public List<PropertyTidyJobDto> Jobs { get; set; } = new();
}

public sealed class PropertyTidyJobDto
{
    public PropertyTidyJob Job { get; set; }
    public string Title { get; set; } = "";
    public string Sub { get; set; } = "";
    /// <summary>
    /// Left counts what is still to do out of Total, so 3 of 10 means seven rows already answered.
    /// </summary>
    public int Left { get; set; }
    public int Total { get; set; }

    /// <summary>The job's line, in words. Spelled here because the client
    /// paints it but owns no month names.</summary>
    public string Line { get; set; } = "";
    public List<PropertyTidyRowDto> Rows { get; set; } = new();
}

/// <summary>One thing to do out of a tidy-up job.</summary>
public sealed class PropertyTidyRowDto
{
    public int Id { get; set; }

    /// <summary>The other end, for a job about two of the same kind.
    /// Null off those jobs.</summary>
    public int? OtherId { get; set; }

    /// <summary>An office to confirm rather than answer. Null where nobody is
    /// pointing anywhere.</summary>
    public int? SuggestedOfficeId { get; set; }

    /// <summary>A suggested pool answer. Null where nobody is
    /// pointing anywhere.</summary>
    public bool? SuggestedPool { get; set; }

    /// <summary>
    /// No reason is given for it here; it is left as the client reads it.
    /// </summary>
    public bool Mono { get; set; }

    public string Title { get; set; } = "";
    public string Meta { get; set; } = "";
    public List<PropertyTidyOptionDto> Options { get; set; } = new();
}

public sealed class PropertyTidyOptionDto
{
    /// <summary>
    /// This is the string sent back as PropertyTidyAnswer.Value when the option is chosen.
    /// </summary>
    public string Value { get; set; } = "";
    public string Label { get; set; } = "";
}

/// <summary>Answers to one job's rows, each keyed by
/// <see cref="PropertyTidyRowDto.Id"/>.</summary>
public sealed class PropertyTidySaveRequest
{
    public PropertyTidyJob Job { get; set; }
    public List<PropertyTidyAnswer> Answers { get; set; } = new();
}

public sealed class PropertyTidyAnswer
{
    /// <summary>
    /// Must be a row Id from the same job's Rows; answers for another job's rows mean nothing here.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Mirrors <see cref="PropertyTidyRowDto.OtherId"/>, for two of the
    /// same kind.</summary>
    public int? OtherId { get; set; }
    /// <summary>
    /// Answers SuggestedOfficeId for a held row; null leaves the office where it is.
    /// </summary>
    public int? OfficeId { get; set; }

    /// <summary>A pool row's answer to the same question <see cref="OfficeId"/>
    /// answers for a held one - true is a pool, false is one
    /// saying it is not; null leaves it where it is.</summary>
    public bool? IsPool { get; set; }

    public string? Value { get; set; }

    /// <summary>Whether anything has been answered on the row.</summary>
    public bool Given => OfficeId is not null || IsPool is not null || !string.IsNullOrEmpty(Value);
}
