using System.Collections.Generic;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>One visit in the roster grid - a booked appointment, a planned one, an Outlook booking, leave,
/// or an open visit nobody holds. <c>null</c> where the field has no meaning for the kind of visit it describes.</summary>
public sealed record LayoutVisit
{
    /// <summary>
    /// Start and End bound the visit as planned. The unpaid-leave checks compare LeaveUnpaidFrom
    /// against both.
    /// </summary>
    public required string Key { get; init; }
    public required DateTime Start { get; init; }
    public required DateTime End { get; init; }
    public DateTime? ShiftStart { get; init; }
    public DateTime? ShiftEnd { get; init; }
    public int? WorkerId { get; init; }
    public string? WorkerName { get; init; }
    public string? VacatedName { get; init; }
    public bool VacatedLeft { get; init; }
    public bool WorkerAway { get; init; }
    public string? CoverForName { get; init; }
    public string? CoverWhy { get; init; }
    public string? CoverWord { get; init; }
    public string Title { get; init; } = "";
    /// <summary>
    /// Defaults to empty rather than null, so Count and All can be used without a null check.
    /// </summary>
    public IReadOnlyList<LayoutClient> Clients { get; init; } = [];
    public string? HouseName { get; init; }
    public string KindName { get; init; } = "";
    public string KindColour { get; init; } = "";
    public bool AtHouse { get; init; }
    public bool Sleepover { get; init; }
    public string? Place { get; init; }
    public string? Suburb { get; init; }
    public int? PlaceId { get; init; }

    // Where the visit ends, when that is somewhere else than it started.
    public int? EndPlaceId { get; init; }
    public string? EndPlace { get; init; }
    public string? EndSuburb { get; init; }

    // Where the worker said they started and finished from - an id for a known place, words otherwise.
    public int? StartedAtPlaceId { get; init; }
    public string? StartedAtWords { get; init; }
    public int? FinishedAtPlaceId { get; init; }
    public string? FinishedAtWords { get; init; }

    public VisitPhase Phase { get; init; }
    public VisitOutcome? Outcome { get; init; }
    public ApptCancelledBy? CancelledBy { get; init; }
    /// <summary>
    /// Defaults to paid, so a visit built without setting this counts as paid.
    /// </summary>
    public bool Paid { get; init; } = true;
    public bool Clash { get; init; }
    public string? ReplacesKey { get; init; }
    public bool AskedAboutCancelled { get; init; }
    public DateTime? PendingUntil { get; init; }
    public bool Missed { get; init; }
    public bool CantCome { get; init; }

    // When the worker is now expected to arrive; Start stays the planned time.
    public DateTime? ArrivingAt { get; init; }

    public bool Critical { get; init; }
    public string? OfferedTo { get; init; }
    public int Interested { get; init; }

    // Other members of the visit's group, counted alongside Clients for IsShared.
    public int OtherClients { get; init; }

    public bool Cleared { get; init; }
    public string? OpenWhy { get; init; }
    public bool OpenLapsed { get; init; }
    public DateTime? OpenSince { get; init; }
    public string? ZoneWord { get; init; }
    public string? WorkerZoneWord { get; init; }
    public bool ZoneAgreed { get; init; }
    public string? LinkKind { get; init; }
    public bool IsSupervision { get; init; }
    public bool OnTheDayCorrections { get; init; }
    public string? LinkRole { get; init; }
    public bool Handover { get; init; }
    public bool DuringSupport { get; init; }
    public bool Contractor { get; init; }
    public string? Invoiced { get; init; }
    public HolidayDecision? Holiday { get; init; }
    public bool HolidayUndecided { get; init; }
    public string? Note { get; init; }
    public string? ManagementNote { get; init; }

    // The rule of the series this visit belongs to, written out - null where it is not part of a series.
    public string? SeriesRule { get; init; }

    public DateTime? SeriesSince { get; init; }
    public string? ReassignedFromName { get; init; }
    public bool Moved { get; init; }
    public bool MovedFromSeries { get; init; }
    public LayoutGroup? Group { get; init; }
    public string? Leave { get; init; }
    public string? LeaveOf { get; init; }
    /// <summary>
    /// Example: leave from 09:00 to 17:00 with this set to 12:00 is paid until noon, so
    /// UnpaidFromWithin gives 12:00. Set to 08:00, it is wholly unpaid. Set to 17:00 or later, it
    /// is paid throughout, since the test needs from &lt; End.
    /// </summary>
    public DateTime? LeaveUnpaidFrom { get; init; }
    public string? LeaveUnpaidName { get; init; }

