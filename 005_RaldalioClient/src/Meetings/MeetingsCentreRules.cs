using System.Text.RegularExpressions;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Meetings;

using System.Globalization;
using Raldalio.Client.Modules;

/// <summary>
/// What the Meetings Centre decides, kept out of the components so a judgement can be tested:
/// which tab a visitor is put on, what the lists show, and how a state is worded.
/// </summary>
public static class MeetingsCentreRules
{
    public const string Route = "/meetings";
    public const string Title = "Meetings";

    // The strip's filters.
    public const string ComingUp = "coming";
    public const string Held = "held";
    public const string Yours = "yours";

    // The tabs' keys.
    public const string Banks = "banks";
    public const string MyNotes = "notes";
    public const string MyActions = "actions";
    public const string Setup = "setup";
    public const string People = "people";
    public const string Programme = "programme";
    public const string Teams = "teams";
    public const string Presenter = "presenter";
    public const string Results = "results";
    public const string Minutes = "minutes";
    public const string Now = "now";
    public const string Affecting = "affecting";
    public const string Affected = "affected";

    /// <summary>Where one meeting's page is, at a tab.</summary>
    public static string MeetingRoute(int id, string? tab = null) =>
        tab is null ? $"{Route}/{id}" : $"{Route}/{id}?tab={tab}";

    /// <summary>The screen a room of screens shows, for anyone who has it up; it carries no one's name.</summary>
    public static string ScreenRoute(int id) => $"{Route}/{id}/screen";

    /// <summary>
    /// True when the Centre is worth putting on the navigation: the viewer may see meetings or a
    /// to-do list, and the meetings centre is switched on for the modules in use.
    /// </summary>
    public static bool Reveals(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null)
    {
        // A null module set counts as every module, for the viewer check and for the switch alike.
        // The centre switch must be on even when the viewer passes either permission check.
        return (MeetingsViewer.For(allAccess, holds, modules).Reveals
                || ModuleSurfaces.May(allAccess, holds, modules ?? ModuleSet.Everything,
                    "TO_DO_LIST_VIEW", null))
            && ModuleSurfaces.CentreOn("meetings", modules ?? ModuleSet.Everything);
    }

    /// <summary>
    /// The tabs a visitor may see, in the order they meet them. A visitor who does not run meetings
    /// gets Setup and Who is affected.
    /// </summary>
    public static IReadOnlyList<(string Key, string Label)> Tabs => new[]
    {
        (Setup, "Overview"), (People, "People"), (Programme, "Programme"),
        (Teams, "Teams"), (Affected, "Who is affected"), (Presenter, "Presenter"),
        (Minutes, "Minutes"), (Results, "Results"),
    };

    public static IReadOnlyList<(string Key, string Label)> TabsFor(MeetingsViewer v)
    {
        if (!v.CanRun)
        {
            // Without a meeting to hand, someone who does not run meetings gets only these two
            // tabs.
            return Tabs.Where(t => t.Key is Setup or Affected).ToList();
        }
        // Minutes is left out until a meeting is known, because whether it shows depends on that
        // meeting.
        return Tabs.Where(t => t.Key != Minutes).ToList();
    }

