using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;

namespace EvtaRel.UI.Session;

/// <summary>Who is behind the cover.</summary>
public sealed record LockedIdentity(string Name, string Position, string UserName, Guid? AccountId, Guid? TenantId);

/// <summary>
/// One timer for idle lock and escalation, driven from two places: the shell reports how
/// long nobody touched it, and a grace timer that fires only after the cover is up ends the
/// session once the grace has run out.
/// </summary>
public sealed class SessionLockMonitor : IDisposable
{
    private readonly object _gate = new();
    private System.Threading.Timer? _grace;
    private DateTime _lastActivityUtc;
    private string? _workAtEnd;

    /// <summary>Raised after the state changes; the handlers re-render, so keep them quick.</summary>
    public event Action? Changed;

    /// <summary>The session needs to be put away.</summary>
    public event Action? SessionEnded;

    public SessionLockDurations Durations { get; private set; } = SessionLockDurations.Default;
    public SessionLockMoment Moment { get; private set; }

    /// <summary>The office has the setting switched off, so the stretch with nobody is never judged at all.</summary>
    public bool IdleLockOff { get; private set; }

    /// <summary>
    /// Idle is not judged while this is set — set and cleared by whoever shows a screen over the window.
    /// </summary>
    public bool IdlePaused { get; set; }

    public void UseTenantSetting(int minutes)
    {
        lock (_gate)
        {
            // A null result means the tenant switched the lock off; a result that is not coherent
            // leaves the previous durations in place but still counts as on.
            var v = SessionLockDurations.ForMinutes(minutes);
            IdleLockOff = v is null;
            if (v is { IsCoherent: true })
                Durations = v;
            // Switching the setting off ends a warning already showing.
            if (IdleLockOff && Moment == SessionLockMoment.Warning) Moment = SessionLockMoment.Active;
        }
        // Handlers run outside the lock so a re-render that reads properties cannot deadlock on
        // _gate.
        Changed?.Invoke();
    }

    /// <summary>Time until the form is hidden; zero once it is covered.</summary>
    public TimeSpan WarningLeft { get; private set; }

    /// <summary>The idle time that set <see cref="WarningLeft"/>.</summary>
    public TimeSpan WarningIdle { get; private set; }

    /// <summary>When the session was hidden.</summary>
    public DateTime LockedAtUtc { get; private set; }

    /// <summary>
    /// When the work behind the cover is written off.
    /// </summary>
    public DateTime SignsOutAtUtc { get; private set; }

    /// <summary>
    /// Who is behind the cover.
    /// </summary>
    public LockedIdentity? Identity { get; private set; }

    /// <summary>
    /// Wrong unlock passwords since the cover went up.
    /// </summary>
    public int AttemptsUsed { get; private set; }

    /// <summary>
    /// Unlock failed — the password is cleared to retype and the session may be over.
    /// </summary>
    public bool WrongPassword(DateTime nowUtc)
    {
        bool none;
        lock (_gate)
        {
            // Only a locked cover spends tries; after sign-out a late wrong answer changes
            // nothing.
            if (Moment != SessionLockMoment.Locked) return false;
            AttemptsUsed++;
            // The local limit reuses the retry count, so the third wrong password ends the
            // session.
            none = AttemptsUsed >= LockCoverRules.TriesWhileAnswering;
            if (none) End(nowUtc, SessionEndReason.Tries);
        }
        Changed?.Invoke();
        // SessionEnded follows Changed, so listeners re-render the SignedOut state before teardown
        // starts.
        if (none) SessionEnded?.Invoke();
        return none;
    }

    /// <summary>
    /// The session was ended by Raldalio itself rather than by tries here.
    /// </summary>
    public void EndedByRaldalio(DateTime nowUtc, SessionOverReason why = SessionOverReason.Ended)
    {
        lock (_gate)
        {
            // A second server ending after sign-out is ignored so the first reason and time stay.
            if (!IsRunning || Moment == SessionLockMoment.SignedOut) return;
            // Covering first sets LockedAtUtc and the grace fields, so the ending always has a
            // lock time behind it.
            if (Moment != SessionLockMoment.Locked) Cover(nowUtc);
            End(nowUtc, why == SessionOverReason.OpenedElsewhere ? SessionEndReason.OpenedElsewhere : SessionEndReason.TimedOutByRaldalio);
        }
        Changed?.Invoke();
        SessionEnded?.Invoke();
    }

