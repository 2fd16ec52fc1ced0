using EvtaRel.UI.Components;
using EvtaRel.UI.Services.ComputerSignIn;
using EvtaRel.UI.Services.OneClient;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using Raldalio.Client.ValraNix;

using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
namespace EvtaRel.UI.Auth;

/// <summary>
/// The organisation picker: the account's organisations as large option cards, with a
/// straight-through shortcut for accounts with exactly one. When an organisation asks for
/// its own sign-in code, that code step takes the page instead. At the end of the page,
/// below a rule, sits what does not belong to the sign-in at all: the version line and the
/// Support link.
/// Plates 6.2 (page), 6.3 (tenant option) and 6.7 (sign-in with a code) of <c>ui-states.html</c>.
/// </summary>
// Name-only routes. Constraint-typed segments (`{*rest}`) on a .razor page force the
// dev-only constraint-validation builder in the generated component, which pulls
// Blazor.Diagnostics into the publish build (ILLink IL2060). Boolean/enum params like
// `choose` are fine on name-only routes.
[Route("/tenants")]
public class TenantSelect : ComponentBase
{
    // --- demo states: ?open={id} and/or ?choose=true ---
    [SupplyParameterFromQuery(Name = "open")] public string? Open { get; set; }
    [SupplyParameterFromQuery(Name = "choose")] public bool Choose { get; set; }

    /// <summary>Entered from an organisation that is already open, through the Home switcher
    /// list or the avatar menu: the sign-in then arrives in the same app instead of starting
    /// one. From the start page itself nothing changes.</summary>
    private bool _fromShell;

    private string Subhead =>
        $"Your account has access to {Auth.Tenants.Count}. Choosing one opens it straight away.";

    private static string VersionLine => "Version " + (typeof(TenantSelect).Assembly
        .GetName().Version?.ToString(3) ?? "dev");

    /// <summary>errorTitle / errorBody from plate 6.3B.</summary>
    private string _errorTitle = string.Empty;
    private string _errorBody = string.Empty;
    /// <summary>Every organisation change is its own trip through the server: which one is
    /// in progress and a line for the overlay that covers it until it has arrived.</summary>
    private bool _showChoice;
    private string? _opening;
    private SignInCodeStep? _code;
    private Guid? _enteringId;
    private bool _remember;
    private bool _hasError;

    private string RememberedKey => "evtarel.tenant." + Auth.UserAccountId;

    /// <summary>Quicker sign-ins live here — this is the step every device has to pass — but
    /// the feature is off until the PIN lock is: a device that never had a lock would then be
    /// left with nothing to keep them out.</summary>
    [Inject] private PasskeyFlow Passkeys { get; set; } = default!;
    [Inject] private ComputerSignInFlow Quick { get; set; } = default!;
    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private PersonalPreferences Prefs { get; set; } = default!;
    /// <summary>Resolved lazily, for the save queue: nothing is queued in a browser.</summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private ISessionStorage Session { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private OneClientState OneClient { get; set; } = default!;
    [Inject] private OneClientShiftStart ShiftStart { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_opening is not null)
        {
            builder.OpenComponent<ShellOpening>(0);
            builder.AddComponentParameter(1, "Label", _opening);
            builder.CloseComponent();
        }

