using System.Globalization;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;

namespace Raldalio.Client.Meetings;

/// <summary>
/// How the People part of a Meeting is chosen, counted and worded.
/// </summary>
public static class MeetingRosterRules
{
    public const string Affected = "affected";
    public const string AffectedLabel = "Who is affected";

    /// <summary>The Affected People strip's filter over the call.</summary>
    public const string ToCall = "tocall";
    public const string Done = "done";
    public const string Clear = "clear";

    public const string Everyone = "everyone";
    public const string Replace = "replace";
    public const string ByTeam = "byteam";

    // The states a person on the roster can be in, as setup strip keys.
    public const string Settled = "settled";
    public const string Excused = "excused";
    public const string Away = "away";
    public const string OnRoster = "onroster";

    public static IReadOnlyList<(string Key, string Label)> Strip =>
    [
        (ToCall, "To call"),
        (Replace, "Can be replaced"),
        (Done, "Done"),
        (Clear, "Clear"),
        (Everyone, "Everyone"),
        (OnRoster, "On the roster"),
    ];

    /// <summary>
    /// The strip for a call, leaving Can be replaced out when no row can be replaced.
    /// </summary>
    public static IReadOnlyList<(string Key, string Label)> StripFor(MeetingRosterDto r)
        => [.. Strip.Where(s => s.Key != Replace || RowsIn(r, Replace).Count > 0)];

    /// <summary>The label for replacing the replaceable rows, or null when none can be recorded.</summary>
    public static string? ReplaceLabel(MeetingRosterDto r)
    {
        // Rows that can be replaced but not recorded still show the Replace strip but don't count
        // here, so the strip can appear with no button.
        var n = RowsIn(r, Replace).Count(x => x.CanRecord);
        return n switch
        {
            0 => null,
            1 => "Replace it with the meeting shift",
            _ => $"Replace the {n} with the meeting shift",
        };
    }

    public static IReadOnlyList<(string Key, string Label)> SetupStrip =>
    [
        (Everyone, "Everyone"),
        (Clear, "Clear"),
        (ToCall, "To call"),
        (Settled, "Settled"),
        (Excused, "Excused"),
        (Away, "Away"),
        (OnRoster, "On the roster"),
    ];

    /// <summary>How many people a setup strip holds.</summary>
    public static int SetupCount(MeetingRosterDto r, string key) => PeopleIn(r, key).Count;

    /// <summary>Whether a strip's page is a list of people, or of the shifts on the call.</summary>
    public static bool ShowsPeople(string strip) => strip is Clear or Everyone or OnRoster;

    /// <summary>The shifts that sit in one strip, ordered within it the way the API gives them.</summary>
    public static IReadOnlyList<MeetingAffectedRowDto> RowsIn(MeetingRosterDto r, string strip) => strip switch
    {
        ToCall => [.. r.Rows.Where(x =>
            x.State == MeetingCallState.ToCall)],

        Replace => [.. r.Rows.Where(x =>
            x.State == MeetingCallState.ToCall && Replaceable(x, r.StartsAt, r.EndsAt))],

        Done => [.. r.Rows.Where(x =>
            x.State != MeetingCallState.ToCall)],

        _ => r.Rows,
    };

    /// <summary>The people in a Setup strip.</summary>
    public static IReadOnlyList<MeetingPersonDto> PeopleIn(MeetingRosterDto r, string strip) => strip switch
    {
        Clear => [.. r.People.Where(p => p.State is MeetingPersonState.Clear or MeetingPersonState.Covered)],
        ToCall => [.. r.People.Where(p => p.State == MeetingPersonState.StillNeedsRota)],
        Settled => [.. r.People.Where(p => p.State == MeetingPersonState.Covered)],
        Excused => [.. r.People.Where(p => p.State == MeetingPersonState.Excused)],
        Away => [.. r.People.Where(p => p.State == MeetingPersonState.Away)],
        OnRoster => [.. r.People.Where(p => p.State == MeetingPersonState.OnRota)],
        _ => r.People,
    };

