using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// The importer's decisions, with the database taken out, so that a test can ask a
/// question and get an answer.
/// </summary>
public static class ImportRules
{
    public const string TombstoneNote = "Series date changed in PC3 (import)";

    public const int StaffDidNotAttendType = 26;
    public const string StaffDidNotAttendNote = "Staff did not attend";

    /// <summary>The longest note an absence row holds; longer notes are cut to it.</summary>
    public const int AbsenceNoteLength = 500;

    /// <summary>The processing status an imported row is marked with.</summary>
    public const byte ProcessingMarkedByImport = 3;

    /// <summary>The type flag that says work of this type may be claimed.</summary>
    public const long ClaimableFlag = 64L;

    /// <summary>The type flags that make a row matter to leave.</summary>
    public const long LeaveRelevantFlags = 540541136L;

    /// <summary>How many days before a worker's watermark leave is read from.</summary>
    public const int LeaveReachMarginDays = 21;

    /// <summary>The take a requested absence is created with.</summary>
    public const int RequestedTake = 0;

    /// <summary>The legacy one-to-one type, the fallback for leave on a client's work.</summary>
    public const int OneToOneLegacyType = 14;

    /// <summary>Administration, the fallback for leave with no client.</summary>
    public const int AdministrationLegacyType = 1;

    /// <summary>
    /// Whether a row on leave opens a seat for somebody to be found: only work that opens
    /// for cover does, and not when the leave opens no cover.
    /// </summary>
    public static bool OpensLeaveSeat(WorkOnLeave kindOnLeave, bool leaveOpensNoCover)
        => kindOnLeave == WorkOnLeave.OpensForCover && !leaveOpensNoCover;