    /// <summary>
    /// The tabs one meeting's page shows: for someone who runs it, every tab, the Minutes only once
    /// minutes are on, sent or written; for anyone else, the overview and the agenda, Now while the
    /// meeting is running, the Minutes where they may read them, and Who is affected for someone who
    /// works rosters.
    /// </summary>
    public static IReadOnlyList<(string Key, string Label)> TabsFor(
        MeetingsViewer v, MeetingDetailDto? m)
    {
        if (m is null)
        {
            return TabsFor(v);
        }

        if (v.CanRun)
        {
            // For someone who runs the meeting, Minutes shows once any item has a discussion or a
            // decision written, even while minutes are off and nothing has been sent.
            return Tabs.Where(t =>
                (t.Key != Minutes || m.MinutesOn
                    || m.MinutesSentAt is not null
                    || m.Items.Any(i => i.Discussion is not null || i.Decision is not null)))
                .ToList();
        }

        var list = new List<(string Key, string Label)>
        {
            (Setup, "Overview"),
            (Programme, "Agenda"),
        };

        if (m.Status == MeetingStatus.Running)
        {
            list.Add((Now, "Now"));
        }

        // Written notes alone do not open Minutes to anyone else. They need leave to read, and the
        // minutes must be on or already sent.
        if (m.MayReadMinutes && (m.MinutesOn || m.MinutesSentAt is not null))
        {
            list.Add((Minutes, "Minutes"));
        }

        if (v.WorksRosters)
        {
            list.Add((Affected, "Who is affected"));
        }

        return list;
    }

    /// <summary>A meeting's setup, which is all the host's form sends back.</summary>
    public static SaveMeetingRequest RequestOf(MeetingDetailDto m, IEnumerable<int> runners) => new()
    {
        Title = m.Title,
        Kind = m.Kind,
        StartsAt = m.StartsAt,
        EndsAt = m.EndsAt,
        Place = m.Place,
        PlaceId = m.PlaceId,
        Audience = m.Audience,
        InvitedCount = m.InvitedCount,
        TeamsBy = m.TeamsBy,
        JoiningCountsAsAttendance = m.JoiningCountsAsAttendance,
        GuestsMayJoin = m.GuestsMayJoin,
        ReactionsOnScreen = m.ReactionsOnScreen,
        MoreTimeOnRequest = m.MoreTimeOnRequest,
        LateJoin = m.LateJoin,
        OwnScore = m.OwnScore,
        RunnerUserIds = runners.ToList(),
        Type = m.Type,
        ProposalsOn = m.ProposalsOn,
        ProposalsCloseHours = m.ProposalsCloseHours,
        MinutesOn = m.MinutesOn,
        MinuteTakerUserId = m.MinuteTakerUserId,
    };

