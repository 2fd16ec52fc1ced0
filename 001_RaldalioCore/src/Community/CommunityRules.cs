using Raldalio.Core.Entities.Tenant.Community;

namespace Raldalio.Core.Community;

/// Community's rules in one place, where the screens, the jobs and the tests share them.
public static class CommunityRules
{
    /// <summary>
    /// How many groups one person may host unless a setting says otherwise; the RoomsPerClient
    /// default carries the same 3, so change both together.
    /// </summary>
    public const int DefaultRoomsOneCanHost = 3;
    public const int AppealWorkingDays = 3;
    /// How far a staff member can look back into a conversation a client reported.
    public const int ReportedChatWindow = 20;

    /// <summary>
    /// A person counts as online for two minutes after they were last seen.
    /// </summary>
    public static readonly TimeSpan OnlineWindow = TimeSpan.FromMinutes(2);
    public static readonly string[] Reactions = ["👍", "❤\uFE0F", "😂", "😮", "😢", "🙏"];
    public static readonly string[] Languages = ["en", "mi", "es", "hi"];

    /// What another person sees: first name, and the first letter of the last — never a full name.
    public static string DisplayName(string first, string last)
    {
        // Null and blank names are treated alike, so a missing first or last name never throws.
        var f = (first ?? "").Trim();
        var l = (last ?? "").Trim();
        // With no first name the last name is shown whole, and with neither the person reads as
        // "Someone".
        if (f.Length == 0) return l.Length == 0 ? "Someone" : l;
        // Only the first letter of the last name is kept: "anna", "smith" gives "anna S.", leaving
        // the first name's case as typed.
        return l.Length == 0 ? f : $"{f} {char.ToUpperInvariant(l[0])}.";
    }

    /// The letters for someone's avatar — never the whole name.
    public static string Initials(string displayName)
    {
        // Only the first two words are used, so "Mary Jane K." gives "MJ"; an empty or all-space
        // name gives "?".
        var parts = displayName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 0
            ? "?"
            : string.Concat(parts.Take(2).Select(p => char.ToUpperInvariant(p[0])));
    }

    /// One record per pair, whichever way round they asked — "a" and "b" named in order.
    public static string PairKey(int a, int b) => a < b ? $"{a}-{b}" : $"{b}-{a}";
    /// <summary>
    /// The same ordering as PairKey, as a tuple: Order(9, 4) gives (4, 9), just as PairKey(9, 4)
    /// gives "4-9".
    /// </summary>
    public static (int A, int B) Order(int a, int b) => a < b ? (a, b) : (b, a);

    /// True while a pause has not yet run out. Someone whose pause ended is not suspended,
    /// and the next sign-in clears what remains.
    public static bool IsSuspended(CommunityParticipantStatus status, DateTime? untilUtc, DateTime nowUtc)
        => status == CommunityParticipantStatus.Suspended
           && (untilUtc == null || untilUtc > nowUtc);

    /// Online: said "show people when I am online", and was here within the window. Seen a moment
    /// ahead of the server's clock still counts — a minute of skew is not an error.
    public static bool IsOnline(bool showWhenOnline, DateTime? lastSeenUtc, DateTime nowUtc)
        => showWhenOnline
           && lastSeenUtc != null
           && nowUtc - lastSeenUtc.Value <= OnlineWindow
           && lastSeenUtc.Value <= nowUtc.AddMinutes(1);

    /// <summary>
    /// Probation ends exactly at its end time; no end time means no probation.
    /// </summary>
    public static bool OnProbation(DateTime? probationEndsUtc, DateTime nowUtc)
        => probationEndsUtc != null && probationEndsUtc.Value > nowUtc;

    /// Whether someone can see a group aimed at a kind of person.
    public static bool CanSeeAudience(CommunityParticipantKind kind, CommunityRoomAudience audience)
        => audience switch
        {
            CommunityRoomAudience.Shared => true,
            CommunityRoomAudience.Clients => kind == CommunityParticipantKind.Client,
            CommunityRoomAudience.Staff => kind == CommunityParticipantKind.Staff,
            _ => false,
        };

    /// Who may start a group, and for whom. A group for clients is started by a client, or by staff
    /// with the right to moderate; a group just for staff by staff. Nobody starts any other kind here.
    public static bool MayCreateAudience(CommunityParticipantKind kind,
                                         CommunityRoomAudience audience,
                                         bool canModerate = false) => audience switch
    {
        CommunityRoomAudience.Clients => kind == CommunityParticipantKind.Client
                                         || (kind == CommunityParticipantKind.Staff && canModerate),
        CommunityRoomAudience.Staff => kind == CommunityParticipantKind.Staff,
        _ => false,
    };

