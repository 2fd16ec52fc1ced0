using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Checking in and out of a shift, as the person working it is asked for it.
/// Phrases and rules only, no markup, so every page and a test read the same words.
/// </summary>
public static class AttendanceFlow
{
    public const string AddedAfterCheckIn = "This shift was added after its check-in time, so no check-in was needed. You can still check out.";

    public const string MedicationTickLabel = "The client took their supervised medication correctly";

    public const string MedicationNoteAsk = "Say why the medication was not taken. It goes to the client's notes, and your manager reads it.";

    public const string StaffLeftPayWords = "You are paid up to when you check out. The rest of the shift is not paid.";

    public static readonly IReadOnlyList<string> CannotComeWords
        = ["Sick", "Car problem", "Family emergency", "Transport issue", "Something else"];

    public const string CannotComeReasonAsk = "Say why you cannot come.";

    public static readonly IReadOnlyList<int> EtaChoices = [5, 10, 15, 30, 45, 60, 90, 120];

    /// <summary>
    /// Why no location is sent from a computer.
    /// </summary>
    public const string ComputerNoFix = "On a computer";

    /// <summary>
    /// How many times the same tap is sent. Its id is kept between tries, so a
    /// tap that reached the server but whose answer was lost is recognised, not
    /// answered with "already checked in".
    /// </summary>
    public const int Attempts = 3;

    /// <summary>
    /// The bases offered when a shift's times are entered from this page.
    /// </summary>
    public static readonly IReadOnlyList<AttendanceBasis> EntryBases
        = [AttendanceBasis.Mine, AttendanceBasis.Documented, AttendanceBasis.Recorded];

    /// <summary>What is said when the times are kept, and how they are changed.</summary>
    public const string BothRecordedWords = "Both times are recorded, and a recorded time is kept. To pay a different time, approve the shift in Variance review, then use Edit shift.";

    // -------------------------------------------------------------- the moment

    /// <summary>
    /// The server's clock now: what it said when it was asked, plus how long it is
    /// since it was asked.
    /// </summary>
    public static DateTime ServerNow(ApptAttendanceAskDto ask, TimeSpan sinceRead)
        => ask.Now + (sinceRead < TimeSpan.Zero ? TimeSpan.Zero : sinceRead);

    /// <summary>
    /// How many minutes early, rounded up; 0 once the start has come.
    /// </summary>
    public static int MinutesEarly(DateTime start, DateTime now)
        => now >= start ? 0 : (int)Math.Ceiling((start - now).TotalMinutes);

    /// <summary>
    /// The words for a length of time: "1 minute", "4 hours 30 minutes".
    /// </summary>
    public static string Minutes(int minutes)
    {
        string Count(int n, string one) => n == 1 ? $"1 {one}" : $"{n.ToString(CultureInfo.InvariantCulture)} {one}s";

        if (minutes < 60) return Count(minutes, "minute");

        var hours = Count(minutes / 60, "hour");
        return minutes % 60 == 0 ? hours : $"{hours} {Count(minutes % 60, "minute")}";
    }

    // ----------------------------------------------------------- where it stands

    /// <summary>
    /// What the person still needs to do, and what is already recorded. A step that
    /// another shift of a joined shift takes care of is None here.
    /// </summary>
    public static AttendanceStep StepOf(ApptAttendanceAskDto ask, DateTime now)
    {
        var step = Alone(ask, now);

        // A joined shift moves the check-in steps to its first shift and the check-out steps to
        // its last, so here they become None. Steps such as Done, NotNeeded or CheckOutNotYet pass
        // through unchanged.
        return step == AttendanceStep.Early && ask.InByShift || step == AttendanceStep.CheckIn && ask.InByShift
                   || step == AttendanceStep.CheckOut && ask.OutByShift || step == AttendanceStep.CheckOutHeld && ask.OutByShift
                   || step == AttendanceStep.TellWhenLeft && ask.OutByShift || step == AttendanceStep.TimesSent && ask.OutByShift
                   ? AttendanceStep.None
                   : step;
    }

    /// <summary>
    /// <see cref="StepOf"/> without asking whether a joined shift takes the step
    /// instead - for when the question is only whether this one does.
    /// </summary>
    private static AttendanceStep Alone(ApptAttendanceAskDto ask, DateTime now)
    {
        // Signed wins over every other state, including a recorded check-out.
        if (!ask.NeedsCheckIn || ask.Status == AttendanceStatus.Signed) return AttendanceStep.NotNeeded;

        if (ask.Status is AttendanceStatus.Declined or AttendanceStatus.Cancelled) return AttendanceStep.NotGoing;

        // A check-out, or a shift marked as forgotten, ends the flow before any clock is looked
        // at.
        if (ask.OutAt != null || ask.Status == AttendanceStatus.ForgotToCheckOut) return AttendanceStep.Done;

        // Told: the shift went to the office to check on. The staff member sees it;
        // they are not asked for their times again.
        if (ask.LeftToldAt != null) return AttendanceStep.TimesSent;

        // Once check-in has been missed, the flow behaves as if checked in: from here on only
        // check-out is asked. Example: with no check-in and now at or past CheckInMissedAt, this
        // is true.
        var afterMissed = ask.InAt != null || now >= ask.CheckInMissedAt;

        // Past the time to check out: they give their own check-out time, not the
        // minute they say it.
        if (afterMissed && now > ask.CheckOutClosesAt) return AttendanceStep.TellWhenLeft;

        // Checked in early, still before the visit starts: check-out is not open yet.
        if (ask.InAt != null && now < ask.Start) return AttendanceStep.CheckOutNotYet;

        // The server's own offer of check-out wins over the documentation hold below.
        if (ask.CheckOutOffered) return AttendanceStep.CheckOut;

        // Documentation that holds the check-out is only shown once the shift is in its check-out
        // part.
        if (afterMissed && ask.DocumentationHoldsCheckOut) return AttendanceStep.CheckOutHeld;

        if (afterMissed) return AttendanceStep.CheckOut;

        // The server's offer, or the window from opening up to the missed time; the missed time
        // itself already counts as missed.
        if (ask.CheckInOffered || now >= ask.CheckInOpensAt && now < ask.CheckInMissedAt) return AttendanceStep.CheckIn;

        // Early is only said on the shift's own day; before that day the step is None.
        if (now.Date == ask.Start.Date && now < ask.CheckInOpensAt) return AttendanceStep.Early;

        return AttendanceStep.None;
    }