    /// <summary>
    /// What a meeting still wants before the host can leave it: people, an agenda, and places to sit.
    /// Nothing is held back; this is only what is surely wanted first, and what has not been done.
    /// </summary>
    public static IReadOnlyList<Need> Needs(MeetingDetailDto m, MeetingRosterDto? r)
    {
        // When the roster is loaded, its figures across the whole meeting win over the counts the
        // meeting carries.
        var persons = r?.PeopleInAll ?? m.PeopleCount;
        var booked = r?.OnRosterInAll ?? m.OnRosterCount;
        var list = new List<Need>
        {
            new("People", "Chosen", "Staff the meeting is for",
                persons == 0 ? "Nobody yet" : persons.ToString("N0"),
                persons == 0 ? "warn" : "neutral", People),
        };

        if (persons > 0)
        {
            list.Add(new Need("People", "On the roster", "Their Meeting shift is booked",
                booked.ToString("N0"), booked >= persons ? "good" : "neutral", People));

            // The breakdown lines need the loaded roster; without it, only the booked total shows.
            if (r is not null)
            {
                var held = r.People.Count(p => p.State is
                    MeetingPersonState.Booked or MeetingPersonState.Overridden);
                list.Add(new Need("People", "Not added yet", "Clear, waiting to go on the roster",
                    r.ClearInAll.ToString("N0"), r.ClearInAll > 0 ? "info" : "muted", People));
                list.Add(new Need("People", "With a conflict", "A shift in the way, for their manager to settle",
                    r.ToCallInAll.ToString("N0"), r.ToCallInAll > 0 ? "warn" : "muted", Affected));
                list.Add(new Need("People", "Away or excused", "On leave, unavailable or let off",
                    held.ToString("N0"), "muted", People));
            }
        }

        if (m.Apologies.Count > 0)
        {
            list.Add(new Need("People", "Apologies",
                string.Join(", ", m.Apologies.Select(a => a.Name)),
                m.Apologies.Count.ToString("N0"), "muted", Setup));
        }

        // Proposals get their lines while they are on or any have been made.
        if (m.ProposalsOn || m.Proposals.Count > 0)
        {
            var waiting = m.Proposals.Count(p => p.State == MeetingProposalState.Pending);
            // Each waiting proposal is listed as its title with the proposer's name in brackets.
            list.Add(new Need("Proposed", "Waiting for you", waiting == 0 ? "Nothing to decide" : string.Join(", ", m.Proposals
                    .Where(p => p.State == MeetingProposalState.Pending).Select(p => $"{p.Title} ({p.Name})")),
                waiting.ToString("N0"), waiting > 0 ? "warn" : "muted", Programme));
            list.Add(new Need("Proposed", "Proposals close", ProposalsCloseWords(m),
                m.ProposalsOn ? "On" : "Off", m.ProposalsOn ? "neutral" : "muted", Setup));
        }

        if (m.Items.Count == 0)
        {
            list.Add(new Need("Agenda", "Nothing in it yet", "Slides, videos, games and polls go here as the Programme is written",
                "To do", "warn", Programme));
        }

        // Items are numbered from 1 in agenda order, whatever values their Ordinal holds.
        var n = 0;
        foreach (var i in m.Items.OrderBy(i => i.Ordinal))
        {
            // A quickfire with no questions gets a warning in place of its agenda line.
            var open = i.Kind == MeetingItemKind.Quickfire && i.QuestionCount == 0;
            var line = open ? null : AgendaLine(i);
            list.Add(new Need("Agenda", $"{++n}. {i.Title}", line,
                open ? "No questions yet" : ItemKindWord(i.Kind), open ? "warn" : "neutral", Programme));
        }

        // The timing line is added only when the planned minutes do not fit between start and end.
        // The call gives null when they fit.
        var timing = MeetingProperRules.AgendaOverLength(m.Items.Select(i => i.PlannedMinutes), m.StartsAt, m.EndsAt);
        if (timing is not null)
        {
            list.Add(new Need("Agenda", "Time", timing, "Over", "warn", Programme));
        }

        // With no tables, this reads as a setting rather than a gap, so it is shown muted, not as
        // a warning.
        list.Add(
            m.Tables.Count == 0
                ? new Need("The room", "Tables", "None: everyone is there for themselves", "None", "muted", Teams)
                : new Need("The room", "Tables", $"{TeamsByWord(m.TeamsBy)} · " + (m.Tables.Count == 1 ? "1 table" : $"{m.Tables.Count} tables"), "Done", "good",
                    Teams));

        return list;
    }

    /// <summary>Why a meeting's times will not do, in words, or null when they will: the end comes after
    /// the start on the same day, the start is on five minutes and the length is in quarter hours.</summary>
    public static string? TimeProblem(DateTime start, DateTime end)
    {
        if (end <= start)
        {
            return "The end is after the start.";
        }
        // This is checked after the order check, so an end past midnight gets this message rather
        // than the first one.
        if (end.Date != start.Date)
        {
            return "A meeting ends the day it starts.";
        }
        // The start must fall on a whole five minutes with no seconds. Only the start is checked
        // here; the end is held in place by the 15-minute length rule below.
        if (start.Minute % 5 != 0 || start.Second != 0)
        {
            return "The start is on 5 minutes: 9:00, 9:05, 9:10.";
        }
        // The length is taken in whole minutes, so 90 minutes passes and 100 does not; any seconds
        // on the end are dropped before the check.
        return (int)(end - start).TotalMinutes % 15 == 0 ? null : "The length is in 15-minute steps.";
    }

