using System.Text.Json;
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Time;

namespace Raldalio.Core.Roster;

public static class AttendanceRules
{
    /// <summary>
    /// ClockSlackMinutes is the slack used by VerifyTap and LateSync alike.
    /// </summary>
    public const int ClockSlackMinutes = 2;

    public const int AnchorHeldDays = 7;

    public const string MeasuresPlacePrefix = "KindMeasuresPlace.";

    public const string GpsIsWrong = "GPS is wrong";

    /// <summary>
    /// BootCounter, Anchor, GpsTime and Receipt (the server's own arrival time) count as checked;
    /// DeviceOnly does not.
    /// </summary>
    private static bool Checked(ClockVerifiedBy? by)
        => by is ClockVerifiedBy.BootCounter or ClockVerifiedBy.Anchor or ClockVerifiedBy.GpsTime or ClockVerifiedBy.Receipt;

    public static string? NotClean(Attendance a, IReadOnlyCollection<Found> found,
        IEnumerable<ApptAttendanceEvent> live)
    {
        if (found.Count > 0)
        {
            return "Review has something to check";
        }

        if (a.In is null || a.Out is null)
        {
            return "Not checked in and out";
        }

        // Both ends pass the same checks in order, and the first failure is the one reported, so
        // the check-in reasons come before the check-out ones.
        foreach (var (e, place) in new[] { (a.In, a.InPlace), (a.Out, a.OutPlace) })
        {
            if (e.Source != AttendanceSource.Phone)
            {
                return "Not tapped on the phone";
            }

            if (!Checked(e.VerifiedBy))
            {
                // A time that could not be checked against the server's clock
                // is for a person to settle.
                return "Its time is not checked against Raldalio's clock";
            }

            if (LateSync(e))
            {
                return "Sent from the phone later than it was made";
            }

            if (e.MockLocation || place.MockLocation)
            {
                return "A mock location";
            }

            // A fix at exactly 0,0 counts as no fix, as HasFix reads it.
            if (!HasFix(place) || place.DistanceM is null)
            {
                return "Not measured from the shift's place";
            }
        }

        var live1 = live.ToList();
        if (live1.Any(e => e.Kind == AttendanceKind.Details || e.Kind == AttendanceKind.Explanation
            || e.Kind == AttendanceKind.Correction
            || (e.Kind == AttendanceKind.Withdraw && !SetAsideByExtend(e))))
        {
            // What the staff member said is for a person to read.
            return "The staff member said something for a person to read";
        }

        foreach (var fix in live1.Where(e => e.Kind == AttendanceKind.CheckIn
            || e.Kind == AttendanceKind.CheckOut))
        {
            // Only a positive amount counts; zero, a negative, or unreadable text passes.
            if (ReadNumber(fix.Payload, "extraKm") is { } km && km > 0)
            {
                return "Extra km to check";
            }

            if (ReadFlag(fix.Payload, "documentLater") || ReadFlag(fix.Payload, "documentNotWritable"))
            {
                return "A note or journal entry still to come";
            }
        }

        return null;
    }

    /// <summary>
    /// An extend is a manager's withdraw with a non-blank extendedTo string.
    /// </summary>
    public static bool SetAsideByExtend(ApptAttendanceEvent e) =>
        e.Kind == AttendanceKind.Withdraw && e.Source == AttendanceSource.ManagerEntry
            && !string.IsNullOrWhiteSpace(Read(e.Payload, "extendedTo"));

    private static bool ReadFlag(string? json, string key)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return false;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    public static Attendance Summarise(IEnumerable<ApptAttendanceEvent> events, RosterSettings? s = null)
    {
        var all = events.ToList();

        // A tap that was sent out and then unsent never happened.
        var withdrawn = all
            .Where(e => e.Kind == AttendanceKind.Withdraw)
            .Select(e => Read(e.Payload, "withdraws"))
            .OfType<string>()
            .ToHashSet();

        // A withdraw hides the event whose EventId it names; the withdraw itself stays live, which
        // NotClean reads.
        var live = all.Where(e => !withdrawn.Contains(e.EventId)).ToList();

        // Ordered by checked time, falling back to the device time, so the first check-in and the
        // last check-out span the visit.
        var ins = live.Where(e => e.Kind == AttendanceKind.CheckIn).OrderBy(Attendance.TimeOf).ToList();
        var outs = live.Where(e => e.Kind == AttendanceKind.CheckOut).OrderBy(Attendance.TimeOf).ToList();

        // The early reason is the last one given on a check-out or on the fix
        // drawn from a missed check-out.
        var early = live
            .Where(e => e.Kind is AttendanceKind.CheckOut or AttendanceKind.MissedCheckOutFix)
            .Select(e => e.Payload)
            .ToList()
            .Select(p => Read(p, "reason"))
            .LastOrDefault(r => !string.IsNullOrWhiteSpace(r));

        // The note is the last non-blank note on any live event, of any kind.
        var note = live.Select(e => Read(e.Payload, "note")).LastOrDefault(n => !string.IsNullOrWhiteSpace(n));

        var missedIn = live
            .Where(e => e.Kind is AttendanceKind.CheckOut or AttendanceKind.Correction)
            .Select(e => MissedInSaid(e.Payload))
            .LastOrDefault(w => w is not null);

        var inEvent = ins.FirstOrDefault();
        var outEvent = outs.LastOrDefault();

        return new Attendance(inEvent, outEvent, early, note, null, null, missedIn,
            ReadBool(outEvent?.Payload, "medicationConfirmed"), Read(outEvent?.Payload, "medicationNote"))
        {
            InFix = BetterFixFor(inEvent, live, s),
            OutFix = BetterFixFor(outEvent, live, s)
        };
    }