    /// <summary>Whether a button is shown for the step.</summary>
    public static bool Offers(AttendanceStep step)
        => step is AttendanceStep.CheckIn or AttendanceStep.CheckOut or AttendanceStep.CheckOutHeld or AttendanceStep.TellWhenLeft;

    /// <summary>The words on a person's own attendance button.</summary>
    public static string? ButtonWords(AttendanceStep step)
        => step switch
        {
            AttendanceStep.CheckIn => "Check in",
            AttendanceStep.CheckOut or AttendanceStep.CheckOutHeld => "Check out",
            AttendanceStep.TellWhenLeft => "Tell us when you left",
            _ => null,
        };

    /// <summary>What has been recorded for this shift, in words. Null where there is nothing worth saying.</summary>
    public static string? StatusLine(ApptAttendanceAskDto ask, DateTime now)
    {
        if (!ask.NeedsCheckIn) return "This kind of shift needs no check-in.";

        if (ask.Status is AttendanceStatus.Declined or AttendanceStatus.Cancelled) return "This shift is not going ahead, so there is nothing to check in to.";

        // A recorded check-out is always reported first, with or without a check-in.
        if (ask.OutAt != null)
            return ask.InAt is { } gone ? $"Checked in {RosterView.Clock(gone)} and out {RosterView.Clock(ask.OutAt.Value)}" : $"Checked out {RosterView.Clock(ask.OutAt.Value)}";

        // Told stands on its own, before a check-in is gone: the times were sent, and
        // the office has the shift in hand.
        if (ToldLine(ask, RosterView.Clock) is { } told) return told;

        if (GroupLine(ask, now, RosterView.Clock) is { } group) return group;

        if (ask.InAt is { } clock)
            return now < ask.Start
                       ? $"Checked in {RosterView.Clock(clock)}. Check-out opens when the shift starts, at {RosterView.Clock(ask.Start)}."
                       : $"Checked in {RosterView.Clock(clock)}";

        // Added after the time to check in had gone: there is nothing to check in to.
        if (now >= ask.CheckInMissedAt && OutcomeRules.BookedAfter(ask.CheckInMissedAt, ask.BookedAt))
            return AddedAfterCheckIn;

        // Missed is told before the opening time is looked at, since the missed time always comes
        // later.
        if (now >= ask.CheckInMissedAt) return $"Check-in was missed at {RosterView.Clock(ask.CheckInMissedAt)}. You can still check out.";

        if (now < ask.CheckInOpensAt)
            return now.Date == ask.CheckInOpensAt.Date
                       ? $"Check-in opens at {RosterView.Clock(ask.CheckInOpensAt)}"
                       : $"Check-in opens {DetailWords.Day(ask.CheckInOpensAt)} at {RosterView.Clock(ask.CheckInOpensAt)}";

        return "Not checked in yet";
    }

    /// <summary>
    /// What has been said about when the person left, while the check-out is still
    /// awaited. Null where nothing has been.
    /// </summary>
    public static string? ToldLine(ApptAttendanceAskDto ask, Func<DateTime, string> time)
    {
        // Nothing is told once a check-out is recorded, even if a leaving time was given.
        if (ask.OutAt != null || ask.LeftToldAt is not { } gone) return null;

        return $"You told us you left at {time(gone)}. Your times were sent and are awaiting review.";
    }

    /// <summary>
    /// What checking in and out on a joined shift means, from either end. Null where
    /// this shift is simply its own.
    /// </summary>
    public static string? GroupLine(ApptAttendanceAskDto ask, DateTime now, Func<DateTime, string> time)
    {
        if (!ask.InByShift && !ask.OutByShift) return null;

        var closing = $"You check out on the last shift, at the end ({time(ask.End)}).";

        if (ask.InAt is { } clock)
        {
            // Only the shift that also checks out speaks for the whole joined shift.
            return ask.OutByShift
                ? $"Checked in {time(clock)} for the whole shift. {closing}"
                : $"Checked in {time(clock)} on the first shift.";
        }

        // Past the time to check in, the shift is simply missed.
        if (!ask.InByShift || now >= ask.CheckInMissedAt) return null;

        return !ask.OutByShift
            ? $"You check in on the first shift ({time(ask.Start)}), and out here at the end."
            : $"Part of a joined shift: you check in on its first shift ({time(ask.Start)}) and out on its last ({time(ask.End)}).";
    }

    // -------------------------------------------------------- answering a check-in

    /// <summary>
    /// Whether a check-in asks why the person is late: always where the shift asks for
    /// it, otherwise once the time for it has gone by.
    /// </summary>
    public static bool LateNoteNeeded(ApptAttendanceAskDto ask, DateTime now)
        => !ask.NoTimePenalty && (ask.LateNoteRequired || now > ask.LateNoteAfter);

    /// <summary>What is still missing on a check-in, by field key - empty when nothing is.</summary>
    public static IReadOnlyDictionary<string, string> CheckInProblems(
        ApptAttendanceAskDto ask, string? lateNote, DateTime now)
    {
        var problems = new Dictionary<string, string>(StringComparer.Ordinal);

        // Whitespace counts as no note.
        if (LateNoteNeeded(ask, now) && string.IsNullOrWhiteSpace(lateNote))
            problems["lateNote"] = "Say why you are late. Your manager reads it.";

        return problems;
    }