    /// <summary>When a meeting is, from today, the words a list shows first.</summary>
    public static string Until(MeetingRowDto m, DateTime today)
    {
        // Counts calendar days only, ignoring the time of day. An ended meeting always reads
        // "Held", whatever its date. Weeks use whole-number division, so 20 days reads "In 2
        // weeks".
        var days = (int)(m.StartsAt.Date - today.Date).TotalDays;
        return m.Status == MeetingStatus.Ended ? "Held" : days switch
        {
            0 => "Today",
            1 => "Tomorrow",
            -1 => "Was yesterday",
            > 1 and < 14 => $"In {days} days",
            > 1 => $"In {days / 7} weeks",
            _ => $"Was {-days} days ago",
        };
    }

    /// <summary>Which tab is meant when a page opens or a link is followed: the Programme, which is
    /// where a meeting's work is done, where a tab is not given or not known.</summary>
    public static string PickTab(string asked)
    {
        // This checks only the fixed tab list, so keys outside it, such as Now or the personal
        // tabs, fall back to the Programme.
        return Tabs.Any(t => t.Key == asked) ? asked : Programme;
    }

    /// <summary>The tab a page shows when the tab asked for is not one the viewer sees: Setup for
    /// someone who runs meetings, and the Who is affected list for someone who does not.</summary>
    public static string PickTab(string asked, MeetingsViewer v)
    {
        return TabsFor(v).Any(t => t.Key == asked) ? asked : v.CanRun ? Setup : Affected;
    }

    public static string PickTab(string asked, MeetingsViewer v, MeetingDetailDto? m)
    {
        // Setup is the fallback because it is in every viewer's list for a known meeting.
        return m is null ? PickTab(asked, v) : TabsFor(v, m).Any(t => t.Key == asked) ? asked : Setup;
    }

    /// <summary>True when the meeting is one that could still happen: asked of a detail or a row alike.</summary>
    public static bool IsComingUp(MeetingRowDto m, DateTime today) =>
        m.Status != MeetingStatus.Ended && m.StartsAt.Date >= today.Date;

    /// <summary>The rows a filter keeps, and in the order it reads them, whatever the query returned.</summary>
    public static IReadOnlyList<MeetingRowDto> InStrip(IReadOnlyList<MeetingRowDto> rows, string key, int me, DateTime today)
    {
        // An unknown key gives back the same rows in the same order. Yours keeps a host's meetings
        // whether coming or held.
        return key switch
        {
            ComingUp => rows.Where(r => IsComingUp(r, today)).OrderBy(r => r.StartsAt).ToList(),
            Held => rows.Where(r => !IsComingUp(r, today)).OrderByDescending(r => r.StartsAt).ToList(),
            Yours => rows.Where(r => r.HostUserId == me).OrderByDescending(r => r.StartsAt).ToList(),
            _ => rows,
        };
    }

    /// <summary>The one phrase about a meeting's state, shown where its cards are.</summary>
    public static string StatusWord(MeetingRowDto m, DateTime today)
    {
        return m.Status switch
        {
            MeetingStatus.Running => "Room open",
            MeetingStatus.Ended => $"Held · {m.JoinedCount} joined",
            _ => IsComingUp(m, today) ? "Ready" : "Not held",
        };
    }

    /// <summary>The palette name a state is drawn in.</summary>
    public static string StatusTone(MeetingRowDto m)
    {
        return m.Status switch
        {
            MeetingStatus.Running => "good",
            MeetingStatus.Ended => "muted",
            _ => "info",
        };
    }

    /// <summary>When a meeting is, in words: a date and a time span.</summary>
    public static string When(DateTime start, DateTime? end = null) => $"{start:ddd d MMM yyyy}, " + start.ToString("h:mmtt").ToLowerInvariant() + (end is { } e ? " to " + e.ToString("h:mmtt").ToLowerInvariant() : "");

    /// <summary>How many are invited and at how many tables, in a line.</summary>
    public static string Invited(MeetingRowDto m) =>
        (m.InvitedCount is { } n ? $"{n} people" : "") +
        (m.TableCount > 0 ? (m.InvitedCount is null ? "" : " · ") + $"{m.TableCount} tables" : "");

