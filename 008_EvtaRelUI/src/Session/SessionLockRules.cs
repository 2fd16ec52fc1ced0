using System;
using System.Linq;
using Raldalio.Application.DTOs.Auth;
using EvtaRel.UI.Maintenance;

namespace EvtaRel.UI.Session
{
    /// <summary>
    /// How long the workstation waits before locking is the server's setting, not
    /// this client's. Whoever sits in front of an empty terminal is the reason the
    /// lock exists, and they are not in a position to choose it.
    /// </summary>
    public sealed record SessionLockDurations(TimeSpan Idle, TimeSpan Warning, TimeSpan Grace)
    {
        /// <summary>
        /// The warning and grace defaults are carried over into every non-zero setting by
        /// ForMinutes. The floor of three minutes there keeps the two-minute warning strictly
        /// inside the idle time, so the result is always coherent.
        /// </summary>
        public static readonly SessionLockDurations Default = new(
            Idle: TimeSpan.FromMinutes(15),
            Warning: TimeSpan.FromMinutes(2),
            Grace: TimeSpan.FromHours(4));

        /// <summary>
        /// <c>0</c> means the organisation does not want the workstation to lock at
        /// all, so the answer is <c>null</c>: there is nothing to decide when locking
        /// is switched off. A real timeout is never shorter than three minutes.
        /// </summary>
        public static SessionLockDurations? ForMinutes(int minutes) => minutes switch
        {
            0 => null,
            _ => Default with { Idle = TimeSpan.FromMinutes(Math.Max(minutes, 3)) },
        };

        /// <summary>How early the notice comes, measured back from the moment of locking.</summary>
        public TimeSpan WarnAfter => Idle - Warning;

        /// <summary>
        /// A warning must arrive while there is still something left to read, and the
        /// grace window must be real. Guessing at a mismatched pair — inventing a
        /// two-minute warning for a three-minute timeout, say — would tell somebody a
        /// minute early with nothing to warn about.
        /// </summary>
        public bool IsCoherent
            => Idle > TimeSpan.Zero
            && Warning > TimeSpan.Zero
            && Warning < Idle
            && Grace > TimeSpan.Zero;
    }

    /// <summary>
    /// The rules of the workstation lock. Pulled out of the page because every
    /// sentence the person sees while their screen is locked is arithmetic, and
    /// arithmetic is the first thing to be wrong when written inline. A lock screen
    /// that has the numbers out is the one a tired person would reasonably assume
    /// was staged.
    /// </summary>
    public static class SessionLockRules
    {
        /// <summary>
        /// Three. Most credentials behave the same way, and nobody has a reason to want
        /// a locked workstation to behave differently from the app they use to get out
        /// of one.
        /// </summary>
        public const int MaxAttempts = 3;

        public static SessionLockMoment For(TimeSpan idle, SessionLockDurations durations)
        {
            // An incoherent set of durations never warns or locks, because there is no sensible
            // schedule to follow. A warning of zero, or one at least as long as the idle time,
            // leaves the workstation simply active.
            if (!durations.IsCoherent)
                return SessionLockMoment.Active;

            // The lock check comes before the warning check, because once idle has reached the
            // timeout it is also past WarnAfter. With the defaults of 15 and 2 minutes, an idle
            // time of 14 minutes gives Warning and 15 minutes gives Locked.
            if (idle >= durations.Idle)
                return SessionLockMoment.Locked;

            // This method never returns SignedOut. That state has to come from somewhere other
            // than idle time alone.
            return idle >= durations.WarnAfter
                ? SessionLockMoment.Warning
                : SessionLockMoment.Active;
        }

        /// <summary>
        /// No check is made here for coherence. A grace value that is zero or negative gives a
        /// sign-out time at or before the lock time.
        /// </summary>
        public static DateTime SignsOutAt(DateTime lockedAtUtc, SessionLockDurations durations)
            => lockedAtUtc + durations.Grace;

        /// <summary>
        /// Every moment other than SignedOut, including Active and Warning, gets the locked title.
        /// The same holds for CoverWord and CoverTone.
        /// </summary>
        public static string CoverTitle(SessionLockMoment moment)
            => moment is SessionLockMoment.SignedOut
                ? "You were signed out"
                : "Your screen is locked";