        // The organisation asks for its own code: the code step takes the page.
        if (_code is { } step)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "auth-root");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "auth-body");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "auth-col");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "auth-brand");
            builder.OpenComponent<DsBrandLockup>(10);
            builder.AddComponentParameter(11, "Stacked", true);
            builder.AddComponentParameter(12, "Caption", step.Title);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "auth-card");

            if (step.Trouble is { } trouble)
            {
                builder.OpenComponent<DsStateInlineError>(16);
                builder.AddComponentParameter(17, "Title", "Could not reach Raldalio");
                builder.AddComponentParameter(18, "Message", trouble);
                builder.CloseComponent();
            }

            if (step.SaysIsBad && step.CodeError is null)
            {
                builder.OpenComponent<DsStateInlineError>(19);
                builder.AddComponentParameter(20, "Title", step.Title);
                builder.AddComponentParameter(21, "Message", step.Says);
                builder.CloseComponent();
            }
            else if (step.CodeError is null)
            {
                builder.OpenElement(22, "p");
                builder.AddAttribute(23, "class", "sp-why");
                builder.AddAttribute(24, "role", "status");
                builder.AddContent(25, step.Says);
                builder.CloseElement();
            }

            if (step.Waiting)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "auth-fields");
                builder.AddAttribute(28, "style", "opacity:" + (step.Busy ? "0.55" : "1"));

                builder.OpenComponent<DsFormField>(29);
                builder.AddComponentParameter(30, "Label", "Code");
                builder.AddComponentParameter(31, "For", "sc-code");
                builder.AddComponentParameter(32, "Error", step.CodeError);
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<DsInputText>(34);
                    field.AddComponentParameter(35, "Id", "sc-code");
                    field.AddComponentParameter(36, "Value", step.Code);
                    field.AddComponentParameter(37, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, step.TypeCode));
                    field.AddComponentParameter(38, "State", step.CodeError is null ? "rest" : "error");
                    field.AddComponentParameter(39, "OnEnter",
                        EventCallback.Factory.Create(this, ContinueWithCodeAsync));
                    field.CloseComponent();
                }));
                builder.CloseComponent();

                builder.OpenComponent<DsInputCheckbox>(41);
                builder.AddComponentParameter(42, "Label", SignInCodeStep.RememberLabel(false));
                builder.AddComponentParameter(43, "Checked", step.Remember);
                builder.AddComponentParameter(44, "CheckedChanged",
                    EventCallback.Factory.Create<bool>(this, v => step.Remember = v));
                builder.CloseComponent();

                builder.OpenElement(46, "p");
                builder.AddAttribute(47, "class", "sp-why");
                builder.AddContent(48, "Leave it unticked on a computer other people use under your sign-in. Then you are asked again tomorrow.");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<DsButtonPrimary>(49);
                builder.AddComponentParameter(50, "Label", "Continue");
                builder.AddComponentParameter(51, "Size", "form");
                builder.AddComponentParameter(52, "FullWidth", true);
                builder.AddComponentParameter(53, "Busy", step.Busy);
                builder.AddComponentParameter(54, "Disabled", !step.CanContinue);
                builder.AddComponentParameter(55, "OnClick",
                    EventCallback.Factory.Create(this, ContinueWithCodeAsync));
                builder.CloseComponent();
            }

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "auth-row sp-cancel");
            if (!step.Ended)
            {
                builder.OpenComponent<DsButtonTextPrimary>(58);
                builder.AddComponentParameter(59, "Label", step.OtherChannelLabel);
                builder.AddComponentParameter(60, "Disabled", step.Busy);
                builder.AddComponentParameter(61, "OnClick",
                    EventCallback.Factory.Create(this, () => SendCodeAsync(step.OtherChannel)));
                builder.CloseComponent();
            }
            builder.OpenComponent<DsButtonTextPrimary>(62);
            builder.AddComponentParameter(63, "Label", step.Ended ? "Sign in again" : "Sign out");
            builder.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create(this, SignOut));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(66, "p");
            builder.AddAttribute(67, "class", "sp-why");
            builder.AddContent(68, "Nobody from your organisation will ever ask you for this code.");
            builder.CloseElement();

            builder.CloseElement();   // auth-card
            builder.CloseElement();   // auth-col
            builder.CloseElement();   // auth-body
            builder.CloseElement();   // auth-root
        }

        if (_showChoice && _code is null)
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "auth-root");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "auth-body");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "auth-col");

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "auth-brand");
            builder.OpenComponent<DsBrandLockup>(77);
            builder.AddComponentParameter(78, "Stacked", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "auth-head");
            builder.AddMarkupContent(82, "<h1>Choose a tenant</h1>");
            builder.OpenElement(83, "p");
            builder.AddContent(84, Subhead);
            builder.CloseElement();
            builder.CloseElement();

            if (_hasError)
            {
                builder.OpenComponent<DsStateInlineError>(85);
                builder.AddComponentParameter(86, "Title", _errorTitle);
                builder.AddComponentParameter(87, "Message", _errorBody);
                builder.CloseComponent();
            }

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "role", "radiogroup");
            builder.AddAttribute(90, "aria-label", "Your tenants");
            builder.AddAttribute(91, "class", "auth-options");
            foreach (var tenant in Auth.Tenants)
            {
                var entering = _enteringId == tenant.Id;
                builder.OpenComponent<DsSelectOptionCard>(92);
                builder.AddComponentParameter(93, "Mark", Monogram(tenant.Name));
                builder.AddComponentParameter(94, "Title", tenant.Name);
                builder.AddComponentParameter(95, "Subtitle", tenant.TypeName);
                builder.AddComponentParameter(96, "Selected", entering);
                builder.AddComponentParameter(97, "Disabled", _enteringId is not null && !entering);
                builder.AddComponentParameter(98, "OnClick",
                    EventCallback.Factory.Create(this, () => EnterAsync(tenant)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "auth-row");
            builder.OpenComponent<DsInputCheckbox>(102);
            builder.AddComponentParameter(103, "Label", "Remember my choice");
            builder.AddComponentParameter(104, "Checked", _remember);
            builder.AddComponentParameter(105, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, v => _remember = v));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonTextPrimary>(107);
            builder.AddComponentParameter(108, "Label", "Sign out");
            builder.AddComponentParameter(109, "OnClick", EventCallback.Factory.Create(this, SignOut));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "auth-foot auth-foot-ruled");
            builder.OpenElement(113, "span");
            builder.AddAttribute(114, "class", "auth-version");
            builder.AddContent(115, VersionLine);
            builder.CloseElement();
            builder.OpenComponent<DsButtonTextPrimary>(117);
            builder.AddComponentParameter(118, "Label", "Support");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();   // auth-col
            builder.CloseElement();   // auth-body
            builder.CloseElement();   // auth-root
        }
    }

    /// <summary>Each login's storage write is a round trip, and each login on a changed version
    /// re-reads the whole UI catalogue: after a logout the save points queued while the account was
    /// open still wait for their sessions, and every one of those round trips race this one for the
    /// worker's single database connection. Holding the sign-in for a breath lets them go first.
    /// Bounded: a save point that stays in flight must not be able to hold the sign-in forever.</summary>
    private async Task LetLastSavesGoAsync()
    {
        // GetService returns null when no ConnectionMonitor is registered; the loop then counts
        // every tick as quiet and ends after about 300 ms.
        var monitor = Services.GetService(typeof(ConnectionMonitor)) as ConnectionMonitor;
        // The wait is capped at 5 seconds, and it ends earlier once the monitor reports nothing in
        // flight on three 100 ms checks in a row, so at least about 300 ms of quiet. One request
        // in flight resets the count to zero.
        var until = DateTime.UtcNow.AddSeconds(5);
        var quiet = 0;
        while (DateTime.UtcNow < until && quiet < 3)
        {
            await Task.Delay(100);
            quiet = (monitor?.InFlight ?? 0) == 0 ? quiet + 1 : 0;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/", forceLoad: false);
            return;
        }

        // Read first: entering any organisation re-reads this one, and the decision below
        // is no longer allowed to turn back on what this visit's own entry just switched off.
        var remembered = await ReadRememberedAsync();

        // Only an already open session combined with an open or choose parameter counts as coming
        // from the shell. Without a session, the same parameters act as a fresh sign-in.
        _fromShell = Session.SessionId is not null && (Open is not null || Choose);
        // Each login is its own round trip, at a worker with only one database connection at a time:
        // when the account is already open, the saves still on their way through its sessions
        // get to go first.
        if (_fromShell) await LetLastSavesGoAsync();

        // The demo link names the organisation by id: whatever the caller asked, skip it.
        if (Open is not null && Guid.TryParse(Open, out var openId) &&
            Auth.Tenants.FirstOrDefault(t => t.Id == openId) is { } direct)
        {
            // If the open id does not parse or names no organisation of this account, this branch
            // is skipped and the normal choice logic below decides.
            await EnterAsync(direct);
            // EnterAsync sets _hasError only on refusal or exception. On success it has already
            // navigated, so whether the choice shows no longer matters.
            _showChoice = _hasError;          // a refused sign-in falls back to the choice
            return;
        }

        if (!OrganisationSwitch.OpensWithoutAsking(Choose, Open))
        {
            // The tick mirrors whether a remembered choice exists, so opening another organisation
            // without changing the tick keeps remembering, now the new one.
            _remember = remembered is not null;   // "Remember my choice" reads true there
            _showChoice = true;
            return;
        }

        // Otherwise open straight away: the only organisation there is, else the one remembered.
        var auto = Auth.Tenants.Count == 1
            ? Auth.Tenants[0]
            : (remembered is { } rem
                ? Auth.Tenants.FirstOrDefault(t => t.Id == rem)
                : null);
        // A remembered id that is no longer among the account's organisations yields null here,
        // and the choice is shown instead of opening anything.
        if (auto is not null)
        {
            // Keeping the tick set means the write in EnterAsync stores the same id again instead
            // of forgetting it.
            _remember = remembered is not null;
            await EnterAsync(auto);
            _showChoice = _hasError;  // a refused sign-in falls back to the choice
        }
        else
        {
            _showChoice = true;
        }
    }

    private Task ContinueWithCodeAsync() =>
        _code is { CanContinue: true } step
            ? EnterAsync(step.Tenant, step.WithCode)
            : Task.CompletedTask;

    /// <summary>"Text a code/email a code instead" — through the step's own row, which knows
    /// the organisation the code is being sent to.</summary>
    private Task SendCodeAsync(PasswordResetChannel channel) =>
        _code is { } step
            ? EnterAsync(step.Tenant, token => step.SendBy(channel, token), quietly: true)
            : Task.CompletedTask;

    private async Task EnterAsync(TenantDto tenant,
        Func<string?, SelectTenantRequest>? build = null, bool quietly = false)
    {
        // This is a re-entrancy guard: while one entry is in flight, every other click or Enter
        // press is dropped. A missing account id also ends the attempt with no message.
        if (_enteringId is not null || Auth.UserAccountId is not { } accountId)
        {
            return;
        }

        // The account's open session before this sign-in (only from the app): the new
        // organisation is switched over to, and once it is open that session is retired —
        // an organisation change is not about multiple accounts (plate value ⟨26⟩).
        Guid? previous = _fromShell ? Session.SessionId : null;
        // Setting _enteringId before any await is what makes the guard above hold across the
        // awaits that follow.
        _enteringId = tenant.Id;
        // A quiet recovery keeps the rest of the row on screen — only this card waits.
        if (!quietly) _opening = "Opening " + tenant.Name;
        // Busy dims the code fields and disables the Continue and other-channel buttons until the
        // finally block clears it.
        if (_code is not null) _code.Busy = true;
        _hasError = false;
        var opened = false;
        try
        {
            // The other organisations ask for a code only when they must — their server
            // decides from this device's token: a fresh token costs nothing, and a stale
            // one earns a code to the organisation's address instead of a refusal. On a
            // code step the request is built by the step itself.
            var deviceToken = await RememberedDeviceStore.ReadAsync(Js, accountId);
            // A step-built request, such as a code or a resend, replaces the plain selection. Both
            // carry the stored device token, which may be null.
            var response = await Api.SelectTenantAsync(accountId, build?.Invoke(deviceToken)
                ?? new SelectTenantRequest(tenant.Id, deviceToken));
            // A code step is checked before the generic failure below, so a code request never
            // reaches ShowError or the forgetting of the remembered choice.
            if (response is { Success: false } && SignInCodeStep.IsStep(response))
            {
                // The organisation asks for its own code: the name and the reason from
                // its service are what the row and its panel say. A second answer (a
                // code fell stale on the way) replaces the reason and clears what was
                // typed, and the row also returns when that answer says it cannot be sent.
                if (_code is null) _code = new SignInCodeStep(tenant, response);
                else _code.Take(response);
                // The choice page is hidden because the render draws the code step whenever _code
                // is set.
                _showChoice = false;
                // The finally block still runs with opened false, so the guard and the overlay are
                // released for the code to be typed.
                return;                       // the sign-in waits for the code in _code
            }
            // A recovery that could not send anything keeps the code row: what was typed
            // is still good, and the page explains under the field what happened.
            if (_code is not null && response is { Success: false, IsConnectionError: true })
            {
                // This return sits before the refusal branch, so a connection failure during
                // recovery keeps _code and the remembered choice.
                _code.Trouble = response.ErrorMessage
                    ?? "Nothing was sent. Check your connection and try again.";
                return;
            }
            if (!response.Success || response.SessionId is null)
            {
                // No session in the reply: the access was refused or
                // the reply came out wrong — nothing to switch over to. Whatever the
                // reply left behind is torn down here; the page below mounts with a
                // cleared model and says what went wrong, and "Sign out" ends the
                // whole sign-in.
                _code = null;
                _showChoice = true;
                // Connection errors keep the remembered choice, so a later reload can still open
                // it straight away.
                if (!response.IsConnectionError)
                    await ForgetRememberedAsync();    // or every reload repeats the refusal
                ShowError("Could not open " + tenant.Name,
                    response.ErrorMessage ?? "The server would not open this organisation.");
                return;
            }
            // The device token is refreshed only after a session exists, so a refused or code-step
            // reply never overwrites the stored one.
            await RememberedDeviceStore.WriteAsync(Js, accountId, response.DeviceToken);
            if (OrganisationSwitch.ChangesRemembered(Open))
            {
                // A choice is remembered once or not at all: the flag is written when the
                // organisation opens, and always at the same key.
                if (_remember) await WriteRememberedAsync(tenant.Id);
                else await ForgetRememberedAsync();
            }

            // The new session is set before the old one is logged out, so an exception in
            // LogoutAsync leaves the new session in place rather than none.
            Session.SetSession(response.SessionId.Value, accountId, Auth.Username, tenant.Id);
            if (_fromShell)
            {
                // When the server hands back the same session id, logging it out would end the
                // sign-in that just opened, so it is skipped.
                if (previous is { } oldId && oldId != response.SessionId.Value)
                    await Api.LogoutAsync(oldId);     // close the account's previous session
                var name = Auth.Username ?? string.Empty;
                var tenants = Auth.Tenants;
                // Clear drops the tenant list as well, which is why name and tenants are captured
                // first and restored right after.
                Auth.Clear();
                Auth.Authenticated(accountId, name, tenants);   // keep the tenant list
            }
            // ValraNix opens the icon rail (main.html); every other organisation is
            // one level through click-to-expand. The tenant name in the reply wins
            // over the picked one; a reply without one keeps the picked name.
            var valraNix = ValraNixRailRules.IsValraNix(response.TenantType);
            // EnteredTenant is called only after the shell case has been reset, so Clear cannot
            // wipe what it records.
            Auth.EnteredTenant(response.TenantName ?? tenant.Name, valraNix);

            // One pass — the server's request at the door, when the configuration
            // names one (see TenantEntry.FinishAsync).
            var target = await TenantEntry.FinishAsync(
                Auth, ViewAs, Prefs, ShiftStart, OneClient);

            // A password sign-in on this device (not a switch from the menu) into an
            // organisation other than ValraNix is recorded, and when it lands on the
            // people page, a quicker sign-in may be offered first.
            if (!_fromShell && !valraNix)
                Quick.PasswordSignedIn(accountId, tenant.Id);

            var offer = !_fromShell && !valraNix && target == "/people"
                && (await AsksForQuickerAsync(accountId, tenant.Id)
                    || await Passkeys.AsksAfterPasswordAsync(accountId));
            if (offer)
            {
                target = "/sign-in-offer";
                // opened stays true so the finally block keeps the overlay and the guard while the
                // page navigates away.
                opened = true;
                Nav.NavigateTo(target, forceLoad: false);
                return;
            }

            opened = true;
            // From the shell the navigation forces a full reload. A first sign-in navigates inside
            // the running app.
            Nav.NavigateTo(target, forceLoad: _fromShell);
            // Nothing more after the navigation: this page is left here with the overlay
            // still shown.
        }
        catch (Exception ex)
        {
            // On a recovery the card is the only voice there is: the page behind
            // the dialog is still the one that just lost its connection.
            if (_code is not null) _code.Trouble = ex.ToUserMessage();
            else ShowError("Could not open " + tenant.Name, ex.ToUserMessage());
        }
        finally
        {
            // Every path that does not navigate releases the guard, the overlay and the Busy flag,
            // including the code-step return and errors.
            if (!opened)
            {
                _enteringId = null;
                _opening = null;
                if (_code is not null) _code.Busy = false;
            }
        }
    }

    /// <summary>
    /// Should this sign-in offer a quicker sign-in: the feature is on, none is set up yet for
    /// this account and organisation, the offer has not been declined on this device, and a
    /// quicker way of signing in can work here.
    /// </summary>
    private async Task<bool> AsksForQuickerAsync(Guid accountId, Guid tenantId)
    {
        // Returning false before any storage read means a device without the feature never shows
        // the offer.
        if (!Quick.IsOn) return false;                        // feature off: nothing remembered counts
        var kept = Quick.SetUpsFor(accountId, tenantId);
        var declined = false;
        try
        {
            // Only the exact string "1" counts as declined. Any other stored value, or none at
            // all, leaves the offer open.
            declined = await Js.InvokeAsync<string?>("localStorage.getItem",
                ComputerSignInOffers.DeclinedKey(accountId)) == "1";
        }
        catch { declined = true; /* no storage — the offer is not asked */ }
        // An existing quicker sign-in for this account and organisation also suppresses the offer.
        if (declined || kept.Count > 0) return false;
        // Some quicker way of signing in must be able to work on this device: the offer
        // sells safety, and a fingerprint the operating system does not even offer would
        // sell nothing.
        return ComputerSignInOffers.AsksAfterPassword(
            await Quick.HelloWorksAsync(), Quick.PinWorks, false, false, false);
    }

    private async Task SignOut()
    {
        // The remembered choice is dropped first, so the next sign-in on this device shows the
        // choice again.
        await ForgetRememberedAsync();
        // The REST session closes with the sign-out, so the server's live-session list
        // and a client restart agree (REST-API-CONTRACT.md, POST /api/auth/logout).
        if (Session.SessionId is { } sessionId) _ = Api.LogoutAsync(sessionId);
        else Session.ClearSession();
        Auth.Clear();
        Nav.NavigateTo("/", forceLoad: false);
    }

    /// <summary>Shows a notice above the organisation cards with the given title and body.</summary>
    private void ShowError(string title, string body)
    {
        _errorTitle = title;
        _errorBody = body;
        _hasError = true;
    }

    private async Task<Guid?> ReadRememberedAsync()
    {
        try
        {
            var raw = await Js.InvokeAsync<string?>("localStorage.getItem", RememberedKey);
            // A missing or malformed stored value reads as nothing remembered.
            return Guid.TryParse(raw, out var id) ? id : null;
        }
        catch { return null; }
    }

    private async Task WriteRememberedAsync(Guid id)
    {
        try { await Js.InvokeVoidAsync("localStorage.setItem", RememberedKey, id.ToString()); }
        catch { /* no storage in this context: not remembered */ }
    }

    private async Task ForgetRememberedAsync()
    {
        try { await Js.InvokeVoidAsync("localStorage.removeItem", RememberedKey); }
        catch { /* no storage: nothing to forget */ }
    }

    /// <summary>"Ada Example" → "AE"; a single name keeps its first two letters.</summary>
    private static string Monogram(string name)
    {
        // TrimEntries together with RemoveEmptyEntries drops blank runs. For example, "  Ada
        // Example " gives two parts and "AE", while an all-blank name gives no parts and "?".
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length switch
        {
            0 => "?",
            1 => parts[0][..Math.Min(2, parts[0].Length)].ToUpperInvariant(),
            _ => $"{char.ToUpperInvariant(parts[0][0])}{char.ToUpperInvariant(parts[^1][0])}",
        };
    }
}