    /// <summary>An agenda item's kind, in the short words the Programme uses.</summary>
    public static string ItemKindWord(MeetingItemKind k) => k switch
    {
        MeetingItemKind.Topic => "Topic",
        MeetingItemKind.OpenMatters => "Matters arising",
        MeetingItemKind.Quickfire => "Quickfire",
        MeetingItemKind.Poll => "Poll",
        MeetingItemKind.Video => "Video",
        MeetingItemKind.Guide => "Guide",
        MeetingItemKind.TryOut => "Try it",
        _ => "Slide",
    };

    /// <summary>What is on the screen now, in a plain phrase, where the host reads it: what the phase
    /// is showing, rather than the item's own title.</summary>
    public static string NowWord(MeetingScreenStateDto s)
    {
        if (s.Phase == MeetingPhase.Item)
        {
            return s.Item?.Kind switch
            {
                MeetingItemKind.Video => "A video",
                MeetingItemKind.Guide => "A guide",
                MeetingItemKind.TryOut => "Try it on your phone",
                _ => "A slide",
            };
        }
        return PhaseWord(s.Phase);
    }

    /// <summary>A slide's build, in words: how many lines are on the screen of how many, where the
    /// host reads it; empty for a slide that shows them all at once or for anything that is not a
    /// slide.</summary>
    public static string BuildWords(MeetingScreenStateDto s)
    {
        // Empty when there is no item at all, as well as for slides that do not build.
        return s.Item is not { Kind: MeetingItemKind.Slide, Builds: true } || s.SlideLineCount <= 0
            ? ""
            : $"{s.SlideLines.Count} of {s.SlideLineCount} lines";
    }

    /// <summary>The line over the reaches bar in the presenter's body: how many have the page open of
    /// how many have joined.</summary>
    public static string ReachedWords(MeetingScreenStateDto s)
    {
        // The verb agrees with the count: "1 of 12 has it open".
        return $"{s.ReachedCount} of {s.JoinedCount} {(s.ReachedCount == 1 ? "has" : "have")} it open";
    }

    /// <summary>A question's kind, in words.</summary>
    public static string QuestionKindWord(MeetingQuestionKind k) => k switch
    {
        MeetingQuestionKind.TrueFalse => "True or false",
        MeetingQuestionKind.Closest => "Closest number",
        _ => "Multiple choice",
    };

    /// <summary>How the teams are made, in words.</summary>
    public static string TeamsByWord(MeetingTeamsBy t) => t switch
    {
        MeetingTeamsBy.Site => "By Raldalio team",
        MeetingTeamsBy.Random => "Mixed at random",
        MeetingTeamsBy.Pick => "People choose",
        _ => "By table",
    };

    /// <summary>A phase of a meeting, in a phrase the screen shows.</summary>
    public static string PhaseWord(MeetingPhase p) => p switch
    {
        MeetingPhase.Lobby => "Joining",
        MeetingPhase.Item => "A slide",
        MeetingPhase.QuestionOpen => "A question",
        MeetingPhase.QuestionClosed => "The answer",
        MeetingPhase.Scoreboard => "The scores",
        MeetingPhase.Podium => "The end",
        _ => "Ended",
    };

    /// <summary>An agenda item's own line under it: what the item is, and for a game how many
    /// questions and about how long it runs.</summary>
    public static string GameLine(MeetingItemDto i)
    {
        // Allows 15 seconds a question on top of its own seconds, rounded to the nearest minute
        // and never under 1. Eight questions at 20 seconds give 8 × 35 = 280 seconds, about 4.67,
        // so 5 minutes. A game with no questions still reads 1 minute.
        var minutes = Math.Max(1, (int)Math.Round(i.QuestionCount * (i.DefaultSeconds + 15) / 60.0));
        return i.Kind switch
        {
            MeetingItemKind.Topic => "To talk about, with no slide",
            MeetingItemKind.OpenMatters => "Last time's actions still open",
            MeetingItemKind.Slide => i.Builds ? "A slide, built line by line" : "A slide",
            MeetingItemKind.Video => "A video from YouTube",
            MeetingItemKind.Guide => "A Help guide on the screen",
            MeetingItemKind.TryOut => "Every phone is sent to a screen",
            _ => $"{i.QuestionCount} {(i.QuestionCount == 1 ? "question" : "questions")} · about {minutes} {(minutes == 1 ? "minute" : Minutes)}" + (i.Kind == MeetingItemKind.Quickfire ? $" · {i.DefaultPoints:N0} points a question, full points when quick, half when the clock runs out" : ""),
        };
    }