    /// <summary>How many a strip's box is counting: shifts for the call strips, people otherwise.</summary>
    public static int StripCount(MeetingRosterDto r, string key) => key switch
    {
        ToCall => RowsIn(r, ToCall).Count,
        Replace => RowsIn(r, Replace).Count,
        Done => RowsIn(r, Done).Count,
        Clear => PeopleIn(r, Clear).Count,
        OnRoster => PeopleIn(r, OnRoster).Count,

        // By team is counted as the teams rather than as people.
        ByTeam => r.Teams.Count,
        _ => r.People.Count,
    };

    /// <summary>A team's row on the setup page in one phrase, which is the number the page is about.</summary>
    public static string TeamCalls(MeetingTeamProgressDto t)
    {
        // A team with nothing in the way reads as such even when its ToCall count is above zero.
        if (t.InTheWay == 0) return "Nothing in the way";
        return t.ToCall == 0
            ? "All settled"
            : $"{t.ToCall} to call";
    }

    /// <summary>
    /// Times print without a space and lower-case, as in "9:05am", the same in every culture.
    /// </summary>
    private static string Time(DateTime t) => t.ToString("h:mmtt", CultureInfo.InvariantCulture).ToLowerInvariant();
    private static string Mins(int m) => m == 1 ? "1 minute" : $"{m} minutes";

    /// <summary>The shift against the meeting, as two times, for the row's lead line.</summary>
    public static string ClashWords(MeetingAffectedRowDto r, DateTime meetingStart, DateTime meetingEnd) => r.Clash switch
    {
        MeetingClash.Contains =>
            $"Runs {Time(r.Start)} to {Time(r.End)}, over the meeting ({Time(meetingStart)} to {Time(meetingEnd)})",
        MeetingClash.Cut =>
            $"Ends {Time(r.End)}"
            + (r.DriveToVenueMinutes > 0 ? $" · {Mins(r.DriveToVenueMinutes)} to the venue" : "")
            + $" · the meeting starts {Time(meetingStart)}",
        MeetingClash.Driven =>
            $"Starts {Time(r.Start)}"
            + (r.DriveFromVenueMinutes > 0 ? $" · {Mins(r.DriveFromVenueMinutes)} from the venue" : "")
            + $" · the meeting ends {Time(meetingEnd)}",
        _ => "Clear of the meeting",
    };

    /// <summary>The sentence that answers "Move it"'s question, from the limits the server computed.</summary>
    public static string? ToBeClear(MeetingAffectedRowDto r) => r.Clash switch
    {
        MeetingClash.Cut when r.EndBy is { } e => $"To be clear it would have to end by {Time(e)}",
        MeetingClash.Driven when r.StartFrom is { } f => $"To be clear it would have to start from {Time(f)}",
        MeetingClash.Contains when r.EndBy is { } e && r.StartFrom is { } f =>
            $"To be clear it would have to end by {Time(e)} or start from {Time(f)}",
        _ => null,
    };

    /// <summary>A row's call in one phrase, which is the number the sheet is about.</summary>
    public static string StateWord(MeetingAffectedRowDto r) => r.State switch
    {
        MeetingCallState.Done => r.Outcome switch
        {
            MeetingCallOutcome.PutUpForCover => "Done · put up for cover",
            MeetingCallOutcome.Move => "Done · moved",
            MeetingCallOutcome.Shorten => "Done · shortened",
            MeetingCallOutcome.ReplacedByMeeting => "Done · replaced by the meeting",
            _ => "Done",
        },
        MeetingCallState.Excused => r.SoleCover ? "Excused · sole cover" : "Excused · shift kept",
        _ => r.Attempts > 0 ? $"To call · tried {r.Attempts}" : "To call",
    };