    public static string? MissedInSaid(string? payload)
    {
        var reason = Read(payload, "missedInReason");
        var told = ReadBool(payload, "toldManagerOrOffice");
        if (string.IsNullOrWhiteSpace(reason) && told is null)
        {
            return null;
        }

        var what = Read(payload, "missedInNote")?.Trim().TrimEnd('.');
        var said = new List<string>();

        if (!string.IsNullOrWhiteSpace(reason))
        {
            // A known reason is put in plain words; "Other" gives way to what
            // they wrote, and a reason we do not know passes through.
            var given = reason == "Other" && !string.IsNullOrWhiteSpace(what) ? null : AttendanceWindows.MissedInWords(reason) ?? reason;
            // Example: reason Other with note "Bus late." reads "Staff member said: Bus late".
            said.Add("Staff member said: " + (given is null ? what : string.IsNullOrWhiteSpace(what) ? given : given + ": " + what));
        }

        if (told == true)
        {
            // A toldWho that is blank but not empty still adds empty brackets after trimming.
            said.Add("Told their manager or the office" + (Read(payload, "toldWho") is { Length: > 0 } who ? " (" + who.Trim() + ")" : ""));
        }
        else if (told == false)
        {
            said.Add("Did not tell their manager or the office");
        }

        // Parts are joined with ". " and the caller adds no final full stop.
        return string.Join(". ", said);
    }

    /// <summary>
    /// The tap's better fix when the phone took one within the window and
    /// it is closer: less measured distance after each reading's own allowance.
    /// </summary>
    private static ApptAttendanceEvent? BetterFixFor(ApptAttendanceEvent? tap,
        IReadOnlyList<ApptAttendanceEvent> live, RosterSettings? s)
    {
        if (tap is null || s is null || s.BetterFixMinutes <= 0)
        {
            return null;
        }

        var at = Attendance.TimeOf(tap);
        var until = at.AddMinutes(s.BetterFixMinutes);

        // Only while that tap's state lasts: the place drawn from an
        // earlier tap is not the better fix for a later one.
        var next = live
            .Where(e => e.Kind is AttendanceKind.CheckIn or AttendanceKind.CheckOut && Attendance.TimeOf(e) > at)
            .Select(Attendance.TimeOf)
            .DefaultIfEmpty(DateTime.MaxValue)
            .Min();

        // A rough reading only stands in for a tap that had no fix or was
        // rough itself.
        var roughAllowed = !HasFix(tap) || Rough(tap.AccuracyM, s);
        var best = live
            .Where(e => e.Kind == AttendanceKind.BetterFix && HasFix(e) && Attendance.TimeOf(e) >= at
                && Attendance.TimeOf(e) <= until && Attendance.TimeOf(e) < next
                && (roughAllowed || !Rough(e.AccuracyM, s)))
            .OrderBy(e => Reach(e, s))
            .ThenBy(Attendance.TimeOf)
            .FirstOrDefault();

        // A better fix replaces a tap's own fix only when its reach is strictly smaller; a tap
        // with no fix takes any in-window fix. Ties keep the tap, and among fixes the smallest
        // reach wins, then the earliest.
        return best is null || HasFix(tap) && Reach(best, s) >= Reach(tap, s) ? null : best;
    }

    private static int Reach(ApptAttendanceEvent e, RosterSettings s) =>
        e.DistanceM is { } metres ? metres - Allowance(e.AccuracyM, s) : int.MaxValue;