    /// <summary>
    /// The seconds left when a phase closes, from a snapshot, so the screen counts down
    /// between the once-a-second reads; nought when nothing is being timed or the clock is paused.
    /// </summary>
    public static double SecondsLeft(MeetingScreenStateDto s, DateTime localNow, DateTime localAtRead)
    {
        // Counts down from the server's clock, not the device's, so a phone set a few minutes out
        // still shows the right time: the server time at the read plus the local time gone by
        // since. With ClosesAt 10:00:30, ServerNow 10:00:10 and 4 local seconds since the read, 16
        // seconds are left. Once the close has passed, the result is held at nought rather than
        // going negative.
        return s.ClosesAt is { } c && !s.Paused
            ? Math.Max(0, (c - (s.ServerNow + (localNow - localAtRead))).TotalSeconds)
            : 0;
    }

    /// <summary>An agenda item's line under it or under a card in the Programme: what it is, who owns
    /// it and how long it is planned for, leaving out whatever is empty.</summary>
    public static string AgendaLine(MeetingItemDto i)
    {
        return string.Join(" · ", new[] { GameLine(i), i.OwnerName, i.PlannedMinutes is { } m ? $"{m} min" : null }.Where(s => !string.IsNullOrEmpty(s)));
    }

    /// <summary>When proposals close, as a sentence.</summary>
    public static string ProposalsCloseSentence(MeetingDetailDto m) =>
        "Proposals c" + ProposalsCloseWords(m).Substring(1) + ".";

    /// <summary>When proposals close, in words: the day and time, and how long before the meeting.</summary>
    public static string ProposalsCloseWords(MeetingDetailDto m) =>
        $"Close {m.ProposalsCloseAt.ToString("ddd d MMM, h:mmtt", CultureInfo.InvariantCulture).Replace("AM", "am").Replace("PM", "pm")} ({MeetingProperRules.CloseWord(m.ProposalsCloseHours).ToLowerInvariant()})";

    /// <summary>Where a proposal has got to, in a phrase, for the one raising it and for the host who
    /// decides: the same phrase, so neither is reading a different story from the other.</summary>
    public static string ProposalWord(MeetingProposalState s) => s switch
    {
        MeetingProposalState.Adopted => "On the agenda",
        MeetingProposalState.Declined => "Declined",
        MeetingProposalState.Withdrawn => "Withdrawn",
        _ => "Waiting for the host",
    };

    /// <summary>The palette name a proposal's state is drawn in.</summary>
    public static string ProposalTone(MeetingProposalState s) => s switch
    {
        MeetingProposalState.Adopted => "good",
        MeetingProposalState.Declined => "warn",
        MeetingProposalState.Withdrawn => "muted",
        _ => "info",
    };

    /// <summary>An action's due date, or the day it was done, in a phrase.</summary>
    public static string ActionDue(MeetingActionDto a, DateTime today)
    {
        return a.State != MeetingActionState.Done
            ? MeetingProperRules.Overdue(a.State, a.DueOn, today) ? $"Overdue since {a.DueOn:ddd d MMM yyyy}" : $"Due {a.DueOn:ddd d MMM yyyy}"
            : $"Done {a.DoneAt:d MMM}";
    }