    /// The reason someone cannot say something in a group just now, or null if posting is open.
    public static string? CannotPostReason(CommunityRoomStatus status, CommunityPostMode mode,
                                           bool isHost, bool isMuted, bool suspended)
    {
        // The checks run in order and the first that applies is the one shown, so a paused person
        // hears about their pause before the group's state or a mute.
        if (suspended) return "Your Community access is paused.";
        if (status == CommunityRoomStatus.Paused) return "Staff have paused this group. You can read but not post.";
        if (status == CommunityRoomStatus.Closed) return "This group is closed.";
        if (status == CommunityRoomStatus.Pending) return "This group is waiting for staff to approve it.";
        if (isMuted) return "You are muted in this group. You can read but not post.";
        // A host still passes here when the group is host-only, but a muted host is stopped by the
        // mute check above.
        if (mode == CommunityPostMode.HostOnly && !isHost) return "Only the host posts in this group.";
        return null;
    }

    /// How many seconds to wait before posting again; 0 when there is nothing to wait for.
    public static int SlowModeWaitSeconds(DateTime? lastSentUtc, int slowModeSeconds, DateTime nowUtc)
    {
        // A zero or negative setting turns slow mode off, and a first message never waits.
        if (slowModeSeconds <= 0 || lastSentUtc == null) return 0;
        // Rounding elapsed time up means a part second counts as a whole: slow mode 10, last sent
        // 3.2 s ago gives 10 - 4 = 6.
        var wait = slowModeSeconds - (int)Math.Ceiling((nowUtc - lastSentUtc.Value).TotalSeconds);
        // A message sent long ago would give a negative wait, which becomes 0.
        return Math.Max(0, wait);
    }

    /// Muted until the time passes; muted with no end is muted until someone lifts it.
    public static bool IsMuted(bool isMuted, DateTime? mutedUntilUtc, DateTime nowUtc)
        => isMuted && (mutedUntilUtc == null || mutedUntilUtc > nowUtc);

    /// The trimmed name, or null with the reason to show when it is blank or too long.
    public static string? ValidateRoomName(string name, out string? problem)
    {
        // A null name is read as blank, so it gets the "give it a name" reason rather than
        // throwing.
        var n = (name ?? "").Trim();
        problem = n.Length == 0 ? "Give the group a name."
                : n.Length > 60 ? "A group name is at most 60 characters." : null;
        // On success problem is null and the trimmed name comes back; on failure the name is null
        // and problem holds the reason.
        return problem is null ? n : null;
    }

    public static NoticeTrack TrackFor(CommunityNoticeKind kind) => kind switch
    {
        CommunityNoticeKind.Warning => NoticeTrack.Understood,
        CommunityNoticeKind.Serious => NoticeTrack.Opened,
        _ => NoticeTrack.Nothing,
    };

    public enum NoticeTrack { Nothing, Understood, Opened }

    /// <summary>
    /// True while the one thing the kind is tracked by has not happened; untracked kinds never need
    /// follow-up.
    /// </summary>
    public static bool NeedsFollowUp(CommunityNoticeKind kind, DateTime? acknowledgedUtc, DateTime? openedUtc)
        => TrackFor(kind) switch
        {
            NoticeTrack.Understood => acknowledgedUtc == null,
            NoticeTrack.Opened => openedUtc == null,
            _ => false,
        };

    /// <summary>
    /// The words shown next to a notice; they follow TrackFor the same way NeedsFollowUp does.
    /// </summary>
    public static string TrackStatus(CommunityNoticeKind kind, DateTime? acknowledgedUtc, DateTime? openedUtc)
        => TrackFor(kind) switch
        {
            NoticeTrack.Understood => acknowledgedUtc == null ? "Waiting for \"I understand\"" : "Understood",
            NoticeTrack.Opened => openedUtc == null ? "Not opened" : "Opened",
            _ => "Not tracked",
        };

    /// Three ordinary working days — a Friday counts as one day, not one day and a weekend.
    public static DateTime AppealDue(DateTime createdUtc)
        => AddWorkingDays(createdUtc, AppealWorkingDays);