    /// <summary>Which colour the phrase is printed in, so the state reads before the words do.</summary>
    public static string StateTone(MeetingAffectedRowDto r) => r.State switch
    {
        MeetingCallState.Done => "good",
        MeetingCallState.Excused => "muted",
        _ => "warn",
    };

    /// <summary>A person's part of the call in one phrase, or "Clear" if nothing falls to them.</summary>
    public static string PersonStateWord(MeetingPersonDto p) => p.State switch
    {
        MeetingPersonState.OnRota => "On the roster",
        MeetingPersonState.Excused => "Excused",
        MeetingPersonState.StillNeedsRota => p.InTheWay == 1 ? "1 shift to call" : $"{p.InTheWay} shifts to call",
        MeetingPersonState.Covered => "Settled · ready to place",
        MeetingPersonState.Away => string.IsNullOrEmpty(p.AwayLabel) || p.AwayLabel == "Away" ? "Away" : $"Away · {p.AwayLabel}",
        _ => "Clear",
    };

    public static string PersonStateTone(MeetingPersonDto p) => p.State switch
    {
        MeetingPersonState.OnRota => "good",
        MeetingPersonState.StillNeedsRota => "warn",
        MeetingPersonState.Excused or MeetingPersonState.Away => "muted",
        _ => "info",
    };

    /// <summary>
    /// The choices the sheet offers on a row. Replacing with the meeting shift leads when the row
    /// is replaceable, and putting up for cover is left out when the staff member must cover.
    /// </summary>
    public static IReadOnlyList<(MeetingCallOutcome Answer, string Label, string Does)> Outcomes(
        bool mustCover, bool replaceable = false)
    {
        var all = new List<(MeetingCallOutcome Answer, string Label, string Does)>
        {
            (MeetingCallOutcome.PutUpForCover, "Cancel and put up for cover",
             "The staff member comes off and someone else covers it. Nothing is claimed."),
            (MeetingCallOutcome.Move, "Move the shift",
             "New times the client agreed to, clear of the meeting and the drive."),
            (MeetingCallOutcome.Shorten, "Shorten the shift",
             "The same start, an earlier end that makes the meeting."),
            (MeetingCallOutcome.ExcusedKeepingShift, "Keep the shift, excuse the staff member",
             "The shift stands, and the staff member is excused from the meeting."),
        };
        // Replacing goes first, so it leads the choices when the row can be replaced.
        if (replaceable) all.Insert(0,
            (MeetingCallOutcome.ReplacedByMeeting, "Replace it with the meeting shift",
             "This shift is taken off the roster, and the meeting's shift goes on in its place."));
        // Removing PutUpForCover after the insert keeps Replace at the front.
        return mustCover ? [.. all.Where(o => o.Answer != MeetingCallOutcome.PutUpForCover)] : all;
    }

    /// <summary>Whether a row can be taken off the roster for the meeting's shift itself.</summary>
    /// <remarks>
    /// Only a shift with no client that runs exactly the meeting's times.
    /// </remarks>
    public static bool Replaceable(MeetingAffectedRowDto r, DateTime meetingStart, DateTime meetingEnd) =>
        r.Clients.Count == 0 && r.Start == meetingStart && r.End == meetingEnd;

    // Setup's summary line: how many people in all, then how many are on the roster,
    // clear and still with a shift to call about.
    public static string SetupLine(MeetingRosterDto r)
    {
        if (r.PeopleInAll == 0)
            return "Nobody chosen yet. Choose who the meeting is for, by team or by name.";
        var bits = new List<string> { r.PeopleInAll == 1 ? "1 person" : $"{r.PeopleInAll} people" };
        if (r.OnRosterInAll > 0) bits.Add($"{r.OnRosterInAll} on the roster for it");
        if (r.ClearInAll > 0) bits.Add($"{r.ClearInAll} clear, not yet placed");
        if (r.ToCallInAll > 0) bits.Add($"{r.ToCallInAll} with a shift to call about");
        return string.Join(" · ", bits);
    }