    /// <summary>The palette name the due date is drawn in: red when overdue, green when done.</summary>
    public static string ActionTone(MeetingActionDto a, DateTime today)
    {
        return a.State != MeetingActionState.Done
            ? MeetingProperRules.Overdue(a.State, a.DueOn, today) ? "bad" : "neutral" : "good";
    }

    /// <summary>A team's letter by its place in the room, the way the table reads them.</summary>
    public static string Letter(int i) => i is >= 0 and < 6 ? "ABCDEF"[i].ToString() : "";

    /// <summary>A meeting's room code, formatted for the show.</summary>
    public static string ShowCode(string roomCode) => MeetingRules.ShowCode(roomCode);

    /// <summary>
    /// What the host's next click does, in words: used both for the button's label and, where it is the
    /// last of the run, to say that it ends the meeting rather than leaving it open.
    /// </summary>
    public static string NextLabel(MeetingScreenStateDto s)
    {
        // An index below its count means more is to come. At or past the count, the next click is
        // the last of that run. A building slide takes lines first, then moves on to the next
        // item.
        return s.Phase switch
        {
            MeetingPhase.Lobby => s.ItemCount > 0 ? "Start the programme" : "Nothing on the programme",
            MeetingPhase.Item => s.Item is { Kind: MeetingItemKind.Slide, Builds: true }
                && s.SlideLines.Count < s.SlideLineCount
                    ? "Next line"
                    : s.ItemIndex < s.ItemCount ? "Next item" : "The end: the podium",
            MeetingPhase.QuestionOpen => s.Closed ? "Show the answer" : "Show the answer now",
            MeetingPhase.QuestionClosed => s.QuestionIndex < s.QuestionCount ? (s.Item?.ScoresAfterEach == true ? "The scores" : "Next question") : "The scores",
            MeetingPhase.Scoreboard => s.QuestionIndex < s.QuestionCount ? "Next question" : s.ItemIndex < s.ItemCount ? "Next item" : "The end: the podium",
            MeetingPhase.Podium => "Done",
            _ => "Next",
        };
    }

    /// <summary>The line under a delete confirm, for a repeat it is 1 or more than 1 of.</summary>
    public static string LaterWords(int n) => n == 1 ? "the 1 meeting" : $"the {n} meetings";

    /// <summary>The seven things a host can add to a meeting's programme, in the order the add menu
    /// lists them, each its own kind even where the payload of a topic and of a slide are the same
    /// shape, so the server does not have to be told which one a title-and-body is.</summary>
    public static readonly IReadOnlyList<(MeetingItemKind Kind, string Label)> AddKinds = new[]
    {
        (MeetingItemKind.Topic, "Add a topic"),
        (MeetingItemKind.Slide, "Add a slide"),
        (MeetingItemKind.Video, "Add a video"),
        (MeetingItemKind.Guide, "Add a guide"),
        (MeetingItemKind.TryOut, "Add something to try"),
        (MeetingItemKind.Quickfire, "Add a quickfire game"),
        (MeetingItemKind.Poll, "Add a poll"),
    };

    /// <summary>What a repeat will make, in a line, for the host's form while she is writing it: how
    /// many meetings, and the day of the last.</summary>
    public static string RepeatLine(IReadOnlyList<DateTime> days, bool keepsGoing)
    {
        // An empty list and a single day both read as one meeting.
        if (days.Count <= 1)
        {
            return "Only this meeting falls in the repeat.";
        }
        // The last day is the final entry in the list, so the days are expected in order.
        return $"Makes {days.Count} meetings, each its own, the last on {days[^1].ToString("ddd d MMM yyyy", CultureInfo.InvariantCulture)}" + (keepsGoing ? ": a repeat that keeps going is made a year ahead." : ".");
    }

    /// <summary>One thing the setup still wants before a meeting reads as ready to run.</summary>
    public sealed record Need(string Group, string Name, string? Line, string Word, string Tone, string Tab);
}
