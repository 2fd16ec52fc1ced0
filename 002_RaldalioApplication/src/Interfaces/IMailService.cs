using Raldalio.Application.DTOs.Mail;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Mail Compose — the letters themselves. Each person's workbox and their mail system, not the one running
/// now: letters a holder writes are opened lazily per person, and emptying one pulls every related item back
/// across the tenant (per-holder workfile principle; hyperlink-sharing principles 8-9). The compose, reply,
/// put-away and bring-back cross the whole tenant in one transaction in this application service.
/// </summary>
public interface IMailService
{
    /// <summary>
    /// The caller's own view. A sender sees one row per letter worth their eye: a draft alone by its own
    /// nature, a ready letter until it goes out, a possible people's message or a late one while the ask
    /// awaits them. The categories ride along for the colour buttons' selected state; unreads are whatever
    /// your own message file holds — the count and the colour are that list.
    /// </summary>
    Task<MailListDto> GetListAsync(MailListRequest request);

    /// <summary>One letter open in full, the whole conversation oldest first. Null when you have no hand in it.</summary>
    Task<MailThreadDto?> GetThreadAsync(int threadId);

    /// <summary>Start a letter — a draft by default; asking somebody's opinion first leaves it ready until they answer.</summary>
    Task<MailSentDto> StartAsync(MailStartRequest request);

    /// <summary>Reply inside a conversation: a draft by default, ready when asking, and the receiving end when the booking is live.</summary>
    Task<MailSentDto> ReplyAsync(int threadId, MailReplyRequest request);

    /// <summary>
    /// Send a written letter now, whether you wrote it (leaves the outbox) or an addressee wrote their reply
    /// to a live letter (leaves that doorstep; the in-tray stays, now aimed at you). The two scopes are exclusive.
    /// Bodies stored beyond the per-letter ceiling are refused — the writing assistant's own limit.
    /// </summary>
    Task<MailSentDto> SendNowAsync(int messageId);

    /// <summary>
    /// Put a letter back: from your sent side (done somehow else — just stopped) or from an addressee's
    /// pile before you open it. The message folder almost always alters.
    /// </summary>
    Task<MailTakenBackDto> TakeBackAsync(int messageId);

    /// <summary>Put away your unanswered asks on any letter: all
    /// pending ask rows become HiddenByRecipient (ledger retained) and their file links archive the same moment,
    /// AskToOpen links too. Work already done — a reply landed, or a grant applied — is never undone. HIDES your
    /// asks on one letter across the tenant; obsoletes changes nothing.</summary>
    Task<MailAskStopDto> StopAskAsync(int messageId);

    /// <summary>Add people and groups to a card in your own mail system — there are no standing copy
    /// rows to create or drop. Returns the refreshed card.</summary>
    Task<MailThreadDto?> AddPeopleAsync(int threadId, MailAddPeopleRequest request);

    /// <summary>Remember that you opened a card's latest open (touches the card only; the page audits).</summary>
    Task<bool> OpenedAsync(int threadId);

    /// <summary>
    /// Put a card in your mail system away: your in-tray message adopts the card's own message folder,
    /// deeper into anyone else's next-out schedule if it sits there. No card row exists — created
    /// on demand is the string-key shape.
    /// </summary>
    Task<bool> PutAwayAsync(int threadId);

    /// <summary>The other way — your in-tray message comes back out to the front door. One action.</summary>
    Task<bool> BringBackAsync(int threadId);

    /// <summary>A confirmed export of a whole card — the proved latest-open moment, full conversation
    /// and attachments. Null when the card has no proved open yet.</summary>
    Task<MailThreadExport?> ExportThreadAsync(int threadId);

    /// <summary>
    /// Remove the card from your mail system — your entry updates WHERE IT WITH YOU LIVES, never
    /// collected (leaving is not collecting; rule ledger 33-34), and the card no longer arrives.
    /// </summary>
    Task<bool> LeaveAsync(int threadId);

    /// <summary>Candidate people to program into a message row — the doolally's staff, each with their home locality's display
    /// name as Hint, for the side panel's People picks and the team picker's Employees tab.
    /// <paramref name="threadId"/> is the card when the picker is on a card: file-allowance candidates are then a bridge check (a
    /// WRITTEN ask reaches), without one a sender who grants a file may be shown uneditable rows (send-time
    /// remains the truth). <paramref name="readsFor"/> narrows that bridge read to a given reader set (the
    /// compose edit shape's "who will read this edit"); null keeps the recipients' bridge.</summary>
    Task<List<MailPersonPickDto>> GetPeopleAsync(string? search, int? threadId, IReadOnlyCollection<int>? readsFor = null);