    public static IReadOnlyList<Found> Exceptions(DateTime start, DateTime end, bool needsCheckIn,
        VisitOutcome? outcome, Attendance a, RosterSettings s, DateTime now, DateTime? nextCheckInAt = null, bool measuresPlace = true,
        bool inByShift = false, bool outByShift = false, bool noTimePenalty = false, bool medicationTick = false)
    {
        var found = new List<Found>();

        // When nobody was needed, a check-in or check-out still recorded is
        // said so it reaches the manager afterwards; the shift stands.
        if (NobodyNeeded(outcome))
        {
            // Any counts the raw record, not own, so a tap settled by another shift still reports
            // here.
            if (a.Any)
            {
                found.Add(new Found(ShiftException.AttendedDespiteOutcome, "Checked in, but the shift was recorded as not going ahead"));
            }

            return found;
        }

        if (!needsCheckIn)
        {
            return found;
        }

        // An hour settled by another tap answers for itself: only this
        // carer's own taps are scored here.
        var own = Own(a, inByShift, outByShift);

        if (own.In is { } inTap)
        {
            // Minutes are rounded as LateIn rounds them, so the words agree with the mark.
            // Example: 5.5 minutes late reads 6.
            var mins = (int)Math.Round((Attendance.TimeOf(inTap) - start).TotalMinutes);

            // With no time penalty lateness is not marked; the place may
            // still be.
            if (!noTimePenalty && LateIn(start, own, s))
            {
                found.Add(new Found(ShiftException.LateIn, $"Checked in {Minutes(mins)} late"));
            }

            if (measuresPlace)
            {
                // The fix place is measured, so a better fix from Summarise stands in for the
                // tap's own reading.
                AddPlace(found, own.InPlace!, s, ShiftException.FarIn, ShiftException.NoGpsIn, "check-in");
            }
        }

        if (own.Out is { } outTap)
        {
            var stopped = Attendance.TimeOf(outTap);

            if (measuresPlace)
            {
                AddPlace(found, own.OutPlace!, s, ShiftException.FarOut, ShiftException.NoGpsOut, "check-out");
            }

            if (own.EarlyReason is { } reason)
            {
                // What the person said leaving is shown; a given reason
                // takes the place of the early mark.
                found.Add(new Found(ShiftException.EarlyFinishReason, $"Staff member said: {Plain(reason)}"));
            }
            else if (!noTimePenalty && EarlyOut(end, own, s))
            {
                found.Add(new Found(ShiftException.EarlyOut, $"Checked out {Minutes((int)Math.Round((end - stopped).TotalMinutes))} early"));
            }

            // A late stay is marked even when there is no time penalty.
            if ((stopped - end).TotalMinutes > s.ReviewLateOutMinutes)
            {
                found.Add(new Found(ShiftException.LateOut, $"Checked out {Minutes((int)Math.Round((stopped - end).TotalMinutes))} after the end"));
            }

            // Medication left unticked is flagged with whatever note was given.
            if (medicationTick && own.MedicationConfirmed == false)
            {
                found.Add(new Found(ShiftException.MedicationNotTaken,
                    own.MedicationNote is { Length: > 0 } n ? $"Medication not confirmed. Staff member said: {Plain(n)}" : "Medication not confirmed, and no note was given"));
            }
        }

        AddPhoneFacts(found, start, own, s);

        // Before the end, a missing check-in is never marked, so the early return keeps taps that
        // are still due from being flagged.
        if (now < end)
        {
            // Before the end, a check-out is only missing once the next
            // visit has checked in.
            if (!outByShift && ClosedByNextCheckIn(a, s, nextCheckInAt))
            {
                found.Add(new Found(ShiftException.NoCheckOut, "No check-out"));
            }

            return found;
        }

        // The missing checks read the whole record a, not own, so a time settled by another shift
        // is handled by the inByShift and outByShift switches instead.
        var noIn = !inByShift && a.In is null;
        // A missing check-out counts only once the visit had no check-in, or once CheckOutMissed
        // says time ran out or the next visit closed it.
        var noOut = !outByShift && a.Out is null && (a.In is null || CheckOutMissed(end, a, s, now, nextCheckInAt));

        if (noIn && noOut)
        {
            found.Add(new Found(ShiftException.NoAttendance,
                a.MissedIn is { } w ? $"No check-in or check-out. {w}" : "No check-in or check-out"));
        }
        else if (noIn)
        {
            found.Add(new Found(ShiftException.NoCheckIn,
                a.MissedIn is { } w ? $"No check-in. {w}" : "No check-in"));
        }
        else if (noOut)
        {
            found.Add(new Found(ShiftException.NoCheckOut, "No check-out"));
        }

        return found;
    }

    /// <summary>
    /// The part of the record this carer's own taps made when another tap
    /// settles the check-in or the check-out: what was settled elsewhere is
    /// not scored here.
    /// </summary>
    public static Attendance Own(Attendance a, bool inByShift, bool outByShift) =>
        (inByShift || outByShift) ? a with
        {
            In = inByShift ? null : a.In, InFix = inByShift ? null : a.InFix,
            Out = outByShift ? null : a.Out, OutFix = outByShift ? null : a.OutFix,
            EarlyReason = outByShift ? null : a.EarlyReason,
            // A medication tick is a carer's own finish-time entry, so it
            // goes with the finish it belongs to.
            MedicationConfirmed = outByShift ? null : a.MedicationConfirmed, MedicationNote = outByShift ? null : a.MedicationNote
        } : a;

