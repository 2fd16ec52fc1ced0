using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Roster;

/// <summary>
/// <para>
/// The pure decisions behind ApptLegacyTypeMap — the table that makes new Raldalio knowledge expressible in the
/// legacy column. Where a legacy type id alone could say that a visit was missed but not which kind, or a pattern
/// versus an occurrence, or a shift versus a worker visit, the map records the subtype beside the id.
/// </para>
/// </summary>
public static class LegacyEquivalence
{
    /// <summary>
    /// What the legacy row already holds for a visit: its type id, status, recurrence type and mileage figures.
    /// </summary>
    public sealed record Carried(int LegacyTypeId, AppointmentStatus Status, byte RecurrenceType,
        decimal? Mileage, decimal? CalculatedMileageDirect, decimal? ApprovedMileage);

    /// <summary>
    /// Legacy type ids taken first, in this order, when several candidates fit.
    /// </summary>
    public static readonly IReadOnlyList<int> Preferred = [14, 60, 61, 24, 25, 66];

    /// <summary>
    /// Recurrence types. Normal is 0: the legacy column default, and what a visit carries when no pattern owns it.
    /// </summary>
    public const byte Normal = 0, Pattern = 1, ChangedOccurrence = 3, DeletedOccurrence = 4;

    /// <summary>
    /// A legacy type with the subtype it was chosen to denote. Exact says the map established it and nothing needed
    /// fitting; false says the type was only the work kind's fallback.
    /// </summary>
    public readonly record struct LegacyType(int Id, bool Exact);

    /// <summary>
    /// The type a visit carries back.
    /// </summary>
    public static LegacyType? TypeOfVisit(IReadOnlyDictionary<int, ApptLegacyTypeMap> map, int? carried,
        int workKindId, VisitOutcome? shiftOutcome, VisitOutcome? visitOutcome, HolidayDecision? holiday, bool notBilled)
    {
        // The shift's outcome takes precedence over the visit's. The combined value is matched
        // with ==, so a null outcome only matches rows that record none.
        VisitOutcome? outcome = shiftOutcome ?? visitOutcome;

        // A carried type is kept only when its row still fits every subtype exactly. A row whose
        // work kind differs is accepted only if it records a subtype, since a plain type of
        // another work kind would misstate the visit.
        if (carried is { } id
            && map.TryGetValue(id, out ApptLegacyTypeMap? row)
            && !row.Removed
            && row.WorkKindId is { } kind
            && row.Outcome == outcome
            && row.HolidayDecision == holiday
            && row.NotBilled == notBilled
            && (kind == workKindId || Retyped(row)))
        {
            return new(id, true);
        }

        // Fitting rows for the same work kind that tie are ordered by Pick, so the result stays
        // stable however the dictionary enumerates.
        int? exact = Pick(map.Values.Where(m => !m.Removed && m.WorkKindId == workKindId
            && m.Outcome == outcome && m.HolidayDecision == holiday && m.NotBilled == notBilled));
        if (exact is { } e)
        {
            return new(e, true);
        }

        // The subtypeless type of the work kind.
        int? fallback = Pick(map.Values.Where(m => !m.Removed && m.WorkKindId == workKindId
            && m.Outcome == null && m.HolidayDecision == null && !m.NotBilled));
        // When only the fallback fits, Exact is false so callers can tell the subtype was lost. If
        // the work kind has no plain row either, the result is null.
        return fallback is { } f ? new(f, false) : null;
    }

    /// <summary>
    /// Whether the map row records a subtype: an outcome, a holiday decision or not being billed.
    /// </summary>
    private static bool Retyped(ApptLegacyTypeMap m) => m.Outcome is not null || m.HolidayDecision is not null || m.NotBilled;