        /// <summary>
        /// One or two words, not a sentence: it is read aloud, and a sentence here would
        /// be the same words said twice.
        /// </summary>
        public static string CoverWord(SessionLockMoment moment)
            => moment is SessionLockMoment.SignedOut ? "Signed out" : "Locked";

        /// <summary>
        /// The tone strings must match the values the page styles by name. "none" is a tone of its
        /// own here, not an absent value.
        /// </summary>
        public static string CoverTone(SessionLockMoment moment)
            => moment is SessionLockMoment.SignedOut ? "error" : "none";

        /// <summary>
        /// Why this screen is here. The line that matters is the one that says nothing
        /// has been closed: left covering a server that is fine, it would be the one
        /// thing this product gets wrong on purpose.
        /// </summary>
        /// <param name="deliberate">
        /// <c>true</c> when the person locked the app themselves, on leaving it. The
        /// sentence must not then say there was "no activity for 15 minutes" — they ran
        /// straight away to do something specific on another computer, and a screen
        /// scolding them for that would answer a question they were not asking. Same
        /// screen, same lock; only the reason given differs.
        /// </param>
        public static string CoverSay(SessionLockMoment moment, DateTime lockedAtUtc, DateTime signsOutAtUtc, SessionLockDurations durations, bool deliberate = false)
        {
            // The signed-out wording depends only on the moment and ignores deliberate. Once the
            // session has ended, the reason it was locked no longer changes what is said.
            if (moment is SessionLockMoment.SignedOut)
                return $"This computer was locked at {NoticeTime.Clock(lockedAtUtc)} and nobody "
                     + $"unlocked it, so the session ended {Hours(durations.Grace)} later at {NoticeTime.Clock(signsOutAtUtc)}. Your password still gets you in — it "
                     + "starts a new session rather than returning the one that ended.";

            return deliberate
                ? "Nothing was closed. The record you had open is still open underneath — it is covered so nobody standing here can read it while you are away."
                : $"Nothing was closed. The record you had open is still open underneath — it is covered because there was no activity for {Minutes(durations.Idle)} and anybody standing here could read it.";
        }

        /// <summary>
        /// Both times on the cover, in the place a person looks for "when". The two
        /// clocks are started by the same event, so one line — not two — is the whole
        /// of what they need to know of it.
        /// </summary>
        public static string CoverWhen(SessionLockMoment moment, DateTime lockedAtUtc, DateTime signsOutAtUtc, SessionLockDurations durations)
        {
            // Both clocks are formatted before the branch because each version of the line shows
            // both times.
            var locked = NoticeTime.Clock(lockedAtUtc);
            var signsOut = NoticeTime.Clock(signsOutAtUtc);

            return moment is SessionLockMoment.SignedOut
                ? $"Locked at {locked} · signed out at {signsOut} · {Hours(durations.Grace)} is your organisation's setting"
                : $"Locked at {locked} · signed out at {signsOut} if nobody unlocks it";
        }

        /// <summary>
        /// What this does to work that is in progress. Nothing that is on the server is
        /// touched either way.
        /// </summary>
        public static string WorkSay(SessionLockMoment moment)
            => moment is SessionLockMoment.SignedOut
                ? "Anything typed and not saved ended with the session — this app does not hold drafts yet. Anything you had already saved is on the server and is unaffected."
                : "Unlocking puts you back on the same screen, at the same scroll position.";

        /// <summary>
        /// Named as what it leaves this workstation offering. The session ends on the
        /// server either way, so the same action from a sign-in lock would only sign
        /// out of a screen that is not signed out — naming it "Sign out" there would
        /// say it means something it could not.
        /// </summary>
        public static string SignOutSay
            => "Signing out returns this computer to the sign-in screen, so somebody else can use it.";

        /// <summary>
        /// Softened rather than announced: most sessions stay inside this, so the
        /// sentence that says otherwise should not be the one that is always said.
        /// </summary>
        public static string SignInSay
            => "A new session opens on your own list, not on the record that was open — four hours have passed and somebody else may hold it now.";

