using Raldalio.Application.DTOs.Auth;
using Raldalio.Core;
using EvtaRel.UI.Maintenance;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Drafts;

namespace EvtaRel.UI.Session;

public static class LockCoverRules
{
    public const string EndedTitle = "Raldalio signed you out";
    public const string EndedSay = "Sign in to carry on.";
    public const string TimedOutTitle = "You were signed out";
    public const string SignInSay = "A new session opens on your own list, not on the record that was open.";
    public const string DraftsKept =
        "What you had part-written in Drafts is kept on this computer. Anything else typed and not saved ended with the session.";
    public const string DraftsNotAllKept =
        "Some of what you typed could not be saved to Drafts on this computer. Anything typed and not saved ended with the session.";
    public const string NoDrafts =
        "Anything typed and not saved ended with the session. Anything you had already saved is on the server and is unaffected.";
    public const string WeWillCheck = "We will check it as soon as Raldalio answers.";
    public const string Checking = "Checking…";
    public const string NotKeptAfterWait =
        "Raldalio did not answer within 5 minutes, so your password was not kept. Type it again.";

    /// <summary>How long the password is kept while Raldalio still does not give an answer at all.</summary>
    public static readonly TimeSpan KeepFor = TimeSpan.FromMinutes(5);

    public static readonly TimeSpan RetryWhileAnswering = ConnectionMonitor.Dwell;
    public const string PausedLead = "Sign-in is paused.";
    public const int TriesWhileAnswering = 3;

    /// <summary>
    /// What the Unlock or Resume pressed now should do. A press on a window showing someone
    /// else's session never answers for it.
    /// </summary>
    public static QuickThen AfterQuick(Guid openedAccount, Guid openedTenant, Guid? lockedAccount, Guid? lockedTenant, SessionLockMoment moment)
    {
        // Both account and tenant must match; a null locked identity never matches, so a window
        // with no one recorded behind it always answers NotTheirs.
        if (lockedAccount != openedAccount || lockedTenant != openedTenant)
            return QuickThen.NotTheirs;
        return moment == SessionLockMoment.SignedOut ? QuickThen.Resume : QuickThen.Unlock;
    }

    public static bool TimedOut(SessionEndReason? reason) =>
        reason is SessionEndReason.TimedOut or SessionEndReason.TimedOutByRaldalio;

    public static bool EndedByRaldalio(SessionEndReason? reason) =>
        reason is SessionEndReason.TimedOutByRaldalio or SessionEndReason.OpenedElsewhere;

    public static string SignedOutTitle(SessionEndReason? reason) =>
        TimedOut(reason) ? TimedOutTitle : EndedTitle;

    /// <summary>
    /// Only a local timeout quotes the measured time away; a Raldalio timeout quotes the fixed idle
    /// limit, and any other reason, including null, gets the plain line.
    /// </summary>
    public static string SignedOutSay(SessionEndReason? reason, TimeSpan withoutUse) => reason switch
    {
        SessionEndReason.TimedOut =>
            $"You were signed out after {Hours(withoutUse)} without use. Sign in to carry on.",
        SessionEndReason.TimedOutByRaldalio =>
            $"You were signed out after {Hours(SessionStandingRules.IdleLimit)} without use. Sign in to carry on.",
        _ => EndedSay,
    };

    /// <summary>How long the session went unused before it ended: a deliberate lock counts only the grace.</summary>
    public static TimeSpan WithoutUse(SessionLockDurations durations, bool deliberateLock) =>
        deliberateLock ? durations.Grace : durations.Idle + durations.Grace;

    /// <summary>
    /// Timeouts return null because the title and sentence already say why; other endings show the
    /// clock time instead.
    /// </summary>
    public static string? SignedOutWhen(SessionEndReason? reason, DateTime endedAtUtc) =>
        TimedOut(reason) ? null : $"Signed out at {NoticeTime.Clock(endedAtUtc)}";

