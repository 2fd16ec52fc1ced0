using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;

namespace EvtaRel.UI.Mail;

/// <summary>
/// What you have typed in Mail, kept across pages. Singleton.
/// </summary>
/// <remarks>
/// <para>
/// The page alone would not do: you open the inbox, find a thread that needs you, and the panel beside
/// it is where the reply goes. The panel must not die with the page, and two panels (mail and the people
/// finder) must not fight over one shared box. So this holds each draft separately, and each panel asks
/// for its own. It belongs to the sign-in: signing out clears it, so one account's half-written reply
/// never opens under the next.
/// </para>
/// <para>
/// A draft here stands for its sending. You start a thread, close Mail, and open it again: the panel
/// comes back filled. Once a draft has been sent, the reply box comes up empty for another one.
/// </para>
/// </remarks>
public sealed class MailDrafts
{
    private readonly Lock _gate = new();
    private readonly Dictionary<int, Reply> _replies = new();
    private readonly Dictionary<int, ToAll> _toAll = new();

    /// <summary>The new-thread draft Mail holds, or <c>null</c>. Read and clear only through here, so one
    /// tick cannot find it and clear it next to another tick doing the same.</summary>
    public Start? New { get; private set; }

    /// <summary>The new-thread draft, made if there is not one yet.</summary>
    /// <remarks>
    /// This keeps whatever draft is already there, so a draft that is being worked on elsewhere is never
    /// replaced by an empty one.
    /// </remarks>
    public Start Starting()
    {
        using var _ = _gate.EnterScope();

        return New ??= new Start();
    }

    /// <summary>A new thread, written over a cached one, so Mail opens with that thread's recipients filled in.</summary>
    /// <remarks>
    /// The recipients, subject, text, asked people, links and files are taken over; only asked people who
    /// are among the recipients are kept. Returns the draft now held.
    /// </remarks>
    public Start StartFrom(IEnumerable<MailPersonPickDto> to, string subject, MailTakenBackDto back)
    {
        // Built outside the lock; only swapping it in needs the gate.
        var start = new Start { To = to.ToList(), Subject = subject, Body = back.Body, Asks = back.AsksReply };
        // Duplicates are dropped, and anyone asked who is not a recipient is left out. The To
        // setter has already run on an empty Asked list, so this filter is the only one applied.
        start.Asked.AddRange(back.AskedUserIds.Distinct().Where(id => start.To.Any(p => p.UserId == id)));
        start.PutBackLinks(back.Links);
        start.PutBackFiles(back.Files);

        using var _ = _gate.EnterScope();

        return Put(start);
    }

    /// <summary>
    /// Puts a draft in. Whatever was already there is dropped.
    /// </summary>
    /// <returns>The draft now held, which is the one given.</returns>
    private Start Put(Start start)
    {
        // The replaced draft is marked so that an upload finishing late into it is refused by
        // AddFile instead of landing in a draft nobody shows.
        if (New is { } current) current.Dropped = true;

        return New = start;
    }

    /// <summary>
    /// A new-thread draft started again from a send that was taken back, sent separately to each recipient,
    /// with the returned text, links and files.
    /// </summary>
    public Start StartFromSend(MailSendStartDto was, MailTakenBackDto back)
    {
        var start = new Start
        {
            To = was.To.ToList(),
            Separate = true,
            SeenBy = was.SeenBy.ToList(),
            Subject = was.Subject,
            Body = back.Body,
            Asks = back.AsksReply
        };
        start.PutBackLinks(back.Links);
        start.PutBackFiles(back.Files);

        using var _ = _gate.EnterScope();

        return Put(start);
    }

    /// <summary>Forgets the new-thread draft without handing back the files it held.</summary>
    public void ForgetNew()
    {
        using (_gate.EnterScope())
        {
            // Marked before clearing, so an upload still under way into it is refused.
            if (New is { } start) start.Dropped = true;

            New = null;
        }
    }

    /// <summary>Throws away the new-thread draft and says which files it still held a place for.</summary>
    public IReadOnlyList<int> DropUnsentNew()
    {
        using var _ = _gate.EnterScope();

        // The ids go back to the caller, which can hand them to RemoveUnsentAsync; this method
        // removes nothing itself.
        var ids = New?.Drop() ?? [];
        New = null;

        return ids;
    }

