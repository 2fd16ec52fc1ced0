using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using Raldalio.Client.ValraNix;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ComputerSignIn;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Drafts;

namespace EvtaRel.UI.Session
{
    /// <summary>
    /// The screen-lock cover: mounted once at the app root, it renders nothing between locks
    /// and watches the <see cref="SessionLockMonitor"/>. While the monitor is covering, it
    /// shows who the screen is locked for, what happened to their work, and asks for their
    /// password (or Windows Hello, a PIN or a passkey where offered) to unlock or resume.
    ///
    /// Locking does not navigate or dispose anything, so the user's place is kept. The cover
    /// never signs out by itself: its sign-out buttons hand that to <see cref="OnSignOut"/>.
    /// It also reports idle time from the browser to the monitor and applies the tenant's
    /// screen-lock setting.
    /// </summary>
    public partial class ScreenLockHost : IAsyncDisposable
    {
        private const string TraceKey = "evtarel.timeoutTrace";

        [Inject] private PresenceAlerts Presence { get; set; } = default!;
        [Inject] private PasskeyFlow Passkeys { get; set; } = default!;
        [Inject] private ComputerSignInFlow Quick { get; set; } = default!;
        [Inject] private IConfiguration Config { get; set; } = default!;
        [Inject] private IDraftInventory Drafts { get; set; } = default!;
        [Inject] private ConnectionScreens Screens { get; set; } = default!;
        [Inject] private IConnectionState Connection { get; set; } = default!;
        [Inject] private IJSRuntime Js { get; set; } = default!;
        [Inject] private IWindowHost ShellWindow { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private PersonalPreferences Prefs { get; set; } = default!;
        [Inject] private AuthFlow Auth { get; set; } = default!;
        [Inject] private ISessionStorage Session { get; set; } = default!;
        [Inject] private IRaldalioApiClient Api { get; set; } = default!;
        [Inject] private SessionLockMonitor Monitor { get; set; } = default!;

        private string _password = string.Empty;
        private string? _problem;
        private string? _problemSay;
        private bool _busy;
        private bool _wasCovered;
        private bool _waiting;
        private SessionLockMoment _waitingFor;
        private CancellationTokenSource? _retry;
        private DateTime _keptAtUtc;
        private CancellationTokenSource? _lapse;
        private bool _keptLapsed;
        private int _unansweredWhileAnswering;
        private SessionLockMoment _shown;
        private LoginResponse? _checked;
        private SessionLockMoment _checkedFor;
        private DotNetObjectReference<ScreenLockHost>? _self;
        private IJSObjectReference? _module;
        private IJSObjectReference? _watch;

        [CascadingParameter] public PopoutWindowContext? Popped { get; set; }
        private IWindowHost Host => Popped?.Window ?? ShellWindow;

        /// <summary>
        /// Signing out is handed to the owner of this cover; the cover does not do it itself.
        /// </summary>
        [Parameter, EditorRequired] public EventCallback OnSignOut { get; set; }

        /// <summary>
        /// The signed-in colleague the lock watch is started for.
        /// </summary>
        [Parameter] public LockedIdentity? Identity { get; set; }
        /// <summary>
        /// Read as (box empty and no held answer) or waiting or a quick sign-in running, because
        /// &amp;&amp; binds tighter than ||. A held answer lets the button work with an empty box.
        /// </summary>
        private bool NothingToPress => _password.Length == 0 && _checked == null || _waiting || _quickBusy;

        private bool QuickOff => _quickBusy || _busy || _waiting;

        /// <summary>
        /// The alternatives to typing the password: Windows Hello and the PIN from this
        /// computer's sign-in, and a remembered passkey. When none is available, the
        /// password box is the only way back in.
        /// </summary>
        private ComputerSignInChoices _quick = ComputerSignInChoices.None;

        private bool _passkey;
        private bool _quickBusy;
        private string? _quickProblem;

        private async Task DecideQuickAsync()
        {
            var colleague = Monitor.Identity;
            try
            {
                _quick = Quick.IsOn
                    ? await Quick.UnlockChoicesAsync(colleague?.AccountId, colleague?.TenantId)
                    : ComputerSignInChoices.None;
                var passkey = await Passkeys.AvailableAsync();
                _passkey = passkey && await Passkeys.RememberedAsync();
                // Not awaited, so the cover does not wait on it. It runs again in UseQuickAsync's
                // finally so the next passkey press is ready.
                if (_passkey) Passkeys.PrepareSignInAsync();
            }
            catch
            {
                _quick = ComputerSignInChoices.None;
                _passkey = false;
            }
            StateHasChanged();
        }

        private Task QuickAsync(ComputerSignInRecord record)
            => UseQuickAsync(() => Quick.SignInAsync(record, default, true), forgets: true);

        private Task PasskeyAsync()
            => UseQuickAsync(() => Passkeys.SignInAsync(false, null), forgets: false);

        private async Task UseQuickAsync(
            Func<Task<ComputerSignInResult>> signIn, bool forgets)
        {
            // QuickOff stops a second quick sign-in, or one during a password check. Without an
            // identity there is nobody to compare the opened session against.
            if (QuickOff || Monitor.Identity is not { } who) return;

            _quickBusy = true;
            _quickProblem = null;
            _problem = null;
            _problemSay = null;

            // Read before the check: the check sets the session, and if it opens a session that
            // is not this colleague's, the one behind the cover is put back as it was.
            var behind = Session.SessionId is { } was
                ? ((Guid Id, Guid? Account, string? Name, Guid? Tenant)?)(was, Session.UserAccountId, Session.UserName, Session.TenantId)
                : null;

            try
            {
                var result = await signIn();
                // Only a finished sign-in that actually opened a session is judged. Any other
                // ending falls through to the message branch.
                if (result is { Ending: ComputerSignInEnding.Done, Opened: { } opened })
                    switch (LockCoverRules.AfterQuick(opened.UserAccountId, opened.TenantId,
                        who.AccountId, who.TenantId, Monitor.Moment))
                    {
                        case QuickThen.NotTheirs:
                            // The session the check opened belongs to someone else, so the earlier
                            // session is put back and the new one is logged out.
                            await HoldBehindAsync(behind, opened.SessionId);
                            _quickProblem = "That passkey is not for the person this screen is locked for. Use their own, or choose Sign out instead.";
                            break;
                        case QuickThen.Unlock:
                            // Unlocking keeps the session that was behind the cover, so the one
                            // the quick check opened is logged out in the same way.
                            await HoldBehindAsync(behind, opened.SessionId);
                            _password = string.Empty;
                            Monitor.Unlock();
                            break;
                        case QuickThen.Resume:
                            // After a sign-out there is no earlier session to return to, so the
                            // session just opened is the one that is entered.
                            await EnterOpenedAsync(opened, who);
                            break;
                    }
                else if (result.Ending is not ComputerSignInEnding.Cancelled)
                {
                    _quickProblem = result.Sentence
                        ?? "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";
                    // Only the computer sign-in can forget a record. The choices are read again so
                    // a forgotten Hello or PIN button disappears.
                    if (forgets && result.Ending is ComputerSignInEnding.Forgotten)
                        _quick = await Quick.UnlockChoicesAsync(who.AccountId, who.TenantId);
                }
            }
            catch
            {
                _quickProblem = "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";
            }
            finally
            {
                _quickBusy = false;
                if (_passkey) Passkeys.PrepareSignInAsync();
            }
        }

        private async Task HoldBehindAsync((Guid, Guid?, string?, Guid?)? behind, Guid opened)
        {
            // With a session behind the cover, it is restored exactly. With none, the session is
            // cleared so the one the check opened is not left in place.
            if (behind is { } b) Session.SetSession(b.Item1, b.Item2, b.Item3, b.Item4);
            else Session.ClearSession();
            // The logout is awaited, so the opened session is ended before any message or unlock
            // follows.
            await Api.LogoutAsync(opened);
        }

        /// <summary>
        /// Enters the session a quick sign-in opened for this colleague after a sign-out,
        /// and takes them to their own list.
        /// </summary>
        private async Task EnterOpenedAsync(ComputerSignInResponse opened, LockedIdentity who)
        {
            Auth.Authenticated(opened.UserAccountId, opened.SignInName ?? who.UserName ?? who.Name,
                               opened.Tenants, null);
            Auth.EnteredTenant(opened.TenantName ?? who.Position ?? string.Empty, false);
            await Prefs.LoadAsync();
            _password = string.Empty;
            // The tenant comes from the session that was opened, which can differ from the one the
            // lock was started with.
            Monitor.Resume(who with { TenantId = opened.TenantId });
            // Picks up lock times that were stored when the previous session ended.
            await ReadTraceAsync();
            Nav.NavigateTo("/people");
            Presence.OpenHeld(opened.UserAccountId);
        }

        private string FieldState => _problem is { Length: > 0 } ? "error" : "rest";

        private bool SignedOut => Monitor.Moment == SessionLockMoment.SignedOut;

        /// <summary>
        /// The cover's wording. When the connection screens are on and the session has been
        /// signed out, the words say why the session ended; otherwise they follow the lock moment.
        /// </summary>
        private string CoverTitle =>
            Screens.On && SignedOut
                ? LockCoverRules.SignedOutTitle(Monitor.EndReason)
                : SessionLockRules.CoverTitle(Monitor.Moment);

        private string CoverSay =>
            Screens.On && SignedOut
                ? LockCoverRules.SignedOutSay(
                    Monitor.EndReason, LockCoverRules.WithoutUse(Monitor.Durations, Monitor.DeliberateLock))
                : SessionLockRules.CoverSay(Monitor.Moment, Monitor.LockedAtUtc, Monitor.SignsOutAtUtc,
                                            Monitor.Durations, Monitor.DeliberateLock);

        private string? CoverWhen =>
            Screens.On && SignedOut
                ? LockCoverRules.SignedOutWhen(Monitor.EndReason, Monitor.SignsOutAtUtc)
                : SessionLockRules.CoverWhen(Monitor.Moment, Monitor.LockedAtUtc,
                                             Monitor.SignsOutAtUtc, Monitor.Durations);

        private string WorkSay =>
            Screens.On && SignedOut
                ? Monitor.WorkSaidAtEnd ?? ReadWork()
                : SessionLockRules.WorkSay(Monitor.Moment);

        private string SignInSay => Screens.On
            ? "A new session opens on your own list, not on the record that was open."
            : SessionLockRules.SignInSay;

        protected override void OnInitialized()
        {
            _shown = Monitor.Moment;
            Monitor.Changed += OnChanged;
            Monitor.SessionEnded += OnSessionEnded;
            // The connection is only watched when the connection screens are on. DisposeAsync
            // still unsubscribes, and removing a handler that was never added does nothing.
            if (Screens.On) Connection.Changed += OnConnectionChanged;
        }

        protected override void OnParametersSet()
        {
            // The watch is started once. Later parameter sets leave a running monitor as it is.
            if (Identity is { } identity && !Monitor.IsRunning)
                Monitor.Start(identity, null);
        }

        private string? _paused;

        private void OnConnectionChanged()
        {
            _ = InvokeAsync(async () =>
            {
                // A sign-out by Raldalio ends the session on the monitor; otherwise a password
                // kept while offline is checked once the connection answers again.
                if (Connection.Status is ConnectionStatus.SignedOutByRaldalio)
                {
                    // A sign-out by Raldalio ends the session outright, so no kept password is
                    // checked.
                    Monitor.EndedByRaldalio(DateTime.UtcNow, Connection.SignedOutReason);
                    return;
                }
                // While the connection holds sign-in back, the count of unanswered tries made
                // while it answered starts again from zero.
                if (LockCoverRules.HoldsBack(Connection.Status)) _unansweredWhileAnswering = 0;
                if (_waiting && LockCoverRules.Answers(Connection.Status))
                    await CheckKeptAsync();
            });
        }

        /// <summary>
        /// Checks the password that was kept while waiting for Raldalio, provided it is still
        /// within the keep time and still belongs to the moment it was typed in.
        /// </summary>
        private async Task CheckKeptAsync()
        {
            if (!_waiting) return;
            // Cleared before any await, so a second trigger arriving at the same time returns at
            // the guard above.
            _waiting = false;
            CancelRetry();

            if (!LockCoverRules.StillKept(_keptAtUtc, DateTime.UtcNow))
            {
                LapseKept();
                StateHasChanged();
                return;
            }

            // A password typed for one lock moment is not sent once the moment has changed. It is
            // dropped instead.
            if (!LockCoverRules.ChecksKept(_waitingFor, Monitor.Moment, _password.Length > 0))
            {
                ForgetTyped();
                StateHasChanged();
                return;
            }

            StateHasChanged();              // show "Checking…" while the check rides
            await SendAsync(byItself: true);
            StateHasChanged();
        }

        /// <summary>
        /// Keeps the typed password while Raldalio cannot be reached. A password the user
        /// sends starts the keep time; a retry that comes after the keep time has lapsed drops
        /// the password. While the connection answers, a retry is scheduled after
        /// <see cref="LockCoverRules.RetryWhileAnswering"/>.
        /// </summary>
        private void WaitForRaldalio(bool byItself)
        {
            if (!byItself)
            {
                // Only a press by the user restarts the keep time. Automatic retries do not extend
                // it.
                KeepFromNow();
            }
            else if (!LockCoverRules.StillKept(_keptAtUtc, DateTime.UtcNow))
            {
                LapseKept();
                return;
            }

            _waiting = true;
            // Records the moment the password was typed for, so CheckKeptAsync can tell whether it
            // still applies.
            _waitingFor = Monitor.Moment;
            _problem = null;
            _problemSay = null;
            _paused = null;
            _keptLapsed = false;
            CancelRetry();

            // While Raldalio cannot be reached, no timer runs. OnConnectionChanged checks the
            // password once the connection answers.
            if (!LockCoverRules.Answers(Connection.Status)) return;

            // The local copy ties this delay to its own source. A later CancelRetry that swaps
            // _retry cannot let an old delay go on.
            var retry = _retry = new();
            _ = InvokeAsync(async () =>
            {
                try { await Task.Delay(LockCoverRules.RetryWhileAnswering, retry.Token); }
                catch (OperationCanceledException) { return; }
                if (_waiting && LockCoverRules.Answers(Connection.Status)) await CheckKeptAsync();
            });
        }

        /// <summary>
        /// Starts the keep time. When <see cref="LockCoverRules.KeepFor"/> has passed, a held
        /// answer is dropped, or a password still waiting is dropped and the user is told so.
        /// </summary>
        private void KeepFromNow()
        {
            _keptAtUtc = DateTime.UtcNow;
            CancelLapse();

            // The local copy means only this lapse is cancelled when the keep time is restarted or
            // settled.
            var lapse = _lapse = new();
            _ = InvokeAsync(async () =>
            {
                try { await Task.Delay(LockCoverRules.KeepFor, lapse.Token); }
                catch (OperationCanceledException) { return; }      // a check settled it first

                // The keep time also limits a held answer. Once it passes, the next press sends
                // the password again instead of using the stale answer.
                if (_checked is not null) { _checked = null; StateHasChanged(); return; }

                // A password that was already checked or forgotten has nothing left to lapse.
                if (!_waiting) return;
                _waiting = false;
                CancelRetry();
                LapseKept();
                StateHasChanged();
            });
        }

        /// <summary>Drops the kept password and notes that the keep time ran out.</summary>
        private void LapseKept()
        {
            ForgetTyped();
            _keptLapsed = true;
        }

        private void CancelRetry()
        {
            _retry?.Cancel();
            _retry?.Dispose();
            _retry = null;
        }

        private void CancelLapse()
        {
            _lapse?.Cancel();
            _lapse?.Dispose();
            _lapse = null;
        }

        private void StopWaiting()
        {
            // Ends every timer along with the waiting state, so no delayed retry or lapse fires
            // afterwards.
            _waiting = false;
            _paused = null;
            CancelRetry();
            CancelLapse();
        }

        /// <summary>Clears the typed password, any held answer and every message about it.</summary>
        private void ForgetTyped()
        {
            StopWaiting();
            _password = string.Empty;
            _checked = null;
            _problem = null;
            _problemSay = null;
            _keptLapsed = false;
            _unansweredWhileAnswering = 0;
            _quickProblem = null;
        }

        /// <summary>
        /// Editing the password drops a held answer, which was for the word that was in the box before.
        /// </summary>
        private void OnTyped(string value)
        {
            _password = value;
            // The held answer belonged to the text that was in the box before.
            _checked = null;
        }

        private async Task UseTenantLockAsync()
        {
            int minutes;
            // Dev mode passes zero minutes to the monitor.
            if (string.Equals(Config["DevMode:Enabled"], "true", StringComparison.OrdinalIgnoreCase))
            {
                minutes = 0;
            }
            else if (Auth.IsValraNix)
            {
                minutes = 15;
            }
            else
            {
                // A missing setting means 15 minutes. If the settings call fails, the method
                // returns and the monitor keeps whatever it had.
                try { minutes = (await Api.GetTenantSettingsAsync())?.ScreenLockMinutes ?? 15; }
                catch { return; }
            }

            Monitor.UseTenantSetting(minutes);
            // The browser module failed to load, so only the monitor's setting changes and no idle
            // watch is set up.
            if (_module is null) return;

            // The old watch was set up with the previous warning time, so it is disposed before a
            // new one is made.
            if (_watch is not null)
            {
                try { await _watch.InvokeVoidAsync("dispose"); } catch { }
                _watch = null;
            }

            // Idle locking is off, so no watch is set up. Idle reports then stop reaching the
            // monitor.
            if (Monitor.IdleLockOff) return;

            _watch = await _module.InvokeAsync<IJSObjectReference>(
                "observeIdle", _self, (int)Monitor.Durations.WarnAfter.TotalMilliseconds);
            // The component may have been disposed while observeIdle was pending. In that case the
            // new watch is disposed at once.
            await StopWatchIfGoneAsync();
        }

        /// <summary>Disposes an idle watch that was created after this component was disposed.</summary>
        private async Task StopWatchIfGoneAsync()
        {
            // The disposed flag is set before DisposeAsync awaits anything, so a watch created
            // after that point is caught here.
            if (!_disposed || _watch is null) return;
            try { await _watch.InvokeVoidAsync("dispose"); } catch { }
            _watch = null;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Any failure while setting up the browser side is ignored. The cover still works,
                // but without idle reports or stored lock times.
                try
                {
                    _self = DotNetObjectReference.Create(this);
                    _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
                    _watch = await _module.InvokeAsync<IJSObjectReference>(
                        "observeIdle", _self, (int)Monitor.Durations.WarnAfter.TotalMilliseconds);
                    await StopWatchIfGoneAsync();
                    await ReadTraceAsync();
                    await UseTenantLockAsync();
                }
                catch { }
            }

            // Runs only when the covered state flips, not on every render. While covered, the idle
            // watch is paused so it does not report again.
            if (Monitor.IsCovered && !_wasCovered)
            {
                _wasCovered = true;
                if (_watch is not null)
                {
                    try { await _watch.InvokeVoidAsync("pause"); } catch { }
                }
                if (_module is not null)
                {
                    // Focus moves to the password box, whose id matches the label in the markup.
                    try { await _module.InvokeVoidAsync("focusById", "lk-password"); } catch { }
                }
                // The quick choices are read again on every cover, because the colleague or their
                // records may have changed.
                await DecideQuickAsync();
            }
            else if (!Monitor.IsCovered && _wasCovered)
            {
                _wasCovered = false;
                if (_watch is not null)
                {
                    try { await _watch.InvokeVoidAsync("resume"); } catch { }
                }
            }
        }