    /// <summary>
    /// Counting starts the day after "from" and skips Saturdays and Sundays; the time of day is
    /// kept. Friday plus 3 gives Wednesday, and Saturday plus 1 gives Monday.
    /// </summary>
    public static DateTime AddWorkingDays(DateTime from, int days)
    {
        var d = from;
        // Zero or negative days returns "from" unchanged, even on a weekend.
        while (days > 0)
        {
            d = d.AddDays(1);
            if (d.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday)) days--;
        }
        return d;
    }

    /// The person who made the original decision cannot decide the appeal against it.
    public static bool MayDecideAppeal(int? originalDeciderUserId, int reviewerUserId)
        => originalDeciderUserId is null || originalDeciderUserId != reviewerUserId;

    /// Clients befriend clients and staff befriend staff — never across.
    public static bool MayBefriend(CommunityParticipantKind a, CommunityParticipantKind b) => a == b;

    /// A client cannot block a staff member; every other pairing may block.
    public static bool MayBlock(CommunityParticipantKind blocker, CommunityParticipantKind blocked)
        => blocker != CommunityParticipantKind.Client || blocked != CommunityParticipantKind.Staff;

    // ---- automatic action on reports ---------------------------------------
    public static bool ShouldHideForReports(int reportCount, int hideAfter) => hideAfter > 0 && reportCount >= hideAfter;
    /// <summary>
    /// Pausing counts open reports only, while hiding counts all reports; a threshold of zero or
    /// less turns the action off.
    /// </summary>
    public static bool ShouldPauseForReports(int openReports, int pauseAfter) => pauseAfter > 0 && openReports >= pauseAfter;
}

/// <summary>
/// Keys under which the community settings are stored; each has an entry in Defaults below, as
/// text.
/// </summary>
public static class CommunitySettingKeys
{
    public const string ReportsEnabled = "ReportsEnabled";
    public const string ReportsBeforeHiding = "ReportsBeforeHiding";
    public const string OpenReportsBeforePause = "OpenReportsBeforePause";
    public const string ReviewNewRooms = "ReviewNewRooms";
    public const string RoomCreators = "RoomCreators";
    public const string BlockedWordAction = "BlockedWordAction";
    public const string BlockContactDetails = "BlockContactDetails";
    public const string LinkPolicy = "LinkPolicy";
    public const string ImagePolicy = "ImagePolicy";
    public const string EditWindowMinutes = "EditWindowMinutes";
    public const string SafeguardingFlagging = "SafeguardingFlagging";
    public const string UrgentNotify = "UrgentNotify";
    public const string UrgentEscalateMinutes = "UrgentEscalateMinutes";
    public const string DefaultSlowModeSeconds = "DefaultSlowModeSeconds";
    public const string MessagesPerMinute = "MessagesPerMinute";
    public const string ProbationHours = "ProbationHours";
    public const string RoomsPerClient = "RoomsPerClient";
    public const string FriendRequestsPerDay = "FriendRequestsPerDay";
    public const string WarningsBeforeMute = "WarningsBeforeMute";
    public const string DefaultMuteMinutes = "DefaultMuteMinutes";
    public const string TellThePerson = "TellThePerson";
    public const string AllowAppeals = "AllowAppeals";
    public const string NotifySupportTeam = "NotifySupportTeam";
    // ---- one to one, and the retention of everything said ------------------
    public const string DirectMessagesEnabled = "DirectMessagesEnabled";
    public const string FilterDirectMessages = "FilterDirectMessages";
    public const string DirectMessageWait = "DirectMessageWait";
    public const string DirectMessageRetentionMonths = "DirectMessageRetentionMonths";
    public const string DirectReviewCount = "DirectReviewCount";
    public const string MessageRetentionMonths = "MessageRetentionMonths";
    public const string ReportRetentionYears = "ReportRetentionYears";

    /// <summary>
    /// Every value is a string and is read by whoever uses the setting, so "true", numbers and
    /// words such as "HostDecides" must match what that reader expects.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Defaults =
        new Dictionary<string, string>
        {
            [ReportsEnabled] = "true",
            [ReportsBeforeHiding] = "2",
            [OpenReportsBeforePause] = "5",
            [ReviewNewRooms] = "true",
            [RoomCreators] = "Everyone",
            [BlockedWordAction] = "Block",
            [BlockContactDetails] = "true",
            [LinkPolicy] = "HostDecides",
            [ImagePolicy] = "HostDecides",
            [EditWindowMinutes] = "10",
            [SafeguardingFlagging] = "true",
            [UrgentNotify] = "SafeguardingAndOnDuty",
            [UrgentEscalateMinutes] = "15",
            [DefaultSlowModeSeconds] = "10",
            [MessagesPerMinute] = "10",
            [ProbationHours] = "24",
            [RoomsPerClient] = "3",
            [FriendRequestsPerDay] = "10",
            [WarningsBeforeMute] = "2",
            [DefaultMuteMinutes] = "60",
            [TellThePerson] = "true",
            [AllowAppeals] = "true",
            [NotifySupportTeam] = "true",
            [DirectMessagesEnabled] = "true",
            [FilterDirectMessages] = "true",
            [DirectMessageWait] = "None",
            [DirectMessageRetentionMonths] = "6",
            [DirectReviewCount] = "20",
            [MessageRetentionMonths] = "12",
            [ReportRetentionYears] = "7",
        };
}
