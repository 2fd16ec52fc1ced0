using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptRosterPlaceDto
{
    public int PlaceId { get; set; }
    public string Label { get; set; } = "";

    /// <summary>The ground this place stands in within a house, for a separate ratio at each place; null elsewhere.</summary>
    public int? HouseId { get; set; }
}

/// <summary>A resident and their place, for working out what a visit's carer request refers to.</summary>
public sealed class ApptRosterResidentDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// PlaceId ties the resident to one of the house's Places.
    /// </summary>
    public int PlaceId { get; set; }
}

public sealed class ApptResidentDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
}

public sealed class ApptResidentTimeDto
{
    /// <summary>
    /// Key identifies this resident time for later changes; CanChange says whether the caller may
    /// make them.
    /// </summary>
    public string Key { get; set; } = "";
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public string Label { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int? ReasonId { get; set; }
    public int? ClientShiftTypeId { get; set; }
    public string? Note { get; set; }
    public bool Away { get; set; }
    public bool CanChange { get; set; }
}

/// <summary>The reason a family has entered for a resident not being on the recurring shift.</summary>
public sealed class ApptResidentReasonDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// A client care shift type that can be applied to a household's staff row as an off-staffing
/// period — not the household's own usual sleep-in label (see <see cref="ApptOwnStaffDto.NightFrom"/>).
/// </summary>
public sealed class ApptClientShiftTypeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Defaults to true, so a type sent without the flag reads as active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>One person's hours at one house over a window.</summary>
public sealed class ApptHouseStaffDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>Minutes of their time in this window that are a stay in this house.</summary>
    public int HouseMinutes { get; set; }

    /// <summary>How many of those stays are sleepovers.</summary>
    public int Sleepovers { get; set; }

    /// <summary>The minutes those sleepovers come to.</summary>
    public int SleepoverMinutes { get; set; }

    /// <summary>
    /// Minutes at every other place in the window, or null where the
    /// level of the caller does not allow seeing where else they work.
    /// </summary>
    public int? ElsewhereMinutes { get; set; }

    /// <summary>
    /// Null alongside ElsewhereMinutes when the caller may not see time spent elsewhere.
    /// </summary>
    public int? ElsewhereSleepovers { get; set; }
    public int? ElsewhereSleepoverMinutes { get; set; }

    /// <summary>
    /// Null when that information was not disclosed to the calling
    /// user rather than when there is none — an empty list also means
    /// "nothing disclosed" for everyone else.
    /// </summary>
    public List<ApptSpanDto> Busy { get; set; } = new();

    /// <summary>Whether the calling user could use their card on a separate row, or was shown only for information.</summary>
    public bool Bookable { get; set; }

    /// <summary>
    /// Hidden is separate from Bookable: a person can be bookable yet kept off the view.
    /// </summary>
    public bool Hidden { get; set; }
}

public sealed class ApptInPlaceDto
{
    public string Key { get; set; } = "";

    /// <summary>
    /// The reason this appears at all — comfort, a one-off stay, and so
    /// on — in words the household has already seen and accepted.
    /// </summary>
    public string Title { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Words { get; set; }
}

/// <summary>Where someone was at one moment for the given window.</summary>
public sealed class ApptSpanDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}

public sealed class ApptKmDecideRequest
{
    /// <summary>
    /// Key and Method are required; ManualKm only matters when the method takes a hand-entered
    /// distance.
    /// </summary>
    [Required] public string Key { get; set; } = "";
    public int Version { get; set; }
    [Required] public KmMethod Method { get; set; } = KmMethod.Direct;
    public decimal? ManualKm { get; set; }

    /// <summary>
    /// The destination after this one when <see cref="Method"/> is an
    /// alternative place — a pool car still has to fetch this shift's
    /// carer before the next destination, so the order these three
    /// arrive in has to survive intact.
    /// </summary>
    public int? AltPlaceId { get; set; }

    /// <summary>
    /// A destination no one has a place record for, taken from the visit's
    /// foreign address — a carer reporting from somewhere unrecorded, held
    /// under the service's own place record for it until the page can
    /// enter and confirm a real reading of it.
    /// </summary>
    public string AltTapId { get; set; }
    public string AltAddress { get; set; }

    public string Reason { get; set; }

    /// <summary>
    /// What happens to that extra mileage.  Leaving this null means "the
    /// way the claimed amount arrived", so a request that names none —
    /// and a request from a caller that predates this field entirely —
    /// is worked out the same way it always was, with nothing about it
    /// overridden.
    /// </summary>
    public ExtraKmDecision? Extra { get; set; }
    /// <summary>
    /// ExtraKm goes with Extra, giving the distance that decision applies to.
    /// </summary>
    public decimal? ExtraKm { get; set; }
}

public sealed class ApptKmOptionsDto
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    /// <summary>
    /// Decided tells a stored method apart from the Direct default a new shift starts with.
    /// </summary>
    public bool Decided { get; set; }
    public KmMethod Method { get; set; } = KmMethod.Direct;
    public bool PoolCar { get; set; }
    public string AltTapId { get; set; }
    public string AltAddress { get; set; }
    public decimal? ExtraClaimedKm { get; set; }
    public string ExtraReason { get; set; }
    public ExtraKmDecision? Extra { get; set; }
    public decimal? ExtraApprovedKm { get; set; }
    public ApptPlaceAtDto StartedAt { get; set; }
    public ApptPlaceAtDto FinishedAt { get; set; }
    public List<ApptKmOptionDto> Options { get; set; } = new();
    public List<ApptPlaceChoiceDto> Places { get; set; } = new();

    /// <summary>
    /// Every alternative-place destination this shift already records,
    /// one of which is what a new destination has to come after — the
    /// client cannot name it right without hearing all of them back.
    /// </summary>
    public List<ApptKmGivenDto> Given { get; set; } = new();

    /// <summary>The places the alternative-address method offers, and the words over their list.</summary>
    public List<ApptKmAltDto> Alts { get; set; } = new();
    public string AltLabel { get; set; } = "Where they met";
}