        [JSInvokable]
        public Task OnIdle(double idleMs)
        {
            // Browser idle time is handed on with the current UTC time. The monitor decides
            // whether to warn or lock.
            Monitor.ReportIdle(TimeSpan.FromMilliseconds(idleMs), DateTime.UtcNow);
            return Task.CompletedTask;
        }

        private void OnChanged()
        {
            _ = InvokeAsync(() =>
            {
                var now = Monitor.Moment;
                // Whether the typed password survives a change of moment is decided by the rules,
                // comparing the moment last shown with the new one.
                if (LockCoverRules.ForgetsTyped(_shown, now)) ForgetTyped();
                _shown = now;
                StateHasChanged();
            });
        }

        /// <summary>
        /// When the session ends, unsaved drafts are flushed and the work line is fixed, the
        /// lock times are stored in the browser so they can be shown after the restart (unless
        /// Raldalio itself ended the session), and the session is logged out without waiting.
        /// </summary>
        private void OnSessionEnded()
        {
            _ = InvokeAsync(async () =>
            {
                string? said = null;

                if (Screens.On)
                {
                    // Drafts are flushed before the work line is fixed, so the line describes what
                    // was saved.
                    try { await Drafts.FlushAsync(); } catch { }
                    Monitor.WorkAtEnd(ReadWork);
                }

                var ending = Screens.On && LockCoverRules.EndedByRaldalio(Monitor.EndReason);

                try
                {
                    // The lock times are stored only when the session did not end by Raldalio's
                    // own sign-out.
                    if (_module is not null && !ending)
                    {
                        // The "O" round-trip format keeps the UTC kind, so ReadTraceAsync can
                        // parse the times back exactly. The "|" separator is what ReadTraceAsync
                        // splits on.
                        said = $"{Monitor.LockedAtUtc:O}|{Monitor.SignsOutAtUtc:O}";
                        await _module.InvokeVoidAsync("putTimeoutTrace", TraceKey, said);
                    }
                }
                catch { }

                // The logout is not awaited, so ending the session never waits on the network.
                // With no session id, there is only local state to clear.
                Guid? fence = this.Session.SessionId;
                if (fence is { } session) _ = Api.LogoutAsync(session);
                else Session.ClearSession();

                Auth.Clear();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Reads and removes the lock times stored when the last session ended, and hands them
        /// back to the monitor.
        /// </summary>
        private async Task ReadTraceAsync()
        {
            if (_module is null) return;
            var traceValue = await _module.InvokeAsync<string?>("takeTimeoutTrace", TraceKey);
            // Anything other than exactly two parts that both parse is ignored, and nothing
            // reaches the monitor.
            if (string.IsNullOrWhiteSpace(traceValue)) return;

            var parts = traceValue.Split('|');
            if (parts.Length == 2
                && DateTime.TryParse(parts[0], null, DateTimeStyles.RoundtripKind, out var lockedAt)
                && DateTime.TryParse(parts[1], null, DateTimeStyles.RoundtripKind, out var signedOutAt))
            {
                Monitor.NoteReturned(lockedAt, signedOutAt);
            }
        }

        /// <summary>
        /// What happened to the colleague's unsaved work when the session ended.
        /// </summary>
        private string ReadWork()
        {
            // If the drafts cannot be read, a general line about unsaved work is shown instead.
            try { return LockCoverRules.WorkLine(Drafts.Current); }
            catch { return "Anything typed and not saved ended with the session. Anything you had already saved is on the server and is unaffected."; }
        }

        /// <summary>
        /// Sends the password, or, when an accepted answer is being held, uses that answer.
        /// </summary>
        private Task SubmitAsync()
            => _checked is null ? SendAsync(byItself: false) : UseCheckedAsync();

        /// <summary>
        /// Holds an accepted answer so that the next press uses it.
        /// </summary>
        private void HoldForPress(LoginResponse answer)
        {
            _password = string.Empty;
            _checked = answer;
            _checkedFor = Monitor.Moment;
        }

        private async Task UseCheckedAsync()
        {
            if (_busy || _checked is not { } answer || Monitor.Identity is not { } who) return;

            // The held answer is used up by this press even when the rules below reject it. The
            // next press then sends the password again.
            _checked = null;
            CancelLapse();

            // The answer must still be within the keep time and belong to the same lock moment.
            if (!LockCoverRules.PressUsesChecked(_keptAtUtc, DateTime.UtcNow, _checkedFor, Monitor.Moment)) return;

            _busy = true;
            try
            {
                // The byItself flag is false here: this is a user press, so the result is never
                // held again.
                switch (LockCoverRules.AfterAccepted(false, Monitor.Moment))
                {
                    case AcceptedThen.Resume:
                        await ResumeAsync(answer, who);
                        break;
                    case AcceptedThen.Unlock:
                        Monitor.Unlock();
                        break;
                }
            }
            catch
            {
                _problem = "Could not check that.";
                _problemSay = "Something went wrong reaching the server. This does not count as a try.";
            }
            finally
            {
                _busy = false;
            }
        }

        private async Task SendAsync(bool byItself)
        {
            // Guards against a second send while one is in flight or waiting, against an empty
            // box, and against having nobody to check for.
            if (_busy || _waiting || _password.Length == 0 || Monitor.Identity is not { } who) return;
            if (!byItself)
            {
                // Only a user press resets the lapse notice and the unanswered count. Automatic
                // retries carry them over.
                _keptLapsed = false;
                _unansweredWhileAnswering = 0;
            }

            // While Raldalio cannot be reached, the password is kept and checked later.
            if (Screens.On && LockCoverRules.HoldsBack(Connection.Status))
            {
                WaitForRaldalio(byItself);
                return;
            }

            _busy = true;
            _problem = null;
            _problemSay = null;
            _paused = null;

            try
            {
                var response = await Api.LoginAsync(new LoginRequest(
                    Email: null,
                    DevMode: false,
                    Username: who.UserName,
                    Password: _password,
                    UserAgent: null));
                var outcome = Monitor.Answer(response, DateTime.UtcNow);
                if (outcome.Answer == UnlockAnswer.Accepted)
                {
                    // An answer that arrived by itself can be held until the user presses, rather
                    // than unlocking without a press.
                    switch (LockCoverRules.AfterAccepted(byItself, Monitor.Moment))
                    {
                        case AcceptedThen.HoldForPress:
                            HoldForPress(response);
                            break;
                        case AcceptedThen.Resume:
                            await ResumeAsync(response, who);
                            break;
                        case AcceptedThen.Unlock:
                            _password = string.Empty;
                            Monitor.Unlock();
                            break;
                    }
                    return;
                }

                if (outcome.ClearPassword) _password = string.Empty;

                if (Screens.On && LockCoverRules.KeepsWaiting(response))
                {
                    // Only unanswered tries made while the connection answered are counted. The
                    // rules use this count to decide whether to keep waiting.
                    if (LockCoverRules.Answers(Connection.Status)) _unansweredWhileAnswering++;
                    if (LockCoverRules.WaitsAgain(Connection.Status, _unansweredWhileAnswering))
                    {
                        WaitForRaldalio(byItself);
                        return;
                    }
                    // Waiting has stopped, so the keep-time lapse is no longer needed.
                    CancelLapse();
                }

                // A paused sign-in shows Raldalio's own sentence about it.
                if (Screens.On && outcome.Answer == UnlockAnswer.Paused)
                {
                    _paused = LockCoverRules.PausedSay(response.ErrorMessage);
                    // A paused sign-in shows only the paused line, not a problem.
                    return;
                }

                _problem = outcome.Problem;
                _problemSay = outcome.ProblemSay;
            }
            catch
            {
                _problem = "Could not check that.";
                _problemSay = "Something went wrong reaching the server. This does not count as a try.";
            }
            finally
            {
                _busy = false;
            }
        }

        /// <summary>
        /// Opens the colleague's organisation again after a sign-out, using the device token
        /// remembered on this device. A device that still needs a code is sent to the real
        /// sign-in page instead, as the code is not collected behind this cover.
        /// </summary>
        private async Task ResumeAsync(LoginResponse response, LockedIdentity who)
        {
            if (response.UserAccountId is not { } accountId || who.TenantId is not { } tenantId)
            {
                // Without an account or tenant, this cover cannot reopen the organisation, so the
                // app is sent to the root.
                Nav.NavigateTo("/");
                return;
            }

            // The device token remembered for this account lets the tenant open without a fresh
            // code.
            var token = await RememberedDeviceStore.ReadAsync(Js, accountId);
            var select = await Api.SelectTenantAsync(accountId,
                new SelectTenantRequest(tenantId, token, null, null, true));

            if (!select.Success && SignInCodeStep.IsStep(select))
            {
                _problem = "This device needs a code first.";
                _problemSay = "Choose Sign out instead, sign in again with your password, then type the code sent to you.";
                return;
            }

            if (!select.Success || select.SessionId is not { } session)
            {
                _problem = "Could not open that organisation.";
                _problemSay = select.ErrorMessage ?? "Signing in from the start will say why.";
                return;
            }

            // The session is set before the auth state and preferences, which load under it.
            Session.SetSession(session, accountId, who.UserName, tenantId);
            Auth.Authenticated(accountId, who.UserName ?? who.Name, response.AvailableTenants ?? [], null);
            var valraNix = ValraNixRailRules.IsValraNix(select.TenantType);
            Auth.EnteredTenant(select.TenantName ?? who.Position ?? string.Empty, valraNix);
            // Preferences and held presence alerts are loaded only for tenants that are not
            // ValraNix. ValraNix lands on its own page.
            if (!valraNix) await Prefs.LoadAsync();

            _password = string.Empty;
            Monitor.Resume(who with { TenantId = tenantId });
            await ReadTraceAsync();
            Nav.NavigateTo(valraNix ? "/organisations" : "/people");
            if (!valraNix) Presence.OpenHeld(accountId);
        }

        /// <summary>
        /// The only way off this screen without the password is to sign out.
        /// </summary>
        private async Task SignOutInsteadAsync()
        {
            // The monitor is stopped first, so no lock event arrives while the owner signs out.
            Monitor.Stop();
            await OnSignOut.InvokeAsync();
        }

        private async Task SomebodyElseAsync()
        {
            Monitor.Stop();
            await OnSignOut.InvokeAsync();
        }

        private bool _disposed;

        public async ValueTask DisposeAsync()
        {
            // Set before any await, so StopWatchIfGoneAsync can dispose a watch that finishes
            // being created afterwards.
            _disposed = true;

            Monitor.Changed -= OnChanged;
            Monitor.SessionEnded -= OnSessionEnded;
            Connection.Changed -= OnConnectionChanged;
            CancelRetry();
            CancelLapse();

            try
            {
                if (_watch is not null) await _watch.InvokeVoidAsync("dispose");
                if (_module is not null) await _module.DisposeAsync();
            }
            catch { }

            _self?.Dispose();
        }
    }
}
