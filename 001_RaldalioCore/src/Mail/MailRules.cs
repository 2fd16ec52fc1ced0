using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using Raldalio.Core.Visibility;

namespace Raldalio.Core.Mail;

/// <summary>
/// The rules that decide what anyone is told about your mail.
///
/// They are kept apart from the database so they can be tested without one.
///
/// "Visible", throughout: the line was sent, it has not been taken back, and its wait has
/// passed. The sender alone sees a line that is still inside its wait.
/// </summary>
public static class MailRules
{
    /// <summary>The part the address bar holds when what Mail is showing is one thread.</summary>
    public const string Route = "/mail";

    /// <summary>The longest a branch's name is.</summary>
    public const int BranchNameMax = 60;

    /// <summary>Said when a branch has no name.</summary>
    public const string BranchNeedsName = "Give each branch a name, such as Community.";

    /// <summary>Said when two branches have the same name.</summary>
    public const string BranchNamesTwice = "Two branches cannot have the same name.";

    /// <summary>Said when one team is both a branch and the head office.</summary>
    public const string BranchTeamTwice = "A team can be marked once: as one branch, or as head office.";

    /// <summary>Said when a branch or the head office is a team that is not live any more.</summary>
    public const string BranchTeamGone = "A branch or head office must be a team that is in use. Archived teams cannot be marked.";

    /// <summary>Said when a client writes on a closed thread.</summary>
    public const string ClientThreadClosed = "This thread is closed. Your organisation does not let clients and staff write to each other here. You can still read it.";

    /// <summary>Said when a person is written to alongside a client.</summary>
    public const string ClientsOnTheirOwn = "A message to a client and anyone else goes to each person on their own. Choose to send it that way.";

    /// <summary>Said when a client tries to send to more people at once.</summary>
    public const string ClientWritesOneThread = "A message from a client goes on one thread, to their managers.";

    /// <summary>Said when a client is chosen to read every reply.</summary>
    public const string ReadersAreStaff = "Only staff can read every reply.";

    /// <summary>Said when chosen readers cannot open the record of a client the message goes to.</summary>
    public const string ReadersMustOpenClients = "Everyone who reads every reply must be able to open the record of each client it goes to.";

    /// <summary>Said when a client tries to add someone to a thread.</summary>
    public const string ClientsAddNobody = "A client cannot add people to a thread.";

    /// <summary>Said when someone is added, but a client was added with them.</summary>
    public const string NoAddingClients = "A client cannot be added to a thread. Start a new thread with them instead.";

    /// <summary>Said when someone is added to a thread about a client whose record they cannot open.</summary>
    public const string AddedMustOpenClient = "Only staff who can open this client's record can be added to this thread.";

    /// <summary>The longest a subject can be, in characters.</summary>
    public const int MaxSubjectLength = 200;

    /// <summary>The longest a message can be, in characters.</summary>
    public const int MaxMessageLength = 10000;

    /// <summary>The most people a thread can have.</summary>
    public const int MaxPeople = 1000;

    public const int EachOwnAbove = 30;

    /// <summary>The most files one message can carry.</summary>
    public const int MaxFiles = 5;

    /// <summary>Said when a subject has nothing left once it is cleaned up.</summary>
    public const string NeedsSubject = "Write a subject first.";

    /// <summary>Said when a message has nothing left once it is cleaned up.</summary>
    public const string NeedsMessage = "Write the message first.";

    /// <summary>Said when the only thing being sent is a link.</summary>
    public const string NeedsWordsForLink = "Write a few words to say what the link is for.";

    /// <summary>Said when links are the only thing being sent, and there is more than one.</summary>
    public const string NeedsWordsForLinks = "Write a few words to say what the links are for.";

    /// <summary>Said when one file is being sent and nothing else.</summary>
    public const string NeedsWordsForFile = "Write a few words to say what the file is.";

    /// <summary>Said when files are the only thing being sent, and there is more than one.</summary>
    public const string NeedsWordsForFiles = "Write a few words to say what the files are.";

    /// <summary>Said when links and files are sent with no words.</summary>
    public const string NeedsWordsForBoth = "Write a few words to say what you are sending.";

    /// <summary>Said when there is nobody to send to.</summary>
    public const string NeedsPeople = "Choose at least one person to write to.";

    /// <summary>Said when the writer is not allowed to write to someone.</summary>
    public const string PersonUnavailable = "One of those people cannot be written to here.";

    /// <summary>Said when someone tries to take back a message whose wait has already passed.</summary>
    public const string AlreadySent = "This has already been sent, so it cannot be taken back.";

    /// <summary>Said when the only person on a thread tries to step off it.</summary>
    public const string LastPerson = "You are the only person on this thread. Put it away instead.";

    /// <summary>Said when someone is added, and nobody is chosen.</summary>
    public const string NothingToAdd = "Choose someone to add.";

    /// <summary>Said when a thread with several people is sent and nobody is asked.</summary>
    public const string NeedsAsked = "Choose who you are asking for a reply.";

    /// <summary>Said when an older copy of Mail is asked to send a thread with several people.</summary>
    public const string AskNeedsUpdate = "Update Raldalio to ask for a reply on a thread with several people. Untick Ask for a reply to send it now.";

    /// <summary>Said when someone is asked who is not on the thread now.</summary>
    public const string AskedNotOnThread = "Someone you chose is not on this thread now.";

    /// <summary>Said when a thread has nobody else on it to ask.</summary>
    public const string NobodyToAsk = "Nobody else is on this thread to ask.";

    /// <summary>Said when a reply names an ask that is not waiting on its sender.</summary>
    public const string NotAskingYou = "That message is not asking you for a reply now.";

    /// <summary>Said when an ask is stopped before it has gone out.</summary>
    public const string StopNotSent = "It has not been sent yet, so take it back instead.";

    /// <summary>
    /// The views Mail is in (the ones a URL can name). <see cref="InView"/> treats any other
    /// view, or none, as this one.
    /// </summary>
    public const string ViewAll = "all";

    /// <summary>The Unread view, for a URL.</summary>
    public const string ViewUnread = "unread";

    /// <summary>The Asks view, for a URL: threads asking you for a reply.</summary>
    public const string ViewAsks = "asks";

    /// <summary>The Asked view, for a URL: asks of yours still waiting on a reply.</summary>
    public const string ViewAsked = "asked";

    /// <summary>The Away view, for a URL.</summary>
    public const string ViewAway = "away";

    /// <summary>The Answered view, for a URL: asks of yours with a reply you have not read.</summary>
    public const string ViewAnswered = "answered";

    /// <summary>The longest a group's name is.</summary>
    public const int GroupNameMax = 60;

    /// <summary>How many groups an organisation is allowed to keep.</summary>
    public const int GroupsMax = 100;