    // Of the N staff you can see, how many are chosen, as one phrase.
    public static string ChosenOf(int chosen, int all) => chosen switch
    {
        0 => "None",
        var n when n < all => $"{n} of {all}",
        _ => all == 1 ? "The 1" : $"All {all}",
    };

    /// <summary>A group's subtitle, the N staff you can see on the roster · none / all / N.</summary>
    public static string GroupLine(int chosen, int all) =>
        (all == 1 ? "1 staff member" : $"{all} staff")
        + " you can see on the roster · "
        + (chosen == 0 ? "none chosen" : chosen >= all ? "all chosen" : $"{chosen} chosen");

    /// <summary>
    /// The label of the button that puts the clear people on the roster, or null when there are none.
    /// </summary>
    public static string? PlaceLabel(MeetingRosterDto r)
    {
        // Counts the same people as the Clear strip, Covered included.
        var n = r.People.Count(p =>
            p.State is MeetingPersonState.Clear or MeetingPersonState.Covered);
        return n switch
        {
            0 => null,
            1 => "Put the 1 clear person on the roster",
            _ => $"Put the {n} clear people on the roster",
        };
    }

    /// <summary>
    /// A person's register entry in the day's words.
    /// </summary>
    public static string RegisterStandingWord(MeetingRegisterStanding s) => s switch
    {
        MeetingRegisterStanding.Attended => "Came",
        MeetingRegisterStanding.CoveredAnother => "Followed",
        MeetingRegisterStanding.NotAttended => "Did not come",
        MeetingRegisterStanding.Excused => "Excused",
        MeetingRegisterStanding.Away => "Away",
        _ => "Walk-in",
    };

    public static string LeftOutWords(IReadOnlyList<string> leftOut) =>
        leftOut.Count == 0 ? "" : string.Join("; ", leftOut.Select(x => x.Trim().TrimEnd('.'))) + ".";

    public static string CameDetail(string cameWords)
    {
        var dot = cameWords.IndexOf(" · ", StringComparison.Ordinal);
        // Returns what follows the first " · ", skipping its three characters, or an empty string
        // when there is none.
        return dot < 0 ? "" : cameWords[(dot + 3)..];
    }

    public static string RegisterTone(MeetingRegisterStanding s) => s switch
    {
        MeetingRegisterStanding.Attended or MeetingRegisterStanding.WalkedIn => "good",
        MeetingRegisterStanding.NotAttended => "bad",
        MeetingRegisterStanding.CoveredAnother => "info",
        _ => "muted",
    };

    /// <summary>Who a row's call is about: its clients, or else its place or kind.</summary>
    public static string CallGroup(MeetingAffectedRowDto r) =>
        r.Clients.Count > 0 ? string.Join(", ", r.Clients.Select(c => c.Name)) : (string.IsNullOrEmpty(r.PlaceName) ? r.KindName : r.PlaceName);

    /// <summary>
    /// The numbers to ring for a set of rows, one per client with a phone, or null when there are none.
    /// </summary>
    public static string? CallLine(IReadOnlyList<MeetingAffectedRowDto> rows)
    {
        // Clients shared by several rows are kept once, by ClientId, taking the first row's copy;
        // clients with no phone are dropped before the count, so "many" counts only those who will
        // be rung.
        var clients = rows.SelectMany(r => r.Clients)
            .GroupBy(c => c.ClientId)
            .Select(g => g.First())
            .Where(c => !string.IsNullOrEmpty(c.Phone))
            .ToList();
        if (clients.Count == 0) return null;
        var many = clients.Count > 1;
        // With one client and no contact name the line is just the number; with several, each
        // number is led by the client's name, or by the contact's name followed by "for" and the
        // client.
        return "Ring " + string.Join("; ", clients.Select(c =>
            (string.IsNullOrEmpty(c.CallName)
                ? (many ? c.Name + " · " : "")
                : c.CallName
                  + (string.IsNullOrEmpty(c.CallLabel) ? "" : ", " + c.CallLabel)
                  + (many ? " for " + c.Name : "")
                  + " · ")
            + c.Phone));
    }