    /// <summary>
    /// The block rows an exception of an imported series becomes: the row itself, and a
    /// tombstone for the occurrence it replaced unless a deleted row already covers it.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<BlockRow> BlockException(
        System.DateTime rowStart, System.DateTime rowEnd, bool deleted,
        (System.DateTime Start, System.DateTime End)? occurrence)
    {
        // The exception row always comes first. A deleted exception is kept as a cancelled row
        // rather than dropped.
        var rows = new System.Collections.Generic.List<BlockRow>
        {
            new(rowStart, rowEnd, deleted ? AbsenceState.Cancelled : AbsenceState.Approved, false),
        };

        // The tombstone is skipped only when the row is deleted and spans the whole occurrence. An
        // occurrence of 09:00–11:00 with a deleted row of 08:00–12:00 gives one row. A deleted row
        // of 09:30–11:00 leaves 09:00–09:30 uncovered, so a tombstone is still added.
        if (occurrence is { } o && !(deleted && rowStart <= o.Start && rowEnd >= o.End))
        {
            rows.Add(new(o.Start, o.End, AbsenceState.Cancelled, true));
        }

        return rows;
    }

    /// <summary>
    /// Marks the supervision hold types removed in the map and returns the ids it changed.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<int> LeaveOut(System.Collections.Generic.IReadOnlyDictionary<int, Entities.Tenant.Roster.ApptLegacyTypeMap> map)
    {
        var approved = new System.Collections.Generic.List<int>();

        foreach (var id in SupervisionHoldTypes)
        {
            // Types that are missing or already removed are skipped, so the returned ids are only
            // those this call changed.
            if (!map.TryGetValue(id, out var row) || row.Removed)
            {
                continue;
            }

            row.Removed = true;
            approved.Add(id);
        }

        return approved;
    }

    /// <summary>
    /// What an exception on a block series becomes, read from the mapping of its type.
    /// </summary>
    public static BlockExceptionPlan PlanBlockException(
        bool deleted, Entities.Tenant.Roster.ApptLegacyTypeMap? map, int? seriesReasonId, string? note)
    {
        // A missing or removed mapping cancels the exception and keeps the series' block reason.
        if (deleted || map is not { Removed: false })
        {
            return new(BlockExceptionKind.Cancelled, seriesReasonId, null);
        }

        // The arms are tried in order. A mapping with a leave type is leave even if it also has a
        // block reason or work kind.
        return map switch
        {
            { LeaveTypeId: { } leave } => new(BlockExceptionKind.Leave, null, CutNote(note)),
            { BlockReasonId: not null } => new(BlockExceptionKind.Block, map.BlockReasonId, CutNote(note)),
            { LegacyTypeId: StaffDidNotAttendType }
                => new(BlockExceptionKind.Block, seriesReasonId, CutNote(
                    string.IsNullOrWhiteSpace(note) ? StaffDidNotAttendNote : $"{StaffDidNotAttendNote}. {note.Trim()}")),
            { WorkKindId: not null } => new(BlockExceptionKind.Shift, null, note),
            _ => new(BlockExceptionKind.Cancelled, seriesReasonId, null),
        };
    }

    /// <summary>
    /// This is true only for a live mapping that is plain work: no leave type and no block reason.
    /// </summary>
    public static bool DeletedVisitOnBlock(bool deleted, Entities.Tenant.Roster.ApptLegacyTypeMap? map)
        => deleted && map is { Removed: false } && map.WorkKindId is not null
            && map.LeaveTypeId is null && map.BlockReasonId is null;

    private static string? CutNote(string? note)
    {
        if (note is null)
        {
            return null;
        }

        // A note of exactly 500 characters is kept whole.
        return note.Length > AbsenceNoteLength ? note.Substring(0, AbsenceNoteLength) : note;
    }

    /// <summary>
    /// The wanted tombstones that no stored cancelled span of the same person already covers,
    /// where a stored span without a reason covers any reason.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<TombstoneSpan> TombstonesToAdd(
        System.Collections.Generic.IEnumerable<TombstoneSpan> wanted,
        System.Collections.Generic.IEnumerable<TombstoneSpan> cancelled)
    {
        // Spans are only compared within the same person and person kind.
        var stored = cancelled.ToLookup(s => (s.PersonId, s.PersonKind));

        // Exact duplicate wishes collapse to one before checking. A stored span must cover the
        // wish entirely, inclusive at both ends.
        return wanted
            .Distinct()
            .Where(w => !stored[(w.PersonId, w.PersonKind)].Any(s =>
                (s.ReasonId is null || s.ReasonId == w.ReasonId)
                && s.Start <= w.Start && s.End >= w.End))
            .ToList();
    }

    /// <summary>The processing status to import, or null where only the work can tell.</summary>
    public static byte? ProcessingRow(int processingStatus)
        => processingStatus is 1 or 2 ? (byte)processingStatus : null;

    /// <summary>The check-in that counts: with a check-in, then with a check-out, then the newest.</summary>
    public static CheckIn? AuthoritativeCheckIn(System.Collections.Generic.IEnumerable<CheckIn> checkIns)
        => checkIns
            .OrderByDescending(c => c.HasCheckIn)
            .ThenByDescending(c => c.HasCheckOut)
            .ThenByDescending(c => c.Id)
            .Select(c => (CheckIn?)c)
            .FirstOrDefault();

    /// <summary>
    /// Settles a group of rows that are twins of one another: one keeper per start and end,
    /// the best keeper stays the occurrence, the others stand alone, the rest are dropped.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<TwinDecision<T>> SettleTwins<T>(
        System.Collections.Generic.IEnumerable<T> group, System.Func<T, TwinFacts> facts)
    {
        // Rows with the same start and end share a slot. Within a slot the keeper prefers status
        // 2, then live, then rows with links, then the lowest id.
        var slots = group.ToList()
            .GroupBy(r => (facts(r).Start, facts(r).End))
            .Select(g => (
                Keeper: g.OrderByDescending(r => facts(r).Status == 2)
                    .ThenByDescending(r => facts(r).Live)
                    .ThenByDescending(r => facts(r).HasLinks)
                    .ThenBy(r => facts(r).Id)
                    .First(),
                Rows: g.ToList()))
            .ToList();

        // The occurrence is picked only among slot keepers. Preference goes to a live row, then
        // one still at its original start time, then one on its original day, then status 2, then
        // the lowest id, so the result is deterministic.
        var occurrence = slots.Select(s => s.Keeper)
            .OrderByDescending(r => facts(r).Live)
            .ThenByDescending(r => facts(r).Start == facts(r).OriginalStart)
            .ThenByDescending(r => facts(r).Start.Date == facts(r).OriginalStart.Date)
            .ThenByDescending(r => facts(r).Status == 2)
            .ThenBy(r => facts(r).Id)
            .First();
        var occurrenceId = facts(occurrence).Id;

        var decisions = new System.Collections.Generic.List<TwinDecision<T>>();
        foreach (var (keeper, rows) in slots)
        {
            var keeperId = facts(keeper).Id;
            // Keepers carry no Kept value. Only dropped rows point at the keeper of their slot.
            decisions.Add(new TwinDecision<T>(keeper, keeperId == occurrenceId ? TwinRole.Occurrence : TwinRole.OneOff, default));
            decisions.AddRange(rows
                .Where(r => facts(r).Id != keeperId)
                .Select(r => new TwinDecision<T>(r, TwinRole.Dropped, keeper)));
        }

        // Results follow the TwinRole order: the occurrence, then one-offs, then dropped rows,
        // each by id. Reordering the enum changes this output.
        return decisions.OrderBy(d => d.Role).ThenBy(d => facts(d.Row).Id).ToList();
    }

    /// <summary>
    /// The merged status is the highest of the row's own and its dropped twins'. With no dropped
    /// rows it stays its own.
    /// </summary>
    public static int MergedProcessing(int own, System.Collections.Generic.IEnumerable<int> dropped)
        => dropped.Append(own).Max();

    /// <summary>
    /// A null, negative or too-large index gives null rather than throwing.
    /// </summary>
    public static System.DateTime? NthOccurrence(System.Collections.Generic.IReadOnlyList<System.DateTime> dates, int? index)
        => index is int i && i >= 0 && i < dates.Count ? dates[i] : null;

    /// <summary>Every day from the version's anchor up to and including <paramref name="until"/> that the series falls on.</summary>
    public static System.Collections.Generic.List<System.DateTime> OccurrenceDates(
        Entities.Tenant.Roster.ApptSeriesVersion version, System.DateTime until)
    {
        var dates = new System.Collections.Generic.List<System.DateTime>();
        // Both ends are inclusive and compared by date only.
        for (var day = version.AnchorDate.Date; day <= until.Date; day = day.AddDays(1))
        {
            if (SeriesRules.Falls(version, day))
            {
                dates.Add(day);
            }
        }

        return dates;
    }

    /// <summary>
    /// Years before 1900 mark a start that was never set.
    /// </summary>
    public static bool NoOriginalStart(System.DateTime originalStart) => originalStart.Year < 1900;

    /// <summary>
    /// &amp;&amp; binds before ||. Status 1 loads approved only once ended and not accepted as
    /// planned.
    /// </summary>
    public static bool LoadsApproved(int status, System.DateTime end, System.DateTime now, bool acceptedAsPlanned)
        => status == 2 || status == 1 && end <= now && !acceptedAsPlanned;

    /// <summary>
    /// The work type a row was retyped from into leave, read from its audit lines newest
    /// first, or null when no line names exactly one work type.
    /// </summary>
    public static int? RetypedFrom(
        System.Collections.Generic.IEnumerable<string> newestFirst,
        System.Collections.Generic.IReadOnlyDictionary<int, string> names,
        System.Func<int, bool> isWork, System.Func<int, bool> isLeave)
    {
        const string prefix = "Type changed from ";

        foreach (var line in newestFirst)
        {
            // Lines are compared ordinally, so case must match exactly.
            if (!line.StartsWith(prefix, System.StringComparison.Ordinal))
            {
                continue;
            }

            var change = line.Substring(prefix.Length);
            // Longer names are tried first, so a name that begins with a shorter one is not cut at
            // the shorter name's end.
            var oldNames = names.Values.Where(n => n.Length > 0).Distinct().OrderByDescending(n => n.Length);
            foreach (var oldName in oldNames)
            {
                if (!change.StartsWith(oldName + " to ", System.StringComparison.Ordinal))
                {
                    continue;
                }

                // Four is the length of " to ".
                var tail = change.Substring(oldName.Length + 4);
                // The old name counts only if the rest of the line names a leave type followed by
                // " on ". Otherwise a shorter name may still fit.
                if (!names.Any(n => n.Value.Length > 0 && isLeave(n.Key)
                        && tail.StartsWith(n.Value + " on ", System.StringComparison.Ordinal)))
                {
                    continue;
                }

                var workTypes = names.Where(n => n.Value == oldName && isWork(n.Key)).Select(n => n.Key).Distinct().ToList();
                if (workTypes.Count == 1)
                {
                    return workTypes[0];
                }

                // Several work types share this name. The result is null, and older lines are not
                // read.
                if (workTypes.Count > 1)
                {
                    return null;
                }

                // The name matched but is not a work type. The line is given up, and the next
                // older line is read.
                break;
            }
        }

        return null;
    }

    public static System.DateTime LeaveReach(System.DateTime watermark)
        => watermark.Date.AddDays(-LeaveReachMarginDays);

    /// <summary>
    /// Where leave is read from for each worker: before the earliest watermark, or for a
    /// worker without one, before the backfill date of their balance.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyDictionary<int, System.DateTime> LeaveReaches(
        System.Collections.Generic.IEnumerable<(int, System.DateTime)> watermarks,
        System.Collections.Generic.IEnumerable<(int, System.DateTime?)> noBalance,
        System.DateTime from)
    {
        // Each worker reads leave from their earliest watermark less 21 days. A watermark on the
        // 22nd of a month reaches back to the 1st.
        var reaches = watermarks
            .GroupBy(w => w.Item1)
            .ToDictionary(g => g.Key, g => LeaveReach(g.Min(w => w.Item2)));

        // A worker with a watermark keeps it. The balance date is used only for workers without
        // one.
        foreach (var (staffId, balanceDate) in noBalance)
        {
            if (!reaches.ContainsKey(staffId))
            {
                reaches[staffId] = LeaveReach(Payroll.LeaveAdjustmentRules.GetBackfillAsOfDate(balanceDate, null, from));
            }
        }

        return reaches;
    }

    /// <summary>The day after the last invoiced period, or null when nothing was invoiced.</summary>
    public static System.DateTime? SilReach(System.DateTime? lastInvoicedPeriodEnd)
        => lastInvoicedPeriodEnd is { } end ? end.Date.AddDays(1) : null;

    /// <summary>Which backlogs an imported row belongs to.</summary>
    public static BacklogReason Backlog(System.DateTime start, int status, int processingStatus, int? serviceLineId,
        long typeFlags, int? staffId, Reach reach)
    {
        var reasons = BacklogReason.None;

        // A claim needs status 2, processing not yet 2, a service line, and the claimable flag.
        if (status == 2 && processingStatus != 2 && serviceLineId.HasValue && (typeFlags & ClaimableFlag) == ClaimableFlag)
        {
            reasons |= BacklogReason.Claims;
        }

        if (reach.SilFrom is { } silFrom && start >= silFrom)
        {
            reasons |= BacklogReason.Sil;
        }

        // Leave backlog needs the worker to have a reach and any leave-relevant flag set. The rows
        // named below it are each checked independently, so one row can be in several backlogs.
        if (staffId is { } staff && reach.LeaveFrom.TryGetValue(staff, out var leaveFrom) && start >= leaveFrom
            && (typeFlags & LeaveRelevantFlags) != 0L)
        {
            reasons |= BacklogReason.Leave;
        }

        return reasons;
    }

    /// <summary>What an open leave form becomes, or why it is left out.</summary>
    public static RequestedPlan PlanRequested(LeaveForm form,
        System.Collections.Generic.IReadOnlyDictionary<int, Entities.Tenant.Roster.ApptLegacyTypeMap> map, System.DateTime from)
    {
        // Both the plan and any skip carry the window, not the raw form dates.
        var (start, end) = LeaveFormRules.Window(form.StartDate, form.EndDate);

        // The checks run in this order, so the first reason that applies is the one reported.
        if (form.CancelRequested)
        {
            return new(null, start, end, null, "Open leave form with a cancel request waiting (its leave is the old system's loaded rows)");
        }

        if (end < from)
        {
            return new(null, start, end, null, "Open leave form that ended before --from, left out");
        }

        var target = LeaveFormRules.TargetOf(map, form.LegacyTypeId, form.TypeName);
        if (target is null)
        {
            return new(null, start, end, null, $"Open leave form of legacy type {form.LegacyTypeId}, which maps to no leave type");
        }

        if (target.PublicHoliday)
        {
            return new(null, start, end, null, "Open public holiday form (no leave type; decided on the shifts when approved)");
        }

        return new(target.LeaveTypeId, start, end, CutNote(form.Note), null);
    }

    /// <summary>
    /// Pairs each approved form with the rows of the same person and type inside its window,
    /// oldest form first, each row going to one form only.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<(int, int)> LinkForms(
        System.Collections.Generic.IEnumerable<LeaveForm> forms,
        System.Collections.Generic.IEnumerable<FormCandidate> rows)
    {
        var byPersonAndType = rows.ToLookup(r => (r.PersonId, r.LegacyTypeId));
        var linked = new System.Collections.Generic.HashSet<int>();
        var links = new System.Collections.Generic.List<(int, int)>();

        // Forms are taken oldest first, so an earlier form claims rows that overlap a later one.
        foreach (var form in forms.Where(IsApproved).OrderBy(f => f.Id))
        {
            var (windowStart, windowEnd) = LeaveFormRules.Window(form.StartDate, form.EndDate);
            // Overlap is strict. A row ending exactly at the window start is not linked.
            var candidates = byPersonAndType[(form.UserId, form.LegacyTypeId)]
                .Where(r => r.Start < windowEnd && r.End > windowStart)
                .OrderBy(r => r.Start)
                .ThenBy(r => r.Key);

            foreach (var row in candidates)
            {
                // Add returns false for a row already linked, so each row goes to one form only.
                if (linked.Add(row.Key))
                {
                    links.Add((form.Id, row.Key));
                }
            }
        }

        return links;
    }

    /// <summary>
    /// A pending form with a cancel request counts as approved, because its leave already stands.
    /// </summary>
    public static bool IsApproved(LeaveForm form)
        => form.FormState == 2 && form.Outcome == 1
            || form.FormState == 1 && form.CancelRequested;

    /// <summary>
    /// A line's client is used only when the row has no client of its own and a line is given.
    /// </summary>
    public static int? VisitClient(int? clientId, int? serviceLineId, int? lineClientId)
        => clientId ?? (serviceLineId.HasValue ? lineClientId : null);

    /// <summary>
    /// The work type a leave row most likely replaced, inferred from the work around it,
    /// with how it was inferred.
    /// </summary>
    public static (int, InferredBy) OriginalOfLeave(int? workerId, int? clientId, int? serviceLineId,
        System.DateTime start, System.DateTime end, System.Collections.Generic.IEnumerable<WorkSample> samples)
    {
        // Length is rounded to whole minutes, so 59.6 minutes matches a 60-minute sample.
        var minutes = (int)System.Math.Round((end - start).TotalMinutes);

        // Series samples count when they began on or before the leave's day. One-off samples count
        // only within the inference window on either side of the start.
        var nearby = samples
            .Where(s => s.IsSeries
                ? s.Start.Date <= start.Date
                : s.Start >= start - InferenceWindow && s.Start <= start + InferenceWindow)
            .ToList();
        // The HasValue check stops a null worker from matching samples that also have no worker.
        var sameWorkerAndClient = nearby
            .Where(s => s.WorkerId == workerId && workerId.HasValue && s.ClientId == clientId)
            .ToList();

        // A tie on count goes to the type used nearest the leave, then the lowest type id. Series
        // samples count as distance zero.
        int? MostUsed(System.Collections.Generic.IEnumerable<WorkSample> rows)
            => rows
                .GroupBy(s => s.TypeId)
                .Select(g => (TypeId: g.Key, Count: g.Count(),
                    Nearest: g.Min(s => s.IsSeries ? System.TimeSpan.Zero : (s.Start - start).Duration())))
                .OrderByDescending(g => g.Count)
                .ThenBy(g => g.Nearest)
                .ThenBy(g => g.TypeId)
                .Select(g => (int?)g.TypeId)
                .FirstOrDefault();

        // The first try needs the same worker and client, the same time of day, and the same
        // length.
        if (MostUsed(sameWorkerAndClient.Where(s => s.Start.TimeOfDay == start.TimeOfDay && s.Minutes == minutes)) is { } sameTime)
        {
            return (sameTime, InferredBy.SameTimeAndLength);
        }

        // Without a client, only the exact-time match is tried before falling back to
        // administration.
        if (clientId.HasValue && MostUsed(sameWorkerAndClient) is { } sameWorker)
        {
            return (sameWorker, InferredBy.SameWorkerAndClient);
        }

        if (clientId.HasValue && MostUsed(nearby.Where(s => s.ClientId == clientId && s.ServiceLineId == serviceLineId)) is { } sameLine)
        {
            return (sameLine, InferredBy.SameClientAndLine);
        }

        // This fallback is reached only when nothing nearby matched.
        if (!clientId.HasValue)
        {
            return (AdministrationLegacyType, InferredBy.Administration);
        }

        return (OneToOneLegacyType, InferredBy.OneToOne);
    }

    /// <summary>The legacy types that hold a shift open for supervision; they are not leave.</summary>
    public static readonly System.Collections.Generic.IReadOnlySet<int> SupervisionHoldTypes
        = new System.Collections.Generic.HashSet<int> { 35, 72 };

    /// <summary>The start of a full-history import.</summary>
    public static readonly System.DateTime FullHistoryFrom = new System.DateTime(1900, 1, 1);

    /// <summary>How far either side of a leave row one-off work is looked at when inferring what it replaced.</summary>
    public static readonly System.TimeSpan InferenceWindow = System.TimeSpan.FromDays(56);

    public sealed record BlockRow(System.DateTime Start, System.DateTime End, AbsenceState State, bool Tombstone);

    public sealed record BlockExceptionPlan(BlockExceptionKind Kind, int? BlockReasonId, string? Note);

    public readonly record struct TombstoneSpan(int PersonId, AbsencePersonKind PersonKind, int? ReasonId,
        System.DateTime Start, System.DateTime End);

    public readonly record struct CheckIn(int Id, bool HasCheckIn, bool HasCheckOut, decimal? ApprovedMileage);

    public readonly record struct TwinFacts(int Id, int Status, int RecurrenceType, int ProcessingStatus,
        System.DateTime Start, System.DateTime End, System.DateTime OriginalStart, bool HasLinks)
    {
        /// <summary>
        /// Live means recurrence type 3 that is not in status 3.
        /// </summary>
        public bool Live => RecurrenceType == 3 && Status != 3;
    }

    public sealed record TwinDecision<T>(T Row, TwinRole Role, T? Kept);

    /// <summary>Where each side of the data starts.</summary>
    public sealed record Reach(System.DateTime? SilFrom, System.Collections.Generic.IReadOnlyDictionary<int, System.DateTime> LeaveFrom)
    {
        /// <summary>The earliest date any side needs.</summary>
        public System.DateTime? Earliest
            => LeaveFrom.Values.Select(d => (System.DateTime?)d).Append(SilFrom).Min();
    }

    public sealed record LeaveForm(int Id, int UserId, int FormState, int? Outcome,
        int LegacyTypeId, string TypeName, System.DateTime StartDate, System.DateTime EndDate,
        string Note, bool CancelRequested);

    /// <param name="Skip">Why the form will not be imported, or null if it will.</param>
    public sealed record RequestedPlan(int? LeaveTypeId, System.DateTime Start, System.DateTime End, string? Note, string? Skip);

    public sealed record FormCandidate(int Key, int PersonId, int LegacyTypeId, System.DateTime Start, System.DateTime End);

    public sealed record WorkSample(int TypeId, int? WorkerId, int? ClientId, int? ServiceLineId,
        System.DateTime Start, int Minutes, bool IsSeries);

    [System.Flags]
    public enum BacklogReason
    {
        None = 0,
        Claims = 1,
        Sil = 2,
        Leave = 4,
    }

    public enum BlockExceptionKind { Block, Shift, Leave, Cancelled }

    public enum DeletedPlan { RemovedShift, CancelledLeave, ShadowOnly, LeftOut }

    public enum InferredBy { SameTimeAndLength, SameWorkerAndClient, SameClientAndLine, OneToOne, Administration }

    public enum TwinRole
    {
        /// <summary>The keeper that stays the series occurrence.</summary>
        Occurrence,

        /// <summary>A keeper that stands alone as a one-off.</summary>
        OneOff,

        /// <summary>A row dropped in favour of the keeper of its slot.</summary>
        Dropped,
    }
}