    /// <summary>
    /// The type an absence carries back, from the block_reason_id or leave_type_id it was cut around.
    /// <c>carried</c> is the type that row holds now, passed where the row was read, and it wins whenever it still
    /// denotes what the caller would pick.
    /// </summary>
    public static int? TypeOfAbsence(IReadOnlyDictionary<int, ApptLegacyTypeMap> map, AbsenceKind kind,
        int? leaveTypeId, int? blockReasonId, int? carried = null)
    {
        // A null leave or block reason id never matches, even against rows whose own id is null.
        if (carried is { } id
            && map.TryGetValue(id, out ApptLegacyTypeMap? row)
            && !row.Removed
            && (kind == AbsenceKind.Leave
                ? leaveTypeId is not null && row.LeaveTypeId == leaveTypeId
                : blockReasonId is not null && row.BlockReasonId == blockReasonId))
        {
            return id;
        }

        return kind == AbsenceKind.Leave
            ? Pick(map.Values.Where(m => !m.Removed && leaveTypeId is not null && m.LeaveTypeId == leaveTypeId))
            : Pick(map.Values.Where(m => !m.Removed && blockReasonId is not null && m.BlockReasonId == blockReasonId));
    }

    /// <summary>
    /// The status a shift carries now.
    /// </summary>
    public static AppointmentStatus StatusOfShift(ShiftState state, ApprovalBasis? basis, bool removed,
        bool workerConfirmed, Carried? carried, bool approvedOnRead = false)
    {
        if (removed || state == ShiftState.Removed)
        {
            // A row already stored as a deleted occurrence keeps its own status, so the deletion's
            // status round-trips unchanged.
            return carried is { RecurrenceType: DeletedOccurrence } ? carried.Status : AppointmentStatus.Deleted;
        }

        if (state == ShiftState.Approved)
        {
            // Only an imported approval keeps the carried status, and a carried Deleted is never
            // revived. Every other approval locks the shift.
            return basis == ApprovalBasis.Imported && carried is { Status: not AppointmentStatus.Deleted }
                ? carried.Status
                : AppointmentStatus.Locked;
        }

        // A shift whose time has passed is locked whether or not its worker confirmed it.
        if (approvedOnRead)
        {
            return AppointmentStatus.Locked;
        }

        // Declined and Completed outrank the worker's confirmation, because that knowledge lives
        // only in the legacy row.
        return carried is { Status: AppointmentStatus.Declined or AppointmentStatus.Completed } withCompletion
            ? withCompletion.Status
            : workerConfirmed ? AppointmentStatus.Accepted : AppointmentStatus.Scheduled;
    }

    /// <summary>
    /// Returns null for states other than Approved and Cancelled; callers must then leave the
    /// stored status as it is.
    /// </summary>
    public static AppointmentStatus? StatusOfAbsence(AbsenceState state, Carried? carried) => state switch
    {
        AbsenceState.Approved => carried is { Status: not AppointmentStatus.Deleted } known ? known.Status : AppointmentStatus.Scheduled,

        // DELETED, not LOCKED.
        AbsenceState.Cancelled => AppointmentStatus.Deleted,

        // No status is computed, so nothing may write one over the file's.
        _ => null,
    };

    /// <summary>
    /// The recurrence type a visit carries now: the carried one when there is one, otherwise a changed or deleted
    /// occurrence for a visit in a series, and Normal for the rest.
    /// </summary>
    public static byte RecurrenceOf(int? seriesId, bool removed, Carried? carried) => carried switch
    {
        not null => carried.RecurrenceType,
        null when seriesId is not null => removed ? DeletedOccurrence : ChangedOccurrence,
        _ => Normal,
    };

    /// <summary>
    /// The first preferred candidate when there is one; otherwise the smallest id.
    /// </summary>
    private static int? Pick(IEnumerable<ApptLegacyTypeMap> candidates)
    {
        List<int> ids = [.. candidates.Select(m => m.LegacyTypeId)];
        // Pick never returns 0 for a non-empty list: FirstOrDefault falls back to ids.Min() when
        // no preferred id is present, and the empty case returns null first, because Min throws on
        // an empty list.
        return ids.Count == 0 ? null : Preferred.FirstOrDefault(ids.Contains, ids.Min());
    }
}