        /// <summary>
        /// More than one attempt left is said as a number. One left is said as a
        /// warning — a person with it coming at them should not have to do the
        /// arithmetic of what 1 minus 1 means.
        /// </summary>
        public static string? WrongPasswordSay(int attemptsUsed)
        {
            // Only two and three are spelled out because left can be three at most while
            // MaxAttempts stays at 3. Raising it would show digits for the higher counts.
            static string Word(int n) => n switch
            {
                2 => "Two",
                3 => "Three",
                _ => n.ToString(),
            };

            // The remaining count comes from the shown constant. With MaxAttempts at 3, one used
            // attempt leaves 2 and the text says "Two more tries", and two used leaves 1, which
            // gets the fixed warning. Three or more used gives zero or less and returns null, so
            // no countdown line is shown. Zero used leaves 3 and the text says "Three more tries".
            var left = MaxAttempts - attemptsUsed;
            return left switch
            {
                >= 2 => $"{Word(left)} more tries and this computer signs you out.",
                1 => "One more try and this computer signs you out.",
                _ => null,
            };
        }

        // ---- The answer ---------------------------------------------------------------

        /// <summary>
        /// What came back from checking whether this is the right person doing the
        /// unlocking, said in the app's own terms. A good answer restores the session,
        /// it is never read back as a new sign-in. <see cref="UnlockAnswer.NotChecked"/>
        /// is kept apart from the other failures: "we could not find out" and "you are
        /// wrong" have to reach the person differently, because only one of them is
        /// theirs.
        /// </summary>
        public static UnlockAnswer Read(LoginResponse response)
        {
            if (response.Success)
                return UnlockAnswer.Accepted;

            // A connection error or a server that declined to judge is sorted out before the error
            // code is read. A response that carries both one of these flags and the pause code
            // therefore reads as NotChecked, not Paused.
            if (response.IsConnectionError || response.NotJudged)
                return UnlockAnswer.NotChecked;

            // Only this exact code, compared case-sensitively, means a pause. Every other failure,
            // including an unknown or null code, falls through to WrongPassword and so spends a
            // try.
            return response.ErrorCode == "SIGN_IN_PAUSED"
                ? UnlockAnswer.Paused
                : UnlockAnswer.WrongPassword;
        }

        /// <summary>
        /// Only a checked wrong password counts towards
        /// <see cref="MaxAttempts"/>. Connection errors and a server that declined to
        /// check are not spent attempts, and a signed-out workstation helps nobody.
        /// </summary>
        public static bool SpendsATry(UnlockAnswer answer)
            => answer == UnlockAnswer.WrongPassword;

        /// <summary>
        /// What an answer means for this page: what it says, and above all whether it
        /// costs a try and whether there was a try to give. Pulled out of the page for
        /// the same reason <see cref="Read"/> is — whether somebody locked out of their
        /// own workstation is told "nothing was tried" is arithmetic, and a mistake in
        /// it either tells somebody about a lockout that is not there or denies one
        /// that has already cost them something.
        /// </summary>
        public static UnlockOutcome Outcome(LoginResponse response)
        {
            // The answer is worked out once and reused, so the wording and the Spends flag always
            // come from the same reading of the response.
            var answer = Read(response);
            var spends = SpendsATry(answer);

            // Every branch passes the spends value computed above rather than a literal, so this
            // table can never disagree with SpendsATry about which answers cost a try. Gave
            // records whether a real attempt reached the server. It is true for a wrong password
            // and for a pause, but false for an answer that was accepted or never checked.
            return answer switch
            {
                UnlockAnswer.Accepted => new(answer, null, null, ClearPassword: false, SpendsATry: spends),

                UnlockAnswer.NotChecked => new(
                    answer,
                    "Could not check that.",
                    response.IsConnectionError
                        ? "The server did not answer, so nothing was tried. This does not count as a try."
                        : "The server did not check the password. This does not count as a try.",
                    ClearPassword: false,
                    SpendsATry: spends),

                // The server's own words, not a paraphrase: it is the one that knows
                // why the door is closed and roughly how long it will stay closed, and
                // a message written here could only ever be wrong about one of those.
                UnlockAnswer.Paused => new(
                    answer,
                    "Sign-in is paused.",
                    PausedSay(response.ErrorMessage),
                    ClearPassword: true,
                    SpendsATry: spends),

                _ => new(answer, "Wrong password.", null, ClearPassword: true, SpendsATry: spends),
            };
        }