    /// <summary>Said when a group has no name.</summary>
    public const string GroupNeedsName = "Give every group a name.";

    /// <summary>How many groups one person is allowed to keep of their own.</summary>
    public const int OwnGroupsMax = 50;

    /// <summary>Said when a group of one's own has fewer than two people.</summary>
    public const string OwnGroupNeedsTwo = "Choose two or more people to save as a group.";

    /// <summary>The most people a plan is offered to.</summary>
    public const int MaxPlanPeople = 6;

    /// <summary>How far back, in days, a person's journal counts.</summary>
    public const int PlanJournalDays = 28;

    /// <summary>Said when fewer than two people are chosen to send to each on their own.</summary>
    public const string SeparateNeedsTwo = "Choose two or more people to send to each on their own.";

    /// <summary>Said when someone who did not send this tries to add someone to it.</summary>
    public const string OnlySendersAdd = "Only the people who sent this can add someone to it.";

    /// <summary>What a sender is shown once everyone a copy was sent to has left their thread.</summary>
    public const string EveryoneLeft = "Everyone this was sent to has left their thread.";

    /// <summary>The thread's address, from its id.</summary>
    public static string ThreadRoute(int threadId) => Route + "/" + threadId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The thread an address is for, or <see langword="null"/> if it is for Mail itself.</summary>
    public static int? ThreadOfRoute(string? route)
    {
        if (string.IsNullOrWhiteSpace(route))
        {
            return null;
        }

        // The query and fragment are not part of the thread's address.
        var path = route.Trim();
        var queryAt = path.IndexOfAny(['?', '#']);
        if (queryAt >= 0)
        {
            path = path[..queryAt];
        }

        path = path.TrimEnd('/');

        if (!path.StartsWith(Route + "/", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        // Digits only: no sign and no spaces.
        return int.TryParse(
            path[(Route.Length + 1)..],
            System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture,
            out var id) && id > 0 ? id : null;
    }

    /// <summary>
    /// Whether an alert already covers this line: an unread alert covers any line, and a read
    /// one covers a line released no later than when it was made or read.
    /// </summary>
    public static bool AlertCovers(MailAlertLine alert, MailLine line)
    {
        // A read alert made or read at or after the line's release already told the person about
        // it; an alert made before the line and read before it too says nothing of this line.
        return !alert.Read
               || alert.CreatedAt >= line.ReleaseAt
               || alert.ReadAt >= line.ReleaseAt;
    }

    /// <summary>
    /// The alerts somebody is owed, from the lines sent and the seats on the thread. Nobody
    /// is told about their own lines. One alert per person, for the first new line not
    /// already covered.
    /// </summary>
    public static IReadOnlyList<MailAlertOwed> AlertsOwed(
        IReadOnlyCollection<MailLine> sent,
        IReadOnlyCollection<MailAlertSeat> seats,
        IReadOnlyCollection<MailAlertLine> alerts,
        DateTime nowUtc)
    {
        var owed = new List<MailAlertOwed>();

        // No lines or no seats means nobody is owed anything, so the lookup is never built.
        if (sent.Count is 0 || seats.Count is 0)
        {
            return owed;
        }

        // Lines go in release order so the alert each person gets is for the earliest new line
        // that nothing covers yet.
        var inOrder = InOrder(sent).ToList();
        var shown = alerts.ToLookup(a => a.UserId);

        foreach (var seat in seats)
        {
            var theirs = shown[seat.UserId].ToList();

            foreach (var line in inOrder)
            {
                if (IsNew(line, seat.UserId, seat.LastReadAt, nowUtc) && !theirs.Any(a => AlertCovers(a, line)))
                {
                    owed.Add(new MailAlertOwed(seat.UserId, line.Id, line.SenderUserId));
                    // One alert per seat per call: later uncovered lines wait until this one is
                    // covered.
                    break;
                }
            }
        }

        return owed;
    }

    /// <summary>
    /// Why asking cannot be done, or <see langword="null"/> if it can. <paramref name="others"/>
    /// is who the sender would write to; asking one of <paramref name="chosen"/> who is not
    /// among them is refused rather than guessed at.
    /// </summary>
    public static string? AskRefusal(IReadOnlyCollection<int> others, IReadOnlyCollection<int>? chosen)
    {
        if (others.Count is 0)
        {
            return NobodyToAsk;
        }

        // This check comes before the one-person shortcut, so a chosen id outside the thread is
        // refused even when only one person could be asked.
        if (chosen is not null && chosen.Any(id => !others.Contains(id)))
        {
            return AskedNotOnThread;
        }

        if (others.Count is 1)
        {
            // The one person there is, is the one asked.
            return null;
        }

        if (chosen is null)
        {
            // A null choice comes from a sender that cannot pick who is asked; with two or more
            // others there is no way to guess, so it is refused.
            return AskNeedsUpdate;
        }

        // An empty choice with several others means the sender picked nobody.
        return chosen.Count is 0 ? NeedsAsked : null;
    }

    /// <summary>
    /// Who the question goes to: the one person there is, or the people ticked.
    /// </summary>
    public static IReadOnlyList<int> AskedOf(IReadOnlyCollection<int> others, IReadOnlyCollection<int>? chosen) =>
        others.Count is 1 ? others.ToArray() : [.. (chosen ?? []).Distinct()];

    /// <summary>
    /// Who is asked and what has come of it, for every ask the reader can see.
    /// </summary>
    public static IReadOnlyDictionary<int, MailAskState> AskStates(
        IReadOnlyCollection<MailLine> lines,
        MailAsks asks,
        int readerId,
        DateTime nowUtc)
    {
        var states = new Dictionary<int, MailAskState>();
        if (asks.Asked.Count is 0)
        {
            return states;
        }

        var byId = new Dictionary<int, MailLine>(lines.Count);
        foreach (var line in lines)
        {
            byId[line.Id] = line;
        }

        var repliesToAnAsk = asks.Replies.ToLookup(r => r.AskMessageId);
        var stillOn = asks.Seats.Where(s => s.OnNow).Select(s => s.UserId).ToHashSet();

        // An ask can be stopped more than once over: the earliest stopping is the moment.
        var stoppedAt = new Dictionary<int, DateTime>();
        foreach (var stop in asks.Stops)
        {
            if (!stoppedAt.TryGetValue(stop.AskMessageId, out var at) || stop.StoppedAt < at)
            {
                stoppedAt[stop.AskMessageId] = stop.StoppedAt;
            }
        }

        foreach (var ask in asks.Asked.ToLookup(a => a.MessageId, a => a.UserId))
        {
            // An ask whose line the reader cannot see, because it was taken back or is still
            // inside someone else's wait, is left out of the states altogether.
            if (!byId.TryGetValue(ask.Key, out var line) || !IsVisibleTo(line, readerId, nowUtc))
            {
                continue;
            }

            // An ask of nobody but its sender is not there.
            var people = ask.Where(u => u != line.SenderUserId).Distinct().ToList();
            if (people.Count is 0)
            {
                continue;
            }

            // Only visible replies from the people asked count; a reply from anyone else, or one
            // still inside another person's wait, is ignored.
            var replies = repliesToAnAsk[line.Id]
                .Where(r => byId.ContainsKey(r.ReplyMessageId))
                .Select(r => (Reply: r, Message: byId[r.ReplyMessageId]))
                .Where(r => IsVisibleTo(r.Message, readerId, nowUtc) && people.Contains(r.Message.SenderUserId))
                .OrderBy(r => r.Message.ReleaseAt).ThenBy(r => r.Message.Id)
                .ToList();

            var who = new List<MailAskedPerson>(people.Count);
            foreach (var person in people)
            {
                var at = replies.FindIndex(r => r.Message.SenderUserId == person);
                // Without a reply, a person still on the thread is Asked and one who has left is
                // Away.
                who.Add(at < 0
                    ? new MailAskedPerson(person, stillOn.Contains(person) ? MailAskedState.Asked : MailAskedState.Done)
                    : new MailAskedPerson(person, MailAskedState.Answered, replies[at].Message.Id, IsPending(replies[at].Message, nowUtc), replies[at].Reply.Carried));
            }

            var released = IsReleased(line, nowUtc);
            var stopped = stoppedAt.TryGetValue(line.Id, out var when) ? (DateTime?)when : null;
            // When the sender is no longer on the thread, the ask counts as ended by the sender
            // and cannot be stopped.
            var bySender = !stillOn.Contains(line.SenderUserId);
            var senderCanStop = stopped is null && !bySender;
            // An ask is still open only while it can be stopped and at least one person has
            // neither replied nor left.
            var stillAsking = senderCanStop && who.Any(p => p.State is MailAskedState.Asked);

            states[line.Id] = new MailAskState(
                line.Id,
                line.SenderUserId,
                released,
                who,
                stopped,
                bySender,
                replies.Select(r => r.Message.Id).Distinct().ToList(),
                released && stillAsking && replies.Count is 0,
                released && senderCanStop && line.SenderUserId != readerId && who.Any(p => p.UserId == readerId && p.State is MailAskedState.Asked),
                released && stillAsking && line.SenderUserId == readerId);
        }

        return states;
    }

    /// <summary>The state of one ask, or the default if there is none the reader can see.</summary>
    public static MailAskState AskState(int askMessageId, IReadOnlyCollection<MailLine> lines, MailAsks asks, int readerId, DateTime nowUtc)
        => AskStates(lines, asks, readerId, nowUtc).GetValueOrDefault(askMessageId);

    /// <summary>The asks waiting on the reader, newest first.</summary>
    public static IReadOnlyList<MailLine> WaitingAsks(IReadOnlyCollection<MailLine> lines, MailAsks asks, int readerId, DateTime nowUtc)
    {
        var states = AskStates(lines, asks, readerId, nowUtc);
        return
        [
            .. lines
                .Where(l => states.TryGetValue(l.Id, out var s) && s.AsksYou)
                .OrderByDescending(l => l.ReleaseAt)
                .ThenByDescending(l => l.Id),
        ];
    }

    /// <summary>
    /// Which waiting asks a reply answers when nothing is chosen: every one of them when
    /// there is at most one other person, or when the copy is theirs; otherwise none.
    /// </summary>
    public static IReadOnlyList<int> ReplyDefault(IReadOnlyList<int> waitingAskIds, int others, bool copyIsTheirs = false)
        => others <= 1 || copyIsTheirs ? waitingAskIds : [ ];

    /// <summary>
    /// Why a reply's chosen asks cannot be sent, or <see langword="null"/> if they can.
    /// <paramref name="waitingAskIds"/> is every ask still waiting on the sender.
    /// </summary>
    public static string? ReplyRefusal(IReadOnlyCollection<int> waitingAskIds, IReadOnlyCollection<int>? chosen) =>
        chosen is not null && chosen.Any(id => !waitingAskIds.Contains(id)) ? NotAskingYou : null;

    /// <summary>
    /// Which asks a reply answers: the ones chosen, or else <see cref="ReplyDefault"/>.
    /// </summary>
    public static IReadOnlyList<int> RepliesOf(
        IReadOnlyList<int> waitingAskIds,
        int others,
        IReadOnlyCollection<int>? chosen,
        bool copyIsTheirs = false) =>
        chosen is not null
            ? [.. chosen.Distinct()]
            : ReplyDefault(waitingAskIds, others, copyIsTheirs);

    /// <summary>Said when a branch's name is too long.</summary>
    public static readonly string BranchNameTooLong = $"A branch's name can be at most {BranchNameMax} characters.";

    /// <summary>Said when a branch's team is inside another branch's team.</summary>
    public static string BranchesNest(string inner, string outer) =>
        inner + " cannot be a branch: its team is inside " + outer + ". A branch already holds every team under it.";

    /// <summary>
    /// The live branches that cover one of these teams: the team is under the branch, or the
    /// branch is under the team.
    /// </summary>
    public static HashSet<int> BranchesOf(TeamTree tree, MailReach reach, IEnumerable<int> teams)
    {
        var mine = teams.Where(tree.IsLive).ToHashSet();
        var branches = new HashSet<int>();

        if (mine.Count is 0)
        {
            return branches;
        }

        foreach (var branch in reach.Branches)
        {
            // A branch counts when it holds one of the writer's teams or sits beneath one of them;
            // archived teams on either side never count.
            if (tree.IsLive(branch.TeamId)
                && (tree.AllBelow(branch.TeamId).Overlaps(mine) || tree.Ancestors(branch.TeamId).Any(mine.Contains)))
            {
                branches.Add(branch.TeamId);
            }
        }

        return branches;
    }

    /// <summary>Whether a team the writer is in sits under their organisation's head office.</summary>
    public static bool IsHeadOffice(TeamTree tree, MailReach reach, IEnumerable<int> teams)
    {
        if (reach.HeadOffice.Count is 0)
        {
            return false;
        }
        var mine = teams.Where(tree.IsLive).ToHashSet();
        // Head office is matched by being at or under a head office team, never by being above
        // one.
        return mine.Count > 0 && reach.HeadOffice.Any(h => tree.AllBelow(h).Overlaps(mine));
    }

    /// <summary>
    /// The teams whose members the writer reaches through branches: everything below and
    /// above each branch they are in (every branch, for head office), and everything below
    /// the head office.
    /// </summary>
    public static HashSet<int> TeamsReachedThroughBranches(TeamTree tree, MailReach reach, IEnumerable<int> teams)
    {
        var mine = teams.ToList();
        var reached = new HashSet<int>();

        if (!reach.HasBranches)
        {
            return reached;
        }

        var headOffice = IsHeadOffice(tree, reach, mine);
        // Head office reaches every live branch, not only the ones it sits in.
        var branches = headOffice
            ? reach.Branches.Select(b => b.TeamId).Where(tree.IsLive).ToHashSet()
            : BranchesOf(tree, reach, mine);

        // A writer in no branch reaches nothing, but head office still goes on even when no branch
        // is live.
        if (!headOffice && branches.Count is 0)
        {
            return reached;
        }

        foreach (var branch in branches)
        {
            // int.MaxValue is passed so AddBelow has no practical depth limit; ancestors are added
            // too, so a branch reaches the teams above it.
            tree.AddBelow(branch, int.MaxValue, reached);
            reached.UnionWith(tree.Ancestors(branch));
        }

        // Every head office team is reached by anyone who reaches through a branch.
        foreach (var head in reach.HeadOffice)
        {
            tree.AddBelow(head, int.MaxValue, reached);
        }

        return reached;
    }

    /// <summary>Whether two staff may write to one another through their own organisation's branches.</summary>
    public static bool ReachesThroughBranch(TeamTree tree, MailReach reach, MailBranchPerson writer, MailBranchPerson other)
    {
        // Only staff reach through branches, and nobody reaches themselves.
        if (!writer.IsStaff || !other.IsStaff || writer.UserId == other.UserId)
        {
            return false;
        }
        // A position in NotOffered is never reached this way, whatever team it is in.
        if (other.PositionId is { } position && reach.NotOffered.Contains(position))
        {
            return false;
        }
        var reached = TeamsReachedThroughBranches(tree, reach, writer.Teams);
        return other.Teams.Any(reached.Contains);
    }

    /// <summary>
    /// Why a branch list can never be saved, or <see langword="null"/> if it can. Empty is a
    /// valid list.
    /// </summary>
    public static string? BranchesRefusal(
        TeamTree tree,
        IReadOnlyList<MailBranch> branches,
        IReadOnlyCollection<int> headOffice)
    {
        foreach (var branch in branches)
        {
            // A null name is treated as empty, so it is refused before the GroupBy below trims
            // names.
            var name = (branch.Name ?? string.Empty).Trim();
            if (name.Length is 0)
            {
                return BranchNeedsName;
            }
            if (name.Length > BranchNameMax)
            {
                return BranchNameTooLong;
            }
        }

        // Names are compared trimmed and without regard to case, so "North" and " north" clash.
        if (branches
            .GroupBy(b => b.Name.Trim(), StringComparer.OrdinalIgnoreCase)
            .Any(g => g.Count() > 1))
        {
            return BranchNamesTwice;
        }

        // The same team cannot be a branch twice or both a branch and head office.
        var teams = branches.Select(b => b.TeamId).Concat(headOffice).ToList();
        if (teams.Count != teams.Distinct().Count())
        {
            return BranchTeamTwice;
        }

        if (teams.Any(t => !tree.IsLive(t)))
        {
            return BranchTeamGone;
        }

        // Each branch is checked against every other; the first outer branch found is the one
        // named in the message.
        foreach (var inner in branches)
        {
            var above = tree.Ancestors(inner.TeamId);
            var outer = branches.FirstOrDefault(o => o.TeamId != inner.TeamId && above.Contains(o.TeamId));
            if (outer is not null)
            {
                return BranchesNest(inner.Name.Trim(), outer.Name.Trim());
            }
        }

        return null;
    }

    /// <summary>
    /// Whether a thread between these people is closed to a client: the setting is on and a
    /// client is among the people.
    /// </summary>
    public static bool IsClosed(bool clientsApart, int? clientOnThread) =>
        clientsApart && clientOnThread is not null;

    /// <summary>
    /// Whether two people could open a thread together at all. Two clients never may; a
    /// client and staff may when the staff is one of the client's managers; staff to staff
    /// is not checked here.
    /// </summary>
    public static bool MayStartTogether(MailParty one, MailParty other)
    {
        if (one.IsClient && other.IsClient)
        {
            return false;
        }

        // A client and staff may start only when the staff member is one of the client's managers;
        // two staff always may here.
        return one.IsClient
            ? one.Managers.Contains(other.UserId)
            : other.IsClient
                ? other.Managers.Contains(one.UserId)
                : true;
    }

    /// <summary>Whether a message has to go to each person on their own: a client among several people.</summary>
    public static bool MustGoEachOnTheirOwn(int clientsChosen, int peopleChosen) =>
        clientsChosen > 0 && peopleChosen > 1;

    /// <summary>Why <paramref name="to"/> cannot be written to, or <see langword="null"/> if they can.</summary>
    public static string? StartRefusal(MailParty writer, IReadOnlyCollection<MailParty> to, bool separate)
    {
        if (writer.IsClient)
        {
            // A client never sends separately, and may write only to people who are their
            // managers.
            return separate
                ? ClientWritesOneThread
                : to.All(p => MayStartTogether(writer, p)) ? null : PersonUnavailable;
        }

        var clientsAmongThem = to.Count(p => p.IsClient);

        // A client among two or more recipients forces separate sending, so a client never shares
        // a new thread with other people.
        if (!separate && MustGoEachOnTheirOwn(clientsAmongThem, to.Count))
        {
            return ClientsOnTheirOwn;
        }

        // Only clients are checked for a manager link; staff recipients pass.
        return to.Where(p => p.IsClient).All(p => MayStartTogether(writer, p))
            ? null
            : PersonUnavailable;
    }

    /// <summary>Why <paramref name="readers"/> cannot read every reply to <paramref name="clientsTo"/>, or <see langword="null"/>.</summary>
    public static string? ReadersRefusal(
        IReadOnlyCollection<MailParty> readers,
        IReadOnlyCollection<int> clientsTo,
        Func<int, int, bool> opens)
    {
        if (readers.Any(r => r.IsClient))
        {
            return ReadersAreStaff;
        }

        // Every reader must open every client; with no clients, any set of staff readers passes.
        return readers.All(r => clientsTo.All(c => opens(r.UserId, c))) ? null : ReadersMustOpenClients;
    }

    /// <summary>Why <paramref name="adding"/> people cannot be added to a thread with these on it.</summary>
    public static string? AddRefusal(
        bool adderIsClient,
        IReadOnlyCollection<MailParty> adding,
        int? clientOnThread,
        Func<int, int, bool> opens)
    {
        if (adderIsClient)
        {
            return ClientsAddNobody;
        }

        if (adding.Any(p => p.IsClient))
        {
            return NoAddingClients;
        }

        // The people being added are checked only against a client already on the thread; with no
        // client on it, any staff may be added.
        return clientOnThread is { } client && !adding.All(p => opens(p.UserId, client))
            ? AddedMustOpenClient
            : null;
    }

    /// <summary>Which client a thread is with, whoever the writer is.</summary>
    public static int? ClientOf(MailParty writer, IReadOnlyCollection<MailParty> to) =>
        writer.IsClient ? writer.UserId : to.FirstOrDefault(p => p.IsClient)?.UserId;

    /// <summary>Said when a thread would have too many people.</summary>
    public static string TooManyPeople => $"A thread can have up to {MaxPeople} people.";

    /// <summary>Said when a subject is too long.</summary>
    public static string SubjectTooLong => $"A subject can be up to {MaxSubjectLength} characters.";

    /// <summary>Said when a message is too long.</summary>
    public static string MessageTooLong(int length) =>
        string.Create(CultureInfo.InvariantCulture, $"A message can be up to {MaxMessageLength:N0} characters. This one is {length:N0}.");

    /// <summary>Said when more files are being sent than one message allows.</summary>
    public static string FilesOver(int files) =>
        string.Create(CultureInfo.InvariantCulture, $"A message can have up to {MaxFiles} files. Remove {files - MaxFiles} to send.");

    /// <summary>What a subject is kept as: its words, with single spaces between them.</summary>
    public static string CleanSubject(string? subject) => string.Join(' ', (subject ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Why <paramref name="subject"/> cannot be sent, or <see langword="null"/> if it can.</summary>
    public static string? SubjectRefusal(string? subject)
    {
        var cleaned = CleanSubject(subject);
        if (cleaned.Length == 0)
        {
            return NeedsSubject;
        }
        // The length is checked after cleaning, so extra spaces never count against the limit.
        return cleaned.Length <= MaxSubjectLength ? null : SubjectTooLong;
    }

    /// <summary>What a body is kept as, once the line breaks are made plain ones.</summary>
    public static string CleanBody(string? body) => (body ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Trim();

    /// <summary>
    /// Why a message cannot be sent, or <see langword="null"/> if it can. Links and files
    /// need words to go with them.
    /// </summary>
    public static string? MessageRefusal(string? body, int links = 0, int files = 0)
    {
        var cleaned = CleanBody(body);
        if (cleaned.Length == 0)
        {
            // Text is needed whatever is attached; the message names what was left without words,
            // e.g. two links and no files gives NeedsWordsForLinks.
            return (links, files) switch
            {
                (0, 0) => NeedsMessage,
                (1, 0) => NeedsWordsForLink,
                (> 1, 0) => NeedsWordsForLinks,
                (0, 1) => NeedsWordsForFile,
                (0, > 1) => NeedsWordsForFiles,
                _ => NeedsWordsForBoth,
            };
        }
        if (cleaned.Length > MaxMessageLength)
        {
            return MessageTooLong(cleaned.Length);
        }
        if (links > MailLinkRules.MaxLinks)
        {
            return MailLinkRules.TooManyLinks;
        }
        return files <= MaxFiles ? null : FilesOver(files);
    }

    /// <summary>The words-only message.</summary>
    public static string? BodyRefusal(string? body) => MessageRefusal(body);

    /// <summary>Why <paramref name="adding"/> people cannot be put onto a thread that has <paramref name="alreadyOn"/> on it.</summary>
    /// <param name="starting">Whether the thread is being started rather than added to.</param>
    public static string? PeopleRefusal(int alreadyOn, int adding, bool starting)
    {
        // Zero or fewer people to add is refused, with wording that depends on whether the thread
        // is new or being added to.
        if (adding <= 0)
        {
            return starting ? NeedsPeople : NothingToAdd;
        }
        // The total is compared with MaxPeople: 998 already on plus 3 added is 1001, which is
        // refused.
        return alreadyOn + adding <= MaxPeople ? null : TooManyPeople;
    }

    /// <summary>When a line written at <paramref name="writtenAtUtc"/> is released.</summary>
    public static DateTime ReleaseAt(DateTime writtenAtUtc) => writtenAtUtc + Hold;

    /// <summary>Whether a line has been released to everyone.</summary>
    public static bool IsReleased(MailLine line, DateTime nowUtc) =>
        !line.TakenBackAt.HasValue && line.ReleaseAt <= nowUtc;

    /// <summary>Whether a line is still inside its sender's wait.</summary>
    public static bool IsPending(MailLine line, DateTime nowUtc) =>
        !line.TakenBackAt.HasValue && line.ReleaseAt > nowUtc;

    /// <summary>Whether the reader can see a line: released, or still waiting and theirs.</summary>
    public static bool IsVisibleTo(MailLine line, int readerId, DateTime nowUtc) =>
        !line.TakenBackAt.HasValue && (line.ReleaseAt <= nowUtc || line.SenderUserId == readerId);

    /// <summary>Somebody else's released line, newly there since <paramref name="lastReadAtUtc"/>.</summary>
    public static bool IsNew(MailLine line, int readerId, DateTime? lastReadAtUtc, DateTime nowUtc) =>
        line.SenderUserId != readerId
        && IsReleased(line, nowUtc)
        && (lastReadAtUtc is null || line.ReleaseAt > lastReadAtUtc);

    /// <summary>Whether the reader put the thread away and nobody else has written since.</summary>
    public static bool IsAway(IEnumerable<MailLine> lines, int readerId, DateTime? putAwayAtUtc, DateTime nowUtc) =>
        putAwayAtUtc is DateTime away
        && !lines.Any(l => l.SenderUserId != readerId && IsReleased(l, nowUtc) && l.ReleaseAt > away);

    /// <summary>How a thread reads to the reader, for the list and its views.</summary>
    public static MailStanding Standing(
        IReadOnlyCollection<MailLine> lines,
        MailAsks asks,
        int readerId,
        DateTime? lastReadAtUtc,
        DateTime? putAwayAtUtc,
        DateTime nowUtc,
        DateTime? broughtBackAtUtc = null)
    {
        var visible = lines.Where(l => IsVisibleTo(l, readerId, nowUtc)).ToList();
        if (visible.Count is 0)
        {
            return default;
        }

        // Activity is the release time of released lines but the written time of the reader's own
        // pending ones, so a pending send sorts by when it was written.
        var activity = visible.Max(l => IsReleased(l, nowUtc) ? l.ReleaseAt : l.WrittenAt);
        var unread = visible.Any(l => IsNew(l, readerId, lastReadAtUtc, nowUtc));
        var pending = visible.Any(l => l.SenderUserId == readerId && IsPending(l, nowUtc));

        // All lines are passed, not only visible ones; AskStates does its own visibility checks.
        var states = AskStates(lines, asks, readerId, nowUtc).Values;
        var asksYou = states.Any(s => s.AsksYou);
        var youAsked = states.Any(s => s.AskerUserId == readerId && s.StillToReply.Any());

        // A reply to one of the reader's asks that they have not read yet.
        var newToReader = visible
            .Where(l => IsNew(l, readerId, lastReadAtUtc, nowUtc))
            .Select(l => l.Id)
            .ToHashSet();
        // Answered needs a reply to the reader's own ask that is also still new to them; once the
        // thread is read, it goes.
        var answered = newToReader.Count > 0
            && states.Any(s => s.AskerUserId == readerId && s.ReplyMessageIds.Any(newToReader.Contains));

        var away = IsAway(visible, readerId, putAwayAtUtc, nowUtc);
        // A thread only becomes idle when nothing needs the reader, and an idle thread is then
        // listed as away.
        var idle = !away && !unread && !asksYou && !youAsked && !answered && !pending
            && IsIdle(visible, broughtBackAtUtc, nowUtc);

        return new MailStanding(
            Listed: true,
            Activity: activity,
            Unread: unread,
            AsksYou: asksYou,
            YouAsked: youAsked,
            Pending: pending,
            Away: away || idle,
            Answered: answered,
            Idle: idle);
    }

    /// <summary>Whether a thread is waiting on the reader: listed, not away, and asking them or answered.</summary>
    public static bool IsWaiting(MailStanding standing) =>
        standing.Listed && !standing.Away && (standing.AsksYou || standing.Answered);

    /// <summary>Lines in the order they were released.</summary>
    public static IEnumerable<MailLine> InOrder(IEnumerable<MailLine> lines) =>
        lines.OrderBy(l => l.ReleaseAt).ThenBy(l => l.Id);

    /// <summary>The first line new to the reader, or <see langword="null"/> if there is none.</summary>
    public static int? FirstNew(IEnumerable<MailLine> lines, int readerId, DateTime? lastReadAtUtc, DateTime nowUtc) =>
        InOrder(lines)
            .Where(l => IsNew(l, readerId, lastReadAtUtc, nowUtc))
            .Select(l => (int?)l.Id)
            .FirstOrDefault();

    /// <summary>Whether a thread is listed in a view.</summary>
    public static bool InView(MailStanding standing, string? view) =>
        standing.Listed && (view ?? ViewAll) switch
        {
            ViewUnread => standing.Unread && !standing.Away,
            ViewAsks => standing.AsksYou && !standing.Away,
            ViewAsked => standing.YouAsked && !standing.Away,
            ViewAnswered => standing.Answered && !standing.Away,
            ViewAway => standing.Away,
            _ => !standing.Away,
        };

    /// <summary>Said when a group's name is too long.</summary>
    public static string GroupNameTooLong => $"A group's name can be up to {GroupNameMax} characters.";

    /// <summary>Said when there are too many groups.</summary>
    public static string GroupsTooMany => $"An organisation can keep up to {GroupsMax} groups.";

    /// <summary>Said when two groups have the same name.</summary>
    public static string GroupNameTaken(string name) =>
        "There are two groups called " + name + ". Give each its own name.";

    /// <summary>Said when a group names nobody.</summary>
    public static string GroupNeedsPeople(string name) =>
        "Choose who is in " + name + ": a team, a position, an office or a person.";

    /// <summary>Why <paramref name="groups"/> cannot be saved as they stand, or <see langword="null"/> if they can.</summary>
    public static string? GroupsRefusal(IReadOnlyCollection<(string Name, MailGroupRule? Rule)> groups)
    {
        // Null is refused outright; a null name inside a group counts as empty.
        ArgumentNullException.ThrowIfNull(groups);

        if (groups.Count > GroupsMax)
        {
            return GroupsTooMany;
        }

        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (name, rule) in groups)
        {
            var trimmed = (name ?? string.Empty).Trim();

            if (trimmed.Length is 0)
            {
                return GroupNeedsName;
            }
            if (trimmed.Length > GroupNameMax)
            {
                return GroupNameTooLong;
            }
            // Group names are unique after trimming and without regard to case; the first repeat
            // found is the one reported.
            if (!names.Add(trimmed))
            {
                return GroupNameTaken(trimmed);
            }
            if (rule is null || rule.IsEmpty)
            {
                return GroupNeedsPeople(trimmed);
            }
        }

        return null;
    }

    /// <summary>The people a group is, from its rule: its teams, positions, offices and people.</summary>
    /// <param name="staff">The staff to draw from, with what they are filed under.</param>
    public static IReadOnlyList<int> GroupMembers(MailGroupRule rule, IEnumerable<MailGroupStaff> staff)
    {
        ArgumentNullException.ThrowIfNull(rule);
        ArgumentNullException.ThrowIfNull(staff);

        var positions = rule.Positions.ToHashSet();
        var offices = rule.Offices.ToHashSet();
        var people = rule.People.ToHashSet();

        var members = new List<int>();
        var seen = new HashSet<int>();

        foreach (var s in staff)
        {
            // A group of offices alone is everyone in them; otherwise its offices, if any,
            // narrow the teams and positions it names.
            var inRule = people.Contains(s.UserId)
                || (rule.OfficesAlone
                    ? s.OfficeId is int office && offices.Contains(office)
                    : (s.InTeams || s.PositionId is int position && positions.Contains(position))
                      && (offices.Count is 0 || s.OfficeId is int own && offices.Contains(own)));

            // A person listed twice in staff is added once, at their first place.
            if (inRule && seen.Add(s.UserId))
            {
                members.Add(s.UserId);
            }
        }

        return members;
    }

    /// <summary>Whether somebody of this band is in an office's group of this kind by default.</summary>
    public static bool OfficeBandIn(MailOfficeKind kind, Enums.AuthorityLevel band) =>
        kind switch
        {
            MailOfficeKind.Managers => band is Enums.AuthorityLevel.Autonomous or Enums.AuthorityLevel.Managerial,
            MailOfficeKind.Staff => band <= Enums.AuthorityLevel.Assigned,
            _ => false,
        };

    /// <summary>
    /// Which of an office's positions a group of this kind is made of: the ones chosen, and
    /// otherwise the ones its band puts there.
    /// </summary>
    public static IReadOnlySet<int> OfficePositions(MailOfficeKind kind, IEnumerable<MailOfficePosition> positions, IEnumerable<MailOfficeChoice> choices)
    {
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(choices);

        // A group of the whole office does not go by position.
        if (kind is MailOfficeKind.Everyone)
        {
            return new HashSet<int>();
        }

        // When one position has several choices, the last one wins.
        var mine = choices.Where(c => c.Kind == kind)
            .GroupBy(c => c.RoleId)
            .ToDictionary(g => g.Key, g => g.Last().In);

        // A choice for a position overrides its band; positions without a choice follow
        // OfficeBandIn.
        return positions
            .Where(p => mine.TryGetValue(p.RoleId, out var inside) ? inside : OfficeBandIn(kind, p.Band))
            .Select(p => p.RoleId)
            .ToHashSet();
    }

    /// <summary>
    /// The choices to keep: only the positions where what was chosen differs from what the
    /// band gives.
    /// </summary>
    public static IReadOnlyList<MailOfficeChoice> OfficeChoices(MailOfficeKind kind, IEnumerable<MailOfficePosition> positions, IReadOnlyCollection<int> chosen)
    {
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(chosen);

        // Nothing is chosen by position for a group of the whole office.
        if (kind is MailOfficeKind.Everyone)
        {
            return [ ];
        }

        // Only positions that differ from the band default are kept, so OfficePositions with these
        // choices gives back exactly the chosen set.
        return positions
            .Where(p => chosen.Contains(p.RoleId) != OfficeBandIn(kind, p.Band))
            .Select(p => new MailOfficeChoice(kind, p.RoleId, chosen.Contains(p.RoleId)))
            .ToList();
    }

    /// <summary>What an office's group is named.</summary>
    public static string OfficeGroupName(MailOfficeKind kind, string office) =>
        kind switch
        {
            MailOfficeKind.Managers => office + " managers",
            MailOfficeKind.Staff => office + " staff",
            _ => "All of " + office,
        };

    /// <summary>Who an office's group is: somebody in the office under one of these positions.</summary>
    public static IReadOnlyList<int> OfficeMembers(MailOfficeKind kind, int officeId, IReadOnlySet<int> positions, IEnumerable<MailGroupStaff> staff)
    {
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(staff);

        // A person must be in this office; an Everyone group ignores the position, and a person
        // with no position is never in any other kind.
        return staff
            .Where(s => s.OfficeId == officeId
                // A group of everybody is the office alone, whatever positions are held.
                && (kind is MailOfficeKind.Everyone || s.PositionId is int position && positions.Contains(position)))
            .Select(s => s.UserId)
            .Distinct()
            .ToList();
    }

    /// <summary>Said when someone keeps more groups of their own than allowed.</summary>
    public static string OwnGroupsTooMany => $"You can keep up to {OwnGroupsMax} groups of your own. Remove one first.";

    /// <summary>Said when someone already has a group of their own with that name.</summary>
    public static string OwnGroupNameTaken(string name) =>
        "You already have a group called " + name + ". Give this one another name.";

    /// <summary>Why a group somebody is keeping of their own cannot be saved, or <see langword="null"/> if it can.</summary>
    /// <param name="name">What the group is called.</param>
    /// <param name="people">How many people are in it.</param>
    /// <param name="mine">The names of the other groups this person is keeping.</param>
    public static string? OwnGroupRefusal(string? name, int people, IReadOnlyCollection<string> mine)
    {
        ArgumentNullException.ThrowIfNull(mine);

        var trimmed = (name ?? string.Empty).Trim();

        if (trimmed.Length is 0)
        {
            return GroupNeedsName;
        }

        if (trimmed.Length > GroupNameMax)
        {
            return GroupNameTooLong;
        }

        // A group of one's own needs at least two people.
        if (people <= 1)
        {
            return OwnGroupNeedsTwo;
        }

        // Reaching the limit means the person already has OwnGroupsMax others, so this check is
        // meant for a new group rather than a rename.
        if (mine.Count >= OwnGroupsMax)
        {
            return OwnGroupsTooMany;
        }

        return mine.Any(m => string.Equals(m.Trim(), trimmed, StringComparison.OrdinalIgnoreCase))
            ? OwnGroupNameTaken(trimmed)
            : null;
    }

    /// <summary>
    /// Who a plan is offered to: the leaders, then the assessor, then whoever wrote in a
    /// journal most recently. Never the writer or the client, only people the writer may
    /// write to, and no more than <see cref="MaxPlanPeople"/>.
    /// </summary>
    public static IReadOnlyList<MailPlanPerson> PlanPeople(
        IEnumerable<int> leaders,
        int? assessor,
        IEnumerable<(int UserId, DateTime WrittenAt)> journals,
        IReadOnlySet<int> writable,
        int writer,
        int client)
    {
        // Repeated leaders are dropped; the writer, the client and anyone the writer cannot write
        // to are never offered.
        var leading = leaders.Distinct().Where(id => id != writer && id != client && writable.Contains(id)).ToList();
        var assessed = assessor is int who && who != writer && who != client && writable.Contains(who) ? who : (int?)null;

        var latest = journals
            .Where(j => j.UserId != writer && j.UserId != client && writable.Contains(j.UserId))
            .GroupBy(j => j.UserId)
            .ToDictionary(g => g.Key, g => g.Max(j => j.WrittenAt));

        var order = new List<int>(leading);
        // The assessor comes right after the leaders unless they are already among them.
        if (assessed is int adding && !order.Contains(adding))
        {
            order.Add(adding);
        }
        // Journal writers come newest first, with ties broken by lower id; only each person's
        // latest entry counts.
        foreach (var id in latest.OrderByDescending(j => j.Value).ThenBy(j => j.Key).Select(j => j.Key))
        {
            if (!order.Contains(id))
            {
                order.Add(id);
            }
        }

        // The list is cut after ordering, so with six leaders neither the assessor nor any journal
        // writer appears.
        return order.Take(MaxPlanPeople)
            .Select(id => new MailPlanPerson(id, leading.Contains(id), assessed == id, latest.TryGetValue(id, out var at) ? at : null))
            .ToList();
    }

    /// <summary>
    /// Whether a thread has been quiet for <see cref="PutAwayAfter"/>: counted from its last
    /// released line, or from when it was brought back if that is later.
    /// </summary>
    public static bool IsIdle(IEnumerable<MailLine> lines, DateTime? broughtBackAtUtc, DateTime nowUtc)
    {
        DateTime? latest = null;
        foreach (var line in lines)
        {
            if (IsReleased(line, nowUtc) && (latest is null || line.ReleaseAt > latest))
            {
                latest = line.ReleaseAt;
            }
        }

        // A thread with no released line is never idle.
        if (latest is not DateTime anyone)
        {
            return false;
        }

        // Bringing a thread back restarts the clock only when it is later than the last line.
        if (broughtBackAtUtc is DateTime brought && brought > anyone)
        {
            anyone = brought;
        }

        // A line released at 1 March 10:00 is idle from 8 March 10:00 on, at the limit itself.
        return anyone + PutAwayAfter <= nowUtc;
    }

    /// <summary>Said when too many people are chosen to send to each on their own.</summary>
    public static string SeparateTooMany => $"Choose up to {MaxPeople} people to send to each on their own.";

    /// <summary>
    /// Who a message goes to, and who reads every reply: never the sender, and nobody both
    /// written to and a reader.
    /// </summary>
    public static (IReadOnlyList<int> To, IReadOnlyList<int> SeenBy) SendPeople(IEnumerable<int> to, IEnumerable<int> seenBy, int senderId)
    {
        // The sender is never a reader, and repeated readers are dropped.
        var readers = (seenBy ?? [ ])
            .Where(id => id != senderId)
            .Distinct()
            .ToList();

        return (
            [ .. (to ?? [ ]).Where(id => id != senderId && !readers.Contains(id)).Distinct() ],
            readers);
    }

    /// <summary>
    /// Why a message cannot go to <paramref name="to"/> people each on their own, with
    /// <paramref name="seenBy"/> readers on every copy, or <see langword="null"/> if it can.
    /// </summary>
    public static string? SendRefusal(int to, int seenBy)
    {
        // Separate sending needs at least two recipients; with one there is nothing to split.
        if (to < 2)
        {
            return SeparateNeedsTwo;
        }

        if (to > MaxPeople)
        {
            return SeparateTooMany;
        }

        // Each copy holds the sender, its recipient and the readers.
        return 2 + seenBy <= MaxPeople ? null : TooManyPeople;
    }

    /// <summary>
    /// A key for one recipient's copy, made from the key of the press that sent it, so each
    /// copy comes to a different key at the server.
    /// </summary>
    public static Guid CopyKey(Guid pressKey, int toUserId)
    {
        // Sixteen bytes of the press key, then the recipient id as four little-endian bytes at
        // offset 16; the same press and recipient always give the same key, so a retried press
        // lands on the same copy.
        Span<byte> bytes = stackalloc byte[20];
        pressKey.TryWriteBytes(bytes);
        BinaryPrimitives.WriteInt32LittleEndian(bytes[16..], toUserId);

        Span<byte> hashed = stackalloc byte[32];
        SHA256.HashData(bytes, hashed);
        // The first sixteen bytes of the hash become the key, so two recipients of one press
        // differ unless their hashes share those bytes.
        return new Guid(hashed[..16]);
    }

    /// <summary>Whether the reader sees this copy gathered with the others: anyone but its recipient does.</summary>
    public static bool IsGatheredFor(MailCopyLine copy, int readerId) =>
        copy.ToUserId != readerId;

    /// <summary>Whether the reader may add people to a thread.</summary>
    public static bool MayAddPeople(MailCopyLine? copy, int readerId) =>
        // No copy row at all means the thread is not a copy, so anyone on it may add.
        copy is null || IsGatheredFor(copy.Value, readerId);

    /// <summary>
    /// The people still on every copy who are none of its recipients, bar the sender: who
    /// can read every reply.
    /// </summary>
    public static IReadOnlyList<int> ReadersOfEveryReply(IReadOnlyCollection<MailCopySeats> copies, int senderId)
    {
        // With no copies there is nobody to gather from.
        if (copies.Count is 0)
        {
            return [ ];
        }

        // Starting from the first copy is enough, since a reader must be on every copy and
        // recipient of none.
        return [ .. copies.First().OnNow
            .Where(id => id != senderId
                && copies.All(c => c.ToUserId != id && c.OnNow.Contains(id)))
            .Distinct() ];
    }

    /// <summary>
    /// What the list draws: one row per thread, except that copies of one message gathered
    /// for the reader share one row.
    /// </summary>
    public static IReadOnlyList<MailRow> Rows(
        IEnumerable<int> threadIds,
        IReadOnlyDictionary<int, MailCopyLine> copies,
        int readerId)
    {
        var order = new List<(int? SendId, int ThreadId)>();
        var bySend = new Dictionary<int, List<int>>();

        foreach (var threadId in threadIds)
        {
            // Threads that are not copies, and the reader's own copy, always get a row of their
            // own.
            if (!copies.TryGetValue(threadId, out var copy) || !IsGatheredFor(copy, readerId))
            {
                order.Add((null, threadId));
                continue;
            }

            if (!bySend.TryGetValue(copy.SendId, out var threads))
            {
                bySend[copy.SendId] = threads = [];
                // A group of copies takes the place in the list of its first copy seen.
                order.Add((copy.SendId, threadId));
            }
            threads.Add(threadId);
        }

        var rows = new List<MailRow>(order.Count);
        foreach (var (sendId, threadId) in order)
        {
            // A send with only one copy gathered for this reader is drawn as a plain row.
            rows.Add(sendId is int send && bySend[send].Count > 1
                ? new MailRow(send, bySend[send])
                : new MailRow(null, [threadId]));
        }

        return rows;
    }

    /// <summary>
    /// How gathered copies read together: from the copies that speak (see
    /// <see cref="Speaking{T}"/>), away only when every one is, and idle only when every one
    /// is away and idle.
    /// </summary>
    public static MailStanding Gathered(IReadOnlyCollection<MailStanding> copies)
    {
        var speaking = Speaking(copies.ToList(), c => c);

        // With no listed copies there is nothing to show, so it is unlisted.
        if (speaking.Count is 0)
        {
            return default;
        }

        var away = speaking.All(c => c.Away);
        // Idle needs every speaking copy idle, and is only possible when all of them are away.
        var idle = away && speaking.All(c => c.Idle);

        return new MailStanding(
            Listed: true,
            Activity: speaking.Max(c => c.Activity),
            Unread: speaking.Any(c => c.Unread),
            AsksYou: speaking.Any(c => c.AsksYou),
            YouAsked: speaking.Any(c => c.YouAsked),
            Pending: speaking.Any(c => c.Pending),
            Away: away,
            Answered: speaking.Any(c => c.Answered),
            Idle: idle);
    }

    /// <summary>
    /// The listed copies that are not away; or, when every listed copy is away, all the
    /// listed ones.
    /// </summary>
    public static IReadOnlyList<T> Speaking<T>(IReadOnlyList<T> copies, Func<T, MailStanding> standing)
    {
        var shown = copies.Where(c => standing(c).Listed).ToList();
        var followed = shown.Where(c => !standing(c).Away).ToList();
        // Copies that are away are left out as long as one listed copy is not away, so a copy put
        // away does not pull the row into Away.
        return followed.Count > 0 ? followed : shown;
    }

    /// <summary>How long after its last line a thread counts as idle.</summary>
    public static readonly TimeSpan PutAwayAfter = TimeSpan.FromDays(7);

    /// <summary>How often somebody is looked at for the alerts they are owed.</summary>
    public static readonly TimeSpan AlertEvery = TimeSpan.FromSeconds(30);

    /// <summary>How far back an alert still counts as one somebody could be shown.</summary>
    public static readonly TimeSpan AlertLookBack = TimeSpan.FromMinutes(15);

    /// <summary>How long a line waits before it is released.</summary>
    public static readonly TimeSpan Hold = TimeSpan.FromSeconds(15);

    /// <summary>The ways an office can be written to at once.</summary>
    public static readonly IReadOnlyList<MailOfficeKind> OfficeKinds =
        [MailOfficeKind.Managers, MailOfficeKind.Staff, MailOfficeKind.Everyone];
}