    public static bool CheckOutMissed(DateTime end, Attendance a, RosterSettings s, DateTime now, DateTime? nextCheckInAt = null) =>
        a.In is not null && a.Out is null
            && (now >= end.AddMinutes(s.NoCheckOutMinutes) || ClosedByNextCheckIn(a, s, nextCheckInAt));

    /// <summary>True when the carer's next visit checked in after this one's check-in while
    /// it has no check-out (the switch is on): the check-out is read as missed then.</summary>
    private static bool ClosedByNextCheckIn(Attendance a, RosterSettings s, DateTime? nextCheckInAt) =>
        s.CheckOutMissedOnNextCheckIn
            && a is { In: { } inTap, Out: null }
            && nextCheckInAt is { } next
            && next > Attendance.TimeOf(inTap);

    /// <summary>
    /// Where a check-in or check-out was made against the shift's place: a
    /// manager's entry is not measured, a tap with no fix says so, and a
    /// reading too rough to judge is said as uncertain rather than far.
    /// </summary>
    private static void AddPlace(List<Found> found, ApptAttendanceEvent e, RosterSettings s, ShiftException far,
        ShiftException noGps, string what)
    {
        // A manager's entry is never measured or marked as missing a fix.
        if (e.Source == AttendanceSource.ManagerEntry)
        {
            return;
        }

        // A tap made on a computer is said plainly.
        if (!HasFix(e) && e.Source == AttendanceSource.Computer)
        {
            found.Add(new Found(noGps, $"No GPS fix at {what}: made on a computer"));
            return;
        }

        if (!HasFix(e))
        {
            found.Add(new Found(noGps, $"No GPS fix at {what}"));
            return;
        }

        // Rough is checked first, so a rough and beyond reading is always said as uncertain, never
        // far.
        if (UncertainTap(e, s))
        {
            found.Add(new Found(noGps, $"Location uncertain at {what}: the phone was only accurate to {Metres(e.AccuracyM!.Value)}"));
        }
        else if (FarTap(e, s))
        {
            found.Add(new Found(far, $"{(what == "check-in" ? "Checked in" : "Checked out")} {Metres(e.DistanceM!.Value)} from the place"));
        }
    }

    private static bool NobodyNeeded(VisitOutcome? outcome) =>
        outcome is >= VisitOutcome.CancelledWithNotice and <= VisitOutcome.NotDelivered;

    /// <summary>
    /// A fix needs both coordinates, and 0,0 together is taken as none.
    /// </summary>
    private static bool HasFix(ApptAttendanceEvent e) => e.Lat is not null && e.Lng is not null && (e.Lat != 0 || e.Lng != 0);

    /// <summary>
    /// A tap far enough from the pin that it is confirmed as not there:
    /// over the limit though the phone doubted nothing.
    /// </summary>
    public static bool FarTap(ApptAttendanceEvent? e, RosterSettings s) =>
        e is not null && HasFix(e) && e.DistanceM is { } metres && Far(metres, e.AccuracyM, s);

    /// <summary>
    /// A tap far enough out, read past its own allowance, that where they
    /// actually were cannot be confirmed.
    /// </summary>
    public static bool UncertainTap(ApptAttendanceEvent? e, RosterSettings s) =>
        e is not null && HasFix(e) && e.DistanceM is { } metres && Uncertain(metres, e.AccuracyM, s);

    public static bool EarlyOut(DateTime end, Attendance a, RosterSettings s) =>
        a.Out is { } o && (end - Attendance.TimeOf(o)).TotalMinutes > s.ReviewEarlyOutMinutes;

    public static Verdicts Verdict(DateTime start, DateTime end, bool needsCheckIn, VisitOutcome? outcome, Attendance a,
        RosterSettings s, bool measuresPlace = true, bool inByShift = false, bool outByShift = false,
        bool noTimePenalty = false)
    {
        if (NobodyNeeded(outcome) || !needsCheckIn)
        {
            return Verdicts.None;
        }

        a = Own(a, inByShift, outByShift);

        return new Verdicts(
            !noTimePenalty && LateIn(start, a, s),
            !noTimePenalty && EarlyOut(end, a, s),
            measuresPlace && FarTap(a.InPlace, s),
            measuresPlace && FarTap(a.OutPlace, s));
    }

    public static VisitOutcome? ProposedOutcome(Attendance a)
    {
        if (SaidUnwell(a))
        {
            return VisitOutcome.LeftEarly;
        }

        if (AttendanceWindows.StaffLeft(a.EarlyReason))
        {
            return VisitOutcome.LeftEarly;
        }

        // Only a reason with no plain reading here is searched for words; matching is on lower
        // case, and the order decides when several words appear.
        var r = (a.EarlyReason ?? "").ToLowerInvariant();
        if (r.Contains("not home"))
        {
            return VisitOutcome.ClientNotHome;
        }

        if (r.Contains("refused"))
        {
            return VisitOutcome.ClientRefused;
        }

        if (r.Contains("ended") || r.Contains("early"))
        {
            return VisitOutcome.EndedEarly;
        }

        return null;
    }

