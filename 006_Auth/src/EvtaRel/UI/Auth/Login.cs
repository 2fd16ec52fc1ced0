using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using EvtaRel.UI.Auth;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ComputerSignIn;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Services.OneClient;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Auth;

/// <summary>
/// Username + password, plus whatever this computer offers instead: a
/// passkey, Windows Hello or a PIN, and signing in on this computer when
/// the service is not answering.
///
/// Forgot password sends the user to /reset-password with the username
/// already filled in.
/// </summary>
[Microsoft.AspNetCore.Components.Route("/")]
public class Login : ComponentBase, IAsyncDisposable
{
    private string _username = string.Empty;
    private string _password = string.Empty;
    private bool _remember;
    private bool _busy;

    /// <summary>
    /// True while dev-connect is signing in by itself. The screen shows the
    /// shell opening rather than the form until it is done or has failed.
    /// </summary>
    private bool _devConnecting;

    private bool _hasError;

    /// <summary>
    /// True when the failure is about what was typed, so both fields are
    /// marked. False when the failure is the sentence itself and the fields
    /// stay as they are.
    /// </summary>
    private bool _errorMarksFields;
    private string _errorTitle = string.Empty;
    private string _errorBody = string.Empty;
    private UpdateGate? _gate;

    /// <summary>
    /// The username last remembered on this computer, kept in the browser's
    /// localStorage.
    /// </summary>
    private const string RememberedUserKey = "evtarel.rememberedUsername";

    [Inject] private OneClientState OneClient { get; set; } = null!;
    [Inject] private OneClientShiftStart ShiftStart { get; set; } = null!;
    [Inject] private ViewAsState ViewAs { get; set; } = null!;
    [Inject] private PasskeyFlow Passkeys { get; set; } = null!;
    [Inject] private ComputerSignInFlow Quick { get; set; } = null!;
    [Inject] private FormFactor Form { get; set; } = null!;

    [Inject] private OfflineSignInFlow Offline { get; set; } = null!;
    [Inject] private PersonalPreferences Prefs { get; set; } = null!;

    [Inject] private IUpdateService Updates { get; set; } = null!;
    [Inject] private Microsoft.Extensions.Configuration.IConfiguration Config { get; set; } = null!;
    [Inject] private Raldalio.Client.ISessionStorage Session { get; set; } = null!;

