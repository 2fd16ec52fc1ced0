using Raldalio.Core.Enums;
using Raldalio.Core.Governance;
using static Raldalio.Core.Governance.ContractRules;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>SIL invoice detection and structuring. Pure: no <c>DateTime.Now</c>, no database. Takes the service lines,
/// their service authorisations, the contract terms and the shifts for a period, and returns the draft invoice with its
/// lines and alerts.</summary>
/// <remarks>Hours are capped per service authorisation and week; hours over the cap move to a week of the same
/// service line with room under it, and what is left is banked for a later top-up.</remarks>
public static class SilInvoiceCalculator
{
    /// <summary>Appointment status for a locked shift.</summary>
    public const int AppointmentLocked = 2;

    /// <summary>Alert and line wording. Code that reads an alert or a line back tells its kind by these.</summary>
    public const string NoShiftsLead = "No shifts on this service in these dates";
    public const string PastEndLead = "Shifts past the end of the service or of its service authorisation";
    public const string RosterHoursLead = " roster hours and none invoiceable";
    public const string TimesheetDiffersLead = ": the timesheet and this invoice differ by ";
    public const string LateLead = "Shifts locked after these dates were invoiced";
    public const string BankedLead = "Banked hours from ";
    public const string NoHoursLead = "The service authorisation allows no hours here";
    public const string ShiftsLead = " hrs of shifts in these dates ";
    public const string UnpaidLead = " hrs of shifts in these dates are not paid in payroll yet, so none are invoiced until their pay file is made.";
    public const string WaitingForPayLead = " hrs approved and not paid in payroll yet";
    public const string ShiftsNoHoursLead = "The shifts in these dates add up to no hours";
    public const string AlreadyInvoicedLead = " is already invoiced for ";

public static InvoiceDraft Build(
        DateTime periodStart,
        DateTime periodEnd,
        IReadOnlyDictionary<int, IReadOnlyList<Term>> contracts,
        IReadOnlyList<SilServiceLineInput> serviceLines,
        IReadOnlyList<SilAppointmentInput> appointments,
        IReadOnlyList<(int ClientId, double Hours)> unassigned,
        Func<SilOverlapKey, string?> alreadyInvoiced,
        Func<int, SilPastLine?>? lastInvoiced = null)
    {
        // Only the date part is kept, so the comparisons against service authorisation dates below
        // are day-based.
        periodStart = periodStart.Date;
        periodEnd = periodEnd.Date;

        // Index shifts by service line
        var shiftsByLine = appointments
            .GroupBy(a => a.ServiceLineId)
            .ToDictionary(g => g.Key, g => g.ToList());

        // ── Detection ─────────────────────────────────────────────────────
        var built = new List<Built>();
        var alerts = new List<InvoiceDraftAlert>();
        var shiftHoursNoContract = new Dictionary<int, double>();
        var numbering = 1;
        var late = new List<(InvoiceDraftLine Line, InvoiceDraftAlert Alert)>();
        var lateIds = new HashSet<int>();

        // Detection is per service line per service authorisation.
        foreach (var sl in serviceLines)
        {
            // A service line with no shifts still goes through detection, so it can produce a
            // no-hours line and its alerts.
            var lineShifts = shiftsByLine.GetValueOrDefault(sl.ServiceLineId) ?? [];
            if (sl.IsExpiredForDetection)
            {
                // Unprocessed shifts on an ended line are not invoiced until they move to a live one.
                var past = lineShifts
                    .Where(a => !a.Processed).ToList();
                // An ended line whose shifts were all processed raises no alert.
                if (past.Count > 0)
                {
                    var hours = Math.Round(past.Sum(a => a.Hours), 2);
                    // These hours are added per client, and they are named in the
                    // timesheet-difference alert further down.
                    shiftHoursNoContract[sl.ClientId] = shiftHoursNoContract.GetValueOrDefault(sl.ClientId) + hours;
                    // The first live line of the same client is taken as the move target, whatever
                    // its service type.
                    var moveTo = serviceLines.FirstOrDefault(s =>
                        s.ClientId == sl.ClientId && !s.IsExpiredForDetection);
                    alerts.Add(new(
                        sl.ClientId,
                        $"{sl.ClientName} has {hours:0.##} hrs on an ended service line",
                        $"{past.Count} shift" + (past.Count == 1 ? "" : "s") +
                        " sit" + (past.Count == 1 ? "s" : "") +
                        $" on {sl.ServiceCode}, which ended {QuavavanInvoiceCalculator.Day(sl.ServiceLineEnd)}. " +
                        $"They are not invoiced until they are moved to {moveTo?.ServiceCode ?? "the live line"}.")
                    { HoursAffected = moveTo is not null ? (decimal)hours : null,
                        // With a live line for the client, the alert offers to move the shifts there.
                        Action = moveTo is not null ? InvoiceAlertAction.MoveToLiveService : null });
                }

                continue;
            }

            // An exited line with no shifts produces nothing at all, not even a no-hours line.
            if (sl.Status == ServiceLineStatus.Exited && lineShifts.Count == 0)
                continue;

            var overlappingSas = sl.Authorisations
                .Where(sa => sa.StartDate <= periodEnd && sa.EndDate >= periodStart)
                .ToList();

            var contract = contracts.GetValueOrDefault(sl.ServiceTypeId) ?? [];
            foreach (var (sa, saStart, saEnd) in ResolveOverlappingSas(overlappingSas, periodStart, periodEnd))
            {
                // Only an exited line cuts its weeks at the service line end.
                var exitDate = sl.Status == ServiceLineStatus.Exited ? sl.ServiceLineEnd : (DateTime?)null;
                var segments = ComputeSegments(periodStart, periodEnd, saStart, saEnd, contract, exitDate);
                var segmented = segments.Count > 1;
                var segmentAdded = false;
                foreach (var segment in segments)
                {
                    // Already on another invoice of the same service authorisation: shifts locked
                    // since then become a late line that can be banked, anything else an alert.
                    var otherInvoice = alreadyInvoiced(new SilOverlapKey(
                        sl.ClientId, sl.ServiceLineId, sa.Id, segment.TermId,
                        segment.From, segment.To));
                    if (otherInvoice is not null)
                    {
                        // The end of the day is stretched to 23:59:59 so a shift starting at any
                        // time on the segment's last day still counts. Shift starts carry times,
                        // while segment dates are midnight.
                        var lateEnd = segment.To.AddHours(23).AddMinutes(59).AddSeconds(59);
                        var locked = lineShifts
                            .Where(a => a.Start >= segment.From && a.Start <= lateEnd && a.Billable)
                            .ToList();
                        // The ids are recorded even when no late line results, so these shifts are
                        // never offered again below as past-end shifts.
                        lateIds.UnionWith(locked.Select(a => a.Id));
                        // A late line needs a contract to take its rate from. Without one, the
                        // overlap is only reported as an alert.
                        if (locked.Count > 0 && segment.TermId is not null)
                        {
                            late.Add(LateLine(sl, sa.Id, segment.TermId, segment.From, segment.To,
                                RateOn(segment.Term, segment.From), otherInvoice, locked));
                            // The late line replaces both the alert and a regular line for this
                            // segment.
                            continue;
                        }
                        alerts.Add(new(
                            sl.ClientId,
                            $"{sl.ClientName}{AlreadyInvoicedLead}{QuavavanInvoiceCalculator.Day(segment.From)} – {QuavavanInvoiceCalculator.Day(segment.To)}",
                            $"An earlier invoice ({otherInvoice}) covers these dates on the same service authorisation, so they are not invoiced again."));
                        continue;
                    }

                    // This flag is set only when some segment was not already invoiced. That keeps
                    // the ending alert off authorisations that are already fully invoiced.
                    segmentAdded = true;
                    // Same end-of-day stretch as above, so shifts starting on the segment's last
                    // day belong to this segment.
                    var segEnd = segment.To.AddHours(23).AddMinutes(59).AddSeconds(59);
                    var allShifts = lineShifts
                        .Where(a => a.Start >= segment.From && a.Start <= segEnd)
                        .ToList();
                    // allShifts keeps the non-billable shifts too. NothingToBill uses them to
                    // explain why a line has no hours.
                    var shifts = allShifts.Where(a => a.Billable).ToList();
                    var timesheet = shifts.Sum(a => a.Hours);

                    // No contract term prices these dates, so the line keeps its shifts for
                    // reporting but has no cap, volume or rate.
                    if (segment.TermId is not { } termId)
                    {
                        built.Add(new()
                        {
                            Number = numbering++,
                            Line = sl,
                            SaId = sa.Id,
                            WeeklyHours = sa.WeeklyHours,
                            Start = segment.From,
                            End = segment.To,
                            Timesheet = Math.Round(timesheet, 4),
                            NoContract = true,
                            Shifts = allShifts,
                        });
                        continue;
                    }

                    double weeks;
                    if (!segmented)
                        weeks = CountFullWeeks(segment.From, segment.To);
                    else
                    {
                        var spanDays = (segment.To - segment.From).TotalDays + 1;
                        // A contract change splits a period into segments. Segment boundaries fall
                        // on Monday and Sunday, so each span is a whole number of weeks. For
                        // example, 14 days gives 2.0 weeks and the cap is twice the weekly hours.
                        weeks = spanDays / 7.0; // exact full-week multiples at service-authorisation boundaries
                    }

                    var maxAllowed = sa.WeeklyHours * weeks;
                    // Worked hours are billed up in quarter-hour steps. For example, 7.1 hrs
                    // becomes 7.25 and 7.25 stays 7.25. Only then is the cap applied.
                    var itemVolume = Math.Ceiling(timesheet * 4) / 4;
                    var volume = Math.Min(itemVolume, maxAllowed);
                    // Excess is measured against the rounded volume, so the quarter-hour rounding
                    // can add to it.
                    var excess = Math.Max(0, itemVolume - maxAllowed);
                    var rate = RateOn(segment.Term, segment.From);

                    built.Add(new()
                    {
                        Number = numbering++,
                        Line = sl,
                        SaId = sa.Id,
                        WeeklyHours = sa.WeeklyHours,
                        ContractId = termId,
                        Start = segment.From,
                        End = segment.To,
                        MaxAllowed = maxAllowed,
                        Timesheet = Math.Round(timesheet, 4),
                        Volume = volume,
                        Excess = excess,
                        Rate = rate,
                        Term = segment.Term!,
                        Appointments = shifts,
                        Shifts = allShifts,
                    });
                }

                // One alert per service authorisation, not per segment, when it ends inside the
                // period and no later one follows it on the service line.
                var ends = saEnd < periodEnd || sl.ServiceLineEnd < periodEnd;
                var follower = ends
                    ? sl.Authorisations
                        .Where(n => n.Id != sa.Id && n.StartDate > saEnd)
                        .OrderBy(n => n.StartDate)
                        .FirstOrDefault()
                    : null;
                // The ending alert is raised once per authorisation, and only when a segment was
                // built and no later authorisation starts after it ends.
                if (segmentAdded && ends && follower is null)
                {
                    var why = $"No service authorisation follows it. Service status: {sl.Status}.";
                    if (sl.Status == ServiceLineStatus.Exited)
                        why += sl.ExitProcessedDate is { } exited
                            ? $" Exit processed {QuavavanInvoiceCalculator.Day(exited)}."
                            : " Exit processing date not recorded.";
                    if (sl.ClientTerminationDate is { } discharged)
                        why += $" Client terminated {QuavavanInvoiceCalculator.Day(discharged)}.";
                    alerts.Add(new(
                        sl.ClientId,
                        $"{sl.ClientName}'s service authorisation ends {QuavavanInvoiceCalculator.Day(saEnd)}",
                        why));
                }
            }
        }

        // ── Move excess hours into weeks with room, per contract, client and service line ─────────
        var moves = new List<Built>();
        foreach (var byContract in built.GroupBy(b => b.ContractId))
        {
            // Hours move only between lines of the same contract, client and service line. The
            // group must have both an excess and room under a cap.
            foreach (var group in byContract
                .GroupBy(b => (b.Line.ClientId, b.Line.ServiceLineId))
                .Where(g => g.Any(b => b.Excess > 0) && g.Any(b => b.MaxAllowed - b.Volume > 0.001)))
            {
                // This tracks hours already moved into each receiving line in this pass, so room
                // under a cap is never given out twice.
                var taken = new Dictionary<int, double>();
                var ordered = group.OrderBy(b => b.Start).ToList();
                foreach (var cut in group.Where(m => m.Excess > 0).OrderBy(m => m.Start))
                {
                    foreach (var def in ordered)
                    {
                        if (cut.Excess <= 0) break;
                        if (def.Number == cut.Number) continue;

                        // Room is the receiving line's cap minus what it already bills and what
                        // earlier moves took. A line with no contract has a cap of 0, so it never
                        // receives hours.
                        var capacity = def.MaxAllowed - def.Volume - taken.GetValueOrDefault(def.Number);

                        // Room under a quarter hour is skipped, because moves happen in whole
                        // quarter hours.
                        if (capacity < 0.25) continue;

                        // The move is rounded down to a quarter hour so it never exceeds the room.
                        // For example, an excess of 3 with room of 1.6 moves 1.5.
                        var moveAmt = Math.Floor(Math.Min(cut.Excess, capacity) * 4) / 4;
                        if (moveAmt <= 0) continue;

                        moves.Add(new()
                        {
                            Number = numbering++, Line = def.Line, SaId = def.SaId, WeeklyHours = def.WeeklyHours,
                            ContractId = def.ContractId, Start = def.Start, End = def.End,
                            Rate = def.Rate, MaxAllowed = moveAmt, Volume = moveAmt,
                            MovedFrom = cut, Appointments = [],
                        });

                        // Whatever excess is left after the moves stays on the line that was cut,
                        // and it is banked there.
                        cut.Excess -= moveAmt;
                        taken[def.Number] = taken.GetValueOrDefault(def.Number) + moveAmt;
                    }
                }
            }
        }

        foreach (var b in built.Where(b => b.Excess > 0))
        {
            // The hours moved out are added back to give the total worked over the cap. The
            // remaining excess on its own is only the banked part.
            var movedOut = moves.Where(m => m.MovedFrom == b).Sum(m => m.Volume);
            alerts.Add(new(
                b.Line.ClientId,
                $"{b.Line.ClientName} worked {b.Excess + movedOut:0.00} hrs over the service authorisation",
                movedOut > 0
                    ? $"{movedOut:0.00} hrs moved to a week with room under the cap; the remaining {b.Excess:0.00} hrs are banked for a later invoice."
                    : $"{QuavavanInvoiceCalculator.Day(b.Start)} – {QuavavanInvoiceCalculator.Day(b.End)}: the {b.Excess:0.00} hrs over the cap are banked for a later invoice."));
        }

        // ── Shifts left over ──────────────────────────────────────────────

        var usedIds = built.SelectMany(b => b.Appointments.Select(a => a.Id)).ToHashSet();

        // Billable shifts on no line of this run: past the end of the service or of its service
        // authorisation. Where the line was invoiced before, they get a bankable line at its dates and rate.
        var pastLines = new List<InvoiceDraftLine>();
        // Billable shifts that no built segment took and that did not become late lines are the
        // ones outside every segment's dates.
        foreach (var group in appointments
            .Where(a => !usedIds.Contains(a.Id) && !lateIds.Contains(a.Id) && a.Billable)
            .GroupBy(a => a.ServiceLineId))
        {
            var sl = serviceLines.FirstOrDefault(s => s.ServiceLineId == group.Key);
            if (sl is null || sl.IsExpiredForDetection) continue;
            var hours = Math.Round(group.Sum(a => a.Hours), 2);
            var title = $"{sl.ClientName} has {hours:0.00} hrs past the end of the service or of its service authorisation";
            // The latest contract-priced line of this run that has hours is preferred. Otherwise
            // the caller's record of the last invoiced line is used.
            var last = built
                .Where(b => b.Line.ServiceLineId == sl.ServiceLineId && !b.NoContract && b.MovedFrom is null && b.Volume > 0)
                .OrderByDescending(b => b.End)
                .Select(b => new SilPastLine(b.SaId, b.ContractId, b.Start, b.End, b.Rate, null))
                .FirstOrDefault() ?? lastInvoiced?.Invoke(sl.ServiceLineId);
            // With nowhere to price them, the shifts only raise an alert and no line.
            if (last is null)
            {
                alerts.Add(new(sl.ClientId, title,
                    $"On {sl.ServiceCode}. They are not on this invoice. Move the shifts to the service they belong to, or correct the service authorisation's dates, and generate the run again. Once a service authorisation covers them, Generate a catch-up invoice on this run invoices them."));
                continue;
            }

            var dates = string.Join(", ", group.OrderBy(a => a.Start).Select(a => QuavavanInvoiceCalculator.Day(a.Start)).Distinct());
            pastLines.Add(new()
            {
                ClientId = sl.ClientId,
                ClientName = sl.ClientName,
                Nhi = sl.Nhi,
                ServiceLineId = sl.ServiceLineId,
                ServiceDocumentId = last.SaId,
                ContractId = last.ContractId,
                SubjectLabel = sl.ServiceCode,
                LineStart = last.Start,
                LineEnd = last.End,
                Volume = (decimal)hours,
                Rate = (decimal)last.Rate,
                Amount = QuavavanInvoiceCalculator.Money(hours * last.Rate),
                Disposition = InvoiceLineDisposition.NotEligible,
                Why = $"{PastEndLead}: {dates}. Add them to this invoice, or bank them for a later one, to invoice them on " +
                    $"{sl.ServiceCode} {QuavavanInvoiceCalculator.Day(last.Start)} – {QuavavanInvoiceCalculator.Day(last.End)}" +
                    (last.Number is not null ? $", the line {last.Number} invoiced." : "."),
                Appointments = [.. group.Select(a => (a.Id, (decimal)a.Hours))],
            });
            alerts.Add(new(sl.ClientId, title,
                $"On {sl.ServiceCode}. They are not on this invoice yet. Added to it, or banked for a later invoice, they are invoiced on " +
                $"{sl.ServiceCode} {QuavavanInvoiceCalculator.Day(last.Start)} – {QuavavanInvoiceCalculator.Day(last.End)}.",
                (decimal)hours)
            {
                ServiceDocumentId = last.SaId,
                Action = InvoiceAlertAction.BankForTopUp,
            });
        }

        // Locked shifts that payroll has not paid yet.
        foreach (var group in appointments
            .Where(a => a.Status == AppointmentLocked && !a.Processed && !a.PaidInPayroll && !a.IsSeriesPattern)
            .GroupBy(a => a.ServiceLineId))
        {
            var sl = serviceLines.FirstOrDefault(s => s.ServiceLineId == group.Key);
            if (sl is null || sl.IsExpiredForDetection) continue;
            alerts.Add(new(
                sl.ClientId,
                $"{sl.ClientName} has {group.Sum(a => a.Hours):0.00}{WaitingForPayLead}",
                $"On {sl.ServiceCode}: {string.Join(", ", group.OrderBy(a => a.Start).Select(a => QuavavanInvoiceCalculator.Day(a.Start)).Distinct())}. " +
                "Only shifts payroll has paid are invoiced. Once their pay file is made, generate the run again or invoice them on the next one."));
        }

        // Shifts with no service line at all.
        foreach (var (clientId, hours) in unassigned
            .GroupBy(u => u.ClientId)
            .Select(g => (g.Key, g.Sum(u => u.Hours))))
        {
            var sl = serviceLines.FirstOrDefault(s => s.ClientId == clientId);
            if (sl is null) continue;
            alerts.Add(new(
                clientId,
                $"{sl.ClientName} has {hours:0.00} hrs with no service line",
                "The shifts exist but are not invoiced until a service line is set on them."));
        }

        // Billable hours of a service line that no segment took are counted on its first line's timesheet.
        foreach (var sl in serviceLines.Where(s => !s.IsExpiredForDetection))
        {
            var mine = built
                .Where(b => b.Line.ServiceLineId == sl.ServiceLineId)
                .OrderBy(b => b.Number)
                .ToList();
            if (mine.Count == 0) continue;
            // Each side is rounded to 4 places before subtracting, so floating-point noise does
            // not show up as hours. Only a positive remainder is carried.
            var approved = Math.Round(Math.Round(
                (shiftsByLine.GetValueOrDefault(sl.ServiceLineId) ?? [])
                    .Where(a => a.Billable)
                    .Sum(a => a.Hours), 4)
                - mine.Sum(b => b.Timesheet), 4);
            if (approved > 0)
                mine[0].Timesheet = Math.Round(mine[0].Timesheet + approved, 4);
        }

        // Roster hours on a live service line with nothing read onto this invoice.
        foreach (var sl in serviceLines.Where(s => !s.IsExpiredForDetection))
        {
            var lapsed = (shiftsByLine.GetValueOrDefault(sl.ServiceLineId) ?? [])
                .Where(a => !a.IsSeriesPattern && (a.Status != AppointmentLocked || a.Processed || a.PaidInPayroll))
                .Sum(a => a.Hours);
            var read = built.Where(b => b.Line.ServiceLineId == sl.ServiceLineId).Sum(b => b.Timesheet);
            // The alert is raised only when the line has hours and no built line read any of them.
            if (lapsed > 0 && read == 0)
                alerts.Add(new(
                    sl.ClientId,
                    $"{sl.ClientName} has {lapsed:0.00}{RosterHoursLead}",
                    $"Check the service line the shifts are on ({sl.ServiceCode})."));
        }

        // When the timesheet and what this run reads differ, both numbers and which way, at two decimals.
        var reads = built.GroupBy(b => b.Line.ClientId)
            .ToDictionary(g => g.Key, g => Math.Round(g.Sum(b => b.Timesheet), 2));
        // Shifts without a client id or name are left out of the timesheet side of the comparison.
        var timesheets = appointments.Where(a => a.Billable && a.ClientId is not null && a.ClientName is not null)
            .GroupBy(a => a.ClientId!.Value)
            .ToDictionary(g => g.Key, g => (g.First().ClientName!, Math.Round(g.Sum(a => a.Hours), 2)));
        foreach (var id in reads.Keys.Union(timesheets.Keys))
        {
            var read = reads.GetValueOrDefault(id);
            // A client who appears only in reads gets the default tuple here, with a null name and
            // 0 hours.
            var (name, generated) = timesheets.GetValueOrDefault(id);
            var difference = Math.Round(generated - read, 2);
            // Differences under one hundredth of an hour are treated as equal.
            if (Math.Abs(difference) < 0.01) continue;
            // The name is only used when the client has no service line in this run. Split and
            // Join collapse repeated spaces.
            var client = serviceLines.FirstOrDefault(s => s.ClientId == id)?.ClientName ?? string.Join(' ', name.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            alerts.Add(new(id, $"{client}{TimesheetDiffersLead}{difference:+0.00;-0.00} hrs",
                $"This run reads {read:0.00} hrs; the timesheet holds {generated:0.00} locked, unprocessed hrs." +
                (shiftHoursNoContract.TryGetValue(id, out var ended) ? $" {ended:0.##} hrs are on an ended service line." : "")));
        }

        // ── Assemble details ──────────────────────────────────────────────
        var draft = new InvoiceDraft
        {
            Stream = InvoiceStream.Sil,
            PeriodStart = periodStart,
            PeriodEnd = periodEnd,
            ContractId = built.Concat(moves).Select(b => b.ContractId).Where(id => id is not null)
                .Distinct().ToList() is { Count: 1 } contractIds ? contractIds[0] : null,
        };

        // Lines are emitted in numbering order, so moved-in lines come after every built line.
        foreach (var m in built.Concat(moves).OrderBy(b => b.Number))
        {
            var parts = Parts(m);
            foreach (var p in parts)
            {
                // A line with no volume is still listed, as not eligible, with the reason in Why.
                var hasWork = p.Volume > 0;
                draft.Lines.Add(new()
                {
                    ClientId = m.Line.ClientId,
                    ClientName = m.Line.ClientName,
                    Nhi = m.Line.Nhi,
                    ServiceLineId = m.Line.ServiceLineId,
                    ServiceDocumentId = m.SaId,
                    ContractId = m.ContractId,
                    SubjectLabel = m.Line.ServiceCode,
                    LineStart = p.Start,
                    LineEnd = p.End,
                    Volume = (decimal)p.Volume,
                    Rate = m.NoContract ? null : (decimal)p.Rate,
                    // Only a line with hours banks its excess.
                    ExcessHoursBanked = hasWork && p.Excess > 0 ? (decimal)Math.Round(p.Excess, 2) : null,
                    Amount = QuavavanInvoiceCalculator.Money(p.Volume * p.Rate),
                    Disposition = hasWork
                        ? InvoiceLineDisposition.OnInvoice
                        : InvoiceLineDisposition.NotEligible,
                    Why = m.NoContract
                        ? "No contract covers these dates, so they have no rate."
                        : m.MovedFrom is { } moved
                            ? $"Excess hours moved in from {QuavavanInvoiceCalculator.Day(moved.Start)} – {QuavavanInvoiceCalculator.Day(moved.End)}"
                            : !hasWork
                            ? (m.Excess > 0
                                ? $"{NoHoursLead}; the {m.Excess:0.00} hrs worked would be banked, and are not, because the line is not invoiced."
                                : NothingToBill(m.Shifts))
                            : null,
                    Appointments = [.. p.Appointments.Select(a => (a.Id, (decimal)a.Hours))],
                });
            }
        }

        draft.Lines.AddRange(pastLines);
        draft.Lines.AddRange(late.Select(l => l.Line));
        draft.Alerts.AddRange(alerts);
        draft.Alerts.AddRange(late.Select(l => l.Alert));
        return draft;
    }

    /// <summary>The one service line a shift can move to, or null where there isn't exactly one. The candidates
    /// are the other lines that cover the shift's date; a SIL line is preferred over any other type.</summary>
    public static int? MoveTarget(IEnumerable<SilMoveService> services, int fromServiceLineId, DateTime start)
    {
        var day = start.Date;
        var covering = services
            .Where(s => s.ServiceLineId != fromServiceLineId && day >= s.Start.Date && day <= s.End.Date).ToList();
        var sil = covering.Where(s => s.IsSil).Select(s => s.ServiceLineId).Distinct().ToList();
        // When more than one SIL line covers the date, the result is null. It does not fall back
        // to the other types.
        if (sil.Count > 0)
            return sil.Count == 1 ? sil[0] : null;
        var any = covering.Select(s => s.ServiceLineId).Distinct().ToList();
        return any.Count == 1 ? any[0] : null;
    }

    /// <summary>A line with no shifts that ends before the period starts, and is not a top-up itself,
    /// comes from the bank.</summary>
    public static bool IsFromBank(DateTime lineEnd, DateTime periodStart, int shiftCount, bool topUp) =>
        !topUp && shiftCount == 0 && lineEnd.Date < periodStart.Date;

    /// <summary>The period's own lines, plus top-up lines for the banked hours of the given lines. Each
    /// top-up goes out at its own line's dates and rate, and says so on the invoice.</summary>
    public static InvoiceDraft AddBanked(InvoiceDraft draft, IEnumerable<InvoiceDraftLine> bankedOn,
        Func<SilBankKey, double> availableExcess)
    {
        // The top-up is built over the draft's own period and contract id, and is then given the
        // banked wording.
        var topUp = BuildTopUp(draft.PeriodStart, draft.PeriodEnd, draft.ContractId, bankedOn, availableExcess);
        var lines = topUp.Lines.Select(l => l with
        {
            Why = $"{BankedLead}{QuavavanInvoiceCalculator.Day(l.LineStart)} – {QuavavanInvoiceCalculator.Day(l.LineEnd)}, invoiced on this run at that line's dates and rate.",
        }).ToList();
        // With nothing banked to add, the same draft instance is returned.
        if (lines.Count == 0)
            return draft;
        var combined = new InvoiceDraft
        {
            Stream = draft.Stream,
            PeriodStart = draft.PeriodStart,
            PeriodEnd = draft.PeriodEnd,
            ContractId = lines.All(l => l.ContractId == draft.ContractId) ? draft.ContractId : null,
        };
        combined.Lines.AddRange(draft.Lines);
        combined.Lines.AddRange(lines);
        combined.Alerts.AddRange(draft.Alerts);
        return combined;
    }

    /// <summary>Which not-eligible lines can be banked and invoiced at their own dates and rate,
    /// told by the detector's wording.</summary>
    public static bool IsBankable(string? why) => why is not null &&
        (why.StartsWith(PastEndLead, StringComparison.Ordinal)
        || why.StartsWith(LateLead, StringComparison.Ordinal));

    /// <summary>Shifts locked after their dates were already invoiced on the same service authorisation.
    /// They are not on the invoice; the line and its alert let them be added or banked, at the dates
    /// and rate they were worked against.</summary>
    private static (InvoiceDraftLine Line, InvoiceDraftAlert Alert) LateLine(
        SilServiceLineInput sl, int saId, int? contractId, DateTime start, DateTime end,
        double rate, string invoicedOn, List<SilAppointmentInput> shifts)
    {
        var hours = Math.Round(shifts.Sum(a => a.Hours), 2);
        var line = new InvoiceDraftLine
        {
            ClientId = sl.ClientId,
            ClientName = sl.ClientName,
            Nhi = sl.Nhi,
            ServiceLineId = sl.ServiceLineId,
            ServiceDocumentId = saId,
            ContractId = contractId,
            SubjectLabel = sl.ServiceCode,
            LineStart = start,
            LineEnd = end,
            Volume = (decimal)hours,
            Rate = (decimal)rate,
            Amount = QuavavanInvoiceCalculator.Money(hours * rate),
            Disposition = InvoiceLineDisposition.NotEligible,
            Why = $"{LateLead}: {string.Join(", ", shifts.OrderBy(a => a.Start).Select(a => QuavavanInvoiceCalculator.Day(a.Start)).Distinct())}. " +
                $"{invoicedOn} invoiced {sl.ServiceCode} {QuavavanInvoiceCalculator.Day(start)} – {QuavavanInvoiceCalculator.Day(end)}; add them to this invoice, " +
                "or bank them for a later one, to invoice them there.",
            Appointments = [.. shifts.Select(a => (a.Id, (decimal)a.Hours))],
        };
        var alert = new InvoiceDraftAlert(sl.ClientId,
            $"{sl.ClientName} has {hours:0.00} hrs locked after {QuavavanInvoiceCalculator.Day(start)} – {QuavavanInvoiceCalculator.Day(end)} was invoiced",
            $"On {sl.ServiceCode}. {invoicedOn} invoiced these dates on the same service authorisation, so they are not invoiced again here. " +
            "Added to this invoice, or banked for a later one, they are invoiced at that line's dates and rate.")
        {
            HoursAffected = (decimal)hours,
            ServiceDocumentId = saId,
            Action = InvoiceAlertAction.BankForTopUp,
        };
        return (line, alert);
    }

    /// <summary>Why a line has no hours: no shifts, shifts not locked yet, shifts already processed,
    /// or locked shifts waiting on payroll.</summary>
    private static string NothingToBill(IReadOnlyList<SilAppointmentInput> all)
    {
        var shifts = all.Where(a => !a.IsSeriesPattern).ToList();
        // Series patterns are not counted as shifts, so a line with only patterns reads as having
        // no shifts.
        if (shifts.Count == 0)
            return NoShiftsLead + ", so there are no hours to bill.";
        var roster = shifts.Where(a => a.Status != AppointmentLocked).Sum(a => a.Hours);
        var processed = shifts.Where(a => a.Status == AppointmentLocked && a.Processed).Sum(a => a.Hours);
        var waitingOnPay = shifts.Where(a => a.Status == AppointmentLocked && !a.Processed && !a.PaidInPayroll)
            .Sum(a => a.Hours);
        // The unpaid wording applies only when no hours are unlocked and none are already
        // processed.
        if (waitingOnPay > 0 && roster <= 0 && processed <= 0)
            return $"{waitingOnPay:0.00}" + UnpaidLead;
        return roster > 0 && processed <= 0
            ? $"{roster:0.00} hrs of shifts in these dates are not locked yet, so none are invoiced."
            : processed > 0 && roster <= 0
                ? $"{processed:0.00} hrs of shifts in these dates are already processed, so they are not invoiced again."
                : roster > 0 && processed > 0
                    ? $"{roster:0.00} hrs of shifts in these dates are not locked yet and {processed:0.00} hrs are already processed, so none are invoiced."
                    : ShiftsNoHoursLead + ", so there is nothing to bill.";
    }

    /// <summary>A catch-up draft from a period's draft: the lines on the invoice and the bankable ones,
    /// and the alerts of their clients (and any move-to-live-service alert), without the already-invoiced,
    /// roster-hours and timesheet-difference alerts.</summary>
    public static InvoiceDraft CatchUp(InvoiceDraft period)
    {
        var lines = period.Lines.Where(l => l.Disposition == InvoiceLineDisposition.OnInvoice
            || (l.Disposition == InvoiceLineDisposition.NotEligible && IsBankable(l.Why))).ToList();
        var clients = lines.Select(l => l.ClientId).ToHashSet();
        var draft = new InvoiceDraft
        {
            Stream = InvoiceStream.Sil,
            PeriodStart = period.PeriodStart,
            PeriodEnd = period.PeriodEnd,
            ContractId = lines.Where(l => l.Disposition == InvoiceLineDisposition.OnInvoice)
                .Select(l => l.ContractId).Distinct().ToList() is { Count: 1 } ids ? ids[0] : null,
        };
        draft.Lines.AddRange(lines);
        // Alerts without a client are always dropped. The three kinds are recognised by their
        // wording in What.
        draft.Alerts.AddRange(period.Alerts.Where(a => a.ClientId is { } id
            && (clients.Contains(id) || a.Action == InvoiceAlertAction.MoveToLiveService)
            && !a.What.Contains(AlreadyInvoicedLead, StringComparison.Ordinal)
            && !a.What.Contains(RosterHoursLead, StringComparison.Ordinal)
            && !a.What.Contains(TimesheetDiffersLead, StringComparison.Ordinal)));
        return draft;
    }

    /// <summary>
    /// One top-up line per client, service line, service authorisation and contract among the given lines,
    /// for the banked excess still available, in 0.25h steps, at the original line's dates and rate.
    /// </summary>
    public static InvoiceDraft BuildTopUp(DateTime periodStart, DateTime periodEnd, int? contractId,
        IEnumerable<InvoiceDraftLine> originalLines, Func<SilBankKey, double> availableExcess)
    {
        var draft = new InvoiceDraft
        {
            Stream = InvoiceStream.Sil,
            PeriodStart = periodStart,
            PeriodEnd = periodEnd,
            ContractId = contractId,
        };
        var seen = new HashSet<SilBankKey>();
        foreach (var line in originalLines)
        {
            // A line without a service line or authorisation cannot be keyed, so it gets no
            // top-up.
            if (line.ServiceLineId is not { } serviceLineId || line.ServiceDocumentId is not { } saId)
                continue;
            var key = new SilBankKey(line.ClientId, serviceLineId, saId, line.ContractId);
            // Several lines share one bank key, and the bank is drawn once per key.
            if (!seen.Add(key))
                continue;
            // The available excess is rounded down to a quarter hour. For example, 2.6 gives 2.5.
            var hours = Math.Floor(availableExcess(key) * 4) / 4;
            if (hours <= 0)
                continue;
            // When a line has no rate, the amount comes out as 0.
            var rate = (double)line.Rate.GetValueOrDefault();
            draft.Lines.Add(new InvoiceDraftLine
            {
                ClientId = line.ClientId,
                ClientName = line.ClientName,
                Nhi = line.Nhi,
                ServiceLineId = serviceLineId,
                ServiceDocumentId = saId,
                ContractId = line.ContractId,
                SubjectLabel = line.SubjectLabel,
                LineStart = line.LineStart,
                LineEnd = line.LineEnd,
                Volume = (decimal)hours,
                Rate = line.Rate,
                Amount = QuavavanInvoiceCalculator.Money(hours * rate),
                Disposition = InvoiceLineDisposition.OnInvoice,
                Why = "Banked excess hours, invoiced as a top-up",
            });
        }
        return draft;
    }

    /// <summary>Splits the period among overlapping service authorisations: each stretch of days goes to
    /// the highest-id authorisation covering it, and adjacent stretches of the same one are joined.</summary>
    public static List<(SilAuthorisationInput Sa, DateTime Start, DateTime End)> ResolveOverlappingSas(
        List<SilAuthorisationInput> sas, DateTime periodStart, DateTime periodEnd)
    {
        // With one authorisation, its dates are clamped to the period. With none, the list is
        // empty.
        if (sas.Count <= 1)
            return sas.Select(sa => (sa,
                sa.StartDate > periodStart ? sa.StartDate : periodStart,
                sa.EndDate < periodEnd ? sa.EndDate : periodEnd)).ToList();

        var bounds = new SortedSet<DateTime>();
        foreach (var sa in sas)
        {
            // Each start, and each day after an end, is a boundary. Consecutive boundaries then
            // bound stretches where the set of covering authorisations does not change.
            bounds.Add(sa.StartDate > periodStart ? sa.StartDate : periodStart);
            bounds.Add((sa.EndDate < periodEnd ? sa.EndDate : periodEnd).AddDays(1));
        }

        var points = bounds.ToList();
        var result = new List<(SilAuthorisationInput Sa, DateTime Start, DateTime End)>();
        for (var i = 0; i < points.Count - 1; i++)
        {
            var start = points[i];
            // The next boundary is exclusive, so the stretch ends the day before it.
            var end = points[i + 1].AddDays(-1);
            if (start > end) continue;
            var owner = sas
                .Where(sa => sa.StartDate <= start && sa.EndDate >= end)
                .OrderByDescending(sa => sa.Id)
                .FirstOrDefault();
            // Days no authorisation covers are skipped, which leaves a gap in the result.
            if (owner is null) continue;
            // A stretch is joined to the previous one only if it has the same owner and continues
            // from the very next day.
            if (result.Count > 0 && result[^1].Sa.Id == owner.Id && result[^1].End.AddDays(1) == start)
            {
                result[^1] = (result[^1].Sa, result[^1].Start, end);
                continue;
            }
            result.Add((owner, start, end));
        }
        return result;
    }

    /// <summary>The weeks (Monday to Sunday) a service authorisation covers in the period, cut at the exit
    /// date, split where the pricing contract changes.</summary>
    public static List<(DateTime From, DateTime To, int? TermId, Term? Term)> ComputeSegments(
        DateTime periodStart, DateTime periodEnd, DateTime saStart, DateTime saEnd,
        IReadOnlyList<Term> contracts, DateTime? exitDate)
    {
        var from = periodStart > saStart ? periodStart : saStart;
        var to = periodEnd < saEnd ? periodEnd : saEnd;
        // A missing exit date, or one at MinValue, is ignored, and so is one on or after the
        // clamped end.
        if (exitDate is { } exit && exit > DateTime.MinValue && exit < to)
            to = exit;
        if (from > to)
            return [];
        // The range is widened to whole Monday–Sunday weeks. As a result, segments can begin
        // before the period or end after it.
        from = QuavavanInvoiceCalculator.Monday(from);
        to = NextSunday(to);
        if (from > to)
            return [];

        var segments = new List<(DateTime From, DateTime To, int? TermId, Term? Term)>();
        foreach (var span in ContractRules.Price(contracts, from, to))
        {
            // Spans of the same contract are merged only when they are back to back, so a rate
            // change inside one term does not split a segment.
            if (segments.Count > 0 && segments[^1].TermId == span.ContractId && segments[^1].To.AddDays(1) == span.From)
            {
                var last = segments[^1];
                last.To = span.To;
                segments[^1] = last;
                continue;
            }
            segments.Add((span.From, span.To, span.ContractId,
                contracts.FirstOrDefault(t => t.ContractId == span.ContractId)));
        }
        return segments;
    }

    // ── Helpers ────────────────────────────────────────────────────────────

    private static float RateOn(Term? term, DateTime day) =>
        term is not null && ContractRules.InForce(term.Rates, day) is { } rate ? (float)rate.Rate : 0f;

    private sealed record Part(DateTime Start, DateTime End, float Rate, double Volume,
        double Excess, double Timesheet, List<SilAppointmentInput> Appointments);
    private sealed class Built
    {
        public int Number { get; init; }
        public SilServiceLineInput Line { get; init; } = null!;
        public int SaId { get; init; }
        public float WeeklyHours { get; init; }
        /// <summary><c>Contract_ID</c> the line is priced from; null when there's no contract.</summary>
        public int? ContractId { get; init; }
        public DateTime Start { get; init; }
        public DateTime End { get; init; }
        public double MaxAllowed { get; init; }
        public double Timesheet { get; set; }
        public double Volume { get; init; }
        public double Excess { get; set; }
        public float Rate { get; init; }
        /// <summary>The line whose excess hours this one carries; null for a line of its own.</summary>
        public Built? MovedFrom { get; init; }
        /// <summary>No contract covers these dates: no rate.</summary>
        public bool NoContract { get; init; }
        /// <summary>The contract term that prices these dates.</summary>
        public Term? Term { get; init; }
        public List<SilAppointmentInput> Appointments { get; init; } = [];
        public List<SilAppointmentInput> Shifts { get; init; } = [];
    }

    private static List<Part> Parts(Built b)
    {
        var single = new Part(b.Start, b.End, b.Rate, b.Volume, b.Excess, b.Timesheet, b.Appointments);
        // A move's excess wasn't banked where it was worked, so it isn't banked again here.
        if (b.NoContract || b.MovedFrom is not null || b.Term is null || b.Volume <= 0)
            return [single];
        // One part per rate the contract term has in force over the line's dates.
        var priced = ContractRules.Price([b.Term], b.Start, b.End);
        // A single rate, or none, over the dates keeps the line whole.
        if (priced.Count <= 1)
            return [single];
        var parts = new List<Part>();
        var remaining = b.Volume;
        // What the timesheet holds beyond the line's own shifts rides the first part.
        var deRounding = Math.Round(b.Timesheet - b.Appointments.Sum(a => a.Hours), 4);
        for (var i = 0; i < priced.Count; i++)
        {
            var span = priced[i];
            // A shift is owned by its starting day. Each part bills its shifts in 0.25h steps;
            // the last part takes what volume remains and the line's excess.
            var shifts = b.Appointments.Where(a => a.Start.Date >= span.From && a.Start.Date <= span.To).ToList();
            var hours = shifts.Sum(a => a.Hours);
            var last = i == priced.Count - 1;
            // Earlier parts are capped at their own shifts rounded up to a quarter hour. The last
            // part takes whatever volume is left, so the parts always sum to the line's volume.
            var volume = last ? remaining : Math.Min(remaining, Math.Ceiling(hours * 4) / 4);
            remaining -= volume;
            parts.Add(new Part(span.From, span.To, (float)(span.Rate ?? 0), volume, last ? b.Excess : 0,
                Math.Round(hours + (i == 0 ? Math.Max(0, deRounding) : 0), 4), shifts));
        }
        // Parts with no volume fold their shifts, excess and timesheet into the last part that has some.
        var live = parts.Where(p => p.Volume > 0).ToList();
        // If every part ended up with no volume, the unsplit line is used.
        if (live.Count == 0)
            return [single];
        var empty = parts.Where(p => p.Volume <= 0).ToList();
        if (empty.Count > 0)
            live[^1] = live[^1] with
            {
                Appointments = [.. live[^1].Appointments, .. empty.SelectMany(p => p.Appointments)],
                Excess = live[^1].Excess + empty.Sum(p => p.Excess),
                Timesheet = Math.Round(live[^1].Timesheet + empty.Sum(p => p.Timesheet), 4),
            };
        return live;
    }

    /// <summary>
    /// Full weeks a weekly cap runs over: at least one, since a service line ending inside its first
    /// week is still worth that week's hours, whole.
    /// </summary>
    public static double CountFullWeeks(DateTime start, DateTime end) =>
        Math.Max(1.0, Math.Ceiling((end - start).TotalDays + 1) / 7.0);

    // ── Period helpers ─────────────────────────────────────────────────────

    public static DateTime NextSunday(DateTime date)
    {
        // This counts days forward to Sunday, and a Sunday maps to itself. For example, from a
        // Wednesday (3) it is (0 − 3 + 7) % 7 = 4 days.
        var daysUntilSunday = ((int)DayOfWeek.Sunday - (int)date.DayOfWeek + 7) % 7;
        return date.Date.AddDays(daysUntilSunday);
    }

    /// <summary>The week after the last standard one extracted, else the most recent one closed before
    /// <paramref name="today"/>. Standard weeks are Monday–Sunday.</summary>
    public static (DateTime Start, DateTime End) NextPeriod(DateTime? lastStandardEnd, DateTime today)
    {
        if (lastStandardEnd is { } end)
        {
            // The next week starts the day after the last one extracted. The end is taken as
            // given, not checked to be a Sunday.
            var start = end.Date.AddDays(1);
            return (start, start.AddDays(6));
        }
        // When no standard week has been extracted yet, the week ending on the last Sunday before
        // today is used.
        var lastSunday = QuavavanInvoiceCalculator.PreviousSunday(today);
        return (lastSunday.AddDays(-6), lastSunday);
    }
}