    /// <summary>Your own personal groups plus the shared ones — see <b>how</b> groups behave in mail (at send). Each group
    /// carries whether <i>you</i> may manage it: your own yes, a shared one only an administrator.</summary>
    Task<List<MailGroupChoiceDto>> GetGroupsAsync();

    /// <summary>Every current member of one of those groups, by name — the team picker's "Current people in this group".</summary>
    Task<MailGroupPeopleDto> GetGroupPeopleAsync(string kind, int id);

    // ---- Own groups -------------------------------------

    /// <summary>Save one of your own personal groups: <b>Insert</b> when <i>Id</i> is zero, otherwise edit that group (old members are released to member-empty via
    /// the fold mechanism — their open work reroutes to it).</summary>
    Task<MailGroupChoiceDto> SaveOwnGroupAsync(MailOwnGroupRequest request);

    /// <summary>Remove one of your own personal groups — its members are released to member-empty-by-removal, either condition reached exactly once — exactly like an admin's. False
    /// when it isn't yours (shared groups are administrators').</summary>
    Task<bool> RemoveOwnGroupAsync(int id);

    /// <summary>The people settled on one of this client's plans, by name — the plan-link "Recipients must
    /// know this client" sender gate. Null when that proceeding says nothing.</summary>
    Task<MailPlanPeopleDto?> GetPlanPeopleAsync(int clientId);

    /// <summary>Unreads in your message files — each letter's own in-tray message.</summary>
    Task<int> GetUnreadCountAsync();

    /// <summary>
    /// Letters you have out waiting on an answer — the sender's orange envelope in the nav. One count the
    /// envelope stamp and its tooltip both read (Helpers.cs rule): categories asked for while ready and not
    /// yet sent, and unanswered asks indexed to your message file (mail-memory-architecture [in-tray arrival]).
    /// </summary>
    Task<int> GetWaitingCountAsync();

    /// <summary>The mail-link cards for a letter's plan and journal links — then the caller JSON-stores the RESULT
    /// so the recipient reads the gathered facts, never a live re-read.</summary>
    Task<List<MailLinkDto>> ReadLinksAsync(MailLinksRequest request);

    // ---- Sent once (send set) ---------------------------------
    // Manager-side SendToHolders letters: one durable send and one compose-time set are the held
    // facts; MailSend* outbox rows, recipient file letters, ownership folders and unread
    // indexes do not copy the letter per holder. Checkpoints are audited separately.

    /// <summary>Live compose-edit body for a <b>sent</b> <b>sendId</b>; null on a retired id
    /// (never a held "recall").</summary>
    Task<MailSendDto?> GetSendAsync(int sendId);

    /// <summary>Save the compose-edit body — requester's own sent only, while the CURRENT latest checkpoint is
    /// still "awaiting recipients". Tenant-wide: every recipient evicts/refreshes on next read.
    /// Null when the send id is retired.</summary>
    Task<MailSentDto?> WriteToSendAsync(int sendId, MailSendWriteRequest request);

    /// <summary>Put a <b>read</b> <b>sent</b> letter out of sight — MemoryState, no holder read — but only once its
    /// response is complete: send-hidden means the conversation is finished, never a way to bury an open
    /// group reply. False while any group holder's response is open, covering every return
    /// shape — told off, declined, or taken back undated. Restore lifts either kind.</summary>
    Task<bool> PutSendAwayAsync(int sendId);

    /// <summary>The sender's wider "back to the outbox" after <see cref="PutSendAwayAsync"/>.
    /// Phase (1): clears <see cref="PutSendAwayAsync"/> off the sent row (bridge withdrawal's promise). Phase
    /// (2): returns the lifted letter to <b>Composing</b> with <b>SelfHiddenAt</b> cleared; both legs in one
    /// transaction, one mailAudit entry per leg; false for any non-sender / not-current / no-longer-lifted state.</summary>
    Task<bool> BringSendBackAsync(int sendId);

    /// <summary>The sender's "back to the outbox" clears the bridge but keeps the send visible — the
    /// withdrawal promise: the row LEAVES the sent window (tr-mail's "needs dealing
    /// with" rule). False for non-sender / not-current.</summary>
    Task<bool> ReadSendAsync(int sendId);

    /// <summary>Stop every unanswered ask notification tied to one SENT group send — the sender-initiated send counterpart of
    /// per card put-away (the threads bag lets the sent page drive it). Per group rows
    /// (MailSendReceipts) reach Ended; indexed rows, AskToOpen links and provenance file links
    /// archive in one transaction, no audit row per message (mass archive audits green.
    /// HIDES your asks across the tenant; already-done work — replies landed, grants applied — is
    /// never undone. Null when the send id is retired.
    /// Lifted send letters count (stopping is not reading).
    /// </summary>
    Task<MailSendDto?> StopSendAsksAsync(int sendId);
}
