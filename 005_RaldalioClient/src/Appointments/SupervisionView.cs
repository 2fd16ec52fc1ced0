/*
 * Turns the data of one supervision page (its stage, the reader's role, seats, notes, actions,
 * claims and past shifts) into the words, tones, bands, reminders and rows the client shows. Every
 * member is a static function of its arguments, with no state kept between calls beyond the
 * constants and the shared culture. Most page text hangs off two things: the stage, which picks
 * the case, and the reader's role flags (IsStaff, IsManager, IsViewer), which pick the wording.
 * Minutes, Quarters, Clock and Day are the base formatters that nearly every other line goes
 * through. Stamp and FromStamp are a matched pair, so a time written into a link can be read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

public static class SupervisionView
{
    /// <summary>
    /// How many minutes before the leave-by time a reminder starts to show in LeaveReminders; at
    /// 10, a leave-by of 13:40 opens the window at 13:30.
    /// </summary>
    public const int LeaveReminderMinutes = 10;
    public const string DraftTag = "Draft";
    public const string AboutSupervision = "The supervision";
    /// <summary>
    /// Shared by NoteKind and SaveToOptions, so a note's kind and the save choice it was made with
    /// read the same.
    /// </summary>
    public const string SupervisionOnlyWords = "This supervision only";

    /// <summary>
    /// Day names and numbers here are all formatted in this one culture, taken from RosterView, so
    /// they read the same as the roster's own text.
    /// </summary>
    static readonly System.Globalization.CultureInfo En = RosterView.En;

    /// <summary>
    /// Each choice pairs the flag the page stores with its label; in person comes first.
    /// </summary>
    public static IReadOnlyList<(bool ByPhone, string Word)> HowOptions { get; } = [(false, "In person"), (true, "By phone")];

    // ------------------------------------------------------------------ time words

    public static string Clock(DateTime t) => RosterView.Clock(t);
    /// <summary>
    /// Clock and Span are handed to RosterView so that times on this page match the roster's.
    /// </summary>
    public static string Span(DateTime a, DateTime b) => RosterView.Span(a, b);
    /// <summary>
    /// Short weekday, day of month with no leading zero, short month, in the shared culture.
    /// </summary>
    public static string Day(DateTime d) => d.ToString("ddd d MMM", En);

    /// <summary>
    /// Whole hours drop the minutes part: 45 gives "45 min", 60 gives "1 h", 90 gives "1 h 30 min".
    /// A value below 60, zero or negative included, stays in minutes.
    /// </summary>
    public static string Minutes(int m) => m >= 60
        ? (m % 60 == 0 ? $"{m / 60} h" : $"{m / 60} h {m % 60} min")
        : $"{m} min";

    /// <summary>
    /// Claimed time is counted in 15-minute quarters, so 6 gives 90 minutes, which reads "1 h 30
    /// min".
    /// </summary>
    public static string Quarters(int q) => Minutes(q * 15);

    /// <summary>How much booked time a client has left in the ongoing claim period, in words.</summary>
    public static string RoomWords(int minutes) => minutes >= 1 ? $"{Minutes(minutes)} left" : "No hours left";

    /// <summary>
    /// Takes the first space-separated word, so "Ann Lee" gives "Ann"; a null or blank name gives
    /// "Someone" rather than an empty string.
    /// </summary>
    public static string First(string name) => string.IsNullOrWhiteSpace(name) ? "Someone" : name.Split(' ')[0];

    /// <summary>Each part of a name by its initial, so "Ann Lee" gives "A.L."; a blank name gives "".</summary>
    public static string ClientInitial(string name) =>
        string.Concat((name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => char.ToUpperInvariant(w[0]) + "."));

    /// <summary>A count of days: 1 gives "1 day", 28 gives "28 days".</summary>
    public static string Days(int n) => n == 1 ? "1 day" : $"{n} days";

    /// <summary>The chip tone of a supervision cadence: due "now" is bad, due "soon" a warning; any other word shows no chip.</summary>
    public static string? CadenceChip(string chip) => chip switch
    {
        "now" => "bad",
        "soon" => "warn",
        _ => null,
    };

    /// <summary>The words on the cadence chip.</summary>
    public static string CadenceWords(string chip) => chip == "now" ? "Supervision due" : "Supervision due soon";

    // ------------------------------------------------------------------ how the thing stands

    public static (string Word, string Tone) Status(SupervisionStage s) => s switch
    {
        SupervisionStage.Booked => ("Booked", ""),
        SupervisionStage.Waiting => ("Waiting to start", "warn"),
        SupervisionStage.Running or SupervisionStage.KeptGoing => ("Under way", "ok"),
        SupervisionStage.RunningOver or SupervisionStage.Ended => ("Running over", "warn"),
        SupervisionStage.Closed or SupervisionStage.Ambiguous or SupervisionStage.CannotEnd
            => ("To finish", "warn"),
        SupervisionStage.Done => ("Finished", "ok"),
        SupervisionStage.Cancelled => ("Cancelled", ""),
        _ => ("Did not happen", ""),
    };

    /// <summary>Not yet settled, so the page is worth reloading now and then.</summary>
    public static bool StillMoving(SupervisionStage s) => s is not (SupervisionStage.Done
        or SupervisionStage.NotGoingAhead or SupervisionStage.Cancelled);

    /// <summary>When, where, who runs it and how far it has got, joined by dots.</summary>
    public static string Meta(ApptSupervisionPageDto p)
    {
        // Pieces are gathered in reading order (day, time span, place, who runs it, then the
        // stage's own clauses) and joined with dots at the end.
        var bits = new List<string> { Day(p.Start), Span(p.Start, p.End) };
        // By phone wins over a place name; a blank place with no phone adds nothing.
        if (p.ByPhone)
        {
            bits.Add("by phone");
        }
        else if (!string.IsNullOrWhiteSpace(p.PlaceName))
        {
            bits.Add(p.PlaceName);
        }
        // The covering clause is only added in the "(you)" and "run by" wordings below; the other
        // two leave it out.
        string covering = p.CoveringFor is { Length: > 0 } c ? $", covering for {c}" : "";
        // Four cases, checked in order. A manager on a single supervision, or the lead of a group,
        // reads "Name (you)". A manager in a group who does not lead reads "led by". A viewer
        // reads "run by". Anyone else, the staff member included, reads "with".
        bits.Add(p.IsManager && (!p.Group || p.IsLead)
            ? $"{p.Manager.Name} (you){covering}"
            : p.IsManager ? $"led by {p.Manager.Name}"
            : p.IsViewer ? $"run by {p.Manager.Name}{covering}"
            : $"with {p.Manager.Name}");

        // The staff member's first name, used wherever the reader is not the staff member; a staff
        // reader sees "you" instead.
        string name = p.Staff.First;
        // The stage decides which progress clauses follow. The guarded cases fall to default when
        // their guard fails, so Waiting or CannotEnd with no arrival time still gets the default
        // clauses.
        switch (p.Stage)
        {
            case SupervisionStage.Booked:
                bits.Add(p.IsStaff
                    ? "tap I'm here when you arrive"
                    : $"starts once {name} taps I'm here");
                break;
            // Waiting gives three clauses: when the tap was (with any far-away note), whom it
            // waits on, and when changes close.
            case SupervisionStage.Waiting when p.ArrivedAt is { } arrWaiting:
                bits.Add($"{(p.IsStaff ? "you" : name)} tapped I'm here at {Clock(arrWaiting)}{FarWords(p)}");
                bits.Add(p.IsManager ? "waiting for you to start" : $"waiting for {p.Manager.First} to start");
                bits.Add($"changes close at {Clock(p.ClosesAt)}");
                break;
            // Said only when there was a tap; with no arrival time this stage falls to the default
            // clauses.
            case SupervisionStage.CannotEnd when p.ArrivedAt is { } blank:
                bits.Add($"{(p.IsStaff ? "you" : name)} tapped I'm here at {Clock(blank)}, and it never started");
                break;
            case SupervisionStage.Done:
                // With no finish time recorded, the booked end stands in its place.
                bits.Add($"finished at {Clock(p.FinishedAt ?? p.End)}");
                break;
            case SupervisionStage.NotGoingAhead:
                // Three outcomes, in order. With no tap, nobody is paid. With a tap but no start,
                // the staff member is paid as rostered. When it did start, nobody is paid. Nothing
                // is claimed in any of them.
                bits.Add(p.ArrivedAt is null
                    ? $"{(p.IsStaff ? "you" : name)} did not tap I'm here, so nobody is paid and nothing is claimed"
                    : p.StartedAt is null
                        ? $"did not go ahead: {(p.IsStaff ? "you" : name)} tapped I'm here, so {(p.IsStaff ? "you are" : "is")} paid as rostered; nothing is claimed"
                        : "did not go ahead: nobody is paid and nothing is claimed");
                break;
            case SupervisionStage.Ambiguous:
                bits.Add($"{(p.IsStaff ? "you" : name)} did not tap I'm here");
                break;
            case SupervisionStage.Cancelled:
                bits.Add("not going ahead");
                break;
            // Reached by Running, KeptGoing, RunningOver, Ended and Closed, and by the guarded
            // stages above when their guard fails.
            default:
                if (p.ArrivedAt is { } arr)
                {
                    bits.Add($"{(p.IsStaff ? "you" : name)} tapped I'm here at {Clock(arr)}{FarWords(p)}");
                }
                // The start is left out when it shows the same clock time as the tap: a tap and a
                // start both at 10:02 give only the tap clause. Comparing the shown text, not the
                // times, merges any two moments that display alike.
                if (p.StartedAt is { } started && !(p.ArrivedAt is { } a0 && Clock(a0) == Clock(started)))
                {
                    bits.Add($"started at {Clock(started)}");
                }
                // Kept-going time shows only once some was added; 30 gives "kept going 30 min".
                if (p.ExtendedMinutes > 0)
                {
                    bits.Add($"kept going {Minutes(p.ExtendedMinutes)}");
                }
                // Closed gets the past tense; every other stage here says when changes will close.
                bits.Add(p.Stage != SupervisionStage.Closed ? $"changes close at {Clock(p.ClosesAt)}" : $"changes closed at {Clock(p.ClosesAt)}");
                break;
        }
        // The same dot separator is used by the page's other one-line summaries.
        return string.Join(" · ", bits);
    }

    /// <summary>Said when the tap was flagged as far from the place.</summary>
    public static string FarWords(ApptSupervisionPageDto p) =>
        p is not null && p.TapFar && p.TapMetres is { } m
            ? $", {Distance(m)} from {(string.IsNullOrWhiteSpace(p.PlaceName) ? "the place" : p.PlaceName)}"
            : string.Empty;

    /// <summary>Whole metres, then kilometres to one decimal.</summary>
    public static string Distance(int metres) => metres < 1000
        ? metres.ToString(En) + " m"
        : (metres / 1000d).ToString("0.#", En) + " km";

    // ------------------------------------------------------------------ the page's one thing to do

    /// <summary>The band under the header: what this page wants of you now, or null when
    /// there is nothing to say.</summary>
    public static Band? BandOf(ApptSupervisionPageDto p)
    {
        // The staff member's first name, used in the manager's bands.
        string name = p.Staff.First;
        // Checked before any role, so the staff member, the manager and a viewer all see the same
        // band once it is not going ahead.
        if (p.Stage == SupervisionStage.NotGoingAhead)
        {
            // The reason, if anyone wrote one, is said before the line that says nothing
            // more is needed.
            return new("This supervision is not going ahead",
                $"{(p.CancelledWhy is { Length: > 0 } reason ? reason + " " : "")}You do not need to do anything more.", []);
        }

        // The staff checks run in order: a tap that is open, then waiting for a start, then phone
        // not offered, then too early. The first one that fits wins.
        if (p.IsStaff)
        {
            // Whether the tap is open comes from the page data. The two wordings differ only in
            // when to tap and, by phone, that it can be done from anywhere.
            if (p.CanTap)
            {
                return !p.ByPhone
                    ? new("Tap I'm here when you arrive", $"{p.Manager.First} sees that you are here, and starts the supervision.",
                        [("I'm here", BandAct.Tap, true)])
                    : new("Tap I'm here when the call starts", $"{p.Manager.First} sees that you are here, and starts the supervision. By phone, you can tap from anywhere.",
                        [("I'm here", BandAct.Tap, true)]);
            }

            // A group leaves out the promise of pay from the booked start.
            if (p.Stage == SupervisionStage.Waiting)
            {
                return new($"Waiting for {p.Manager.First} to start",
                    p.Group
                        ? $"{p.Manager.First} sees that you are here."
                        : $"{p.Manager.First} sees that you are here. You are paid from {Clock(p.Start)}, however long you wait.", []);
            }

            // Checked before "Not open yet", so a phone booking that can never open is not shown
            // as merely early.
            if (p.Stage == SupervisionStage.Booked && p.ByPhoneNotOffered)
            {
                return new("Supervisions by phone are not offered here",
                    $"Ask {p.Manager.First} to hold it in person. Then you can tap I'm here when you arrive.", []);
            }

            // Too early to tap, and only then.
            if (p.Stage == SupervisionStage.Booked && !p.CanTap)
            {
                // The opening time comes from TapOpensAt; nothing here works it out.
                return new("Not open yet", $"I'm here opens at {Clock(p.TapOpensAt)}.", []);
            }

            // A staff member in any other stage has no band.
            return null;
        }

        // Managers get bands only for the stages below. The phone check comes first and carries no
        // button, since the staff member could never tap.
        if (p.IsManager)
        {
            // The staff member cannot tap by phone, so it would never open: said before
            // anything else, with no button.
            if (p.ByPhoneNotOffered && p.Stage == SupervisionStage.Booked)
            {
                return new("Supervisions by phone are not offered here",
                    $"{name} cannot tap I'm here for it by phone, so it will not open. Choose In person, or offer them in Admin › Settings › Supervisions.", []);
            }

            switch (p.Stage)
            {
                // Only when there was a tap. The Start button appears only if CanStart; otherwise
                // the band still says how long they have been here.
                case SupervisionStage.Waiting when p.ArrivedAt is { } arrived:
                    return new($"{name} has been here since {Clock(arrived)}",
                        $"Start it when you are ready: your notes, the claim and {name}'s journals open then. It still ends at {Clock(p.End)}; keep it going if you need more.",
                        p.CanStart ? [("Start", BandAct.Start, true)] : []);
                // Three lines, in order: keep going is offered, it was refused with a reason, or
                // it has run out. The button is not primary, so it sits beside the close time
                // rather than over it.
                case SupervisionStage.RunningOver:
                    return new($"Booked until {Clock(p.End)}",
                        p.CanKeepGoing
                            ? $"Keep going adds {Minutes(p.KeepGoingMinutes)}. Without it, changes close at {Clock(p.ClosesAt)}."
                            : p.KeepGoingRefusedWhy is { } refused
                                ? $"{refused} Changes close at {Clock(p.ClosesAt)}."
                                : $"It has kept going as long as it can. Changes close at {Clock(p.ClosesAt)}.",
                        p.CanKeepGoing ? [(KeepGoingLabel(p), BandAct.KeepGoing, false)] : []);
                // Closed tells the manager that journals are locked but notes can still be
                // finished.
                case SupervisionStage.Closed:
                    return new($"Changes closed at {Clock(p.ClosesAt)}",
                        "Journals can no longer be changed here. Your notes are drafts until you finish.", []);
                // Ambiguous and CannotEnd both offer the same two answers, "It happened" as
                // primary; CannotEnd adds who is paid either way.
                case SupervisionStage.Ambiguous:
                    return new($"{name} did not tap I'm here",
                        "Did the supervision happen? If it did, you can write your notes, claim and finish; journals stay as they are.",
                        [("It happened", BandAct.Happened, true), ("It did not go ahead", BandAct.DidNotHappen, false)]);
                // Here the staff member did tap, so the text says they are paid whichever answer
                // is given.
                case SupervisionStage.CannotEnd:
                    return new($"{name} tapped I'm here, but it was never started",
                        $"Did the supervision happen? If it did, you can write your notes, claim and finish; journals stay as they are. Either way {name} is paid as rostered; if it did not go ahead, your own time is not.",
                        [("It happened", BandAct.Happened, true), ("It did not go ahead", BandAct.DidNotHappen, false)]);
                default:
                    return null;
            }
        }

        // Viewers, and readers who are neither staff nor manager, get no band.
        return null;
    }

    /// <summary>
    /// Uses the page's KeepGoingMinutes, so 30 gives "Keep going 30 min"; the same words are used
    /// in the band and the header.
    /// </summary>
    public static string KeepGoingLabel(ApptSupervisionPageDto p) =>
        $"Keep going {Minutes(p.KeepGoingMinutes)}";

    /// <summary>Keep going sits in the header while the supervision is under way.</summary>
    public static bool KeepGoingInHead(ApptSupervisionPageDto p) =>
        p.CanKeepGoing && (p.Stage is SupervisionStage.Running or SupervisionStage.KeptGoing);

    /// <summary>When the person has to leave for their next appointment, or be finished by it.</summary>
    public static string NextAppointmentLine(ApptSupervisionNextDto n, ApptSupervisionPageDto p)
    {
        // A missing travel time counts as none. With a drive of 20 and a 14:00 start the line
        // reads "leave by 13:40"; with none it reads "be finished by 14:00".
        int drive = n.TravelMinutes ?? 0;
        string does = drive > 0
            ? $"{n.PersonFirst} needs to leave by {Clock(LeaveBy(n))} for {n.Title} at {Clock(n.Start)} ({DriveWords(drive)} drive)"
            : $"{n.PersonFirst} needs to be finished by {Clock(n.Start)} for {n.Title}";
        return does;
    }

    /// <summary>
    /// Negative travel is clamped to zero, so the leave-by time never falls after the start.
    /// </summary>
    public static DateTime LeaveBy(ApptSupervisionNextDto n) => n.Start.AddMinutes(-Math.Max(0, n.TravelMinutes ?? 0));

    /// <summary>
    /// An hour or more goes through Minutes, so 75 gives "1 h 15 min".
    /// </summary>
    public static string DriveWords(int m) => m >= 60 ? Minutes(m) : $"{m} minute";

    /// <summary>The same words as NextAppointmentLine, said once the time to leave is close.</summary>
    public static IReadOnlyList<LeaveReminder> LeaveReminders(ApptSupervisionPageDto p, DateTime now, IReadOnlySet<string>? dismissed = null)
    {
        // Reminders are for managers only, and only while SupervisionRules.Live holds for the
        // stage; otherwise the list is empty.
        if (!p.IsManager || !SupervisionRules.Live(p.Stage))
        {
            return [];
        }

        var reminders = new List<LeaveReminder>();
        // Leave order, not roster order: the one that has run out is the one to read.
        foreach (var n in p.NextAppointments.OrderBy(LeaveBy))
        {
            // The key is the person plus the start to the minute. It is what a caller puts in the
            // dismissed set to stop this reminder showing again.
            string key = $"{n.PersonId}:{n.Start:yyyyMMddHHmm}";
            var leaveBy = LeaveBy(n);
            // Shown from LeaveReminderMinutes before leave-by until the appointment starts. With
            // leave-by 13:40 and start 14:00, it shows for now from 13:30 up to, but not at,
            // 14:00, unless its key is dismissed.
            if (now < leaveBy.AddMinutes(-LeaveReminderMinutes) || now >= n.Start || dismissed is not null && dismissed.Contains(key))
            {
                continue;
            }
            // A null travel time compares as not greater than zero, so it counts as no drive.
            bool drive = n.TravelMinutes > 0;
            // Rounded up, so 4.5 minutes left reads "5 minutes". At or after leave-by the count is
            // zero or less, and the head switches to the past tense with the clock time.
            int minutes = (int)Math.Ceiling((leaveBy - now).TotalMinutes);
            string head = minutes > 0
                ? $"{n.PersonFirst} needs to {(drive ? "leave" : "be finished")} in {(minutes == 1 ? "1 minute" : $"{minutes} minutes")}"
                : $"{n.PersonFirst} needed to {(drive ? "leave" : "be finished")} at {Clock(leaveBy)}";
            // With no drive, leave-by equals the start, so the start time is not said twice.
            string line = drive
                ? $"By {Clock(leaveBy)}, for {n.Title} at {Clock(n.Start)}."
                : $"By {Clock(leaveBy)}, for {n.Title}.";
            reminders.Add(new(key, head, $"{line} Wrap up and finish when you are ready."));
        }
        return reminders;
    }

    // ------------------------------------------------------------------ behind the plan

    /// <summary>Where a ladder has got to, in one line.</summary>
    public static string LadderLine(ApptSupervisionLadderDto l)
    {
        // Reached at zero or less reads "not started". Reached 2 of 5 rungs with words "x" reads
        // "step 2 of 5, x". A missing title reads "Ladder".
        string where = l.Reached > 0 ? $"step {l.Reached} of {l.Rungs}{(l.RungWords is { } w ? $", {w}" : "")}" : "not started";
        return $"{l.Title ?? "Ladder"}: {where}";
    }

    /// <summary>A goal's milestone count and how often it is checked, against its target.</summary>
    public static string GoalProgressLine(ApptSupervisionGoalDto g)
    {
        // Each piece is null when it does not apply. On target reads ", on target", off it ",
        // below target", and unknown adds nothing.
        string?[] bits =
        [
            g.MilestonesTotal > 0 ? $"{g.MilestonesDone} of {g.MilestonesTotal} milestones" : null,
            g.Frequency is { } f ? $"{f}{(g.OnTarget is { } on ? (on ? ", on target" : ", below target") : "")}" : null,
        ];
        // Null pieces are dropped before joining, so a goal with neither gives an empty string.
        return string.Join(" · ", bits.Where(x => x is not null));
    }

    /// <summary>When the next supervision is, if one is booked.</summary>
    public static string? NextLine(ApptSupervisionPageDto p) =>
        p.NextDate is { } n ? $"Next one {Day(n)}" : null;

    // ------------------------------------------------------------------ the list

    /// <summary>A supervision card opens the supervision page for the worker it belongs to.</summary>
    public static bool OpensPage(ApptShiftCardDto card, ApptKindDto? kind, int? reader) =>
        (kind?.Category == WorkCategory.Supervision || card.Supervision is not null)
        && card.LinkId is { } id && reader is { } me && card.WorkerId == me;

    /// <summary>The supervision key a card points at, if it points at one.</summary>
    public static string? SupervisionKeyOf(ApptShiftCardDto card) => card.Supervision?.Key ?? (card.LinkKind == "Supervision" ? card.Key : null);

    /// <summary>Booking the next one opens the appointments screen with the supervisee,
    /// the supervising manager and the suggested times already filled in.</summary>
    public static string? BookNextAddress(ApptSupervisionPageDto? p)
    {
        // Needs CanBookNext and both suggested times; if any is missing, there is no link.
        if (p?.CanBookNext == true && p.NextStart is { } from && p.NextEnd is { } to)
        {
            // Times go through Stamp, so the appointments screen can read them back with
            // FromStamp.
            return $"/appointments?supervise={p.Staff.Id}&supervisor={p.Manager.Id}&from={Stamp(from)}&to={Stamp(to)}";
        }

        return null;
    }

    /// <summary>
    /// Invariant culture, to the minute: seconds are dropped, so a round trip through FromStamp can
    /// lose them.
    /// </summary>
    public static string Stamp(DateTime t) => t.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Gives null for a null, empty or malformed stamp rather than throwing.
    /// </summary>
    public static DateTime? FromStamp(string? s) =>
        System.DateTime.TryParseExact(s, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var t) ? t : null;

    /// <summary>
    /// The key is escaped, so any character in it is safe in the path.
    /// </summary>
    public static string PageOf(string key) => $"/appointments/supervision/{Uri.EscapeDataString(key)}";

    /// <summary>
    /// The checks run in order: claim optional, nothing claimed on a finished single supervision,
    /// nothing ticked, finished with a claim, then still open with ticks.
    /// </summary>
    public static string SumLine(ApptSupervisionPageDto p, IReadOnlyList<ApptSupervisionClaimDto> claim, bool reclaiming)
    {
        // Whose gives "you finish" to a manager and "Name finishes" to anyone else.
        string byWho = Whose(p).Saving;
        // Where no claim is needed, the manager is told why while the supervision is open or being
        // reclaimed; once finished, it just says it was not claimed.
        if (claim.Count == 0 && p.ClaimOptional)
        {
            return p.Stage != SupervisionStage.Done || reclaiming
                ? p.IsManager
                    ? ResidentialWords(p) + " Tick a client only to claim the time against them."
                    : "No client to claim against."
                : "Not claimed against a client.";
        }

        // A finished single supervision with no claim means every client was at their hours, and
        // the whole booked time is reported as not claimed.
        if (claim.Count == 0 && !p.Group && p.Stage == SupervisionStage.Done && !reclaiming)
        {
            return "Not claimed against a client: every client was at their hours. " + Quarters(p.Quarters) + " not claimed.";
        }

        // Before the start the claim is made on finish. Afterwards it asks for ticks, with a hint
        // only for the manager.
        if (claim.Count == 0)
        {
            return p.Stage == SupervisionStage.Booked
                ? $"Claimed when {byWho}."
                : "No client ticked yet." + (p.IsManager ? " Tick the clients you talk about, or add them when you finish." : "");
        }

        // Finished: sums the claimed quarters. For 6 booked and claims of Ann 2 and Ben 3, it
        // reads "1 h 15 min claimed: Ann 30 min, Ben 45 min · 15 min not claimed". Groups never
        // show the unclaimed part.
        if (p.Stage == SupervisionStage.Done && !reclaiming)
        {
            int claimed = claim.Sum(c => c.Quarters);
            return $"{Quarters(claimed)} claimed: {string.Join(", ", claim.Select(c => $"{First(c.Name)} {Quarters(c.Quarters)}"))}" + (!p.Group && claimed < p.Quarters ? $" · {Quarters(p.Quarters - claimed)} not claimed" : "");
        }

        // One client takes the whole time; two or more share it, with "you save" while reclaiming.
        return claim.Count == 1 ? $"{Quarters(p.Quarters)} to claim against {First(claim[0].Name)}"
            : $"{Quarters(p.Quarters)} shared when {(reclaiming ? "you save" : byWho)}: {string.Join(", ", claim.Select(c => First(c.Name)))}";
    }

    /// <summary>
    /// Used both here and in FinishWords, so both say the same about Residential staff.
    /// </summary>
    public static string ResidentialWords(ApptSupervisionPageDto p) =>
        $"{p.Staff.First} works in Residential, so the time does not need to be shared between clients.";

    /// <summary>The label beside a client's tick, with why it cannot be ticked when the
    /// time is already full.</summary>
    public static string TickWords(string name, bool claimed, bool full, int quarters) =>
        $"Claim against {name}" + (!claimed && full ? $": {Quarters(quarters)} holds {quarters} clients, at least 15 min each" : "");

    /// <summary>
    /// Reclaiming asks about the claim only; otherwise it names the staff member.
    /// </summary>
    public static string FinishTitle(ApptSupervisionPageDto p, bool reclaiming) =>
        reclaiming ? "Change the claim?" : $"Finish the supervision with {p.Staff.First}?";

    /// <summary>
    /// Builds the finish dialog text: what is claimed and against whom, then what finishing does.
    /// </summary>
    public static string FinishWords(ApptSupervisionPageDto p, IReadOnlyList<string> names, bool reclaiming, int? claimedQuarters = null)
    {
        // The booked time, used across every case.
        string total = Quarters(p.Quarters);
        // A claimed figure below the booked time only counts once someone is ticked.
        int? typed = claimedQuarters is { } c && c < p.Quarters && names.Count > 0 ? c : null;
        // Order counts: the three empty-list cases come first. A typed figure can only be set once
        // someone is ticked. With 8 quarters booked, Ann ticked and 6 typed, it reads "Ann has
        // room for 1 h 30 min of it, so 1 h 30 min is claimed and 30 min is not claimed."
        string fits = names.Count switch
        {
            0 when p.ClaimOptional => $"{ResidentialWords(p)} Tick a client only to claim the time against them.",
            0 when p.NoRoom => $"None of {p.Staff.First}'s clients has hours left in this claim period, so the whole {total} is not claimed.",
            0 => $"Tick the clients you talked about with {p.Staff.First}: the whole {total} is claimed against them.",
            _ when typed is { } t
                => $"{Raldalio.Core.Roster.BookingRules.Names(names.Select(First).ToList())}{(names.Count == 1 ? " has" : " have")} room for {Quarters(t)} of it, so {Quarters(t)} is claimed and {Quarters(p.Quarters - t)} is not claimed.",
            1 => $"{First(names[0])} is claimed the whole {total}.",
            _ => $"Share the {total} between {Raldalio.Core.Roster.BookingRules.Names(names.Select(First).ToList())}: drag the handles, in 15 min steps, at least 15 min each.",
        };
        // Reclaiming says notes are not sent again; a first finish says the staff member is paid
        // the whole time.
        return fits + (reclaiming
            ? " Changing the claim does not send your notes again."
            : $" {p.Staff.First} is paid the whole {total}, and your notes are sent where they go.");
    }

    /// <summary>The ticked rows that can be claimed: none with no hours left, and no more
    /// than there are quarters.</summary>
    public static List<(int Id, string Name)> FinishRows(
        IReadOnlyList<(int Id, string Name)> rows, IReadOnlyDictionary<int, int> caps, int quarters) =>
        [.. rows.Where(r => !NoHoursLeft(r.Id, caps)).Take(Math.Max(0, quarters))];

    /// <summary>Why Finish is held back by this page's own ticks: the people with no hours
    /// left, named, or more people than the time holds.</summary>
    public static string? FinishBlocked(IReadOnlyList<(int Id, string Name)> rows, IReadOnlyDictionary<int, int> caps, int quarters)
    {
        // With nothing ticked there is nothing here to hold Finish back.
        if (rows.Count == 0)
        {
            return null;
        }

        // Ticked clients with no hours left are named first, ahead of the count check, since
        // unticking them may also clear the count.
        var spent = rows.Where(r => NoHoursLeft(r.Id, caps)).Select(r => r.Name).ToList();
        if (spent.Count > 0)
        {
            return $"{Raldalio.Core.Roster.BookingRules.Names(spent)}" +
                $"{(spent.Count == 1 ? " has" : " have")} no hours left in this claim period, so "
                + "they cannot be claimed. Untick "
                + "them to finish.";
        }

        // Each client needs at least one quarter, so 2 quarters with 3 ticked reads "30 min holds
        // 2 clients, at least 15 min each. Untick one to finish."
        return rows.Count > quarters
            ? $"{Quarters(quarters)} holds {ClientCount(quarters)}, at least 15 min each. "
                + "Untick one to finish."
            : null;
    }

    /// <summary>The same hold-back for one staff member's tab in a group.</summary>
    public static string? GroupFinishBlocked(string first, int quarters, int clients) =>
        clients > quarters
            ? $"{first}'s time holds {ClientCount(quarters)}, at least 15 min each. "
                + $"Untick one on {first}'s tab first."
            : null;

    /// <summary>
    /// A client missing from the caps counts as having hours; only a known cap below 1 blocks.
    /// </summary>
    static bool NoHoursLeft(int clientId, IReadOnlyDictionary<int, int> caps) =>
        caps.TryGetValue(clientId, out int left) && left < 1;

    /// <summary>
    /// One reads "1 client", anything else "n clients".
    /// </summary>
    static string ClientCount(int n) => n == 1 ? "1 client" : $"{n} clients";

    /// <summary>
    /// The line under the notes heading, chosen by stage.
    /// </summary>
    public static string NotesSub(ApptSupervisionPageDto p)
    {
        // The note count feeds the Done and default wordings, with a plural for any count but one.
        int n = p.Notes.Count;
        // Who and saveBy read "you start" and "you finish" for a manager, or name the manager for
        // anyone else.
        var (who, saveBy) = Whose(p);
        // Not going ahead and Cancelled give an empty line; every open stage falls to the draft
        // count.
        return p.Stage switch
        {
            SupervisionStage.Booked =>
                $"They open when {who} it, once {p.Staff.First} taps I'm here",
            SupervisionStage.Waiting =>
                $"They open when {who} it",
            SupervisionStage.CannotEnd =>
                p.IsManager ? "Say whether it happened first" : $"{p.Manager.First} says whether it happened first",
            SupervisionStage.NotGoingAhead or SupervisionStage.Cancelled => "",
            SupervisionStage.Done => $"{n} note{(n == 1 ? "" : "s")} sent at {Clock(p.FinishedAt ?? p.End)}",
            _ => $"{n} draft{(n == 1 ? "" : "s")} · finalised when {saveBy}",
        };
    }

    /// <summary>
    /// The one place the role picks between "you" and the manager's name for starting and
    /// finishing.
    /// </summary>
    static (string Who, string Saving) Whose(ApptSupervisionPageDto p) => !p.IsManager
        ? ($"{p.Manager.First} starts", $"{p.Manager.First} finishes")
        : ("you start", "you finish");

    /// <summary>
    /// Empty-state text for a manager's notes list. The staff member uses StaffNotesNone instead,
    /// since these lines would tell them to start or finish.
    /// </summary>
    public static string NotesNone(ApptSupervisionPageDto p) => p.Stage switch
    {
        SupervisionStage.Booked => $"Notes open when {Whose(p).Who} it, once {p.Staff.First} taps I'm here.",
        SupervisionStage.Waiting => $"Notes open when {Whose(p).Who} it.",
        SupervisionStage.CannotEnd or SupervisionStage.Ambiguous
            => p.IsManager
                ? "Notes open once you say it happened."
                : $"Notes open once {p.Manager.First} says it happened.",
        SupervisionStage.NotGoingAhead => "Nothing was written: the supervision did not go ahead.",
        SupervisionStage.Cancelled => "Nothing was written: the supervision is not going ahead.",
        _ => "No notes were written.",
    };

    /// <summary>The line across someone else's supervision: whose it is, and that nothing
    /// is theirs to change.</summary>
    public static string ViewerWords(ApptSupervisionPageDto p) =>
        $"You can read {p.Staff.First}'s supervision as one of {p.Staff.First}'s managers. {p.Manager.First} runs it, so nothing is changed here.";

    /// <summary>What is said when the staff member has nothing to read, which is not the
    /// manager's rule: an empty page cannot say "they open when you finish".</summary>
    public static string StaffNotesNone(ApptSupervisionPageDto p) =>
        p.Stage switch
        {
            SupervisionStage.Done => "No notes were shared with you from this supervision.",
            SupervisionStage.NotGoingAhead => "Nothing was written: the supervision did not go ahead.",
            SupervisionStage.Cancelled => "Nothing was written: the supervision is not going ahead.",
            _ => p.Follow is not null
                ? $"Notes {p.Manager.First} shares with you show here as they are written."
                : $"Notes shared with you show here once {p.Manager.First} finishes.",
        };

    /// <summary>Under a note the staff member reads while the supervision is still open.</summary>
    public static string StaffDraftWords(string managerFirst) =>
        $"Draft: {managerFirst} can still change it until the supervision is finished.";

    // ------------------------------------------------------------------ the other end: reading it as the person it was about

    /// <summary>A note is a draft until it is sent.</summary>
    public static bool IsDraft(ApptSupervisionNoteDto n) => n.SentAt is null;

    /// <summary>How an action stands, as its owner reads it.</summary>
    public static string YourActionSub(ApptSupervisionActionDto a, string managerFirst) =>
        a.State switch
        {
            SupervisionActionState.Done => "Done",
            SupervisionActionState.Dropped => "Dropped",
            _ => string.Join(" · ", new[]
            {
                a.Due is { } d ? "By " + Day(d) : null,
                a.State == SupervisionActionState.Carried ? "Carried on" : null,
                a.Draft
                    ? "Draft: it goes to your To do list when " + managerFirst + " finishes the supervision"
                    : "In your To do list until you talk it over with " + managerFirst + " at your next supervision",
            }.Where(x => x is not null)),
        };

    /// <summary>Who the manager has picked to talk about, as the staff member reads it.</summary>
    public static string? FollowHead(ApptSupervisionFollowDto f) =>
        f.Picked
            ? !f.You ? !f.AllClients ? $"Talking about {(string.IsNullOrWhiteSpace(f.ClientName) ? "a client" : f.ClientName.Trim())}" : "Talking about all your clients" : "Talking about you"
            : null;

    /// <summary>
    /// With no one picked, the staff member is told what will appear. A pick with no client id
    /// reads as all their clients of the last 2 weeks.
    /// </summary>
    public static string FollowLine(ApptSupervisionFollowDto f, string managerFirst) =>
        f.Picked
            ? f.ClientId is null
                ? $"Your journals for your clients of the last 2 weeks that {managerFirst} is going through are below."
                : $"Your journals for {First(f.ClientName)} that {managerFirst} is going through are below."
            : $"When {managerFirst} picks someone on the PC, they show here with your journals for them.";

    /// <summary>
    /// Blank parts are dropped. A returned journal shows the rewrite prompt in place of its status.
    /// </summary>
    public static string FollowJournalSub(ApptSupervisionJournalDto j) => string.Join(" · ", new[]
    {
        j.ClientFirst, Day(j.Date),
        j.Returned ? "Returned: rewrite it and send it again" : j.Status,
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>An action is shown under its note, except to the staff member whose own
    /// action it is.</summary>
    public static bool ShowsActionUnder(ApptSupervisionNoteDto n, ApptSupervisionPageDto p) =>
        !string.IsNullOrWhiteSpace(n.ActionWhat) && !(p.IsStaff && n.ActionBy == p.Staff.Id);

    /// <summary>The line under the write-to-MyPlan box.</summary>
    public static string AssessmentWords(string clientFirst) => $"When {clientFirst}'s next MyPlan assessment is drafted, " +
        "Raldalio reads this note and says it came from this supervision. It is read once you finish. Pick a goal to keep it to that goal.";

    /// <summary>
    /// The words under the action box on the manager's note form.
    /// </summary>
    public static string ActionWords(string staffFirst) =>
        $"Once you finish, it goes in the To do list of whoever does it, and comes back under From last time at {staffFirst}'s next supervision until it is done.";

    /// <summary>How many actions there are and how they were answered.</summary>
    public static string LastSum(IReadOnlyList<ApptSupervisionActionDto> actions, bool canAnswer)
    {
        // Done, carried and dropped count only actions answered on this page; open counts the
        // rest. With 4 actions, 1 done and 1 dropped here and 2 unanswered, it reads "4 actions ·
        // 1 done · 1 dropped · 2 to answer" when answering is allowed.
        int Of(SupervisionActionState s) => actions.Count(a => a.AnsweredHere && a.State == s);
        var bits = new List<string> { $"{actions.Count} action{(actions.Count == 1 ? "" : "s")}" };
        int done = Of(SupervisionActionState.Done);
        if (done > 0) bits.Add($"{done} done");
        int carried = Of(SupervisionActionState.Carried);
        if (carried > 0) bits.Add($"{carried} carried on");
        int dropped = Of(SupervisionActionState.Dropped);
        if (dropped > 0) bits.Add($"{dropped} dropped");
        int open = actions.Count(a => !a.AnsweredHere);
        if (canAnswer && open > 0) bits.Add($"{open} to answer");
        return string.Join(" · ", bits);
    }

    /// <summary>
    /// Blank parts, such as a missing name or due date, are dropped; the from date is always there.
    /// </summary>
    public static string ActionSub(ApptSupervisionActionDto a) => string.Join(" · ", new[]
    {
        a.ByName,
        a.Due is { } d ? $"by {Day(d)}" : null,
        $"from {Day(a.From)}",
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>
    /// Every wording starts with "read by ", which NoteSummary cuts off. A missing client name
    /// reads "the client".
    /// </summary>
    public static string ReadByWords(SupervisionReadBy r, string staffFirst, string? clientFirst) => r switch
    {
        SupervisionReadBy.Staff => $"read by managers and {staffFirst}",
        SupervisionReadBy.StaffAndClient => $"read by managers, {staffFirst} and {(clientFirst ?? "the client")}",
        _ => "read by managers only",
    };

    /// <summary>What a note is kept as, in a word.</summary>
    public static string NoteKind(ApptSupervisionNoteDto n) => n.SaveAs switch
    {
        SupervisionSaveAs.Client => "Client note",
        SupervisionSaveAs.Staff => "Staff note",
        _ => SupervisionOnlyWords,
    };

    /// <summary>Where a note goes once the supervision is finished.</summary>
    public static IReadOnlyList<(bool SupervisionOnly, string Word)> SaveToOptions(string whoseNotes) =>
    [
        (false, whoseNotes + " notes and this supervision"),
        (true, SupervisionOnlyWords),
    ];

    /// <summary>Who reads the note and where else it goes, in one line.</summary>
    public static string NoteSummary(ApptSupervisionNoteDto n, string staffFirst)
    {
        // A note about the staff member's own performance has no client, so whose is null.
        var whose = n.About == SupervisionAbout.OwnPerformance ? null : First(n.AboutName);
        string reads = ReadByWords(n.ReadBy, staffFirst, whose);
        // Drops the shared "read by " prefix from ReadByWords to write "Read here by …".
        var bits = new List<string> { "Read here by " + reads.Substring("read by ".Length) };
        if (n.ToAssessment)
        {
            bits.Add((whose ?? "Their") + "'s next assessment" + (n.GoalName is { } g ? $" ({g})" : ""));
        }
        if (n.ToReview)
        {
            bits.Add($"{staffFirst}'s staff review" + (n.Competency is { } c ? $" ({c})" : ""));
        }
        if (!string.IsNullOrWhiteSpace(n.ActionWhat))
        {
            bits.Add($"an action: {First(n.ActionByName)}" + (n.ActionDue is { } d ? $", by {Day(d)}" : ""));
        }
        return string.Join(" · ", bits);
    }

    /// <summary>
    /// Where the draft goes once finished: this supervision only, or the named Notes tab.
    /// </summary>
    public static string DraftWords(string whoseNotes, bool supervisionOnly = false) =>
        "Saved as a draft. When you finish the supervision it is finalised and " +
        (supervisionOnly ? "kept with this supervision only." : $"goes on {whoseNotes} Notes tab.");

    /// <summary>Whether a note is still a draft, and where it goes or went once finalised.</summary>
    public static string NoteStateWords(ApptSupervisionNoteDto n, string staffFirst, string? supervisorFirst = null)
    {
        // Client notes go to the client's tab and staff notes to the staff member's;
        // supervision-only notes have none.
        string? where = n.SaveAs switch
        {
            SupervisionSaveAs.Client => $"{First(n.AboutName)}'s",
            SupervisionSaveAs.Staff => $"{staffFirst}'s",
            _ => null,
        };
        // A sent note is finalised. Only the supervisor's own view (no supervisorFirst) is told
        // that changing it also changes the copy on the tab.
        if (n.SentAt is { } sent)
        {
            return where is not null
                ? $"Finalised at {Clock(sent)} and on {where} Notes tab." +
                  (supervisorFirst is null ? " A change here changes it there too." : "")
                : $"Finalised at {Clock(sent)}. Kept with this supervision only.";
        }
        // An unsent note is a draft until the finish, worded for the supervisor or for someone
        // else.
        string before = "A draft until " + (supervisorFirst is null ? "you finish" : $"{supervisorFirst} finishes") + " the supervision.";
        return where is not null
            ? before + $" Then it is finalised and goes on {where} Notes tab."
            : before + " Then it is finalised and kept with this supervision only.";
    }

    /// <summary>The category a new note starts in: one named for supervision, else a
    /// general one, else the first.</summary>
    public static int? DefaultCategory(IReadOnlyList<ApptSupervisionOptionDto> categories) =>
        (categories.FirstOrDefault(c => c.Name.Contains("Supervision", StringComparison.OrdinalIgnoreCase))
            ?? categories.FirstOrDefault(c => c.Name.Contains("General", StringComparison.OrdinalIgnoreCase))
            ?? categories.FirstOrDefault())?.Id;

    /// <summary>Who may read a note: managers always; the staff member if chosen; and, for
    /// a note about a client, the client too.</summary>
    public static IReadOnlyList<(SupervisionReadBy Value, string Label)> ReadOptions(ApptSupervisionNoteDto n, string staffFirst) =>
        ReadOptions(n.About, staffFirst, First(n.AboutName));

    /// <summary>
    /// Managers only and managers plus staff are always offered; the client option is added only
    /// for a note about a service user.
    /// </summary>
    public static IReadOnlyList<(SupervisionReadBy Value, string Label)> ReadOptions(SupervisionAbout about, string staffFirst, string? clientFirst)
    {
        // Order here is the order the choices are shown in.
        var options = new List<(SupervisionReadBy, string)>
        {
            (SupervisionReadBy.Supervisor, "Managers only"),
            (SupervisionReadBy.Staff, "Managers and " + staffFirst),
        };
        // A missing client name reads "the client".
        if (about == SupervisionAbout.ServiceUser)
        {
            options.Add((SupervisionReadBy.StaffAndClient, "Managers, " + staffFirst + " and " + (clientFirst ?? "the client")));
        }
        return options;
    }

    /// <summary>Back onto an existing note's row, the same shape the page posted on Save.</summary>
    public static ApptSupervisionNoteRequest RequestOf(string key, ApptSupervisionNoteDto n) => new()
    {
        Key = key,
        About = n.About,
        AboutId = n.AboutId,
        Title = n.Title,
        Body = n.Body,
        ReadBy = n.ReadBy,
        SaveAs = n.SaveAs,
        SupervisionOnly = n.SaveAs == SupervisionSaveAs.SupervisionOnly,
        NoteTierId = n.NoteTierId,
        NoteCategoryId = n.NoteCategoryId,
        ToAssessment = n.ToAssessment,
        GoalId = n.GoalId,
        ToReview = n.ToReview,
        Competency = n.Competency,
        ActionBy = n.ActionBy,
        ActionDue = n.ActionDue,
        ActionWhat = n.ActionWhat,
    };

    // ------------------------------------------------------------------ what happened

    public static (string Word, string Tone) VisitStatus(ApptSupervisionVisitDto v) =>
        v.Cancelled ? ("Cancelled", "")
        : v.NoCheckOut ? ("No check-out", "warn")
        : v.FarOut ? ("Far at check-out", "warn")
        : v.FarIn ? ("Far at check-in", "warn")
        : v.LateIn ? ("Late in", "warn")
        : v.InAt is null && v.OutAt is null ? ("No taps", "")
        : ("Checked out", "");

    /// <summary>
    /// Rows for one past shift: booked time, then check-in, then check-out, each with a tone.
    /// </summary>
    public static IReadOnlyList<SupervisionView.Row> VisitRows(ApptSupervisionVisitDto v)
    {
        // The span is shown with or without its length.
        string span = Span(v.Start, v.End);
        // The booked length is in whole minutes; a cancelled shift shows only its span.
        string booked = span + (v.Cancelled ? "" : $" · {Minutes((int)(v.End - v.Start).TotalMinutes)}");
        // A cancelled shift shows its booking muted and the reason. Without written words, short
        // notice reads "Late cancellation.".
        if (v.Cancelled)
        {
            return
            [
                new("Booked", booked, "mute"),
                new("Cancelled", v.CancelledWords ?? (v.ShortNotice ? "Late cancellation." : "Cancelled."), ""),
            ];
        }

        // Booked comes first and is never toned.
        var rows = new List<SupervisionView.Row> { new("Booked", booked, "") };
        // A check-in warns when late, with no GPS, or far. Its distance part reads "no GPS", "n m
        // away" (plus ", far") or "no distance".
        rows.Add(v.InAt is { } arrived
            ? new SupervisionView.Row("Checked in",
                Clock(arrived) + (v.LateIn && v.LateMinutes is { } lm ? $" · {lm} min late" : "") +
                " · " + (v.InNoGps ? "no GPS" : v.InMetres is { } im ? im + " m away" + (v.FarIn ? ", far" : "") : "no distance"),
                v.LateIn || v.InNoGps || v.FarIn ? "warn" : "")
            : new SupervisionView.Row("Checked in", "No check-in", "mute"));
        // A missing check-out warns only when flagged NoCheckOut, adding any written words;
        // otherwise it is muted.
        rows.Add(v.OutAt is { } left
            ? new SupervisionView.Row("Checked out",
                Clock(left) + " · " + (v.OutNoGps ? "no GPS" : v.OutMetres is { } om ? om + " m away" + (v.FarOut ? ", far" : "") : "no distance"),
                v.FarOut || v.OutNoGps ? "warn" : "")
            : new SupervisionView.Row("Checked out", v.NoCheckOut ? "None." + (v.NoCheckOutWords is { } w ? " " + w : "") : "No check-out", v.NoCheckOut ? "warn" : "mute"));
        return rows;
    }

    /// <summary>
    /// The fuller rows for the same shift, shown beneath VisitRows.
    /// </summary>
    public static IReadOnlyList<SupervisionView.Row> VisitMore(ApptSupervisionVisitDto v, string staffFirst)
    {
        var rows = new List<SupervisionView.Row>();

        // Blank parts are dropped and an address equal to the name is kept once.
        var where = string.Join(", ", new[] { v.PlaceName, v.PlaceAddress }
            .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());
        // With neither name nor address, a muted row says none was recorded.
        rows.Add(new("Where", where.Length == 0 ? "No meeting place recorded" : where + ", the meeting place", where.Length == 0 ? "mute" : ""));
        rows.Add(new("Work", string.Join(" · ", new[] { v.Work, v.Line }
            .Where(s => !string.IsNullOrWhiteSpace(s))), ""));

        // A cancelled shift stops after place and work.
        if (v.Cancelled)
        {
            return rows;
        }

        // A GPS part is added only for a tap that exists. An unknown distance shows "?", and the
        // row is left out when neither tap happened.
        var gps = new List<string>();
        if (v.InAt is not null)
            gps.Add(v.InNoGps ? "Check-in: no fix better than 150 m" : "Check-in " + (v.InMetres?.ToString(En) ?? "?") + " m from the meeting place" + (v.InAccuracy is { } ia ? $", accurate to {ia} m" : ""));
        if (v.OutAt is not null)
            gps.Add(v.OutNoGps ? "check-out: no fix better than 150 m" : "check-out " + (v.OutMetres?.ToString(En) ?? "?") + " m" + (v.OutAccuracy is { } oa ? $", accurate to {oa} m" : ""));
        if (gps.Count > 0)
        {
            rows.Add(new("GPS", string.Join(" · ", gps), ""));
        }

        // Booked length in whole minutes, as in VisitRows.
        var booked = (int)(v.End - v.Start).TotalMinutes;
        // Time there needs both taps, rounded to the nearest minute; otherwise it says it is not
        // known.
        rows.Add(v.InAt is { } a && v.OutAt is { } b
            ? new("Time there", $"{Minutes((int)Math.Round((b - a).TotalMinutes))} · booked {Minutes(booked)}", "")
            : new("Time there", $"Not known without both taps · booked {Minutes(booked)}", "mute"));

        if (v.LateReason is { } reason)
        {
            rows.Add(new("Late reason", reason, ""));
        }

        if (v.WhereAnswer is { } answer)
        {
            rows.Add(new("Where are you?", answer, ""));
        }

        if (v.Covering is { } who)
        {
            rows.Add(new("Covering", who + "'s client.", ""));
        }

        // A shift with no journal gets a muted row.
        rows.Add(v.JournalTitle is { } jt
            ? new("Journal", $"{jt} · {v.JournalStatus}", "")
            : new("Journal", "None for this shift", "mute"));

        return rows;
    }

    /// <summary>What a small coloured mark stands for, in words, for its tooltip.</summary>
    public static string SymbolWords(string icon) => icon switch
    {
        "journal" => "Journals waiting on review",
        "note" => "Notes written in this supervision",
        "incident" => "An incident",
        "late" => "No journal lately",
        "cancel" => "A shift that was a late cancellation",
        "cover" => "Covering another support worker's client",
        "check" => "A credential or review due",
        _ => "Worth talking about",
    };

    /// <summary>The kinds of thing the staff member's 2 weeks is made of, in the order the
    /// tiles are tried.</summary>
    public static IReadOnlyList<(string Key, string Word)> Kinds(bool staff) => staff
        ? [("journals", "Journals"), ("notes", "Notes"), ("goals", "Goals"), ("routines", "Routines"), ("visits", "Shifts"), ("last", "Last time"), ("record", "Record")]
        : [("journals", "Journals"), ("notes", "Notes"), ("goals", "Goals"), ("routines", "Routines"), ("visits", "Shifts"), ("last", "Last time")];

    /// <summary>
    /// "last" has no count here, so its tile gets none; any unknown kind also gives null.
    /// </summary>
    public static int? KindCount(ApptSupervisionRowDto r, string kind) => kind switch
    {
        "journals" => r.Journals,
        "notes" => r.NotesCount,
        "goals" => r.Goals,
        "routines" => r.Routines,
        "visits" => r.Visits,
        "record" => r.Record,
        _ => null,
    };

    /// <summary>Shifts in the last 2 weeks, then the date of the last one.</summary>
    public static string ShiftsLine(ApptSupervisionRowDto r)
    {
        // Zero reads "No shifts" and one is singular, so 3 reads "3 shifts in 2 weeks", then the
        // last date if known.
        string line = (r.Shifts == 0 ? "No shifts" : $"{r.Shifts} shift{(r.Shifts == 1 ? "" : "s")}") + " in 2 weeks";
        return line + (r.LastShift is { } d ? $" · last {Day(d)}" : "");
    }

    public static string ShiftsLong(ApptSupervisionRowDto r, string staffFirst)
    {
        string count = r.Shifts == 0 ? "No shifts" : $"{r.Shifts} shift{(r.Shifts == 1 ? "" : "s")}";
        // Hours are shown to one decimal, only when there were shifts and some hours.
        string hours = r.Shifts > 0 && r.Hours > 0 ? $" ({r.Hours.ToString("0.0", En)} h)" : "";
        return $"{count} with {staffFirst} in the last 2 weeks{hours}" + (r.LastShift is { } d ? $" · last {Day(d)}" : "");
    }

    /// <summary>
    /// First names joined with a final "and": "Ann Lee", "Ben Ng" and "Cy Ho" give "Ann, Ben and
    /// Cy". One name stands alone, and none gives "Someone".
    /// </summary>
    public static string Firsts(IEnumerable<string> names)
    {
        var all = names.Select(First).ToList();
        return all.Count > 1 ? string.Join(", ", all.Take(all.Count - 1)) + " and " + all[^1] : all.FirstOrDefault() ?? "Someone";
    }

    /// <summary>
    /// A staff reader sees the date; others see the staff member's name, or every seat's first name
    /// for a group.
    /// </summary>
    public static string Title(ApptSupervisionPageDto p) => !p.IsStaff
        ? !p.Group
            ? "Supervision · " + p.Staff.Name
            : "Group supervision · " + Firsts(p.StaffSeats.Select(s => s.Name))
        : $"Supervision · {Day(p.Start)}";

    /// <summary>
    /// Tab ids are written in invariant culture. A seat that has not tapped is marked "not here"
    /// once the stage is past Booked.
    /// </summary>
    public static List<(string Id, string Name, string? Tone)> StaffTabs(ApptSupervisionPageDto p) =>
    [.. p.StaffSeats.Select(s => ((string)s.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
        s.First, s.TappedAt is null && p.Stage != SupervisionStage.Booked ? "not here" : null))];

    /// <summary>
    /// With no tap, the wording depends on whether the chance has gone.
    /// </summary>
    public static string SeatLine(ApptSupervisionSeatDto s, ApptSupervisionPageDto p)
    {
        if (s.TappedAt is not { } t)
        {
            // Closed, Done and CannotEnd mean it is too late, so it says they did not tap; any
            // other stage says not yet.
            return p.Stage is SupervisionStage.Closed or SupervisionStage.Done or SupervisionStage.CannotEnd ? "Did not tap I'm here" : "Not here yet";
        }

        return $"Tapped I'm here at {Clock(t)}{FarSeat(s)}";
    }

    /// <summary>
    /// Below 1000 shows whole metres, from 1000 kilometres to one decimal: 1250 gives "1.3 km".
    /// </summary>
    static string FarSeat(ApptSupervisionSeatDto s) =>
        s.TapFar && s.TapMetres is { } m
            ? $", {(m >= 1000 ? (m / 1000d).ToString("0.#", En) + " km" : $"{m} m")} from the place"
            : "";

    /// <summary>
    /// Only the lead starts, keeps going and finishes; others just join.
    /// </summary>
    public static string SupervisorLine(ApptSupervisionSeatDto s) =>
        !s.Lead ? "Joins it" : "Leads it: starts, keeps it going and finishes it";

    /// <summary>What finishing a group supervision does with everyone's time.</summary>
    public static string GroupFinishWords(ApptSupervisionPageDto p) =>
        "Each staff member's time is claimed against their clients. The supervisors' time is shared between the staff, then by each one's split. A supervisor who did not come is not claimed. Finish sends the notes where they go.";

    /// <summary>Each supervisor's share and who it was claimed from.</summary>
    public static string SupervisorClaimLine(IReadOnlyList<(string Who, int Quarters)> claim) =>
        claim.Count == 0
            ? "Each supervisor's time is claimed once the staff members' clients are ticked."
            : $"Each supervisor: {Quarters(claim.Sum(c => c.Quarters))}, claimed against {Firsts2(claim.Select(c => c.Who + " " + Quarters(c.Quarters)).ToList())}";

    /// <summary>
    /// Joins ready-made parts with a final "and"; an empty list gives an empty string.
    /// </summary>
    static string Firsts2(List<string> parts) =>
        parts.Count > 1 ? string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[^1] : parts.FirstOrDefault() ?? "";

    /// <summary>Who leads a group can change until it is finished, did not go ahead or was
    /// cancelled.</summary>
    public static bool LeadCanChange(ApptSupervisionPageDto p) =>
        p.Group && p.Stage is not (SupervisionStage.Done or SupervisionStage.NotGoingAhead or SupervisionStage.Cancelled);

    /// <summary>
    /// Acts are the band's buttons: label, what it does, and whether it is the primary one. An
    /// empty list shows no buttons.
    /// </summary>
    public sealed record Band(string Head, string Line, IReadOnlyList<(string Label, BandAct Act, bool Primary)> Acts);

    /// <summary>
    /// Key matches the entry a caller keeps in the dismissed set passed to LeaveReminders.
    /// </summary>
    public sealed record LeaveReminder(string Key, string Head, string Line);

    /// <summary>
    /// K is the row label, V its text, and Tone one of "", "warn" or "mute" as set above.
    /// </summary>
    public sealed record Row(string K, string V, string Tone);

    /// <summary>
    /// The values are set explicitly, so each act keeps its number whatever order the members are
    /// listed in.
    /// </summary>
    public enum BandAct
    {
        KeepGoing = 0,
        Happened = 1,
        DidNotHappen = 2,
        Tap = 3,
        Start = 4,
    }
}