    /// <summary>
    /// The session ran out of its tries on the server.
    /// </summary>
    public void EndedForTries(DateTime nowUtc)
    {
        bool put;
        lock (_gate)
        {
            if (!IsRunning) return;
            // NeedsPassword is set even when already signed out, so the next sign-in still asks
            // for the password.
            NeedsPassword = true;
            put = Moment != SessionLockMoment.SignedOut;
            if (put)
            {
                if (Moment != SessionLockMoment.Locked) Cover(nowUtc);
                End(nowUtc, SessionEndReason.Tries);
            }
        }
        Changed?.Invoke();
        if (put) SessionEnded?.Invoke();
    }

    /// <summary>
    /// The session is over, so the state must leave Locked — otherwise the password box
    /// comes back after the grace period, with nothing left to unlock.
    /// </summary>
    public void EndSession(DateTime nowUtc)
    {
        lock (_gate)
        {
            if (Moment == SessionLockMoment.SignedOut) return;   // already done — no second teardown

            if (Moment != SessionLockMoment.Locked) Cover(nowUtc);

            End(nowUtc, SessionEndReason.TimedOut);
        }
        Changed?.Invoke();
        SessionEnded?.Invoke();
    }

    public bool IsRunning { get; private set; }
    public bool NeedsPassword { get; private set; }
    public bool DeliberateLock { get; private set; }
    public SessionEndReason? EndReason { get; private set; }

    /// <summary>
    /// What was said about the work when the session ended, or null.
    /// </summary>
    public string? WorkSaidAtEnd { get { lock (_gate) return _workAtEnd; } }

    /// <summary>
    /// Reads what is spoken about the work at the moment the session ends, once, and keeps it.
    /// </summary>
    public string? WorkAtEnd(Func<string?> read)
    {
        // The reader is called outside the lock; if two callers race, the first stored value wins
        // and both return it.
        lock (_gate) if (_workAtEnd is not null) return _workAtEnd;
        var said = read();
        lock (_gate) return _workAtEnd ??= said;
    }

    /// <summary>True while the cover is up — locked or signed out.</summary>
    public bool IsCovered => Moment is SessionLockMoment.Locked or SessionLockMoment.SignedOut;

    public SessionBand? Returned { get; private set; }

    /// <summary>What the form's own warning line shows.</summary>
    public SessionBand? Band => Moment != SessionLockMoment.Warning
        ? null
        : BandWords(WarningLeft, WarningIdle);

    public string? WrongPasswordSay => AttemptsUsed == 0
        ? null
        : SessionLockRules.WrongPasswordSay(AttemptsUsed);

    public void Start(LockedIdentity identity, SessionLockDurations? durations = null)
    {
        lock (_gate)
        {
            Identity = identity;
            if (durations is { IsCoherent: true }) Durations = durations;
            IsRunning = true; Moment = SessionLockMoment.Active;
            AttemptsUsed = 0;
            EndReason = null; NeedsPassword = false;
            _workAtEnd = null;
            _lastActivityUtc = default;
        }
        Changed?.Invoke();
    }