    /// <summary>One shift against the meeting and the drive each side, as bars on an hour axis.</summary>
    public static OverlapChart Overlap(MeetingAffectedRowDto r, DateTime meetingStart, DateTime meetingEnd)
    {
        // The drive is added on each side of the meeting, so the blocked window runs from leaveBy
        // to backAt; e.g. a 9:00–11:00 meeting with 20 minutes there and 15 back blocks 8:40 to
        // 11:15.
        var leaveBy = meetingStart.AddMinutes(-r.DriveToVenueMinutes);
        var backAt = meetingEnd.AddMinutes(r.DriveFromVenueMinutes);
        // The axis starts at whichever is earlier, the shift or the time to leave, and ends at
        // whichever is later, the shift's end or the return, so every bar fits on it.
        var origin = r.Start < leaveBy ? r.Start : leaveBy;
        var worst = r.End > backAt ? r.End : backAt;
        // Both ends are snapped to whole hours: the start down, the end up only when it isn't
        // already on the hour. A 8:40 to 11:15 stretch becomes an axis from 8am to 12pm, 240
        // minutes.
        var first = origin.Date.AddHours(origin.Hour);
        var last = worst.Date.AddHours(worst.Hour);
        if (last < worst) last = last.AddHours(1);
        // Keeps the span at least one hour, so Left never divides by zero when everything falls
        // inside a single hour.
        if (last <= first) last = first.AddHours(1);
        var span = (last - first).TotalMinutes;

        // Positions are percentages of the axis, rounded to two places; with a 240 minute axis,
        // 9:00 on an 8am start sits at 25.
        double Left(DateTime t) => Math.Round(100 * (t - first).TotalMinutes / span, 2);
        // Width is taken from the two rounded positions rather than rounded on its own, so a bar's
        // right edge lands exactly where another bar starting at that time begins.
        OverlapBar Bar(DateTime s, DateTime e) => new(s, e, Left(s), Math.Round(Left(e) - Left(s), 2));
        var hours = new List<OverlapHour>();
        // The first and last hours are left unlabelled as they are the axis edges; past eight
        // hours only even hours are labelled so the labels don't crowd.
        for (var h = first.AddHours(1); h < last; h = h.AddHours(1))
            if (span <= 480 || h.Hour % 2 == 0)
                hours.Add(new OverlapHour(Left(h), HourWord(h)));

        // The overlap is the shift clipped to the blocked window; when the clipped end isn't after
        // the clipped start there is no overlap and the bar is null.
        var overStart = r.Start > leaveBy ? r.Start : leaveBy;
        var overEnd = r.End < backAt ? r.End : backAt;
        var over = overEnd > overStart ? Bar(overStart, overEnd) : null;
        // The whole shift is in the way only when the blocked window covers it from start to end.
        var whole = over is not null && overStart <= r.Start && overEnd >= r.End;
        var drive = r.DriveToVenueMinutes > 0 ? $", with a {r.DriveToVenueMinutes} minute drive" : "";
        string words;
        // The wording follows the clash: a Driven shift is told when it could start after the
        // drive back, a shift that starts before the time to leave is told when to leave, and
        // anything else is told it starts at or after that time.
        if (over is null)
            words = "Clear of the meeting and the drive each side.";
        else if (r.Clash == MeetingClash.Driven)
            words = (whole ? "The whole shift" : "The first " + Length(overEnd - overStart))
                + " is in the way: after the meeting and the drive back, it could start from " + Time(backAt) + ".";
        else if (r.Start < leaveBy)
            words = $"{(whole ? "The whole shift" : Length(overEnd - overStart) + " of the shift")} is in the way: the staff member would have to leave by {Time(leaveBy)} to reach the meeting for {Time(meetingStart)}{drive}.";
        else
            words = $"{(whole ? "The whole shift" : "The first " + Length(overEnd - overStart))} is in the way: it starts {(r.Start == leaveBy ? "at" : "after")} {Time(leaveBy)}, when the staff member would have to leave for the meeting at {Time(meetingStart)}{drive}. After the meeting and the drive back, it could start from {Time(backAt)}.";

        return new OverlapChart(Bar(r.Start, r.End), Bar(meetingStart, meetingEnd),
            r.DriveToVenueMinutes > 0 ? Bar(leaveBy, meetingStart) : null,
            r.DriveFromVenueMinutes > 0 ? Bar(meetingEnd, backAt) : null,
            over, hours,
            over is null ? null : whole ? "The whole shift" : Length(overEnd - overStart),
            words);
    }