    /// <summary>The wording the shared rule takes - null where there is nothing.</summary>
    public static ApptAttendanceAnswers? CheckInAnswers(ApptAttendanceAskDto ask, string? lateNote, DateTime now)
    {
        // Blank turns whitespace into null, so a blank note sends nothing and the result is null.
        if (LateNoteNeeded(ask, now) && Blank(lateNote) is { } note)
            return new ApptAttendanceAnswers { LateNote = note };

        return null;
    }

    // -------------------------------------------------------- answering a check-out

    /// <summary>Whether the early-reason question is asked now.</summary>
    public static bool EarlyNeeded(ApptAttendanceAskDto ask, DateTime now)
        => !ask.NoTimePenalty && now < ask.EarlyReasonBefore;

    /// <summary>Whether a note is needed now because the medication box was not ticked.</summary>
    public static bool MedicationNoteNeeded(ApptAttendanceAskDto ask, CheckOutForm form)
        => ask.AskMedicationConfirmed && !form.MedicationConfirmed;

    /// <summary>Whether the running-late question is asked now.</summary>
    public static bool LateNeeded(ApptAttendanceAskDto ask, DateTime now) => now > ask.LateReasonAfter;

    /// <summary>
    /// The document that still needs writing, the one the flow opens. A document
    /// nobody can write is not offered - <see cref="UnwritableUnmet"/>.
    /// </summary>
    public static ApptDocumentNeedDto? FirstUnmet(ApptAttendanceAskDto ask)
        => ask.Documents.FirstOrDefault(d => !d.Met && d.Writable);

    /// <summary>
    /// Whether something needed is missing that cannot be written from here, so the
    /// flow shows it rather than offering a form.
    /// </summary>
    public static bool UnwritableUnmet(ApptAttendanceAskDto ask)
        => ask.Documentation != AttendanceDocumentation.ForIssue
           && ask.Documents.Any(d => !d.Met && !d.Writable);

    /// <summary>
    /// Whether anything the flow can write is still missing and written after the
    /// check-out rather than with it.
    /// </summary>
    public static bool WritesAfter(ApptAttendanceAskDto ask)
        => !ask.DocumentationHoldsCheckOut
           && ask.Documents.Any(d => !d.Met && d.Writable && d.When == AttendanceDocumentation.DuringApp);

    /// <summary>What a document that is still needed asks for, in words.</summary>
    public static string DocumentLine(ApptDocumentNeedDto need) => need.Needs switch
    {
        AttendanceDocumentNeed.EntriesOnly => $"Add a journal entry for {need.ClientName}",
        AttendanceDocumentNeed.NoteOnly => $"Add a note for {need.ClientName}",
        _ => $"Add a note or a journal entry for {need.ClientName}",
    };

    /// <summary>The kilometres typed, without the unit word and in any culture's decimal mark.</summary>
    public static decimal? Km(string? typed)
    {
        // The unit is removed before the comma swap, so "12,5 km" becomes "12.5". Thousands
        // separators are not allowed, so "1,234" reads as 1.234.
        var normal = (typed ?? string.Empty).Trim().Replace("km", string.Empty, StringComparison.OrdinalIgnoreCase)
                                            .Trim().Replace(',', '.');

        // Zero, negative numbers and anything unreadable all give null.
        return decimal.TryParse(normal, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var km) && km > 0M
                   ? km
                   : null;
    }

    /// <summary>What is still missing before the check-out goes, by field key - empty when nothing is.</summary>
    public static IReadOnlyDictionary<string, string> CheckOutProblems(
        ApptAttendanceAskDto ask, CheckOutForm form, DateTime now)
    {
        var problems = new Dictionary<string, string>(StringComparer.Ordinal);

        // Early and late exclude each other: when the early question is asked, the late one is
        // not.
        if (EarlyNeeded(ask, now))
        {
            if (string.IsNullOrWhiteSpace(form.Reason)) problems["reason"] = "Choose why you are leaving early.";
            if (string.IsNullOrWhiteSpace(form.Note)) problems["note"] = EarlyNoteProblem(form.Reason);
        }
        else if (LateNeeded(ask, now) && string.IsNullOrWhiteSpace(form.LateReason))
        {
            problems["lateReason"] = "Choose why you are checking out late.";
        }

        if (ask.ExtraKmOffered && form.VehicleUsed)
        {
            // Km already returns null for 0 or less, so both checks end in the same message.
            if (Km(form.ExtraKm) is not { } km || km <= 0M) problems["km"] = "Enter the extra km, more than 0.";
            if (ask.KmNoteRequired && string.IsNullOrWhiteSpace(form.KmNote)) problems["kmNote"] = "Say what the extra km were for.";
        }

        if (MedicationNoteNeeded(ask, form) && string.IsNullOrWhiteSpace(form.MedicationNote))
            problems["medicationNote"] = MedicationNoteAsk;

        AddMissedInProblems(ask, form.MissedIn, problems);
        AddRoutineProblems(ask, form.Routines, problems);

        return problems;
    }

    /// <summary>The wording the shared rule takes, with what does not apply left blank.</summary>
    public static ApptAttendanceAnswers CheckOutAnswers(ApptAttendanceAskDto ask, CheckOutForm form, DateTime now)
    {
        var early = EarlyNeeded(ask, now);
        // The same rule as in CheckOutProblems: late is only sent when early is not.
        var late = !early && LateNeeded(ask, now);
        var km = ask.ExtraKmOffered && form.VehicleUsed;

        return WithMissedIn(ask, form.MissedIn, new ApptAttendanceAnswers
        {
            Reason = early ? Blank(form.Reason) : null,
            LateReason = late ? Blank(form.LateReason) : null,
            Note = early || late ? Blank(form.Note) : null,
            VehicleUsed = ask.ExtraKmOffered ? form.VehicleUsed : null,
            ExtraKm = km ? Km(form.ExtraKm) : null,
            KmNote = km ? Blank(form.KmNote) : null,
            HopCard = ask.AskHopCard ? form.HopCard : null,
            MedicationConfirmed = ask.AskMedicationConfirmed ? form.MedicationConfirmed : null,
            MedicationNote = MedicationNoteNeeded(ask, form) ? Blank(form.MedicationNote) : null,
            DocumentLater = WritesAfter(ask) ? true : null,
            DocumentNotWritable = UnwritableUnmet(ask) ? true : null,
            Routines = RoutineAnswers(ask, form.Routines),
        });
    }