        /// <summary>
        /// What is said when the server has this account paused, joined after the
        /// server's own sentence. This page holds no account of how many tries are
        /// left or when the pause lifts — only the server does — so anything said here
        /// about a number would be a guess about a state that has already moved on.
        ///
        /// The fallback only covers an answer that arrived without its sentence.
        /// </summary>
        public static string PausedSay(string? serverSays)
        {
            // Blank or whitespace-only server text is replaced with the fallback, and real text is
            // trimmed so the joining space before the closing sentence stays single.
            var fallback = "Wait a few minutes, then try again.";
            var said = string.IsNullOrWhiteSpace(serverSays) ? fallback : serverSays.Trim();

            return $"{said} This does not count as a try.";
        }

        // ---- The warning band ---------------------------------------------------------

        /// <summary>
        /// The band the list page shows while its screen is still unlocked and
        /// somebody has only paused. It names the one thing somebody can do without
        /// having left the desk: move, and the countdown is gone.
        /// </summary>
        public static SessionBand Locking(TimeSpan left, TimeSpan idle)
            => new(
                Word: "Locking",
                Tone: "warning",
                Lead: $"This screen locks in {NoticeTime.Countdown(left)}.",
                Verb: $"No activity for {Minutes(idle)}. Your password brings this record straight back — nothing closes.",
                Detail: "Move the mouse or press a key to stay.",
                ActionText: "Stay signed in",
                Dismissible: false);

        /// <summary>
        /// What the list page says after a timeout that nobody did anything about —
        /// the "covered and walked away from" case. The session already ended, so the
        /// page says so. Dismissible, because it says something about something that
        /// is already over.
        /// </summary>
        public static SessionBand SignedOutEarlier(DateTime lockedAtUtc, DateTime endedAtUtc)
            => new(
                Word: "Signed out earlier",
                Tone: "info",
                Lead: $"Your last session ended at {NoticeTime.Clock(endedAtUtc)}.",
                Verb: $"This computer was locked from {NoticeTime.Clock(lockedAtUtc)} and nobody unlocked it.",
                Detail: "Anything you had not saved ended with it — this app does not hold drafts yet.",
                ActionText: "Dismiss",
                Dismissible: true);

        private static string Minutes(TimeSpan span)
        {
            // Minutes are truncated, not rounded, and never shown as fewer than one. For example,
            // 90 seconds reads as "1 minute" and 15 minutes 59 seconds reads as "15 minutes".
            var n = Math.Max(1, (int)span.TotalMinutes);
            return n == 1 ? "1 minute" : $"{n} minutes";
        }

        private static string Hours(TimeSpan span)
        {
            // Hours are rounded to the nearest whole hour, with a minimum of one. So 4 hours 29
            // minutes reads "four hours", 30 minutes reads "one hour", and 12 hours falls back to
            // digits as "12 hours".
            var h = Math.Max(1, (int)Math.Round(span.TotalHours));
            var word = h switch { 1 => "one", 2 => "two", 3 => "three", 4 => "four", 5 => "five", 6 => "six", 7 => "seven", 8 => "eight", 9 => "nine", 10 => "ten", _ => h.ToString() };
            return h == 1 ? "one hour" : $"{word} hours";
        }
    }

    /// <summary>
    /// One sentence a signed-in page can say about what its session did, in a shape
    /// every such page shows the same way.
    /// </summary>
    public sealed record SessionBand(
        string Word,
        string Tone,
        string Lead,
        string Verb,
        string Detail,
        string ActionText,
        bool Dismissible)
    {
        /// <summary>
        /// The band read as one sentence, so a computer voice gets the whole account
        /// rather than the words that merely happen to be nearest. ("Locking." carries
        /// its own break: it is punctuation, not wording.)
        /// </summary>
        public string AutomationName
            => string.Join(" ", new[] { $"{Word}.", Lead, Verb, Detail }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
    }
}