    /// <summary>What is typed towards a send to several, by its id, made if there is not one yet. Kept apart
    /// from replies, so the same id used for both cannot swap what has been typed.</summary>
    public ToAll OnSend(int sendId)
    {
        using var _ = _gate.EnterScope();

        // Keyed apart from _replies, so a send id and a thread id that happen to be equal stay
        // separate.
        if (!_toAll.TryGetValue(sendId, out var message))
            _toAll[sendId] = message = new ToAll();

        return message;
    }

    /// <summary>Forgets a send's draft without handing back the files it held.</summary>
    public void ForgetSend(int sendId)
    {
        using var _ = _gate.EnterScope();

        if (_toAll.Remove(sendId, out var message)) message.Dropped = true;
    }

    /// <summary>
    /// Throws away a send's draft and says which files it still held a place for.
    /// </summary>
    public IReadOnlyList<int> DropUnsentSend(int sendId)
    {
        using var _ = _gate.EnterScope();

        // An unknown id gives an empty list rather than failing.
        return _toAll.Remove(sendId, out var message) ? message.Drop() : [];
    }

    /// <summary>
    /// Takes back a message Mail sent but did not put through: into a new-thread draft when it started
    /// threads, into the send's draft while that send is still there, or otherwise into the new-thread draft.
    /// The returned text goes above whatever was typed since.
    /// </summary>
    public Returned PutBack(MailTakenBackDto back)
    {
        if (back.Start is { } start)
        {
            StartFromSend(start, back);
            return Returned.StartAThread;
        }

        // A send that is gone has nowhere to write to, so its text falls through to the new-thread
        // draft below.
        if (back.SendId is { } sendId && !back.SendGone)
        {
            var message = OnSend(sendId);
            // Returned text goes first, with a blank line between. If nothing but whitespace was
            // typed since, only the returned text is kept, so no stray blank lines lead.
            message.Text = string.IsNullOrWhiteSpace(message.Text) ? back.Body : back.Body + "\n\n" + message.Text;
            message.Asks = message.Asks || back.AsksReply;
            message.PutBackLinks(back.Links);
            message.PutBackFiles(back.Files);

            // The returned wording can equal the failed send's wording exactly. Without this, the
            // resend would reuse the old key and the server could answer with the old result
            // instead of sending.
            message.ForgetKey();

            return Returned.WriteToAll;
        }

        // Keeps a new-thread draft already being written and adds to it, rather than replacing it.
        var start2 = Starting();
        start2.Body = string.IsNullOrWhiteSpace(start2.Body) ? back.Body : back.Body + "\n\n" + start2.Body;
        start2.Asks = start2.Asks || back.AsksReply;
        start2.PutBackLinks(back.Links);
        start2.PutBackFiles(back.Files);

        // Same reason as for the send's draft: the put-back text must go out as a new request, not
        // as a retry of the one that failed.
        start2.ForgetKey();

        return Returned.StartAThread;
    }

    /// <summary>Where a put-back reply went, for the caller to say so.</summary>
    public enum Returned { StartAThread, WriteToAll }

    /// <summary>What is typed towards a thread, by its id. The panel every page here shows.</summary>
    public Reply On(int threadId)
    {
        using var _ = _gate.EnterScope();

        if (!_replies.TryGetValue(threadId, out var reply))
            _replies[threadId] = reply = new Reply();

        return reply;
    }

    /// <summary>Throws away a thread's draft, for when the thread is gone or is signed by you.</summary>
    public void Forget(int threadId)
    {
        using var _ = _gate.EnterScope();

        if (_replies.Remove(threadId, out var reply)) reply.Dropped = true;
    }

    /// <summary>Whether you have typed anything towards a thread, without making the draft to find out.</summary>
    public bool HasWords(int threadId)
    {
        using var _ = _gate.EnterScope();

        // Reads without creating, so asking about a thread never leaves an empty draft behind.
        return _replies.TryGetValue(threadId, out var reply) && reply.HasTyping;
    }

    /// <summary>Tells the page a thread is being worked on from elsewhere; see <see cref="ReplyTouched"/>.</summary>
    /// <param name="written">Whether something was written, as against a person being met for the first time.</param>
    public void Touch(int threadId, object by, bool written = false)
        => ReplyTouched?.Invoke(threadId, by, written);

    /// <summary>
    /// A thread's draft is being worked on from somewhere else: the thread id, who touched it, and whether
    /// something was written.
    /// </summary>
    public event Action<int, object, bool>? ReplyTouched;