    // ------------------------------------------------------ routines at the check-out

    /// <summary>
    /// The key a routine is answered under. The routine's id and its window
    /// together are what is unique: the same routine in a new window carries its
    /// own check-out.
    /// </summary>
    public static string RoutineKey(ApptCheckOutRoutineDto routine)
        => $"routine:{routine.RoutineId.ToString(CultureInfo.InvariantCulture)}:{routine.WindowStart?.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) ?? "any"}";

    /// <summary>
    /// The routines the flow asks about: every one not already marked done.
    /// </summary>
    public static IReadOnlyList<ApptCheckOutRoutineDto> RoutinesAsked(ApptAttendanceAskDto ask)
        => ask.Routines.Where(r => r.DoneBy == null).ToList();

    /// <summary>What is still missing of the routine questions, by field key.</summary>
    public static void AddRoutineProblems(
        ApptAttendanceAskDto ask, RoutinesForm form, IDictionary<string, string> problems)
    {
        foreach (var routine in RoutinesAsked(ask))
        {
            // No answer is passed as null, so a required routine with nothing chosen is still a
            // problem.
            var answer = form.Answers.GetValueOrDefault(RoutineKey(routine));

            if (RoutineCheckOut.Problem(routine.Name, routine.Required,
                    answer is null ? null : new RoutineCheckOut.Answer(answer.Outcome, answer.Reason, answer.Note)) is { } problem)
            {
                problems[RoutineKey(routine)] = problem;
            }
        }
    }

    /// <summary>The answers as the shared rule takes them, never empty: null where there are none.</summary>
    public static List<ApptRoutineAnswerDto>? RoutineAnswers(ApptAttendanceAskDto ask, RoutinesForm form)
    {
        var answers = RoutinesAsked(ask)
                    .Select(r => (Routine: r, Answer: form.Answers.GetValueOrDefault(RoutineKey(r))))
                    .Where(x => x.Answer?.Outcome != null)
                    .Select(x => new ApptRoutineAnswerDto
                    {
                        RoutineId = x.Routine.RoutineId,
                        WindowStart = x.Routine.WindowStart,
                        Outcome = x.Answer!.Outcome!.Value,
                        Reason = x.Answer.Outcome == RoutineOutcome.NotDone ? x.Answer.Reason : null,
                        Note = Blank(x.Answer.Note),
                    })
                    .ToList();

        // Callers get null instead of an empty list, so nothing is sent for routines when none are
        // answered.
        return answers.Count > 0 ? answers : null;
    }

    /// <summary>Whether one routine is still missing - what gives its card the required mark.</summary>
    public static bool RoutineMissing(ApptCheckOutRoutineDto routine, RoutineForm? answer)
        => RoutineCheckOut.Problem(routine.Name, routine.Required,
               answer is null ? null : new RoutineCheckOut.Answer(answer.Outcome, answer.Reason, answer.Note)) != null;

    /// <summary>The part of the check-out form a field key belongs to - what it reads on the page.</summary>
    public static string? MissingSection(string key) => key switch
    {
        "reason" or "note" => $"early",
        "lateReason" => $"late",
        "km" or "kmNote" => $"km",
        "medicationNote" => $"medication",
        _ when key.StartsWith("routine:", StringComparison.Ordinal) => key,
        _ when key.StartsWith("missed", StringComparison.Ordinal) => $"missed",
        _ => null,
    };

    /// <summary>The form's own order: early, late, missed check-in, routines, km, then medication.</summary>
    private static int FormOrder(string key) => MissingSection(key) switch
    {
        "early" => 0,
        "late" => 1,
        "missed" => 2,
        "km" => 4,
        "medication" => 5,
        { } section when section.StartsWith("routine:", StringComparison.Ordinal) => 3,
        _ => 6,
    };

    /// <summary>
    /// The part of the form to open when the check-out is refused, or null when
    /// no problem belongs to a part of the form.
    /// </summary>
    public static string? FirstMissingSection(ApptAttendanceAskDto ask, IReadOnlyDictionary<string, string> problems)
    {
        // Routines keep the order they are asked in. Keys not in this list get -1 and sort first
        // among routines.
        var routines = RoutinesAsked(ask).Select(RoutineKey).ToList();

        return problems.Keys
                       .Where(k => MissingSection(k) != null)
                       .OrderBy(FormOrder)
                       .ThenBy(k => routines.IndexOf(k))
                       .Select(MissingSection)
                       .FirstOrDefault();
    }

    /// <summary>What is left to answer, counting the routines as one - null when nothing is.</summary>
    public static string? StillToAnswer(IReadOnlyDictionary<string, string> problems)
    {
        if (problems.Count == 0) return null;

        // However many routines are missing, they are named once with their count: 3 missing give
        // "3 routines".
        var routines = problems.Keys.Count(k => k.StartsWith("routine:", StringComparison.Ordinal));

        var names = problems.Keys.OrderBy(FormOrder).Select(k => MissingSection(k) switch
        {
            "early" => "why you are leaving early",
            "late" => "why you are checking out late",
            "missed" => "why you did not check in",
            "km" => "the extra km",
            "medication" => "why the medication was not taken",
            { } section when section.StartsWith("routine:", StringComparison.Ordinal) => routines == 1 ? "1 routine" : $"{routines} routines",
            _ => "a question above",
        }).Distinct().ToList();

        return $"Still to answer: {string.Join(", ", names)}.";
    }

    /// <summary>Whether the staff member ended the visit, for what reason.</summary>
    public static bool StaffLeft(string? reason) => AttendanceWindows.StaffLeft(reason);