    /// <summary>
    /// The carer said they were unwell rather than choosing another reason
    /// for leaving. Suggested, never forced – the manager confirms the
    /// outcome.
    /// </summary>
    public static bool SaidUnwell(Attendance a) =>
        string.Equals(a.EarlyReason?.Trim(), "Staff Member Unwell", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Where the visit ran to, rounded up to the next quarter from the start
    /// (at least one) and never past the planned end.
    /// </summary>
    public static DateTime ProposedCut(DateTime start, DateTime end, Attendance a)
    {
        var stopped = a.Out is { } o ? Attendance.TimeOf(o) : end;
        // Rounding up by quarters from the start, with at least one quarter. Example: start 9:00,
        // check-out 9:20, end 10:00 gives 9:30; a check-out at 8:55 still gives 9:15.
        var quarters = Math.Ceiling((stopped - start).TotalMinutes / 15d);
        // The cut is held at the planned end, so a late check-out proposes the end itself.
        var cut = start.AddMinutes(Math.Max(1d, quarters) * 15d);
        return cut > end ? end : cut;
    }

    /// <summary>
    /// Where the visit's end is proposed: a carer who said they were unwell
    /// is cut where the check-out is, when the review rules give such a cut.
    /// </summary>
    public static DateTime ProposedCutOf(DateTime start, DateTime end, Attendance a) =>
        (SaidUnwell(a) && a.Out is { } o && ReviewRules.CheckOutCut(start, end, Attendance.TimeOf(o)) is { } cut) ? cut : ProposedCut(start, end, a);

    /// <summary>
    /// The ends a visit may be cut at: the quarters between the start and
    /// the planned end.
    /// </summary>
    public static IReadOnlyList<DateTime> CutChoices(DateTime start, DateTime end)
    {
        var cuts = new List<DateTime>();
        // Quarters count from the start, so an end that is not a whole number of quarters is not
        // offered; a visit under 15 minutes has no choices.
        for (var t = start.AddMinutes(15); t <= end; t = t.AddMinutes(15))
        {
            cuts.Add(t);
        }

        return cuts;
    }

    /// <summary>
    /// A planned shift that has ended waits for review.
    /// </summary>
    public static bool AwaitsReview(ShiftState state, DateTime end, DateTime now) =>
        state == ShiftState.Planned && end <= now;

    /// <summary>
    /// Whether a flag is about the carer's position, as against the support
    /// given (a late arrival, leaving early).
    /// </summary>
    public static bool IsPlaceEvidence(ShiftException code) =>
        code is ShiftException.FarIn or ShiftException.FarOut or ShiftException.NoGpsIn or ShiftException.NoGpsOut
            or ShiftException.MockLocation;

    /// <summary>True when a tap was taken beyond the limit and the phone's reading was not
    /// rough: such a tap is a measurement that it was not there.</summary>
    public static bool Far(int metres, short? accuracy, RosterSettings s) => Beyond(metres, accuracy, s) && !Rough(accuracy, s);

    /// <summary>True when a tap was taken beyond the limit but the phone's reading was rough:
    /// there is no measurement either way, only the phone's word.</summary>
    public static bool Uncertain(int metres, short? accuracy, RosterSettings s) => Beyond(metres, accuracy, s) && Rough(accuracy, s);

    /// <summary>The phone's own accuracy was worse than the far limit, so it was in no
    /// position to argue the distance either way.</summary>
    public static bool Rough(short? accuracy, RosterSettings s) => accuracy is { } a && a > s.ReviewFarMetres;

    /// <summary>
    /// Beyond compares distance after the allowance to the far limit. Example: limit 100, allowance
    /// cap 50, 170 m at accuracy 80 gives 170 - 50 = 120, which is beyond.
    /// </summary>
    private static bool Beyond(int metres, short? accuracy, RosterSettings s) => metres - Allowance(accuracy, s) > s.ReviewFarMetres;

    /// <summary>
    /// The allowance is the phone's accuracy clamped to between zero and the allowance setting; a
    /// negative setting counts as zero, and a missing accuracy gives no allowance.
    /// </summary>
    private static int Allowance(short? accuracy, RosterSettings s) =>
        Math.Clamp(accuracy == null ? 0 : accuracy.Value, 0, Math.Max(0, s.ReviewAccuracyAllowanceMetres));

    public static bool LateIn(DateTime start, Attendance a, RosterSettings s)
        => a.In is { } i && (int)Math.Round((Attendance.TimeOf(i) - start).TotalMinutes) > s.ReviewLateInMinutes;

    /// <summary>
    /// How check-ins here have landed against the pin, for a person to read.
    /// </summary>
    public static string? PlaceWords(int far, int all, RosterSettings s) =>
        all <= 0 ? null : ReviewRules.PinDoubtful(far, all)
            ? $"{far} of {all} check-ins here in 12 weeks landed over {s.ReviewFarMetres} m from the pin"
            : $"{all - far} of {all} check-ins here in 12 weeks landed within {s.ReviewFarMetres} m of the pin";

    public static (int Late, int Worked) LateFigure(IEnumerable<(DateTime Start, Attendance A)> visits, RosterSettings s)
    {
        var worked = visits.Where(v => v.A.In is not null).ToList();
        // Only visits with a check-in count as worked.
        return (worked.Count(v => LateIn(v.Start, v.A, s)), worked.Count);
    }

    /// <summary>How the team's own record reads over the same window:
    /// the typical worker's (the middle one) late share and shifts-worked
    /// count.</summary>
    public static (int Late, int Worked)? Typical(IEnumerable<(int Late, int Worked)> workers)
    {
        // Workers with no shifts are dropped, since their share would divide by zero. Ties on the
        // share sort by fewer shifts first.
        var rows = workers.Where(w => w.Worked > 0).OrderBy(w => (double)w.Late / w.Worked).ThenBy(w => w.Worked).ToList();
        // The middle row rounds down on an even count. Example: four workers take the second.
        return rows.Count == 0 ? null : rows[(rows.Count - 1) / 2];
    }

    public static string? LateFigureWords((int Late, int Worked) mine, (int Late, int Worked)? team)
        => mine.Worked == 0 ? null
            : $"Late {mine.Late} of {mine.Worked} shift{(mine.Worked == 1 ? "" : "s")}"
                + (team is { } t ? $" · team typical {t.Late} of {t.Worked}" : "");

    public static decimal? ExtraKmClaimed(Attendance a) =>
        ReadNumber(a.Out?.Payload, "extraKm") is { } km && km > 0 ? km : null;

    /// <summary>
    /// Whole hours drop the minutes. Example: 60 reads "1 h" and 75 reads "1 h 15 min".
    /// </summary>
    private static string Minutes(int m) => m >= 60 ? $"{m / 60} h {m % 60} min".Replace(" 0 min", "") : $"{m} min";

    /// <summary>
    /// Example: 1250 reads "1.3 km" and 1000 reads "1 km".
    /// </summary>
    private static string Metres(int m) => m < 1000 ? $"{m} m" : $"{m / 1000.0:0.#} km";

    private static string Plain(string reason) => reason
        .Replace("Client Ended Support", "client ended early")
        .Replace("Client Not Home", "client not home")
        .Replace("Client Refused Support", "client refused")
        .Replace("Staff Member Unwell", "they were unwell")
        .Replace("Staff Had To Leave", "they had to leave");

    private static string? Read(string? json, string key)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static bool? ReadBool(string? json, string key)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty(key, out var v) && v.ValueKind is JsonValueKind.True or JsonValueKind.False
                ? v.GetBoolean() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static decimal? ReadNumber(string? json, string key)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object || !doc.RootElement.TryGetProperty(key, out var v))
            {
                return null;
            }