    /// <summary>Leave that stops being paid before it ends.</summary>
    public bool LeaveUnpaid => IsLeave && LeaveUnpaidFrom is { } from && from < End;
    /// <summary>Leave that is unpaid from its start.</summary>
    public bool LeaveWhollyUnpaid => LeaveUnpaid && LeaveUnpaidFrom <= Start;
    /// <summary>Where unpaid leave begins after the start - null unless it does.</summary>
    public DateTime? UnpaidFromWithin => LeaveUnpaid && LeaveUnpaidFrom > Start ? LeaveUnpaidFrom : null;
    /// <summary>
    /// Leave is identified only by Leave being non-null, so an empty string still counts as leave.
    /// </summary>
    public bool IsLeave => Leave is not null;

    /// <summary>
    /// A non-null value makes the visit a cannot-come entry, whatever its Outcome.
    /// </summary>
    public string? CannotComeOf { get; init; }
    public bool IsCannotCome => CannotComeOf is not null;

    /// <summary>
    /// A visit can be both planned and Outlook. AllCancelled treats either one as cancelled.
    /// </summary>
    public bool IsPlanned => PlannedId is not null;

    public bool IsOutlook => OutlookId is not null;

    /// <summary>
    /// A non-null id marks the kind of visit. IsPlanned and IsOutlook test only for presence, not
    /// for the value.
    /// </summary>
    public int? PlannedId { get; init; }

    public int? OutlookId { get; init; }

    /// <summary>No worker holds it and it has not been removed.</summary>
    public bool IsOpen => WorkerId is null && Phase != VisitPhase.Removed;

    public bool IsSeries => SeriesRule is not null;

    /// <summary>Two clients or more.</summary>
    public bool IsShared => Clients.Count + OtherClients > 1;

    /// <summary>
    /// Counts as all cancelled when the whole visit is a cannot-come, planned or Outlook entry,
    /// carries a cancellation outcome itself, or every client does. With no clients, the per-client
    /// test is skipped, because All over an empty list would be true.
    /// </summary>
    public bool AllCancelled => IsCannotCome || IsPlanned || IsOutlook || IsCancellation(Outcome)
        || Clients.Count > 0 && Clients.All(c => IsCancellation(c.Outcome));

    /// <summary>
    /// Only these three outcomes count as cancellations. Did-not-attend, stood-down and ended-early
    /// outcomes do not.
    /// </summary>
    public static bool IsCancellation(VisitOutcome? o) => o is VisitOutcome.CancelledWithNotice
        or VisitOutcome.LateCancellation or VisitOutcome.CancelledRearrange;

    /// <summary>
    /// Supervision takes precedence over on-the-day corrections when both are set. Any outcome
    /// other than NotHappen falls through to the shared wording.
    /// </summary>
    public string OutcomeWordsOf(VisitOutcome o) =>
        IsSupervision && o == VisitOutcome.NotHappen ? "Did not happen"
        : OnTheDayCorrections && o == VisitOutcome.NotHappen ? "Did not go ahead"
        : OutcomeWords(o);

    /// <summary>
    /// Any outcome not listed, NotHappen included, reads "Did not attend".
    /// </summary>
    public static string OutcomeWords(VisitOutcome o) => o switch
    {
        VisitOutcome.EndedEarly => "Client ended early",
        VisitOutcome.StaffEndedEarly => "Staff left early",
        VisitOutcome.ClientNotHome => "Client not home",
        VisitOutcome.ClientRefused => "Client refused",
        VisitOutcome.CancelledWithNotice => "Cancelled with notice",
        VisitOutcome.LateCancellation => "Late cancellation",
        VisitOutcome.CancelledRearrange => "Cancelled, staff member reassigned",
        VisitOutcome.StoodDown => "Stood down",
        _ => "Did not attend",
    };

    /// <summary>Links to other visits this one is connected with.</summary>
    public IReadOnlyList<LayoutLink> ReassignedTo { get; init; } = [];
    public IReadOnlyList<LayoutLink> CoveredBy { get; init; } = [];
    public IReadOnlyList<LayoutLink> ReassignedFrom { get; init; } = [];
    public IReadOnlyList<LayoutLink> Covering { get; init; } = [];
}