    /// <summary>
    /// <c>Staff Had To Leave</c> is the shift ending by the staff member's hand, so its
    /// own box says why rather than asking what happened.
    /// </summary>
    public static string EarlyNoteLabel(string? reason) => StaffLeft(reason) ? "Why you had to leave" : "What happened";

    /// <summary>What is said when it is left blank.</summary>
    public static string EarlyNoteProblem(string? reason)
        => StaffLeft(reason) ? "Say why you had to leave. Your manager reads it." : "Say what happened. Your manager reads it.";

    /// <summary>
    /// The reason in the wording of a manager reviewing, which is not always the
    /// staff member's own. <c>Staff Had To Leave</c> reviews as "The staff member had
    /// to leave" even though the staff member sees it as leaving.
    /// </summary>
    public static string ReviewerWords(string? reason)
        => StaffLeft(reason) ? "The staff member had to leave" : ReasonWords(reason);

    // --------------------------------------------------------------- missed check-in

    /// <summary>
    /// A reason in the staff member's words; any other as the missed-check-in words
    /// have it, or as it was given.
    /// </summary>
    public static string? ReasonWords(string? reason) => reason switch
    {
        "Client Not Home" => "The client was not home",
        "Client Refused Support" => "The client refused support",
        "Client Ended Support" => "The client ended support early",
        "Staff Member Unwell" => "I am unwell",
        "Staff Had To Leave" => "I had to leave",
        "Forgot" => "I forgot to check out",
        "Shift Extended" => "The shift went longer",
        _ => AttendanceWindows.MissedInWords(reason) ?? reason,
    };

    /// <summary>
    /// Whether a check-out asks how the check-in was missed: the shift needs a
    /// check-in, none is recorded, and there are reasons to choose from.
    /// </summary>
    public static bool MissedInNeeded(ApptAttendanceAskDto ask)
        => ask.NeedsCheckIn && ask.InAt == null && ask.MissedInReasons.Count > 0;

    /// <summary>Whether the choice is "Other", which a written note is then required for.</summary>
    public static bool MissedInOther(MissedInForm form) => string.Equals(form.Reason, "Other", StringComparison.Ordinal);

    /// <summary>What is still missing of the missed-check-in answers, by field key.</summary>
    public static void AddMissedInProblems(ApptAttendanceAskDto ask, MissedInForm form, IDictionary<string, string> problems)
    {
        if (!MissedInNeeded(ask)) return;

        // These checks are separate, so one form can give up to four problems at once.
        if (string.IsNullOrWhiteSpace(form.Reason)) problems["missedReason"] = "Choose why you did not check in.";
        if (form.Told == null) problems["missedTold"] = "Say whether you told your manager or the office.";
        // A who is only asked for when the answer is yes, not when it is unanswered.
        if (form.Told == true && string.IsNullOrWhiteSpace(form.Who)) problems["missedWho"] = "Say who you spoke to.";
        if (MissedInOther(form) && string.IsNullOrWhiteSpace(form.Note)) problems["missedNote"] = "Say why you did not check in.";
    }

    /// <summary>The wording the shared rule takes - what was not asked is left blank.</summary>
    public static ApptAttendanceAnswers WithMissedIn(ApptAttendanceAskDto ask, MissedInForm form, ApptAttendanceAnswers answers)
    {
        if (!MissedInNeeded(ask)) return answers;

        answers.MissedInReason = Blank(form.Reason);
        answers.ToldManagerOrOffice = form.Told;
        // Who is dropped unless told is yes, matching the checks above.
        answers.ToldWho = form.Told == true ? Blank(form.Who) : null;
        // The note is sent whenever one is written, not only for Other.
        answers.MissedInNote = Blank(form.Note);

        return answers;
    }

    /// <summary>
    /// A time given as of a day, on the day it is on: the visit's own date first, and
    /// the day after where that falls before the time allowed - a shift that ran over
    /// midnight.
    /// </summary>
    public static (DateTime? At, string? Problem) TimeOn(
        DateTime visitStart, DateTime from, string? typed, DateTime now, string what, string beforeWords)
    {
        if (!TimeFieldText.TryParse(typed, out var onDay)) return (null, $"Enter the time {what}, such as 14:30.");

        // The time is first put on the visit's own date, then moved to the next day once if it
        // falls before the earliest allowed time.
        var at = visitStart.Date + onDay;
        // Example: start 22:00, from 22:00, typed 01:15 gives 01:15 on the next day.
        if (at < from) at = at.AddDays(1);

        // Still too early after the move only when from is more than a day past the visit's date.
        if (at < from) return (null, beforeWords);
        // A time still to come is refused, even when it is within the shift.
        if (at > now) return (null, "That time has not come yet.");

        return (at, null);
    }

    /// <summary>A check-out time, after the check-in or, without one, after the start of the shift.</summary>
    public static (DateTime? At, string? Problem) LeftAt(DateTime visitStart, DateTime? inAt, string? typed, DateTime now)
    {
        // Without a check-in, no leaving time before the shift start is accepted.
        var from = inAt ?? visitStart;

        return TimeOn(visitStart, from, typed, now, "you left", $"That is before you checked in at {RosterView.Clock(from)}.");
    }

    // ------------------------------------------------------- 'running late / cannot come'

    /// <summary>
    /// Whether the late/cannot-come offer is shown from the shift's own row: the
    /// shift still needs a check-in, nothing is recorded, the time to check in has
    /// not gone, no joined shift checks in for it, and it is not declined, signed or
    /// cancelled.
    /// </summary>
    public static bool OffersLateAndCannot(ApptAttendanceAskDto ask, DateTime now)
        => ask.NeedsCheckIn
           && ask.InAt == null
           && ask.OutAt == null
           && now < ask.CheckInMissedAt
           && !ask.InByShift
           && ask.Status is not (AttendanceStatus.Declined or AttendanceStatus.Signed or AttendanceStatus.Cancelled);