    /// <summary>Throws away a thread's draft and says which files it still held a place for.</summary>
    public IReadOnlyList<int> DropUnsent(int threadId)
    {
        using var _ = _gate.EnterScope();

        return _replies.Remove(threadId, out var reply) ? reply.Drop() : [];
    }

    /// <summary>
    /// Removes files no draft wants any more, best-effort: a failure only leaves the file in Skywire.
    /// </summary>
    public static async Task RemoveUnsentAsync(IRaldalioApiClient api, IEnumerable<int> fileIds)
    {
        // Distinct so a copy held by two drafts is removed once; ToList takes the ids up front
        // before any awaiting.
        foreach (var id in fileIds.Distinct().ToList())
        {
            // Every failure is swallowed so one bad id does not stop the rest from being removed.
            try { await api.RemoveMailFileAsync(id); }
            catch (Exception) { /* as above */ }
        }
    }

    /// <summary>A draft's links and files. Not who it goes to: the panel is only ever told which.</summary>
    public abstract class Draft
    {
        public List<MailLinkDto> Links { get; } = new();

        /// <summary>True once there are as many links as one message carries.</summary>
        public bool LinksFull => Links.Count >= 5;

        /// <summary>
        /// The key of the send, kept until its words change. A send that got no answer is asked again with
        /// the same key, so the server can tell a retry from a new send.
        /// </summary>
        internal Guid Key { get; set; }
        internal string? KeyFor { get; set; }

        /// <summary>Future sends are new requests, never retries.</summary>
        /// <remarks>
        /// Called when a held send comes back worth resending,
        /// so its next Send is treated as new and the remote will not serve it the old result.
        /// </remarks>
        public void ForgetKey()
        {
            Key = Guid.Empty;
            KeyFor = null;
        }

        /// <summary>Whether a record is already on it, so the panel never adds one twice.</summary>
        public bool HasLink(string kind, string recordKey)
            => Links.Any(l => Same(l, kind, recordKey));

        /// <summary>Adds one, unless it cannot be opened, is already there, or there are already as many as one message can carry.</summary>
        public bool AddLink(MailLinkDto link)
        {
            // The order matters only for the result: any one of the three reasons returns false
            // and leaves the list as it was.
            if (!link.CanOpen || LinksFull || HasLink(link.Kind, link.RecordKey)) return false;

            Links.Add(link);
            return true;
        }

        /// <summary>Takes one off, where it is.</summary>
        public bool RemoveLink(string kind, string recordKey)
            => Links.RemoveAll(l => Same(l, kind, recordKey)) > 0;

        /// <summary>
        /// Puts back as many as fit, the returned ones first, without counting a link twice and leaving out
        /// those that can no longer be opened.
        /// </summary>
        public void PutBackLinks(IEnumerable<MailLinkDto>? back)
        {
            // Returned links go first and then the ones already here, each through AddLink. That
            // means unopenable, duplicate and overflowing links are skipped. For example, with 3
            // returned and 4 existing, the 3 returned and the first 2 existing are kept, and the
            // last 2 are lost.
            var kept = (back ?? []).Where(l => l.CanOpen).Concat(Links).ToList();

            Links.Clear();
            foreach (var link in kept) AddLink(link);
        }

        /// <summary>The links as the send needs them.</summary>
        internal List<MailLinkRequest> LinksSent
            => Links.Select(l => new MailLinkRequest { Kind = l.Kind, RecordKey = l.RecordKey }).ToList();

        /// <summary>A record of these links, for knowing whether a send was written the same way twice.</summary>
        internal string LinkWords
            => string.Join(',', MailLinkRules.Clean(Links.Select(l => (l.Kind, l.RecordKey)))
                .Select(l => l.Item1 + ":" + l.Item2));