    public static string Hours(TimeSpan span)
    {
        // Rounds half away from zero and never goes below one, so 90 minutes reads "2 hours" and
        // 10 minutes reads "1 hour".
        var n = Math.Max(1, (int)Math.Round(span.TotalHours, MidpointRounding.AwayFromZero));
        return n == 1 ? "1 hour" : $"{n} hours";
    }

    /// <summary>
    /// When one draft did not keep, this says so even if another did.
    /// </summary>
    public static string WorkLine(IReadOnlyCollection<DraftEntry> held) =>
        held.Any(d => d.State == DraftSaveState.Failed) ? DraftsNotAllKept
            : held.Count > 0 ? DraftsKept
            : NoDrafts;

    /// <summary>
    /// Only NotConnected holds a press back; Checking still counts as answering.
    /// </summary>
    public static bool HoldsBack(ConnectionStatus status) =>
        status == ConnectionStatus.NotConnected;

    /// <summary>
    /// A connection error means the server never gave an answer at all.
    /// </summary>
    public static bool KeepsWaiting(LoginResponse answer) =>
        answer.IsConnectionError;

    /// <summary>
    /// Whether to wait for Raldalio again: always while the link is down, and only up to
    /// three unanswered tries while it answers.
    /// </summary>
    public static bool WaitsAgain(ConnectionStatus status, int unansweredWhileAnswering) =>
        !Answers(status) || unansweredWhileAnswering < TriesWhileAnswering;

    public static bool Answers(ConnectionStatus status) =>
        status is ConnectionStatus.Online;

    /// <summary>
    /// Operator precedence makes this read (passwordKept &amp;&amp; typedFor == now &amp;&amp; now
    /// is Locked) or now is SignedOut, so SignedOut passes on its own.
    /// </summary>
    public static bool ChecksKept(SessionLockMoment typedFor, SessionLockMoment now, bool passwordKept) =>
        passwordKept && typedFor == now && now is SessionLockMoment.Locked or SessionLockMoment.SignedOut;

    /// <summary>
    /// Strictly less than: a password kept exactly 5 minutes ago is no longer kept.
    /// </summary>
    public static bool StillKept(DateTime keptAtUtc, DateTime nowUtc) =>
        nowUtc - keptAtUtc < KeepFor;

    public static string CheckedSay(bool signedOut) =>
        signedOut
            ? "Raldalio answered and your password is right. Press Sign in to carry on."
            : "Raldalio answered and your password is right. Press Unlock to carry on.";

    public static bool PressUsesChecked(DateTime keptAtUtc, DateTime nowUtc, SessionLockMoment checkedFor, SessionLockMoment now) =>
        StillKept(keptAtUtc, nowUtc) && ChecksKept(checkedFor, now, passwordKept: true);

    /// <summary>
    /// An answer that arrived by itself waits for a press rather than acting on the person's
    /// behalf.
    /// </summary>
    public static AcceptedThen AfterAccepted(bool byItself, SessionLockMoment moment) =>
        byItself ? AcceptedThen.HoldForPress
            : moment == SessionLockMoment.SignedOut ? AcceptedThen.Resume
            : AcceptedThen.Unlock;

    /// <summary>
    /// Typed text is dropped whenever the moment changes and either side has the cover up; a change
    /// between Active and Warning keeps it.
    /// </summary>
    public static bool ForgetsTyped(SessionLockMoment shown, SessionLockMoment now) =>
        now != shown && (Covers(shown) || Covers(now));

    private static bool Covers(SessionLockMoment moment) =>
        moment is SessionLockMoment.Locked or SessionLockMoment.SignedOut;

    /// <summary>
    /// A blank or whitespace server message falls back to the stock line; anything else is trimmed.
    /// </summary>
    public static string PausedSay(string serverSays) =>
        string.IsNullOrWhiteSpace(serverSays)
            ? "Wait a few minutes, then try again."
            : serverSays.Trim();

}