            if (v.ValueKind == JsonValueKind.Number && v.TryGetDecimal(out var n))
            {
                return n;
            }

            // Text numbers are read in the invariant culture, so "1.5" parses the same everywhere.
            return v.ValueKind == JsonValueKind.String && decimal.TryParse(v.GetString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var sn) ? sn : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// A place the staff member gave on a tap: a booked place, an address
    /// with coordinates, or both.
    /// </summary>
    public sealed record SaidPlace(ApptAttendanceEvent Tap, int? PlaceId, string? Address, decimal? Latitude, decimal? Longitude);

    /// <summary>
    /// The addresses the staff member gave at check-in and check-out on taps
    /// not withdrawn: only an address with coordinates and no booked place.
    /// </summary>
    public static IReadOnlyList<GivenAddress> GivenAddresses(IEnumerable<ApptAttendanceEvent> events)
    {
        var said = Said(events);

        // One address given for both is said once, for the visit, rather
        // than twice.
        var atIn = Given(said.Started, "Given at check-in");
        var atOut = Given(said.Finished, "Given at check-out");
        // Only two matching addresses merge; the merged one keeps the check-in tap.
        return atIn is not null && atOut is not null && SameAddress(atIn.Address, atOut.Address)
            ? [atIn with { Words = "Given at check-in and check-out" }]
            : new[] { atIn, atOut }.OfType<GivenAddress>().ToList();
    }

    private static GivenAddress? Given(SaidPlace? said, string words) =>
        said is { PlaceId: null, Address: { } address, Latitude: { } latitude, Longitude: { } longitude }
            ? new GivenAddress(said.Tap, words, address, latitude, longitude)
            : null;