        /// <summary>
        /// The kind compares ignoring case and the record key compares exactly, both trimmed; null
        /// on both sides counts as equal.
        /// </summary>
        private static bool Same(MailLinkDto link, string kind, string recordKey)
            => string.Equals(link.Kind?.Trim(), kind?.Trim(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(link.RecordKey?.Trim(), recordKey?.Trim(), StringComparison.Ordinal);

        /// <summary>
        /// The Skywire copies in it, with their names and sizes. What gets sent is the ids only.
        /// </summary>
        public List<MailFileDto> Files { get; } = [];

        /// <summary>How many more fit: the most one message carries.</summary>
        public int FileRoom => Math.Max(0, 5 - Files.Count);

        /// <summary>The name being uploaded now, or <c>null</c> when none is.</summary>
        public string? Attaching { get; private set; }

        /// <summary>A line about what Skywire would not keep, from the last attach, until cleared.</summary>
        public IReadOnlyList<string> NotAttached => _notAttached;
        private readonly List<string> _notAttached = [];

        public event Action? FilesChanged;

        /// <summary>Whether a copy is already on it, so attaching twice never offers one to send twice.</summary>
        public bool HasFile(int id) => Files.Any(f => f.Id == id);

        /// <summary>Adds one. False when the draft was dropped or the copy is already on it.</summary>
        public bool AddFile(MailFileDto file)
        {
            // A dropped draft takes no more files, so an upload that ends after the draft was
            // thrown away is not added to it.
            if (Dropped || HasFile(file.Id)) return false;

            Files.Add(file);
            FilesChanged?.Invoke();
            return true;
        }

        /// <summary>Takes one off, by its Skywire copy.</summary>
        public bool RemoveFile(int id)
        {
            if (Files.RemoveAll(f => f.Id == id) == 0) return false;

            // Taking a copy means meaning to attach another one, so a fresh look is worth having.
            _notAttached.Clear();
            FilesChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Puts back the returned files before what is here. A send that failed is shown again with its
        /// files, so a copy must not count twice.
        /// </summary>
        public void PutBackFiles(IEnumerable<MailFileDto>? back)
        {
            // Returned files go first; a copy already present is kept once, at its returned place.
            // There is no limit here, so the count can go past 5.
            var kept = (back ?? []).Concat(Files).ToList();

            Files.Clear();
            foreach (var file in kept)
                if (!HasFile(file.Id)) Files.Add(file);

            FilesChanged?.Invoke();
        }

        /// <summary>Shows the name of the file being attached; a blank name shows none.</summary>
        public void Attach(string name)
        {
            Attaching = string.IsNullOrWhiteSpace(name) ? null : name;
            FilesChanged?.Invoke();
        }

        /// <summary>Holds one refusal in the draft's own list, where it survives the panel closing; see <see cref="NotAttached"/>.</summary>
        public void Refuse(string words)
        {
            _notAttached.Add(words);
            FilesChanged?.Invoke();
        }

        /// <summary>Throws away what Skywire would not keep, before another look at it.</summary>
        public void ClearRefused()
        {
            // Returns early so listeners are not woken when there is nothing to clear.
            if (_notAttached.Count == 0) return;

            _notAttached.Clear();
            FilesChanged?.Invoke();
        }

        /// <summary>Whether the copy has expired by the given UTC time.</summary>
        public static bool Lapsed(MailFileDto file, DateTime nowUtc)
            => file.ExpiresAt is { } at && DateTime.SpecifyKind(at, DateTimeKind.Utc) <= nowUtc;

        /// <summary>True once a draft has been replaced or thrown away: worked on no longer.</summary>
        public bool Dropped { get; internal set; }

        /// <summary>The ids a send asks for, one each.</summary>
        internal List<int> FilesSent => Files.Select(f => f.Id).Distinct().ToList();

        /// <summary>A record of these files, for knowing whether a send was written the same way twice.</summary>
        internal string FileWords => string.Join(',', FilesSent);

        /// <summary>Throws the draft away and says which copies it still held a place for.</summary>
        internal IReadOnlyList<int> Drop()
        {
            Dropped = true;
            return FilesSent;
        }
    }

    /// <summary>What is typed towards a thread, by its id. The panel every page here shows.</summary>
    public sealed class Reply : Draft
    {
        public string Text { get; set; } = string.Empty;
        public bool Asks { get; set; }

        public bool HasTyping => !string.IsNullOrWhiteSpace(Text) || Links.Count > 0 || Files.Count > 0;

        /// <summary>
        /// The people in the thread asked for an answer.
        /// </summary>
        public List<int> Asked { get; } = [];

        /// <summary>
        /// The default replies already taken over once, and the replies brought into the list from beyond
        /// the nearest three.
        /// </summary>
        private readonly HashSet<int> _startedWith = [];
        private readonly HashSet<int> _brought = [];

        /// <summary>
        /// The waiting asks this reply answers. With none the message stands alone.
        /// </summary>
        public List<int> RepliesTo { get; } = [];

        /// <summary>Brings the draft in line with the thread as it is now.</summary>
        /// <remarks>
        /// Asked people no longer in the thread and answered asks no longer waiting are dropped; each of
        /// the thread's default asks is ticked once, so turning one off stays off. If the send key matched
        /// the wording before, it is moved to the new wording.
        /// </remarks>
        public void Meet(MailThreadDto thread)
        {
            // Taken before any pruning, so the comparison below sees the wording the key was made
            // for.
            var was = SendWords(this);

            var others = thread.People.Where(p => !p.IsYou).Select(p => p.UserId).ToHashSet();
            Asked.RemoveAll(id => !others.Contains(id));

            var asking = thread.AsksYou.Select(a => a.MessageId).ToHashSet();
            RepliesTo.RemoveAll(id => !asking.Contains(id));
            // Brought asks that stopped waiting are forgotten, so Listed no longer shows them.
            _brought.IntersectWith(asking);

            // Each default ask is ticked only the first time it is met. Unticking it later stays
            // unticked, because _startedWith already holds it.
            foreach (var id in thread.ReplyingToDefault)
                if (asking.Contains(id) && _startedWith.Add(id) && !RepliesTo.Contains(id)) RepliesTo.Add(id);

            // The key follows the pruned wording only if it still matched the wording before
            // pruning. Otherwise a thread dropping a stale ask would look like an edit and turn a
            // retry into a new send. A key already out of step stays out of step, so the next
            // request still draws a new one.
            if (KeyFor == was) KeyFor = SendWords(this);
        }

        /// <summary>Asks a person for an answer, or stops asking.</summary>
        public void Ask(int userId, bool on)
        {
            Asked.Remove(userId);
            if (on) Asked.Add(userId);
        }

        public void ReplyTo(int askMessageId, bool on)
        {
            RepliesTo.Remove(askMessageId);
            if (on) RepliesTo.Add(askMessageId);
        }

        /// <summary>Brings a waiting ask into the list and ticks it.</summary>
        public void Bring(int askMessageId)
        {
            _brought.Add(askMessageId);
            ReplyTo(askMessageId, true);
        }

        /// <summary>The waiting asks to show: the three nearest, and any ticked or brought from the rest.</summary>
        public IReadOnlyList<MailAskWaitingDto> Listed(MailThreadDto thread)
            => thread.AsksYou
                .Where((a, i) => i < 3 || RepliesTo.Contains(a.MessageId) || _brought.Contains(a.MessageId))
                .ToList();

        /// <summary>The waiting asks this reply answers.</summary>
        public IReadOnlyList<MailAskWaitingDto> Ticked(MailThreadDto thread)
            => thread.AsksYou.Where(a => RepliesTo.Contains(a.MessageId)).ToList();

        /// <summary>
        /// Sorted and without duplicates, so the order of ticking does not change the wording or
        /// the key. With Asks off, no one is sent as asked even if names stay ticked.
        /// </summary>
        internal List<int> AskedSent => Asks ? Asked.Distinct().Order().ToList() : [];
        internal List<int> RepliesSent => RepliesTo.Distinct().Order().ToList();
    }

    /// <summary>What is typed on the new thread.</summary>
    public sealed class Start : Draft
    {
        private List<MailPersonPickDto> _to = [];
        private List<MailPersonPickDto> _seenBy = [];

        /// <summary>The people to write to.</summary>
        /// <remarks>
        /// Asked people no longer among them are dropped, and anyone here is taken off the copied people.
        /// </remarks>
        public List<MailPersonPickDto> To
        {
            get => _to;
            set
            {
                _to = value;
                // Asked people who are no longer recipients are dropped. Copied people who became
                // recipients leave SeenBy through the field, not the setter, so the two setters
                // cannot call each other in a loop.
                Asked.RemoveAll(id => value.All(p => p.UserId != id));
                if (SeenBy.Any(r => value.Any(p => p.UserId == r.UserId)))
                    _seenBy = SeenBy.Where(r => value.All(p => p.UserId != r.UserId)).ToList();
            }
        }

        /// <summary>The people the mail is copied to, cc'd: see the subject and read, but are not asked anything.</summary>
        public List<MailPersonPickDto> SeenBy
        {
            get => _seenBy;
            set
            {
                _seenBy = value;

                // Choosing someone takes them away from the people to write to.
                if (To.Any(p => value.Any(r => r.UserId == p.UserId)))
                    To = To.Where(p => value.All(r => r.UserId != p.UserId)).ToList();
            }
        }

        /// <summary>Whether an answer is asked for.</summary>
        public bool Asks { get; set; }

        /// <summary>One message for all of them, or one each.</summary>
        public bool Separate { get; set; }

        /// <summary>Whether you chose how to send yourself, so the recipient count no longer decides it.</summary>
        public bool RepliesChosen { get; set; }

        /// <summary>Whether separating here was worked out from the size, so going back under the line puts it together again on its own.</summary>
        public bool SeparateBySize { get; private set; }

        /// <summary>Sets or clears the send-separately switch for the recipient count, unless you chose it yourself.</summary>
        /// <remarks>
        /// More than 30 recipients turns it on; dropping back to 30 or fewer turns it off again if the size
        /// was what turned it on.
        /// </remarks>
        public void FollowSize()
        {
            if (RepliesChosen) return;

            // For example, 31 recipients is over and 30 is not.
            var over = To.Count > 30;

            // If Separate was already on without the size turning it on, as after StartFromSend,
            // it is left on and is not turned off when the count falls.
            if (over && !Separate)
            {
                Separate = true;
                SeparateBySize = true;
                return;
            }

            // Only a switch the size turned on is turned off again.
            if (!over && SeparateBySize)
            {
                Separate = false;
                SeparateBySize = false;
            }
        }

        /// <summary>Takes the choice of how to send over, so <see cref="FollowSize"/> no longer changes it.</summary>
        public void ChooseReplies(bool separate)
        {
            Separate = separate;
            SeparateBySize = false;
            RepliesChosen = true;
        }

        /// <summary>True when the panel offers the choice of sending separately: with two or more recipients, or once it is on.</summary>
        public bool OffersSeparate => Separate || To.Count >= 2;

        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;

        /// <summary>Whether there is anything to keep.</summary>
        public bool HasTyping
            => To.Count > 0 || SeenBy.Count > 0 || !string.IsNullOrWhiteSpace(Subject) || !string.IsNullOrWhiteSpace(Body)
                || Links.Count > 0 || Files.Count > 0;

        /// <summary>The recipients asked for an answer.</summary>
        public List<int> Asked { get; } = [];

        public List<MailToGroup> Groups { get; } = [];

        /// <summary>
        /// Only ticked people still among the recipients count, sorted and without duplicates, so
        /// the wording is stable.
        /// </summary>
        internal List<int> AskedSent
            => Asks ? Asked.Where(id => To.Any(p => p.UserId == id)).Distinct().Order().ToList() : [];

        public void Ask(int userId, bool on)
        {
            Asked.Remove(userId);
            if (on) Asked.Add(userId);
        }

        /// <summary>Who gets their own message and who gets one copy, exactly as the server and the
        /// separate sending read it.</summary>
        public (IReadOnlyList<int> Starting, IReadOnlyList<int> Copied) SendPeople()
            // The draft holds no sender; 0 is no one's id, and the server leaves the sender out itself.
            => MailRules.SendPeople(To.Select(p => p.UserId), SeenBy.Select(p => p.UserId), 0);
    }

    /// <summary>
    /// The request that starts a new thread from the draft, one per recipient when sent separately.
    /// </summary>
    public static MailStartRequest Request(Start start)
    {
        // A separate send names no one as asked; only the Asks flag travels.
        if (start.Separate)
        {
            var (starting, copied) = start.SendPeople();

            return new MailStartRequest
            {
                Subject = start.Subject,
                ToUserIds = starting.ToList(),
                Body = start.Body,
                Links = start.LinksSent,
                FileIds = start.FilesSent,
                AsksReply = start.Asks,
                AskedUserIds = [],
                Separate = true,
                SeenByUserIds = copied.ToList(),
                SendKey = KeyFor(start, SendWords(start))
            };
        }

        return new MailStartRequest
        {
            Subject = start.Subject,
            ToUserIds = start.To.Select(p => p.UserId).ToList(),
            Body = start.Body,
            Links = start.LinksSent,
            FileIds = start.FilesSent,
            AsksReply = start.Asks,
            AskedUserIds = start.AskedSent,
            SendKey = KeyFor(start, SendWords(start))
        };
    }

    /// <summary>The request that sends the reply draft.</summary>
    public static Raldalio.Application.DTOs.Mail.MailReplyRequest Request(Reply reply) => new()
    {
        Body = reply.Text,
        Links = reply.LinksSent,
        FileIds = reply.FilesSent,
        AsksReply = reply.Asks,
        AskedUserIds = reply.AskedSent,
        RepliesTo = reply.RepliesSent,
        SendKey = KeyFor(reply, SendWords(reply))
    };

    /// <summary>The request that writes the draft to everyone in a send.</summary>
    public static MailSendWriteRequest Request(ToAll message) => new()
    {
        Body = message.Text,
        Links = message.LinksSent,
        FileIds = message.FilesSent,
        AsksReply = message.Asks,
        SendKey = KeyFor(message, SendWords(message))
    };

    /// <summary>One line per thing that changes what a reply sends.</summary>
    /// <remarks>
    /// Joined with a newline, so no two drafts that send differently can add up to the same text.
    /// </remarks>
    public static string SendWords(Reply reply)
        => $"{reply.Asks}\n{string.Join(",", reply.AskedSent)}\n{string.Join(",", reply.RepliesSent)}" +
           $"\n{reply.LinkWords}\n{reply.FileWords}\n{MailRules.CleanBody(reply.Text)}";

    /// <summary>One line per thing that changes what a new thread sends, including how it is being sent.</summary>
    public static string SendWords(Start start)
    {
        var words = $"{MailRules.CleanSubject(start.Subject)}\n{start.LinkWords}\n{start.FileWords}\n{MailRules.CleanBody(start.Body)}";

        // Recipients are listed in the order they stand in, so reordering them alone gives a new
        // wording and a new key.
        if (!start.Separate)
            return $"{string.Join(",", start.To.Select(p => p.UserId))}\n{start.Asks}\n{string.Join(",", start.AskedSent)}\n{words}";

        var (starting, copied) = start.SendPeople();

        // "each" marks the separate sending, so it never reads the same as one message to all.
        return $"each\n{string.Join(",", starting)}\n{string.Join(",", copied)}\n{start.Asks}\n{words}";
    }

    public static string SendWords(ToAll message)
        => $"{message.Asks}\n{message.LinkWords}\n{message.FileWords}\n{MailRules.CleanBody(message.Text)}";

    /// <summary>One key for each thing to send, left alone until what it stands for changes.</summary>
    public static Guid KeyFor(Draft draft, string words)
    {
        // A fresh key is drawn only when there is none yet or the wording has changed since the
        // last request. Sending the same wording twice, as a retry after no answer, carries the
        // same key. Any edit to text, links, files or asks gives the next send a new key.
        if (draft.Key == Guid.Empty || draft.KeyFor != words)
        {
            draft.Key = Guid.NewGuid();
            draft.KeyFor = words;
        }

        return draft.Key;
    }

    /// <summary>What is typed towards a send to several people.</summary>
    public sealed class ToAll : Draft
    {
        public string Text { get; set; } = string.Empty;
        public bool Asks { get; set; }

        public bool HasTyping => !string.IsNullOrWhiteSpace(Text) || Links.Count > 0 || Files.Count > 0;
    }

    /// <summary>Clears the drafts, for when someone else signs in here.</summary>
    /// <remarks>
    /// Showing one person's reply under the next one is the worst thing this could do, so they all go.
    /// </remarks>
    public void Clear()
    {
        using (_gate.EnterScope())
        {
            // Cast lets replies and send drafts be marked in one pass. Marking them makes any
            // upload still under way into them be refused.
            foreach (var draft in _replies.Values.Cast<Draft>().Concat(_toAll.Values))
                draft.Dropped = true;
            if (New is { } start) start.Dropped = true;

            _replies.Clear();
            _toAll.Clear();
            New = null;
        }
    }

    /// <summary>What is being typed, worth stopping the person for before leaving, or <c>null</c> when nothing is.</summary>
    public string? Unkept()
    {
        using var _ = _gate.EnterScope();

        // The new thread is named first, then any reply, then any message to several; only the
        // first match is reported.
        if (New is { } start && start.HasTyping) return "New thread";
        if (_replies.Values.Any(r => r.HasTyping)) return "A reply in Skywire";
        return _toAll.Values.Any(m => m.HasTyping) ? "A message to several people in Skywire" : null;
    }
}