    /// <summary>Who to ring about a row, and their label and number when known.</summary>
    public static (string Who, string? Detail) WhoToRing(MeetingAffectedRowDto r)
    {
        // A row with no client is rung through the house when it has a place, or through the staff
        // member otherwise.
        if (r.Clients.Count == 0)
            return (string.IsNullOrEmpty(r.PlaceName) ? "The staff member" : "The house", null);
        var c = r.Clients[0];
        var who = string.IsNullOrEmpty(c.CallName) ? c.Name : c.CallName;
        // The contact label is shown only with a contact name; when the client is rung directly
        // only the phone goes in the detail, and an empty detail comes back as null.
        var parts = new[] { string.IsNullOrEmpty(c.CallName) ? null : c.CallLabel, c.Phone };
        var detail = string.Join(" · ", parts.Where(x => !string.IsNullOrEmpty(x)));
        return (who, detail.Length > 0 ? detail : null);
    }

    /// <summary>Which other staff members' calls the same clients are on, or null when none.</summary>
    public static string? AlsoOn(MeetingAffectedRowDto r, IReadOnlyList<MeetingAffectedRowDto> all)
    {
        if (r.Clients.Count == 0) return null;
        var ids = r.Clients.Select(c => c.ClientId).ToHashSet();
        // Only other staff members' rows that share at least one client count; a staff member's
        // own other shifts are left out and each name appears once.
        var others = all
            .Where(x => x.WorkerId != r.WorkerId && x.Clients.Any(c => ids.Contains(c.ClientId)))
            .Select(x => x.WorkerName)
            .Distinct()
            .ToList();
        return others.Count == 0 ? null : "Also on " + string.Join(" and ", others.Select(o => o + "'s")) + " call";
    }

    /// <summary>
    /// One person a call is about: their name, whose shifts they are rung for, the client
    /// if there is one, and the shifts themselves in day order.
    /// </summary>
    public sealed record PersonCall(
        string Name, string About, MeetingAffectedClientDto? Client, IReadOnlyList<MeetingAffectedRowDto> Rows);

    /// <summary>
    /// The people a staff member's shifts are rung through, one row per number someone is
    /// really on: the shift's primary contact, the client themself, or the place when no
    /// client goes with the shift.
    /// </summary>
    public static IReadOnlyList<PersonCall> CallsFor(IReadOnlyList<MeetingAffectedRowDto> rows) =>
        rows.OrderBy(x => x.Start)
            .GroupBy(x => x.Clients.FirstOrDefault() is { } c
                    ? (string.IsNullOrEmpty(c.CallName) ? $"client:{c.ClientId}" : $"contact:{c.CallName.Trim().ToLowerInvariant()}|{c.Phone}")
                    : $"place:{x.PlaceName ?? x.KindName}")
            .Select(g =>
            {
                // The contact details shown come from the group's first row, as every row in a
                // group shares that key.
                var c = g.First().Clients.FirstOrDefault();
                var names = g.SelectMany(x => x.Clients.Select(v => v.Name)).Distinct().ToList();
                var shifts = g.Count() == 1 ? "1 shift" : $"{g.Count()} shifts";
                if (c is null)
                    return new PersonCall(g.First().PlaceName ?? "The house", $"no client on the shift · {shifts}",
                        null, g.ToList());
                var about = string.IsNullOrEmpty(c.CallName)
                    ? $"their own contact · {shifts}"
                    : $"{(string.IsNullOrEmpty(c.CallLabel) ? "" : c.CallLabel + ", ")}primary contact for {Join(names)} · {shifts}";
                return new PersonCall(string.IsNullOrEmpty(c.CallName) ? c.Name : c.CallName, about, c, g.ToList());
            })
            .ToList();