    public void Stop()
    {
        lock (_gate)
        {
            IsRunning = false;
            Moment = SessionLockMoment.Active;
            StopGrace();
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// The shell's side of the idle clock: how long nobody touched the window, judged
    /// against the latest activity known so far.
    /// </summary>
    public void ReportIdle(TimeSpan idle, DateTime nowUtc)
    {
        bool raise;
        lock (_gate)
        {
            // A covered, stopped, switched-off or paused monitor ignores idle reports entirely, so
            // no time builds up behind an overlay.
            if (!IsRunning || IsCovered || IdleLockOff || IdlePaused) return;

            // A report that puts the last activity earlier than already known moves nothing.
            var inferred = nowUtc - idle;
            // default marks no activity yet known; the latest inferred activity wins. Example: at
            // 10:00 an idle of 3 minutes gives 9:57, and a later report at 10:01 with 5 minutes
            // (9:56) leaves 9:57.
            if (_lastActivityUtc == default || inferred > _lastActivityUtc)
                _lastActivityUtc = inferred;

            idle = nowUtc - _lastActivityUtc;
            // Clamped because clock skew between reports can put the last activity after now.
            if (idle < TimeSpan.Zero) idle = TimeSpan.Zero;

            var next = SessionLockRules.For(idle, Durations);
            raise = next != Moment;
            if (next == SessionLockMoment.Warning)
            {
                var left = Durations.Idle - idle;
                // Changed is raised on each new countdown value, not only on a moment change, so
                // the warning line keeps ticking.
                raise |= left != WarningLeft;
                WarningLeft = left > TimeSpan.Zero ? left : TimeSpan.Zero;
                WarningIdle = idle;
            }

            // Cover runs only on the first transition to Locked, so repeated reports do not
            // restart the grace or reset the tries.
            if (next == SessionLockMoment.Locked && Moment != SessionLockMoment.Locked) Cover(nowUtc);
            else Moment = next;
        }
        if (raise) Changed?.Invoke();
    }

    /// <summary>
    /// Lock, straight away, without waiting for the idle time. The session is <b>not</b> ended
    /// here — the person can Unlock; the cover simply hides the logged-in screen, which is the lock.
    /// </summary>
    public void LockNow(DateTime nowUtc)
    {
        bool raise;
        lock (_gate)
        {
            if (!IsRunning || IsCovered) return;
            Cover(nowUtc, deliberate: true);
            raise = true;
        }
        if (raise) Changed?.Invoke();
    }

    /// <summary>The password was right — the cover goes and the work carries on.</summary>
    public void Unlock()
    {
        lock (_gate)
        {
            if (Moment != SessionLockMoment.Locked) return;
            StopGrace();
            Moment = SessionLockMoment.Active;
            AttemptsUsed = 0;
            WarningLeft = TimeSpan.Zero;
            // Clearing the last activity makes the next idle report start the clock afresh rather
            // than from before the lock.
            _lastActivityUtc = default;
        }
        Changed?.Invoke();
    }

    /// <summary>What an unlock answer means; a wrong password spends a try and, while tries are left, carries the wrong-password line.</summary>
    public UnlockOutcome Answer(LoginResponse response, DateTime nowUtc)
    {
        var verdict = SessionLockRules.Outcome(response);
        // A try that ends the session returns the verdict unchanged, with no wrong-password line,
        // since the cover now shows the sign-out.
        return verdict.SpendsATry && !WrongPassword(nowUtc)
            ? verdict with { ProblemSay = WrongPasswordSay }
            : verdict;
    }

    /// <summary>
    /// The work behind the cover carries on, under the account that is there now.
    /// </summary>
    public void Resume(LockedIdentity identity)
    {
        lock (_gate)
        {
            Identity = identity;
            Moment = SessionLockMoment.Active;
            AttemptsUsed = 0;
            IsRunning = true;
            EndReason = null; NeedsPassword = false;
            _workAtEnd = null;
            _lastActivityUtc = default;
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// The window came back (woke or showed): covers or ends what the time away has already
    /// reached, dated from when it was reached.
    /// </summary>
    public SessionReturn CheckOnReturn(DateTime nowUtc)
    {
        SessionReturn result;
        lock (_gate)
        {
            if (!IsRunning) return SessionReturn.Nothing;
            if (Moment == SessionLockMoment.SignedOut) return SessionReturn.AlreadyCovered;

            if (Moment == SessionLockMoment.Locked)
            {
                // The sign-out time is used as the end time, not now, so the notice reports when
                // the grace actually ran out.
                if (nowUtc < SignsOutAtUtc) return SessionReturn.AlreadyCovered;
                End(SignsOutAtUtc, SessionEndReason.TimedOut);
                result = SessionReturn.Ended;
            }
            else
            {
                if (IdleLockOff || _lastActivityUtc == default) return SessionReturn.Nothing;
                var away = nowUtc - _lastActivityUtc;
                if (away < Durations.Idle) return SessionReturn.Nothing;
                // The cover is dated from when the idle limit was reached. Example: last activity
                // 9:00 with a 15-minute idle locks at 9:15, even on waking at 11:00.
                var lockedAt = _lastActivityUtc + Durations.Idle;
                Cover(lockedAt);
                // If the time away also passed idle plus grace, the session ends at the moment it
                // would have ended had the window stayed awake.
                if (away >= Durations.Idle + Durations.Grace)
                {
                    End(SessionLockRules.SignsOutAt(lockedAt, Durations), SessionEndReason.TimedOut);
                    result = SessionReturn.Ended;
                }
                else
                {
                    result = SessionReturn.Covered;
                }
            }
        }
        Changed?.Invoke();
        if (result == SessionReturn.Ended) SessionEnded?.Invoke();
        return result;
    }

    /// <summary>
    /// Callers already hold _gate; this only changes state and starts the grace timer.
    /// </summary>
    private void Cover(DateTime nowUtc, bool deliberate = false)
    {
        Moment = SessionLockMoment.Locked;
        DeliberateLock = deliberate;
        LockedAtUtc = nowUtc;
        SignsOutAtUtc = SessionLockRules.SignsOutAt(nowUtc, Durations);
        // Each new cover starts with a full set of tries and no warning countdown.
        AttemptsUsed = 0;
        WarningLeft = TimeSpan.Zero;
        StartGrace();
    }

    private void End(DateTime nowUtc, SessionEndReason reason)
    {
        StopGrace();
        Moment = SessionLockMoment.SignedOut;
        EndReason = reason;
        // Clearing the saved work line lets WorkAtEnd read it again for this ending.
        _workAtEnd = null;
        SignsOutAtUtc = nowUtc;
    }

    // Twice a minute catches the limit while someone is watching the window.
    private static readonly TimeSpan GraceCheck = TimeSpan.FromSeconds(30);

    private void StartGrace()
    {
        // Disposing any earlier timer first keeps at most one grace timer alive.
        StopGrace();
        _grace = new System.Threading.Timer(_ => OnGraceTick(), null, GraceCheck, GraceCheck);
    }

    private void StopGrace()
    {
        _grace?.Dispose();
        _grace = null;
    }

    private void OnGraceTick()
    {
        // The clock is read before taking the lock so the time compared is when the tick fired.
        var now = DateTime.UtcNow;
        lock (_gate)
        {
            // A tick that lands after Unlock or another ending does nothing, since the timer
            // callback can race the disposal.
            if (Moment != SessionLockMoment.Locked) return;
            if (now < SignsOutAtUtc) return;
            var was = SignsOutAtUtc;
            StopGrace();
            Moment = SessionLockMoment.SignedOut;
            EndReason = SessionEndReason.TimedOut;
            _workAtEnd = null;
            // SignsOutAtUtc is kept at the scheduled time rather than the tick time, which can be
            // up to 30 seconds later.
            SignsOutAtUtc = was;
        }
        Changed?.Invoke();
        SessionEnded?.Invoke();
    }

    public Func<TimeSpan, TimeSpan, SessionBand> BandWords { get; set; } = SessionLockRules.Locking;

    public void DismissReturned()
    {
        Returned = null;
        Changed?.Invoke();
    }

    public void NoteReturned(DateTime lockedAtUtc, DateTime endedAtUtc)
    {
        Returned = SessionLockRules.SignedOutEarlier(lockedAtUtc, endedAtUtc);
        Changed?.Invoke();
    }

    public void Dispose() => StopGrace();
}