    /// <summary>Whether 'running late' is among the offers too - from the day the shift starts.</summary>
    public static bool OffersRunningLate(ApptAttendanceAskDto ask, DateTime now)
        => OffersLateAndCannot(ask, now) && now.Date == ask.Start.Date;

    /// <summary>
    /// The words on the person's own visit button: what attending one of their own
    /// shifts offers now, with the late/cannot-come offer joined on the end.
    /// </summary>
    public static string? OwnVisitButton(ApptAttendanceAskDto ask, DateTime now)
    {
        var attend = StepOf(ask, now);

        // Check-in and the late or cannot-come choices share one button.
        if (attend == AttendanceStep.CheckIn && OffersLateAndCannot(ask, now))
            return OffersRunningLate(ask, now) ? "Check in, running late or cannot come…" : "Check in or cannot come…";

        if (Offers(attend))
            return ButtonWords(attend);

        if (OffersRunningLate(ask, now))
            return "Running late or cannot come…";

        return OffersLateAndCannot(ask, now) ? "Cannot come…" : null;
    }

    /// <summary>How late, in words for a choice: "15 min", "1 hour", "2 hours".</summary>
    public static string EtaWords(int minutes)
    {
        // A time not in whole hours stays in minutes: 90 gives "90 min", 120 gives "2 hours".
        if (minutes < 60 || minutes % 60 != 0) return $"{minutes.ToString(CultureInfo.InvariantCulture)} min";

        return minutes == 60 ? "1 hour" : $"{(minutes / 60).ToString(CultureInfo.InvariantCulture)} hours";
    }

    /// <summary>What is to happen next, in sentences for the dialog.</summary>
    public static string TellWords(ApptAttendanceAskDto ask, AttendanceKind kind)
    {
        var notifyWords = kind == AttendanceKind.CannotCome
            ? ask.LeadersNotified
                ? "Your team leader is told straight away and sees it on the roster."
                : "Your team leader sees it on the roster."
            : ask.LeadersNotified
                ? "Your team leader is told when you expect to arrive, and sees it on the roster."
                : "Your team leader sees on the roster when you expect to arrive.";

        return notifyWords;
    }

    /// <summary>Whether the answer is enough to send, by field key.</summary>
    public static IReadOnlyDictionary<string, string> TellProblems(AttendanceKind kind, int? minutes, string? reason = null)
    {
        var problems = new Dictionary<string, string>(StringComparer.Ordinal);

        // A missing time counts the same as 0 minutes.
        if (kind == AttendanceKind.Running && (minutes ?? 0) <= 0) problems["eta"] = "Choose how late you will be.";
        if (kind == AttendanceKind.CannotCome && string.IsNullOrWhiteSpace(reason)) problems["reason"] = CannotComeReasonAsk;

        return problems;
    }

    /// <summary>When a time in minutes from now is, in words - what the staff member is asked about.</summary>
    public static string Eta(DateTime now, int minutes)
        => now.AddMinutes(minutes).ToString("HH:mm", CultureInfo.InvariantCulture);

    /// <summary>The wording the shared rule takes. Null where there is nothing to send.</summary>
    public static ApptAttendanceAnswers? TellAnswers(AttendanceKind kind, int? minutes, string? reason, DateTime now)
    {
        var note = Blank(reason);

        // A running-late answer is sent even with no reason; any other kind needs a note, or
        // nothing is sent.
        if (kind == AttendanceKind.Running && minutes is { } late)
            return new ApptAttendanceAnswers { EtaMinutes = late, Eta = Eta(now, late), Note = note };

        return note is null ? null : new ApptAttendanceAnswers { Note = note };
    }

    // ------------------------------------------------------------- taken back

    /// <summary>
    /// The check-in to be taken back, or null where there is none to take back:
    /// checked in, not checked out, and the earliest check-in not withdrawn. It looks
    /// through the events, which the roster's attendance does not carry.
    /// </summary>
    public static ApptAttendanceEventDto? WithdrawableCheckIn(ApptAttendanceAskDto ask)
    {
        // Only an open check-in, with no check-out yet, can be taken back.
        if (ask.OutAt != null || ask.InAt == null) return null;

        return ask.Events
                  .Where(e => e.Kind == AttendanceKind.CheckIn && !e.Withdrawn)
                  .OrderBy(e => e.VerifiedAt ?? e.DeviceAt)
                  .FirstOrDefault();
    }

    /// <summary>The answers that withdraw the check-in.</summary>
    public static ApptAttendanceAnswers WithdrawAnswers(ApptAttendanceEventDto checkIn)
        => new() { Withdraws = checkIn.EventId };

    /// <summary>The words in the dialog, with when that check-in went in.</summary>
    public static string WithdrawWords(ApptAttendanceEventDto checkIn)
        => "This takes back your check-in at "
           + RosterView.Clock(checkIn.VerifiedAt ?? checkIn.DeviceAt)
           + ", as if it was not made: use it when it was the wrong shift. The check-in stays on the"
           + " shift, marked as taken back, for your team leader to see.";

    // ------------------------------------------------------------------ sending

    /// <summary>
    /// A tap sent from a computer: a fresh event id, and no location because there is
    /// none to take.
    /// </summary>
    public static ApptAttendanceRequest ComputerTap(AttendanceKind kind, string key, ApptAttendanceAnswers? payload)
        => new()
        {
            EventId = Guid.NewGuid().ToString("D"),
            Kind = kind,
            Key = key,
            NoFixReason = ComputerNoFix,
            Payload = payload,
            FromComputer = true,
        };

    /// <summary>
    /// How long to wait before the next attempt: a few seconds, building up, since a
    /// signal found again is usually back a moment later.
    /// </summary>
    public static TimeSpan Pause(int next) => TimeSpan.FromSeconds(2 * Math.Max(1, next - 1));