    /// <summary>
    /// The one address match that reads the same on every screen: one space or
    /// comma cannot tell two addresses apart.
    /// </summary>
    private static bool SameAddress(string a, string b)
    {
        // Case, commas and runs of spaces are ignored. Example: "1 High St, Town" matches "1 high
        // st town".
        static string Key(string s) => string.Join(' ', s.ToLowerInvariant().Replace(",", " ").Split(' ', StringSplitOptions.RemoveEmptyEntries));

        return Key(a) == Key(b);
    }

    /// <summary>When a tap was placed, as far as can be checked, and how.</summary>
    public sealed record TapClock(DateTime? VerifiedAtUtc, ClockVerifiedBy By);

    /// <summary>
    /// What the server can tell of a tap's time. A computer's tap is when
    /// Raldalio took it. An anchor held by the phone against the server's
    /// clock is taken when it is recent enough. A held tap whose own clock
    /// reads earlier than its arrival, beyond the slack, cannot be checked;
    /// otherwise the arrival time stands.
    /// </summary>
    public static TapClock VerifyTap(DateTime receivedUtc, DateTime? deviceUtc, DateTime? anchoredUtc,
        bool computer, bool held = false)
    {
        if (computer)
        {
            return new TapClock(receivedUtc, ClockVerifiedBy.Receipt);
        }

        // An anchor is taken only when it reads no later than the tap's
        // arrival (give or take the slack) and no older than a week.
        if (anchoredUtc is { } a && a <= receivedUtc.AddMinutes(ClockSlackMinutes) && a >= receivedUtc.AddDays(-AnchorHeldDays))
        {
            return new TapClock(a, ClockVerifiedBy.Anchor);
        }

        // Only a held tap is judged on its device clock; one reading more than the slack before
        // its arrival has no checked time and carries DeviceOnly.
        if (held && deviceUtc is { } d && d < receivedUtc.AddMinutes(-ClockSlackMinutes))
        {
            return new TapClock(null, ClockVerifiedBy.DeviceOnly);
        }

        return new TapClock(receivedUtc, ClockVerifiedBy.Receipt);
    }

    /// <summary>A tap that reached the server more than the slack after its checked time was sent
    /// later than it was made. A time taken from the receipt itself cannot be late.</summary>
    public static bool LateSync(ApptAttendanceEvent e) =>
        e.VerifiedAt is { } o && e.VerifiedBy != ClockVerifiedBy.Receipt && NzClock.FromUtc(e.ReceivedAt) - o > TimeSpan.FromMinutes(ClockSlackMinutes);

    private static void AddPhoneFacts(List<Found> found, DateTime start, Attendance a, RosterSettings s)
    {
        // A check-in before the window opens is marked by its minutes before the start.
        if (a.In is { } i && Attendance.TimeOf(i) < start.AddMinutes(-s.CheckInOpensMinutes))
        {
            found.Add(new Found(ShiftException.EarlyIn, $"Checked in {Minutes((int)Math.Round((start - Attendance.TimeOf(i)).TotalMinutes))} before the start"));
        }

        var mockIn = Mocked(a.In) || Mocked(a.InFix);
        var mockOut = Mocked(a.Out) || Mocked(a.OutFix);
        if (mockIn || mockOut)
        {
            found.Add(new Found(ShiftException.MockLocation, $"Location at {Ends(mockIn, mockOut)} came from a mock location app"));
        }

        var noClockIn = Unchecked(a.In);
        var noClockOut = Unchecked(a.Out);
        if (noClockIn || noClockOut)
        {
            found.Add(new Found(ShiftException.ClockUnverified, $"The {Ends(noClockIn, noClockOut)} time is from the phone's own clock: it was sent later and could not be checked"));
        }
    }

    /// <summary>
    /// Only a phone's tap can be marked mock or unchecked.
    /// </summary>
    private static bool Mocked(ApptAttendanceEvent? e) => e is not null && e.MockLocation && e.Source == AttendanceSource.Phone;

    private static bool Unchecked(ApptAttendanceEvent? e) => e?.VerifiedBy == ClockVerifiedBy.DeviceOnly && e.Source == AttendanceSource.Phone;

    private static string Ends(bool atIn, bool atOut) => atIn && atOut ? "check-in and check-out" : atIn ? "check-in" : "check-out";

    public static string MeasuresPlaceKey(int kindId) =>
        MeasuresPlacePrefix + kindId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Whether a kind of shift measures the place on the given date: the
    /// latest setting in force decides, and with none it does.
    /// </summary>
    public static bool MeasuresPlace(IEnumerable<ApptSetting> rows, int kindId, DateTime date)
    {
        var key = MeasuresPlaceKey(kindId);
        var row = rows
            .Where(r => r.Key == key && r.EffectiveFrom.Date <= date.Date)
            .OrderByDescending(r => r.EffectiveFrom)
            .FirstOrDefault();

        // With no row in force the place is measured; any nonzero value also measures.
        return row is null || row.IntValue != 0;
    }