    [Inject] private ApiEndpoint Endpoint { get; set; } = null!;

    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Inject] private NavigationManager Nav { get; set; } = null!;

    [Inject] private AuthFlow Auth { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Why the last sign-in from this computer's buttons did not open the
    /// app, if it did not. Cleared when this computer has no choices for the
    /// username in the box.
    /// </summary>
    private string? _quickProblem;
    private ComputerSignInChoices _quick = ComputerSignInChoices.None;

    /// <summary>Which one of this computer's buttons has a call on the way.</summary>
    private Guid? _quickBusy;

    /// <summary>
    /// True once a sign-in from this computer's buttons has opened and the
    /// app is on its way; the shell-opening screen covers the form until the
    /// page changes.
    /// </summary>
    private bool _quickOpening;

    /// <summary>True when this computer offers signing in with a passkey.</summary>
    private bool _passkey;

    /// <summary>True while a passkey sign-in is under way.</summary>
    private bool _passkeyBusy;

    /// <summary>
    /// True once the page has been disposed, so a late answer from the
    /// passkey box opens nothing.
    /// </summary>
    private bool _left;

    /// <summary>
    /// What this computer offers when the server is not answering.
    /// Null while there is nothing offered.
    /// </summary>
    private OfflineSignInDecision? _offer;
    private string? _offerProblem;
    private bool _offerBusy;

    /// <summary>Why this person was sent back here, spoken once.</summary>
    private string? _ended;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "auth-root");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "auth-body");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "auth-col");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "auth-brand");
        builder.OpenComponent<DsBrandLockup>(8);
        builder.AddComponentParameter(9, "Stacked", true);
        builder.AddComponentParameter(10, "Caption", "Sign in to continue");
        builder.CloseComponent();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_ended))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "auth-card");
            builder.AddAttribute(13, "role", "status");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "auth-head");
            builder.OpenElement(16, "h1");
            builder.AddContent(17, "Offline sign-in has ended");
            builder.CloseElement();
            builder.OpenElement(18, "p");
            builder.AddContent(19, _ended);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The card also shows when there is only a problem and no buttons, so the reason for a
        // failed attempt stays visible after the choices are gone.
        if (_quick.Any || _quickProblem is not null || _passkey)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "auth-card");

            if (!string.IsNullOrEmpty(_quickProblem))
            {
                builder.OpenComponent<DsStateInlineError>(22);
                builder.AddComponentParameter(23, "Title", "Not signed in");
                builder.AddComponentParameter(24, "Message", _quickProblem);
                builder.CloseComponent();
            }

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "auth-quick");

            if (_passkey)
            {
                builder.OpenComponent<DsButtonPrimary>(27);
                builder.AddComponentParameter(28, "Label", "Sign in with a passkey");
                builder.AddComponentParameter(29, "Size", "form");
                builder.AddComponentParameter(30, "FullWidth", true);
                builder.AddComponentParameter(31, "Busy", _passkeyBusy);
                // Every sign-in button is disabled while any other sign-in is in flight, matching
                // the guards at the top of each handler.
                builder.AddComponentParameter(32, "Disabled", _passkeyBusy || _quickBusy is not null || _busy);
                builder.AddComponentParameter(33, "OnClick",
                    EventCallback.Factory.Create(this, () => PasskeySignInAsync(false)));
                builder.CloseComponent();
            }

            var hello = _quick.Hello;
            if (hello is not null)
            {
                builder.OpenComponent<DsButtonPrimary>(34);
                builder.AddComponentParameter(35, "Label", "Sign in with Windows Hello");
                builder.AddComponentParameter(36, "Size", "form");
                builder.AddComponentParameter(37, "FullWidth", true);
                builder.AddComponentParameter(38, "Busy", _quickBusy == hello.Id);
                builder.AddComponentParameter(39, "Disabled", _quickBusy is not null || _busy);
                builder.AddComponentParameter(40, "OnClick",
                    EventCallback.Factory.Create(this, () => QuickSignInAsync(hello)));
                builder.CloseComponent();
            }

            var pin = _quick.Pin;
            if (pin is not null)
            {
                // PIN is the main button only when Windows Hello is absent. When both exist, Hello
                // is primary and PIN becomes the outline alternative.
                if (_quick.Hello is null)
                {
                    builder.OpenComponent<DsButtonPrimary>(41);
                    builder.AddComponentParameter(42, "Label", "Sign in with your PIN");
                    builder.AddComponentParameter(43, "Size", "form");
                    builder.AddComponentParameter(44, "FullWidth", true);
                    builder.AddComponentParameter(45, "Busy", _quickBusy == pin.Id);
                    builder.AddComponentParameter(46, "Disabled", _quickBusy is not null || _busy);
                    builder.AddComponentParameter(47, "OnClick",
                        EventCallback.Factory.Create(this, () => QuickSignInAsync(pin)));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<DsButtonOutlinePrimary>(48);
                    builder.AddComponentParameter(49, "Label", "Sign in with your PIN");
                    builder.AddComponentParameter(50, "Disabled", _quickBusy is not null || _busy);
                    builder.AddComponentParameter(51, "OnClick",
                        EventCallback.Factory.Create(this, () => QuickSignInAsync(pin)));
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();

            if (_quick.Any || _passkey)
            {
                builder.OpenElement(52, "p");
                builder.AddAttribute(53, "class", "auth-note");
                builder.AddContent(54, "Or sign in with your password");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        var note = _quick.Note;
        if (!string.IsNullOrEmpty(note))
        {
            builder.OpenElement(55, "p");
            builder.AddAttribute(56, "class", "auth-note");
            builder.AddAttribute(57, "role", "status");
            builder.AddContent(58, note);
            builder.CloseElement();
        }

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "auth-card");

        if (_hasError)
        {
            builder.OpenComponent<DsStateInlineError>(61);
            builder.AddComponentParameter(62, "Title", _errorTitle);
            builder.AddComponentParameter(63, "Message", _errorBody);
            builder.CloseComponent();
        }

        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "auth-fields");
        // The fields fade to 0.55 opacity while busy. FieldState separately marks them disabled.
        builder.AddAttribute(66, "style", "opacity:" + (_busy ? "0.55" : "1"));

        builder.OpenComponent<DsFormField>(67);
        builder.AddComponentParameter(68, "Label", "Username");
        builder.AddComponentParameter(69, "For", "login-username");
        builder.AddComponentParameter(70, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<DsInputText>(0);
            field.AddComponentParameter(1, "Id", "login-username");
            field.AddComponentParameter(2, "Value", _username);
            field.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, UsernameChanged));
            field.AddComponentParameter(4, "Placeholder", "Your Raldalio username");
            // "webauthn" in autocomplete lets the browser offer passkeys from the username field's
            // autofill. It is added only when this computer offers passkeys.
            field.AddComponentParameter(5, "AutoComplete", _passkey ? "username webauthn" : "username");
            field.AddComponentParameter(6, "State", FieldState);
            field.AddComponentParameter(7, "OnEnter", EventCallback.Factory.Create(this, SignInAsync));
            field.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<DsFormField>(71);
        builder.AddComponentParameter(72, "Label", "Password");
        builder.AddComponentParameter(73, "For", "login-password");
        builder.AddComponentParameter(74, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<DsInputText>(0);
            field.AddComponentParameter(1, "Id", "login-password");
            field.AddComponentParameter(2, "Type", "password");
            field.AddComponentParameter(3, "Reveal", true);
            field.AddComponentParameter(4, "Value", _password);
            field.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _password = v));
            field.AddComponentParameter(6, "State", FieldState);
            field.AddComponentParameter(7, "OnEnter", EventCallback.Factory.Create(this, SignInAsync));
            field.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "auth-row");
        builder.OpenComponent<DsInputCheckbox>(77);
        builder.AddComponentParameter(78, "Label", "Remember me");
        builder.AddComponentParameter(79, "Checked", _remember);
        builder.AddComponentParameter(80, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnRememberChanged));
        builder.CloseComponent();
        builder.OpenComponent<DsButtonTextPrimary>(81);
        builder.AddComponentParameter(82, "Label", "Forgot password");
        builder.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create(this, ForgotPassword));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<DsButtonPrimary>(84);
        builder.AddComponentParameter(85, "Label", "Sign in");
        builder.AddComponentParameter(86, "Size", "form");
        builder.AddComponentParameter(87, "FullWidth", true);
        builder.AddComponentParameter(88, "Busy", _busy);
        builder.AddComponentParameter(89, "Disabled", !CanSignIn);
        builder.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create(this, SignInAsync));
        builder.CloseComponent();

        builder.OpenElement(91, "div");
        builder.AddAttribute(92, "class", "auth-row sp-cancel");
        builder.AddMarkupContent(93, "<span class=\"sp-foot\">New to Raldalio?</span>");
        builder.OpenComponent<DsButtonTextPrimary>(94);
        builder.AddComponentParameter(95, "Label", "Set up your account");
        builder.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create(this, SetUpAccount));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        var offer = _offer;
        if (offer is not null && offer.Choice == OfflineSignInChoice.Offer)
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "auth-card");
            builder.AddAttribute(99, "role", "status");
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "auth-head");
            builder.AddMarkupContent(102, "<h1>Raldalio is not answering</h1>");
            builder.OpenElement(103, "p");
            builder.AddContent(104, offer.Sentence);
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrEmpty(_offerProblem))
            {
                builder.OpenComponent<DsStateInlineError>(105);
                builder.AddComponentParameter(106, "Title", "Offline sign-in did not open");
                builder.AddComponentParameter(107, "Message", _offerProblem);
                builder.CloseComponent();
            }

            builder.OpenComponent<DsButtonPrimary>(108);
            builder.AddComponentParameter(109, "Label", "Sign in on this computer");
            builder.AddComponentParameter(110, "Size", "form");
            builder.AddComponentParameter(111, "FullWidth", true);
            builder.AddComponentParameter(112, "Busy", _offerBusy);
            builder.AddComponentParameter(113, "Disabled", _offerBusy || _busy);
            builder.AddComponentParameter(114, "OnClick", EventCallback.Factory.Create(this, SignInHereAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (offer is not null && offer.Choice == OfflineSignInChoice.Explain)
        {
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "auth-card");
            builder.AddAttribute(117, "role", "status");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "auth-head");
            builder.OpenElement(120, "p");
            builder.AddContent(121, offer.Sentence);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "class", "auth-foot");
        builder.OpenElement(124, "span");
        builder.AddAttribute(125, "class", "auth-version");
        builder.AddContent(126, VersionLine);
        builder.CloseElement();
        builder.OpenComponent<DsButtonTextPrimary>(127);
        builder.AddComponentParameter(128, "Label", "Support");
        builder.AddComponentParameter(129, "OnClick", EventCallback.Factory.Create(this, ShowHelp));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(130, "p");
        builder.AddAttribute(131, "class", "auth-parent");
        builder.OpenComponent<ParentMark>(132);
        builder.CloseComponent();
        builder.CloseElement();

        // Any non-production endpoint names its host here, so sign-ins against a test service are
        // visible on screen.
        if (!Endpoint.IsProduction)
        {
            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "auth-endpoint");
            builder.AddContent(135, "Signing in against ");
            builder.AddContent(136, Endpoint.Host);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<UpdateGate>(137);
        builder.AddComponentParameter(138, "Opening", true);
        builder.AddComponentReferenceCapture(139, value => _gate = (UpdateGate)value);
        builder.CloseComponent();

        // The shell-opening overlay is drawn last so it sits over the whole sign-in screen for
        // dev-connect and for quick sign-ins that have opened.
        if (_devConnecting || _quickOpening)
        {
            builder.OpenComponent<ShellOpening>(140);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private string VersionLine => "Version " + Updates.CurrentVersion;

    protected override async Task OnInitializedAsync()
    {
        // Dev-connect signs in by itself; see DevConnectRequested. Anything
        // else, including a production build, sits at the form.
        _devConnecting = DevConnectRequested;

        try
        {
            // A saved name both fills the box and ticks Remember me, so unticking later clears the
            // stored value.
            var saved = await Js.InvokeAsync<string?>("localStorage.getItem", RememberedUserKey);
            if (!string.IsNullOrWhiteSpace(saved))
            {
                _username = saved;
                _remember = true;
            }
        }
        catch
        {
            // localStorage is unavailable (private browsing, or prerendering
            // before the interop is live) — start blank rather than failing.
        }

        // TakeEnded hands the reason over once. A later visit to this page shows nothing unless
        // offline sign-in has ended again.
        _ended = Offline.TakeEnded();

        if (!DevConnectRequested)
        {
            // Dev-connect signs in on its own; no passkey box is raised for it.
            _ = DecidePasskeyAsync();
        }

        // At start only one lookup runs. Dev-connect wins. Otherwise quick choices are preferred
        // to the offline offer, and both need a remembered username, because an empty box has
        // nothing to look up.
        if (DevConnectRequested)
            await DevConnectAsync();
        else if (Quick.IsOn && !string.IsNullOrWhiteSpace(_username))
            _ = DecideQuickAsync();
        else if (Offline.IsOn && !string.IsNullOrWhiteSpace(_username))
            _ = DecideOfferAsync();
    }

    /// <summary>
    /// Fired on every keystroke; asks again what this computer offers for the
    /// new username.
    /// </summary>
    private void UsernameChanged(string value)
    {
        _username = value;

        if (Quick.IsOn)
            _ = DecideQuickAsync();
    }

    /// <summary>
    /// What this computer remembers for the username in the box. An answer
    /// for a username that has since changed is dropped.
    /// </summary>
    private async Task DecideQuickAsync()
    {
        // The username is captured before the await so the answer can be matched against what is
        // in the box once it arrives. Typing "ann" then "anna" quickly can finish the "ann" lookup
        // last, and without this check it would overwrite the choices for "anna".
        var asked = _username;
        var choices = await Quick.ChoicesAsync(asked);

        if (!string.Equals(asked, _username, StringComparison.Ordinal))
            return;

        // An unchanged answer skips the redraw. Since this runs on every keystroke, most calls end
        // here.
        if (choices == _quick)
            return;

        _quick = choices;

        // A problem from an earlier attempt only makes sense while there are buttons to retry
        // with. With no choices for this username, the problem is cleared so the card can
        // disappear.
        if (!choices.Any)
            _quickProblem = null;

        // This may finish outside the renderer's context because it was started without being
        // awaited, so the redraw is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task QuickSignInAsync(ComputerSignInRecord record)
    {
        // Only one sign-in from this computer's buttons, or a password sign-in, may be under way
        // at a time. A second click while one is pending is ignored.
        if (_quickBusy is not null || _busy)
            return;

        _quickBusy = record.Id;
        _quickProblem = null;
        _hasError = false;

        var movedOn = false;

        // Any session already held is ended before the new one opens, so both do not stay live on
        // the server.
        EndHeldSession();

        try
        {
            var result = await Quick.SignInAsync(record);

            switch (result.Ending)
            {
                case ComputerSignInEnding.Opened when result.Opened is { } opened:
                    // The flag is set before the awaits below so the shell-opening screen covers
                    // the form while the tenant is entered and the destination worked out.
                    _quickOpening = true;
                    // The server's name is preferred, with the stored record's name as the
                    // fallback. The name kept in localStorage is this one, not the text in the
                    // box.
                    var name = opened.SignInName ?? record.SignInName;

                    // Authenticated comes before EnteredTenant, and both come before
                    // TenantEntry.FinishAsync, which runs with the signed-in person and tenant
                    // already set.
                    Auth.Authenticated(opened.UserAccountId, name, opened.Tenants);
                    Auth.EnteredTenant(opened.TenantName ?? record.TenantName ?? string.Empty);

                    if (_remember)
                    {
                        try
                        {
                            await Js.InvokeVoidAsync("localStorage.setItem", RememberedUserKey, name);
                        }
                        catch
                        {
                            // As above - nothing to remember it on here.
                        }
                    }

                    var dest = await TenantEntry.FinishAsync(ViewAs, Prefs, ShiftStart, OneClient);

                    _password = string.Empty;
                    movedOn = true;
                    Nav.NavigateTo(dest);
                    break;

                case ComputerSignInEnding.SendAway:
                    // Stale - say why and ask again what this computer offers.
                    _quickProblem = result.Sentence;
                    // The stored choices have just proved stale, so they are fetched again for the
                    // current username and the buttons reflect what is left.
                    _quick = await Quick.ChoicesAsync(_username);
                    break;

                case ComputerSignInEnding.NotOffered:
                    break;

                default:
                    _quickProblem = result.Sentence;
                    break;
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
        {
            _quickProblem = "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";
        }
        finally
        {
            // After a successful navigation the busy and opening flags stay set, so the buttons do
            // not re-enable and the shell screen stays up until the page changes.
            if (!movedOn)
            {
                _quickBusy = null;
                _quickOpening = false;
            }
        }
    }

    // ── Passkeys ────────────────────────────────────────────────────────

    /// <summary>
    /// Shows the passkey button when this computer offers it, then prepares
    /// the system box. While another sign-in is under way the box is only
    /// waited on; otherwise a quiet passkey sign-in starts.
    /// </summary>
    private async Task DecidePasskeyAsync()
    {
        // When passkeys are not offered, the button never appears and no box is prepared.
        if (!await Passkeys.OffersSignInAsync())
            return;

        _passkey = true;
        await InvokeAsync(StateHasChanged);

        // Preparing the box can take a while, so the page may have been left by the time it
        // returns. The _left check below stops anything further from starting.
        await Passkeys.PrepareSignInAsync();

        if (_left)
            return;

        // This is checked after the await, because a password or quick sign-in may have started
        // while the box was being prepared.
        if (_busy || _quickBusy is not null)
            // Another sign-in is already under way, so no second prompt is
            // raised on top of it.
            WaitOnBoxAsync();
        else
            await InvokeAsync(async () =>
            {
                await PasskeySignInAsync(true);
                StateHasChanged();
            });
    }

    private async Task WaitOnBoxAsync()
    {
        if (_left)
            return;

        try
        {
            // EndHeldSession is handed to the flow as a callback, so any held session is ended
            // through it rather than before the box opens.
            var result = await Passkeys.SignInFromBoxAsync(false, EndHeldSession);

            // A box dismissed with nothing chosen comes back as NotOffered and changes nothing on
            // screen.
            if (_left || result.Ending == ComputerSignInEnding.NotOffered)
                return;

            await InvokeAsync(async () =>
            {
                // Redraw only when the app did not open, so the sentence shows.
                if (!await EnterWithPasskeyAsync(result))
                    StateHasChanged();
            });
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
        {
            if (_left)
                return;

            _quickProblem = "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";
            await InvokeAsync(StateHasChanged);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The flag is set before the box is stopped, so a result that arrives while stopping is
        // ignored by the _left checks.
        _left = true;
        await Passkeys.StopBoxAsync();
    }

    private async Task PasskeySignInAsync(bool quiet)
    {
        // The same one-at-a-time rule as the quick buttons. A quiet start that finds another
        // sign-in under way does nothing.
        if (_passkeyBusy || _busy || _quickBusy is not null)
            return;

        _passkeyBusy = true;
        _quickProblem = null;
        _hasError = false;

        var movedOn = false;

        try
        {
            // quiet is true only for the automatic start from DecidePasskeyAsync; the button
            // passes false.
            movedOn = await EnterWithPasskeyAsync(await Passkeys.SignInAsync(quiet));
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
        {
            _quickProblem = "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";
        }
        finally
        {
            // As for quick sign-in, a passkey that opened the app leaves the button busy until the
            // page changes.
            if (!movedOn)
                _passkeyBusy = false;
        }
    }

    /// <summary>Returns true when the way into the app actually started.</summary>
    private async Task<bool> EnterWithPasskeyAsync(ComputerSignInResult result)
    {
        var movedOn = false;

        try
        {
            switch (result.Ending)
            {
                case ComputerSignInEnding.Opened when result.Opened is { } opened:
                    // A passkey answer may carry no name; the text in the box is used then, and
                    // that is what gets remembered.
                    var name = opened.SignInName ?? _username;

                    Auth.Authenticated(opened.UserAccountId, name, opened.Tenants);
                    // Unlike the quick path, there is no stored record to fall back on, so a
                    // missing tenant name becomes empty.
                    Auth.EnteredTenant(opened.TenantName ?? string.Empty);

                    if (_remember)
                    {
                        try
                        {
                            await Js.InvokeVoidAsync("localStorage.setItem", RememberedUserKey, name);
                        }
                        catch
                        {
                        }
                    }

                    var dest = await TenantEntry.FinishAsync(ViewAs, Prefs, ShiftStart, OneClient);

                    _password = string.Empty;
                    movedOn = true;
                    Nav.NavigateTo(dest);
                    break;

                case ComputerSignInEnding.NotOffered:
                    // Nothing more to say and nothing left to do.
                    break;

                default:
                    _quickProblem = result.Sentence;
                    break;
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
        {
            _quickProblem = "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";
        }

        return movedOn;
    }

    // ── Offline ─────────────────────────────────────────────────────────

    /// <summary>
    /// What this computer offers for the username in the box when the
    /// service is not answering. An answer for a username that has since
    /// changed is dropped.
    /// </summary>
    private async Task DecideOfferAsync()
    {
        var userName = _username;
        var decision = await Offline.DecideAsync(userName);

        // As in DecideQuickAsync, a decision for a username that has since changed is dropped.
        if (!string.Equals(userName, _username, StringComparison.Ordinal))
            return;

        _offer = decision;
        // A new decision clears the problem from the previous offer, since that problem referred
        // to it.
        _offerProblem = null;

        await InvokeAsync(StateHasChanged);
    }

    private async Task SignInHereAsync()
    {
        var offer = _offer;
        // An offer that is not of the Offer kind has no button drawn. This guard covers only a
        // missing offer or a click already in flight.
        if (offer is null || _offerBusy)
            return;

        _offerBusy = true;
        _offerProblem = null;
        _hasError = false;

        try
        {
            // The username sent is the box text as it stands now, which may differ from the one
            // the offer was decided for.
            var result = await Offline.SignInAsync(offer, _username);

            switch (result.Ending)
            {
                case OfflineSignInEnding.Opened:
                    _password = string.Empty;
                    // Preferences are loaded before navigating so the first offline page already
                    // has them, as dev-connect does.
                    await Prefs.LoadAsync();
                    Nav.NavigateTo("/people");
                    break;

                case OfflineSignInEnding.SomethingWentWrong:
                    _offerProblem = result.Sentence;
                    break;
            }
        }
        finally
        {
            // Unlike the other flows, busy is reset even after opening. Navigation away takes the
            // button with it.
            _offerBusy = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Once, not on every render.
        if (!firstRender || _gate is null)
            return;

        // _gate is set by the reference capture during the first render, which is why the gate
        // runs here and not in OnInitializedAsync.
        await _gate.RunAsync();
    }

    /// <summary>
    /// The three conditions for dev-connect, and only the composite counts:
    /// the startup variable, DevMode switched on, and a bypass email to sign
    /// in with.
    /// </summary>
    private bool DevConnectRequested =>
        Environment.GetEnvironmentVariable("EVTAREL_STARTUP") == "dev-connect"
        && string.Equals(Config["DevMode:Enabled"], "true", StringComparison.OrdinalIgnoreCase)
        && !string.IsNullOrWhiteSpace(Config["DevMode:BypassEmail"]);

    private async Task DevConnectAsync()
    {
        // Non-null is guaranteed here, because DevConnectRequested has already required a
        // non-blank BypassEmail.
        var email = Config["DevMode:BypassEmail"]!;
        // The box shows the bypass email so a refusal shown below is read against the account that
        // was tried.
        _username = email;
        _busy = true;
        _hasError = false;

        // Stays false until the app is about to open; otherwise the form
        // comes back in the finally block.
        var opened = false;

        EndHeldSession();

        try
        {
            // Only the email and the DevMode flag are sent; no password is typed or sent on this
            // path.
            var login = await Api.LoginAsync(new LoginRequest(Email: email, DevMode: true));
            if (!login.Success || login.UserAccountId is not { } accountId)
            {
                ShowError(
                    "Dev connect was refused",
                    login.ErrorMessage ?? "The server did not accept the DevMode sign-in.");
                return;
            }

            var tenants = login.AvailableTenants ?? new List<TenantDto>();
            if (tenants.Count == 0)
            {
                ShowError("This account has no organisations", "Dev connect signed in, but there is nothing to open.");
                return;
            }

            // Which organisation to open: EVTAREL_DEV_TENANT names one by
            // name or id; unset opens the first the server lists.
            var wanted = Environment.GetEnvironmentVariable("EVTAREL_DEV_TENANT");
            // Matching is case-insensitive on the name or on the id's text. For example, "acme"
            // picks a tenant named "ACME", and the id's string form picks it too. No match at all
            // is treated as an error, not as the first tenant.
            var tenant = string.IsNullOrWhiteSpace(wanted)
                ? tenants[0]
                : tenants.FirstOrDefault(t =>
                    string.Equals(t.Name, wanted, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(t.Id.ToString(), wanted, StringComparison.OrdinalIgnoreCase));
            if (tenant is null)
            {
                ShowError("No organisation called " + wanted,
                    "EVTAREL_DEV_TENANT names an organisation this account cannot open.");
                return;
            }

            // Dev-connect enters the tenant itself, while a password sign-in stops at /tenants for
            // the person to choose.
            var selected = await Api.SelectTenantAsync(accountId, new SelectTenantRequest(tenant.Id, null, null, null, true));
            if (!selected.Success || selected.SessionId is not { } sessionId)
            {
                ShowError("Could not open " + tenant.Name, selected.ErrorMessage ?? "The server would not open this organisation.");
                return;
            }

            // Client-side session, as entering an organisation sets it.
            Auth.Authenticated(accountId, email, tenants);
            // The client-side session is set here directly, since the usual tenant page is
            // skipped.
            Session.SetSession(sessionId, accountId, email, tenant.Id);
            Auth.EnteredTenant(selected.TenantName ?? tenant.Name);

            // What this person has chosen for themselves, as after any
            // sign-in.
            await Prefs.LoadAsync();

            opened = true;

            // Lands on /people rather than /tenants, or on the page path
            // EVTAREL_DEV_ROUTE names when it holds one.
            var route = Environment.GetEnvironmentVariable("EVTAREL_DEV_ROUTE");
            // Only a path starting with "/" and longer than one character is used. "/rota" is
            // honoured, while "/" alone or "rota" falls back to /people.
            Nav.NavigateTo(
                route is { Length: > 1 } r && r.StartsWith('/') ? r : "/people");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
        {
            ShowError("Cannot reach the Raldalio service", "Dev connect sent nothing. Is the local API running?");
        }
        finally
        {
            // Any refusal or failure brings the form back and removes the shell-opening screen, so
            // the error is visible.
            if (!opened)
            {
                _busy = false;
                _devConnecting = false;
            }
        }
    }

    private async Task OnRememberChanged(bool value)
    {
        _remember = value;
        // Unticking forgets the stored name at once. Ticking stores nothing until a sign-in
        // succeeds.
        if (!value)
        {
            try
            {
                await Js.InvokeVoidAsync("localStorage.removeItem", RememberedUserKey);
            }
            catch
            {
                // see RememberedUserKey — ignore, we're just clearing it.
            }
        }
    }

    /// <summary>
    /// A session already held — what coming back to the sign-in screen means
    /// once someone has been in and left — is ended before a new one is
    /// opened. Left alone, every sign-in leaves the previous session
    /// untouched on the server, and they accumulate.
    /// </summary>
    private void EndHeldSession()
    {
        // The logout is not awaited, so the new sign-in does not wait on it and any failure of it
        // goes unseen here.
        if (Session.SessionId is { } existing)
            _ = Api.LogoutAsync(existing);
    }

    /// <summary>
    /// The username must hold a non-blank character. The password only needs length, so a password
    /// of spaces still enables Sign in.
    /// </summary>
    private bool CanSignIn =>
        !_busy && !string.IsNullOrWhiteSpace(_username) && _password.Length > 0;

    /// <summary>
    /// The state both input fields show: "error" when the failure marks the
    /// fields, "disabled" while a sign-in is under way, "rest" otherwise.
    /// </summary>
    private string FieldState =>
        _hasError && _errorMarksFields ? "error" : _busy ? "disabled" : "rest";

    private async Task SignInAsync()
    {
        if (!CanSignIn)
            return;

        _busy = true;
        _hasError = false;

        var movedOn = false;

        EndHeldSession();

        try
        {
            // The username is trimmed before sending, but the password is sent exactly as typed.
            var response = await Api.LoginAsync(new LoginRequest(
                Email: null,
                DevMode: false,
                Username: _username.Trim(),
                Password: _password));

            if (!response.Success || response.UserAccountId is null)
            {
                // A connection failure starts the offline decision alongside the error, so the
                // offer card can appear under the message.
                if (response.IsConnectionError && Offline.IsOn)
                    _ = DecideOfferAsync();

                ShowError(
                    SignInRefusalWords.LoginTitle(response),
                    SignInRefusalWords.LoginSays(response),
                    SignInRefusalWords.MarksFields(response));
                return;
            }

            // A missing list is treated the same as an empty one.
            var tenants = response.AvailableTenants ?? new List<TenantDto>();
            if (tenants.Count == 0)
            {
                // Nowhere to route the user. We'd rather say so than strand
                // them on the tenant page with no organisations to pick from.
                ShowError("This account has no organisations",
                    "Sign in works, but there is nothing to open. Contact your administrator.");
                return;
            }

            if (_remember)
            {
                try
                {
                    await Js.InvokeVoidAsync("localStorage.setItem", RememberedUserKey, _username.Trim());
                }
                catch
                {
                    // As above — we never break sign-in over a preference.
                }
            }

            // This is checked before the normal path, so a forced password change never reaches
            // /tenants.
            if (response.MustChangePassword)
            {
                // The password has to be changed first. The current one is
                // handed on so the new one can be set without signing in again.
                Auth.Authenticated(response.UserAccountId.Value, _username.Trim(), tenants, _password);
                // The password is cleared from this page once it has been handed to Auth.
                _password = string.Empty;
                movedOn = true;
                Nav.NavigateTo("/set-password");
                return;
            }

            Auth.Authenticated(response.UserAccountId.Value, _username.Trim(), tenants);
            _password = string.Empty;
            movedOn = true;
            // A password sign-in lands on /tenants to choose an organisation. The quick, passkey
            // and dev-connect paths have already entered one.
            Nav.NavigateTo("/tenants");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
        {
            // Cannot reach the server, or the request timed out.
            ShowError(
                "Cannot reach the Raldalio service",
                "Nothing was sent. Check your connection and try again.");
        }
        finally
        {
            // On the normal path _busy stays true while the page changes, so
            // the form does not re-enable on the way out.
            if (!movedOn)
                _busy = false;
        }
    }

    /// <summary>
    /// By default the fields are marked. Callers that are not about the typed values pass false.
    /// </summary>
    private void ShowError(string title, string body, bool marksFields = true)
    {
        _errorTitle = title;
        _errorBody = body;
        _hasError = true;
        _errorMarksFields = marksFields;
    }

    // ── Support actions ─────────────────────────────────────────────────
    private void ShowHelp() =>
        ShowError(
            "Ask your coordinator",
            "Your coordinator can help with signing in. To choose a new password yourself, use Forgot password.");

    private void SetUpAccount() => Nav.NavigateTo("/set-up");

    private void ForgotPassword()
    {
        // The reset page starts with the username already filled in.
        Auth.ForgotName = _username.Trim();
        Nav.NavigateTo("/reset-password");
    }
}