    /// <summary>
    /// What came back from sending: the answer, or why there is none.
    /// </summary>
    public sealed record SendOutcome<T>(T? Result, Exception? Failure) where T : class
    {
        public bool Sent => Result is not null;

        /// <summary>Worth sending the same thing again after a wait.</summary>
        public bool Again => Failure is not null && SendAgain(Failure);
    }

    /// <summary>
    /// Sends, and sends again after a pause while the failure is worth retrying, up to
    /// <see cref="Attempts"/> times.
    /// </summary>
    public static async Task<SendOutcome<TResult>> SendAsync<TRequest, TResult>(
        Func<TRequest, Task<TResult>> send,
        TRequest request,
        Func<TimeSpan, Task>? wait = null)
        where TResult : class
    {
        // A test can pass its own wait to run the retries without real delays.
        wait ??= pause => Task.Delay(pause);

        // No upper bound here: the loop always ends through the return on success or the second
        // catch, because the first catch stops matching once attempt reaches Attempts.
        for (var attempt = 1;; attempt++)
        {
            try
            {
                // The request object is sent unchanged on every try, so its event id stays the
                // same and the server can tell a repeat from a new tap.
                return new SendOutcome<TResult>(await send(request), null);
            }
            catch (Exception ex) when (SendAgain(ex) && attempt < Attempts)
            {
                // Attempt 1 failing waits Pause(2) = 2 seconds, attempt 2 failing waits Pause(3) =
                // 4 seconds; with Attempts = 3 there is no third wait.
                await wait(Pause(attempt + 1));
            }
            catch (Exception ex)
            {
                return new SendOutcome<TResult>(null, ex);
            }
        }
    }

    /// <summary>What is said when an entry of the times did not get through.</summary>
    public const string SaveAborted = "The times were not saved: the request did not get through. Try again.";

    /// <summary>
    /// Sends an entry of the times: the problems found before sending or refused by the
    /// server (under "times"), or the server's answer. Neither means it did not get through.
    /// </summary>
    public static async Task<(IReadOnlyDictionary<string, string> Problems, ApptAttendanceResultDto? Value)> SendAsync(
        IRaldalioApiClient api, VisitRecording recording)
    {
        if (recording.Request is not { } request) return (recording.Problems, null);

        var sent = await SendAsync<ApptAttendanceEntryRequest, ApptAttendanceResultDto>(api.RecordAttendanceEntryAsync, request);
        if (sent.Failure is { } failure && RefusalWords(failure) is { } refused)
            return (new Dictionary<string, string>(StringComparer.Ordinal) { ["times"] = refused }, null);

        return (new Dictionary<string, string>(), sent.Result);
    }

    /// <summary>Whether a failure is a lost connection, a phone not answering, or the service being refused for now.</summary>
    public static bool SendAgain(Exception ex)
        => ex switch
        {
            ConnectivityException => true,
            ApiException api => string.Equals(api.ErrorCode, "TRY_AGAIN", StringComparison.Ordinal)
                                || api.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable,
            HttpRequestException => true,
            TaskCanceledException => true,
            _ => false,
        };

    /// <summary>
    /// What the server refused, in words for a screen; null where it is not a refusal
    /// that has words here.
    /// </summary>
    public static string? RefusalWords(Exception ex)
    {
        // A connectivity failure is not given refusal words, even if it is also an ApiException.
        if (ex is not ApiException api || ex is ConnectivityException) return null;

        if (api.IsModuleOff)
            return "This part of Raldalio is not switched on for your organisation.";

        return api.ErrorCode switch
        {
            "NOT_YOUR_VISIT" => "This is not one of your shifts, so it is not checked in or out from here.",
            "NO_ATTENDANCE_KEY" => "Checking in and out is not open to you yet. Your team leader records what happened.",
            "NOT_FOUND" => "This shift could not be found. It may have been changed or removed.",
            "BAD_EVENT" => api.Message,
            _ => api.StatusCode switch
            {
                System.Net.HttpStatusCode.Forbidden => "Checking in and out of this shift is not open to you.",
                System.Net.HttpStatusCode.NotFound => "This shift could not be found, or shifts are not on for your organisation yet.",
                _ => null,
            },
        };
    }

    // ------------------------------------------------- a shift half checked in to

    /// <summary>
    /// The tap the signed-in person's current shift offers now, or null where there
    /// is none.
    /// </summary>
    public static Offer? CurrentOffer(ApptMyAttendanceDto? mine)
    {
        var key = mine?.CurrentKey;
        if (key is null) return null;

        // The current key must also be among the visits; if not, nothing is offered.
        var visit = mine!.Visits.FirstOrDefault(v => v.Key == key);
        if (visit is null || !visit.NeedsCheckIn) return null;

        // Told when they left and not yet checked out: there is nothing more to send.
        if (visit.LeftToldAt != null && visit.OutAt == null) return null;

        // Check-out is looked at before check-in, so it wins if both are offered.
        if (visit.CheckOutOffered)
            return new Offer(visit, "Check out", "out");

        if (visit.CheckInOffered)
            return new Offer(visit, "Check in", "in");

        if (visit.Status == AttendanceStatus.TellWhenLeft)
            return new Offer(visit, "Tell us when you left", "out");

        // Still checked in past the end of the shift: asked when they left.
        if (visit.InAt != null && visit.OutAt == null && !visit.CheckOutOffered && visit.End < mine.Now)
            return new Offer(visit, "Tell us when you left", "out");

        return null;
    }