/// <summary>A place the alternative-address method offers: a place by its id, or a place tapped on the shift.</summary>
public sealed class ApptKmAltDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public decimal OneWayKm { get; set; }
    public ApptKmTapDto? Tap { get; set; }
}

/// <summary>A tap that placed the worker, and the taps it went by.</summary>
public sealed class ApptKmTapDto
{
    public string Id { get; set; } = "";
    public List<ApptKmTapDto> Via { get; set; } = new();
}

/// <summary>One alternative reported on this shift, with how it reads in words.</summary>
public sealed class ApptKmGivenDto
{
    public string TapId { get; set; } = "";
    public string Words { get; set; } = "";
    public string Address { get; set; } = "";
}

public sealed class ApptKmOptionDto
{
    public KmMethod Method { get; set; }

    /// <summary>
    /// Km is null when this option has no distance to offer; Available marks options that cannot be
    /// chosen.
    /// </summary>
    public decimal? Km { get; set; }

    public string Line { get; set; } = "";

    public bool Available { get; set; } = true;
    /// <summary>Why this figure is offered as standard, when it comes from anywhere but the client's own starting address.</summary>
    public string Why { get; set; }
    /// <summary>
    /// Proposed marks the option offered as the standard choice.
    /// </summary>
    public bool Proposed { get; set; }
    public List<ApptLegDto> Legs { get; set; } = new();
    /// <summary>When this route was last seen worked, and what was noted about it.</summary>
    public DateTime? SeenAt { get; set; }
    public string? Note { get; set; }
}

public sealed class ApptRemoveRequest
{
    [Required] public string Key { get; set; } = "";
    /// <summary>
    /// Defaults to the single visit, so a request that names no scope never reaches later visits.
    /// </summary>
    public ApptEditScope Scope { get; set; } = ApptEditScope.ThisVisit;
    public int Version { get; set; }
    /// <summary>
    /// Why the day is being removed — reasons are words, not codes, so the
    /// first line is what a log of removals wants rather than which of a fixed
    /// list of numbered reasons this was.
    /// </summary>
    public string Reason { get; set; }
    /// <summary>
    /// The day the shift stops repeating from, in <see cref="ApptEditScope.ThisAndFollowing"/>
    /// only.  Left null means the day clicked on.
    /// </summary>
    public DateTime? FromDate { get; set; }
    /// <summary>
    /// NoNotice and Override are plain flags that default to false when left out.
    /// </summary>
    public bool NoNotice { get; set; }
    public bool Override { get; set; }
}

public sealed class ApptSetOutcomeRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Outcome defaults to a cancellation at short notice when the request leaves it out.
    /// </summary>
    public VisitOutcome Outcome { get; set; } = VisitOutcome.CancelledShortNotice;
    public int Version { get; set; }
    public ApptCancelledBy? CancelledBy { get; set; }
    public DateTime? ToldAt { get; set; }
    public int? ClientId { get; set; }
    public bool ClientSide { get; set; }
    public string Reason { get; set; }
    public string Note { get; set; }
    public bool NoNotice { get; set; }
    /// <summary>
    /// GiveTo lists workers the freed time may go to; an empty list gives it to no one.
    /// </summary>
    public List<int> GiveTo { get; set; } = new();
    public string RedeployToKey { get; set; }

    /// <summary>What to do about a one-to-one encounter the client turned up to anyway.</summary>
    public ApptClientTime? ClientTime { get; set; }
}

public sealed class ApptOfferRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Each worker id gets an offer of the shift; the result lists offers or a Problem.
    /// </summary>
    public List<int> WorkerIds { get; set; } = new();
    public int Version { get; set; }
}

public sealed class ApptWithdrawOfferRequest
{
    public string Key { get; set; } = "";
    public int WorkerId { get; set; }
}

public sealed class ApptRecordInterestRequest
{
    public string Key { get; set; } = "";
    public int WorkerId { get; set; }
    /// <summary>
    /// Defaults to Interested when no answer is sent.
    /// </summary>
    public CoverInterestState Answer { get; set; } = CoverInterestState.Interested;
    public string Note { get; set; }
}

public sealed class ApptSetPriorityRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Defaults to Critical when no priority is sent.
    /// </summary>
    public CoverPriority Priority { get; set; } = CoverPriority.Critical;
    public int Version { get; set; }
}

public sealed class ApptClearSeatRequest
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public string Reason { get; set; }
}

public sealed class ApptOffersResultDto
{
    public string Key { get; set; } = "";
    public List<ApptOfferDto> Offers { get; set; } = new();
    public string Problem { get; set; }
}

public sealed class ApptMustCoverDto
{
    public int ClientId { get; set; }
    public bool MustCover { get; set; }
    /// <summary>
    /// SetAt and SetByName are null when the flag was never set.
    /// </summary>
    public DateTime? SetAt { get; set; }
    public string SetByName { get; set; }
    public bool CanChange { get; set; }
}