    /// <summary>
    /// The last place given for the check-in and for the check-out, on taps
    /// not withdrawn, in the order they were made.
    /// </summary>
    public static SaidPlaces Said(IEnumerable<ApptAttendanceEvent> events)
    {
        var all = events.ToList();

        var withdrawn = all
            .Where(e => e.Kind == AttendanceKind.Withdraw)
            .Select(e => Read(e.Payload, "withdraws"))
            .OfType<string>()
            .ToHashSet();

        SaidPlace? started = null;
        SaidPlace? finished = null;
        AttendanceKind? lastTap = null;

        // Ties on time fall back to Id, so the last-said place is stable.
        foreach (var e in all.Where(e => !withdrawn.Contains(e.EventId)).OrderBy(Attendance.TimeOf).ThenBy(e => e.Id))
        {
            if (e.Kind is AttendanceKind.CheckIn or AttendanceKind.CheckOut)
            {
                lastTap = e.Kind;
            }

            // Details go with the tap before them; a correction or a missed
            // check-out fix speaks for the check-out.
            AttendanceKind? end = e.Kind switch
            {
                AttendanceKind.CheckIn or AttendanceKind.CheckOut => e.Kind,
                AttendanceKind.Details => lastTap,
                AttendanceKind.Correction or AttendanceKind.MissedCheckOutFix => AttendanceKind.CheckOut,
                _ => null
            };

            if (end is not null && SaysWhere(e, out var place))
            {
                if (end == AttendanceKind.CheckIn)
                {
                    started = place;
                }
                else
                {
                    finished = place;
                }
            }
        }

        return new SaidPlaces(started, finished);
    }

    private static bool SaysWhere(ApptAttendanceEvent e, out SaidPlace? place)
    {
        place = null;
        var json = e.Payload;
        if (string.IsNullOrWhiteSpace(json))
        {
            return false;
        }

        // Saying the GPS was wrong, with no place, clears what was said before.
        if (string.Equals(Read(json, "whereReason")?.Trim(), GpsIsWrong, StringComparison.OrdinalIgnoreCase))
        {
            // True with a null place, so the caller writes null over the earlier place.
            return true;
        }

        var address = Read(json, "proposedAddress")?.Trim() is { Length: > 0 } trimmed ? trimmed : null;
        var latitude = ReadNumber(json, "proposedLatitude");
        var longitude = ReadNumber(json, "proposedLongitude");
        var pinned = address is not null && AttendanceWindows.HasFix(latitude, longitude);

        // The place id must be a positive whole number that fits in an int; 2.5 or 0 is ignored.
        if (ReadNumber(json, "proposedPlaceId") is { } id && id > 0 && id <= int.MaxValue && id == Math.Floor(id))
        {
            place = pinned
                ? new SaidPlace(e, (int)id, address, latitude, longitude)
                : new SaidPlace(e, (int)id, null, null, null);
            return true;
        }

        if (!pinned)
        {
            return false;
        }

        place = new SaidPlace(e, null, address, latitude, longitude);
        return true;
    }

    /// <summary>
    /// True when the booked place was given along with an address whose
    /// coordinates lie further than the limit from that place.
    /// </summary>
    public static bool SaidAddressOverPlace(SaidPlace? said, int? bookedPlaceId, decimal? placeLatitude, decimal? placeLongitude,
        int farMetres) =>
        said is { PlaceId: { } placeId, Address: not null, Latitude: { } latitude, Longitude: { } longitude }
            && placeId == bookedPlaceId
            && AttendanceWindows.DistanceMetres(latitude, longitude, placeLatitude, placeLongitude) is { } metres
            && metres > farMetres;

    public sealed record Attendance(ApptAttendanceEvent? In, ApptAttendanceEvent? Out, string? EarlyReason, string? Note,
        ApptAttendanceEvent? InFix = null, ApptAttendanceEvent? OutFix = null, string? MissedIn = null,
        bool? MedicationConfirmed = null, string? MedicationNote = null)
    {
        public bool Any => In is not null || Out is not null;

        /// <summary>
        /// The better fix, when there is one, stands in for the tap's place.
        /// </summary>
        public ApptAttendanceEvent? InPlace => InFix ?? In;

        public ApptAttendanceEvent? OutPlace => OutFix ?? Out;

        /// <summary>
        /// The checked time wins; a tap with none falls back to the phone's time.
        /// </summary>
        public static DateTime TimeOf(ApptAttendanceEvent e) => e.VerifiedAt ?? e.DeviceAt;
    }

    public sealed record Found(ShiftException Code, string Text);

    public sealed record Verdicts(bool InLate, bool OutEarly, bool InFar, bool OutFar)
    {
        public static readonly Verdicts None = new(false, false, false, false);
    }

    public sealed record GivenAddress(ApptAttendanceEvent Tap, string Words, string Address, decimal Latitude, decimal Longitude);

    public sealed record SaidPlaces(SaidPlace? Started, SaidPlace? Finished)
    {
        public static readonly SaidPlaces None = new(null, null);
    }
}