    /// <summary>A shift still checked in, offered for checking out when it is the shift asked about.</summary>
    public static Offer? StillInOffer(ApptMyAttendanceDto? mine, ApptAttendanceAskDto? ask)
    {
        var still = mine?.StillCheckedIn;
        // An empty key never matches, so nothing is offered.
        if (still?.Key is not { Length: > 0 } key || ask is null || !string.Equals(ask.Key, still.Key, StringComparison.Ordinal))
            return null;

        // The ask's own clock is used, not the device's.
        var step = StepOf(ask, ask.Now);

        var words = step switch
        {
            AttendanceStep.CheckOut => "Check out",
            AttendanceStep.CheckOutHeld => "Check out",
            AttendanceStep.TellWhenLeft => "Tell us when you left",
            _ => null,
        };

        if (words is null) return null;

        var visit = new ApptMyVisitDto
        {
            Key = still.Key,
            Start = still.Start,
            End = still.End,
            ClientNames = still.ClientNames,
            KindId = ask.KindId,
            KindName = ask.KindName,
            NeedsCheckIn = true,
            Status = ask.Status,
            InAt = ask.InAt ?? still.InAt,
            OutAt = ask.OutAt,
            CheckOutOffered = ask.CheckOutOffered,
        };

        return new Offer(visit, words, "out");
    }

    /// <summary>The page the check-in and check-out start on, with the shift named and asked about.</summary>
    public static string AttendRoute(string key, string attend)
        => $"/appointments?visit={Uri.EscapeDataString(key)}&attend={attend}";

    /// <summary>
    /// Whether the person signed in is offered an entry of the times for this shift:
    /// one that fits, and not with both times already recorded.
    /// </summary>
    public static bool OffersEntry(ApptShiftDetailDto d, int? readerId, bool decides, DateTime now)
        => EntryFits(d, readerId, decides, now) && !BothRecorded(d);

    /// <summary>
    /// Whether an entry of the times could belong to this shift: not seen as a client,
    /// a shift that needs a check-in, a reader who decides, not locked, worked by
    /// someone other than the reader, and already begun.
    /// </summary>
    public static bool EntryFits(ApptShiftDetailDto d, int? readerId, bool decides, DateTime now)
        => !d.AsClient
           && d.NeedsCheckIn
           && decides
           && !d.Locked
           && d.Card.WorkerId is { } worker && worker != readerId
           && d.Card.Start <= now;

    /// <summary>
    /// Whether both times are already recorded: that pair is kept once entered, so
    /// nothing is offered to change it.
    /// </summary>
    public static bool BothRecorded(ApptShiftDetailDto d) => d.Attendance is { InAt: not null, OutAt: not null };

    /// <summary>
    /// The two times the entry carries, as far as the words can be read - the same
    /// <see cref="TimeOn"/> rules the form gives its own.
    ///
    /// <para>
    /// Arrival times are allowed from six hours before the shift.
    /// </para>
    /// </summary>
    public static (DateTime? @in, DateTime? @out, IReadOnlyDictionary<string, string> problems) EntryTimes(
        DateTime visitStart, string? inTyped, string? outTyped, AttendanceBasis? basis, DateTime now)
    {
        var problems = new Dictionary<string, string>(StringComparer.Ordinal);
        DateTime? inAt = null;
        DateTime? outAt = null;

        // Example: a shift starting 09:00 accepts an arrival from 03:00 that day.
        var early = visitStart.AddHours(-6);

        if (!string.IsNullOrWhiteSpace(inTyped))
        {
            // No words are passed for the before-time case: arrivals before the six hours come
            // back with an empty message, and that still counts as a problem.
            var (at, error) = TimeOn(visitStart, early, inTyped, now, "they arrived", "");
            if (error != null) problems["in"] = error;
            inAt = at;
        }

        if (!string.IsNullOrWhiteSpace(outTyped))
        {
            // A departure is checked against the arrival given, or against the shift start when
            // none is.
            var (at, error) = TimeOn(visitStart, inAt ?? visitStart, outTyped, now, "they left",
                inAt is { } arrived ? $"That is before they arrived at {RosterView.Clock(arrived)}." : "");
            if (error != null) problems["out"] = error;
            outAt = at;
        }

        if (string.IsNullOrWhiteSpace(inTyped) && string.IsNullOrWhiteSpace(outTyped))
            problems["times"] = "Enter when they arrived, when they left, or both.";

        if (basis is null) problems["basis"] = "Choose how you know.";

        return (inAt, outAt, problems);
    }

    /// <summary>
    /// Keeps the text trimmed and turns empty or whitespace-only into null, so blank answers are
    /// never sent.
    /// </summary>
    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>What the page holds of the check-out while it is being answered.</summary>
    public sealed class CheckOutForm
    {
        public string? Reason { get; set; }

        public string? LateReason { get; set; }

        public string? Note { get; set; }

        public bool VehicleUsed { get; set; }

        public string? ExtraKm { get; set; }

        public string? KmNote { get; set; }

        public bool HopCard { get; set; }

        public bool MedicationConfirmed { get; set; }

        public string? MedicationNote { get; set; }

        public MissedInForm MissedIn { get; set; } = new();

        public RoutinesForm Routines { get; set; } = new();
    }

    /// <summary>One routine's answer while it is being chosen.</summary>
    public sealed class RoutineForm
    {
        public RoutineOutcome? Outcome { get; set; }

        public RoutineNotDoneReason? Reason { get; set; }

        public string? Note { get; set; }
    }

    /// <summary>
    /// The routines' answers while they are being given, keyed the way the form's
    /// containers are, so the reader is scrolled to the first thing unanswered.
    /// </summary>
    public sealed class RoutinesForm
    {
        public Dictionary<string, RoutineForm> Answers { get; set; } = new(StringComparer.Ordinal);

        /// <summary>The entry for a routine, made on first use.</summary>
        public RoutineForm Of(ApptCheckOutRoutineDto routine)
            => Answers.TryGetValue(RoutineKey(routine), out var answer) ? answer : Answers[RoutineKey(routine)] = new();
    }

    /// <summary>What the page holds of the missed-check-in answers while they are being given.</summary>
    public sealed class MissedInForm
    {
        public string? Reason { get; set; }

        public bool? Told { get; set; }

        public string? Who { get; set; }

        public string? Note { get; set; }
    }

    /// <summary>A tap it is now possible to send, and what to say it is for.</summary>
    public sealed record Offer(ApptMyVisitDto Visit, string Words, string Attend);
}