    private static string Join(IReadOnlyList<string> names) =>
        names.Count > 1 ? string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1] : names.FirstOrDefault() ?? "";

    /// <summary>The line under an avatar: the staff member's team, then how many clients they are.</summary>
    public static string StaffLine(IReadOnlyList<MeetingAffectedRowDto> rows)
    {
        var teams = rows.Select(x => x.TeamName).FirstOrDefault(t => !string.IsNullOrEmpty(t));
        var people = rows.Select(CallGroup).Distinct().Count();
        var clients = people == 1 ? "1 client" : $"{people} clients";
        return teams is { Length: > 0 } ? $"{teams} · {clients}" : clients;
    }

    /// <summary>The same thing in one sentence, for the affected pill and a txt item sheet.</summary>
    public static string OutcomeWord(MeetingAffectedRowDto r) => r.State switch
    {
        MeetingCallState.Done => r.Outcome switch
        {
            MeetingCallOutcome.PutUpForCover => "Put up for cover",
            MeetingCallOutcome.Move => "Moved",
            MeetingCallOutcome.Shorten => "Shortened",
            MeetingCallOutcome.ReplacedByMeeting => "Replaced by the meeting shift",
            _ => "Done",
        },
        MeetingCallState.Excused => r.SoleCover ? "Excused, sole cover" : "Kept, staff member excused",
        _ => r.Attempts > 0 ? $"Not reached · tried {r.Attempts}" : "Not called yet",
    };

    /// <summary>The one-line overlap for the shift wall's "what's in the way".</summary>
    public static string InTheWayWords(MeetingAffectedRowDto r, DateTime meetingStart, DateTime meetingEnd)
    {
        var o = Overlap(r, meetingStart, meetingEnd);
        // Depends on Overlap's label being exactly "The whole shift" for the whole-shift case; any
        // other label is read as a length.
        return o.Overlap is null ? "clear of the meeting" : (o.OverlapLabel is "The whole shift" ? "all of it in the way" : $"{o.OverlapLabel} in the way");
    }

    /// <summary>The by-shift chart: every shift of the day on one axis, against the meeting and the drive each side.</summary>
    public sealed record DayChart(IReadOnlyList<DayShift> Shifts,
        OverlapBar Meeting, OverlapBar? DriveTo, OverlapBar? DriveFrom,
        IReadOnlyList<OverlapHour> Hours, string Words);

    public sealed record DayShift(MeetingAffectedRowDto Row, OverlapBar Bar, OverlapBar? Over);

    public static DayChart Day(IReadOnlyList<MeetingAffectedRowDto> rows,
        DateTime meetingStart, DateTime meetingEnd)
    {
        var ordered = rows.OrderBy(x => x.Start).ToList();
        // The day chart blocks out the longest drive among the shifts on each side, so the red
        // window covers every shift's own drive; with no shifts the drives count as zero.
        var cto = ordered.Count == 0 ? 0 : ordered.Max(x => x.DriveToVenueMinutes);
        var cfrom = ordered.Count == 0 ? 0 : ordered.Max(x => x.DriveFromVenueMinutes);
        var redStart = meetingStart.AddMinutes(-cto);
        var redEnd = meetingEnd.AddMinutes(cfrom);
        // With no rows the axis runs over just the meeting and its drives; otherwise it stretches
        // to the earliest start and the latest end.
        var origin = ordered.Count > 0 && ordered[0].Start < redStart ? ordered[0].Start : redStart;
        var stop = ordered.Count > 0 ? ordered.Max(x => x.End) : redEnd;
        var worst = stop > redEnd ? stop : redEnd;
        var first = origin.Date.AddHours(origin.Hour);
        var last = worst.Date.AddHours(worst.Hour);
        if (last < worst) last = last.AddHours(1);
        if (last <= first) last = first.AddHours(1);
        var span = (last - first).TotalMinutes;

        double Left(DateTime t) => Math.Round(100 * (t - first).TotalMinutes / span, 2);
        OverlapBar Bar(DateTime s, DateTime e) => new(s, e, Left(s), Math.Round(Left(e) - Left(s), 2));
        var hours = new List<OverlapHour>();
        for (var h = first.AddHours(1); h < last; h = h.AddHours(1))
            if (span <= 480 || h.Hour % 2 == 0)
                hours.Add(new OverlapHour(Left(h), HourWord(h)));

        var split = ordered.Select(x =>
        {
            // Each shift's own overlap comes from Overlap with its own drives, so a shift can be
            // clear even though it falls in the wider red window drawn from the longest drives.
            var o = Overlap(x, meetingStart, meetingEnd).Overlap;
            return new DayShift(x, Bar(x.Start, x.End), o is null ? null : Bar(o.Start, o.End));
        }).ToList();
        var inTheWay = split.Count(s => s.Over is not null);
        var words = "";
        if (ordered.Count > 0)
        {
            words = string.Concat(
                ordered.Count == 1 ? "One shift" : $"{ordered.Count} shifts",
                $" from {Time(ordered[0].Start)} to {Time(stop)}. To make the meeting at {Time(meetingStart)}",
                cto > 0 || cfrom > 0 ? " and the drive each side" : "",
                ", nothing can run from ",
                Time(redStart), " to ", Time(redEnd),
                inTheWay == 0 ? ": none does now."
                    : inTheWay == ordered.Count ? (ordered.Count == 1 ? "." : ", and every one of them does.")
                    : $": {inTheWay} of them {(inTheWay == 1 ? "does" : "do")}.");
        }
        return new DayChart(split, Bar(meetingStart, meetingEnd),
            cto > 0 ? Bar(redStart, meetingStart) : null,
            cfrom > 0 ? Bar(meetingEnd, redEnd) : null,
            hours, words);
    }

    public static string HourWord(DateTime h) => h.ToString("htt", CultureInfo.InvariantCulture).ToLowerInvariant();

    public static string Length(TimeSpan t)
    {
        var m = (int)Math.Round(t.TotalMinutes);
        // Rounds to whole minutes first; 90 minutes gives "1 h 30 min", 120 gives "2 h", 45 gives
        // "45 min".
        return m >= 60 ? m % 60 == 0 ? $"{m / 60} h" : $"{m / 60} h {m % 60:00} min" : $"{m} min";
    }

    public static string ManagerProgress(MeetingForManagerDto m)
    {
        // When nothing is to call or done the line says so, instead of giving "0 of 0 settled".
        return m.ToCall + m.Done == 0
            ? $"{m.People} of your people · nothing in the way"
            : $"{m.Done} of {m.ToCall + m.Done} settled · {m.People} of your people";
    }

    public static readonly IReadOnlyList<string> StandingOrder =
        ["Clear", "To call", "Settled", "Excused", "Away", "On the roster"];

    public sealed record OverlapBar(DateTime Start, DateTime End, double Left, double Width);

    public sealed record OverlapHour(double Left, string Label);

    public sealed record OverlapChart(OverlapBar Shift, OverlapBar Meeting, OverlapBar? DriveTo, OverlapBar? DriveFrom,
        OverlapBar? Overlap, IReadOnlyList<OverlapHour> Hours, string? OverlapLabel, string Words);
}
