using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ComputerSignIn;
using Raldalio.Client;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Auth;

/// <summary>
/// The offer to remember this computer. It is what the sign-in hands over to when the
/// password was right.
/// </summary>
/// <remarks>
/// <para>
/// It is one page that gathers everything this computer can remember. That is a Passkey,
/// when one could be made here, and the two Windows sign-in ways, Windows Hello and a PIN,
/// each only when it works on this computer.
/// </para>
/// <para>
/// <strong>Nothing here blocks the person who is signing in.</strong> It only shows a
/// sentence, and signing in goes on regardless, since a person who already gave their
/// password still gets in even if a remembered way does not work.
/// </para>
/// </remarks>
[Route("/sign-in-offer")]
public class SignInOffer : ComponentBase
{
    private bool _shown;
    private bool _hello;
    private bool _pin;
    private bool _passkey;
    private bool _doNotAsk;
    private Busy _busy;
    private string? _problem;
    private string? _done;

    [Inject] private PasskeyFlow Passkeys { get; set; } = default!;

    [Inject] private ComputerSignInFlow Quick { get; set; } = default!;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private AuthFlow Auth { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    private enum Busy
    {
        Nothing = 0,
        Hello = 1,
        Pin = 2,
        Passkey = 3,
    }

    /// <summary>Only a Passkey is on offer, so the page speaks of a device, not a computer.</summary>
    private bool PasskeyOnly => _passkey && !_hello && !_pin;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is drawn until OnInitializedAsync decides there is something to offer, so a
        // person sent straight on never sees an empty card.
        if (!_shown)
        {
            return;
        }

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
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "auth-card");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "auth-head");
        builder.OpenElement(15, "h1");
        // The same device or computer wording is used in the title, the text below it and the
        // opt-out tick, all led by PasskeyOnly.
        builder.AddContent(16, PasskeyOnly ? "Sign in faster on this device" : "Sign in faster on this computer");
        builder.CloseElement();
        builder.OpenElement(18, "p");
        builder.AddContent(19, _done ?? (PasskeyOnly
            ? "Add a passkey and next time you sign in with the PIN, fingerprint or face that unlocks this device, instead of your password."
            : "Next time, sign in to Raldalio on this computer without typing your password."));
        builder.CloseElement();
        builder.CloseElement();

        // A problem shows above the choices and stays until the next try clears it, while the
        // choices remain usable.
        if (!string.IsNullOrEmpty(_problem))
        {
            builder.OpenComponent<DsStateInlineError>(20);
            builder.AddComponentParameter(21, "Title", "That was not set up");
            builder.AddComponentParameter(22, "Message", _problem);
            builder.CloseComponent();
        }

        if (_done is not null)
        {
            builder.OpenComponent<DsButtonPrimary>(23);
            builder.AddComponentParameter(24, "Label", "Continue");
            builder.AddComponentParameter(25, "Size", "form");
            builder.AddComponentParameter(26, "FullWidth", true);
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create(this, GoOn));
            builder.CloseComponent();
        }
        else
        {
            if (_passkey)
            {
                builder.OpenElement(28, "p");
                builder.AddAttribute(29, "class", "auth-note");
                builder.AddContent(30, "It takes a moment, and it only works on this device. Your password still works too.");
                builder.CloseElement();
                builder.OpenComponent<DsButtonPrimary>(32);
                builder.AddComponentParameter(33, "Label", "Add a passkey on this device");
                builder.AddComponentParameter(34, "Size", "form");
                builder.AddComponentParameter(35, "FullWidth", true);
                builder.AddComponentParameter(36, "Busy", _busy == Busy.Passkey);
                builder.AddComponentParameter(37, "Disabled", _busy != Busy.Nothing);
                builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, SetUpPasskeyAsync));
                builder.CloseComponent();
            }

            if (_hello)
            {
                builder.OpenElement(39, "p");
                builder.AddAttribute(40, "class", "auth-note");
                builder.AddContent(41, "Windows Hello uses your fingerprint, your face or your Windows Hello PIN.");
                builder.CloseElement();
                builder.OpenComponent<DsButtonPrimary>(43);
                builder.AddComponentParameter(44, "Label", "Set up Windows Hello");
                builder.AddComponentParameter(45, "Size", "form");
                builder.AddComponentParameter(46, "FullWidth", true);
                builder.AddComponentParameter(47, "Busy", _busy == Busy.Hello);
                builder.AddComponentParameter(48, "Disabled", _busy != Busy.Nothing);
                builder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create(this, SetUpHelloAsync));
                builder.CloseComponent();
            }

            if (_pin)
            {
                builder.OpenElement(50, "p");
                builder.AddAttribute(51, "class", "auth-note");
                builder.AddContent(52, "A PIN of 5 digits, for this computer only. It needs your password again every 30 days, and five wrong PINs turn it off.");
                builder.CloseElement();

                // Next to Windows Hello the PIN is the lesser choice, so its button steps back
                if (_hello)
                {
                    builder.OpenComponent<DsButtonOutlinePrimary>(53);
                    builder.AddComponentParameter(54, "Label", "Set a PIN");
                    builder.AddComponentParameter(55, "Disabled", _busy != Busy.Nothing);
                    builder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create(this, SetUpPinAsync));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<DsButtonPrimary>(57);
                    builder.AddComponentParameter(58, "Label", "Set a PIN");
                    builder.AddComponentParameter(59, "Size", "form");
                    builder.AddComponentParameter(60, "FullWidth", true);
                    builder.AddComponentParameter(61, "Busy", _busy == Busy.Pin);
                    builder.AddComponentParameter(62, "Disabled", _busy != Busy.Nothing);
                    builder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create(this, SetUpPinAsync));
                    builder.CloseComponent();
                }
            }

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "auth-row");
            builder.OpenComponent<DsInputCheckbox>(66);
            builder.AddComponentParameter(67, "Label", PasskeyOnly ? "Do not ask me again on this device" : "Do not ask me again on this computer");
            builder.AddComponentParameter(68, "Checked", _doNotAsk);
            builder.AddComponentParameter(69, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _doNotAsk = v));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonTextPrimary>(71);
            builder.AddComponentParameter(72, "Label", "Not now");
            builder.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create(this, NotNowAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account there is no one to offer anything to, and the account id is
        // needed below for the Passkey and opt-out checks.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/");
            return;
        }

        // The PIN needs no account check, unlike Windows Hello, so a PIN may be offered where
        // Windows Hello is not.
        _pin = Quick.PinWorks;

        // Windows Hello is offered only where it works on this computer and the account
        // may hold a key for it
        try
        {
            // The permissions call runs only when Windows Hello works here, because && skips it
            // otherwise; any failure in either step just hides the choice.
            _hello = await Quick.HelloWorksAsync()
                     && ComputerSignInOffers.HoldsDeviceKey(await Api.GetCurrentUserPermissionsAsync());
        }
        catch
        {
            _hello = false;
        }

        // A Passkey on this device. This only asks whether one could be made where the
        // browser is, it makes none; the Passkey is only made when the member actually asks
        try
        {
            // A Passkey is offered only when the member is still asked after a password and a
            // setup request could be prepared, which a null result means.
            _passkey = await Passkeys.AsksAfterPasswordAsync(Auth.UserAccountId.Value)
                       && await Passkeys.PrepareSetUpAsync() is null;
        }
        catch
        {
            _passkey = false;
        }

        // There is nothing this computer can remember, so there is nothing to ask
        if (!_hello && !_pin && !_passkey)
        {
            // With no choice left the page goes straight on, so the opt-out tick is never needed
            // here.
            GoOn();
            return;
        }

        _shown = true;
    }

    private Task SetUpPasskeyAsync()
    {
        return SetUpAsync(Busy.Passkey, Passkeys.SetUpAsync);
    }

    private Task SetUpHelloAsync()
    {
        return SetUpAsync(Busy.Hello, Quick.SetUpHelloAsync);
    }

    private Task SetUpPinAsync()
    {
        return SetUpAsync(Busy.Pin, Quick.SetUpPinAsync);
    }

    private async Task SetUpAsync(Busy what, Func<CancellationToken, Task<ComputerSignInResult>> run)
    {
        // Only one setup runs at a time. A second click while one is awaited returns at once,
        // which backs up the buttons that are already disabled while busy.
        if (_busy != Busy.Nothing)
        {
            return;
        }

        _busy = what;
        _problem = null;

        try
        {
            var result = await run(CancellationToken.None);
            switch (result.Ending)
            {
                case ComputerSignInEnding.Done:
                    // Once a sentence is set here, the page swaps all choices for a single
                    // Continue button and the sentence takes the place of the header text.
                    _done = result.Sentence;
                    break;

                // A cancel shows nothing and keeps every choice on offer, so the person may try
                // again or leave.
                case ComputerSignInEnding.Cancelled:
                    break;

                // Only Windows Hello treats a decline as final. Declines from the PIN or Passkey
                // fall to the default case, show their sentence and stay on offer.
                case ComputerSignInEnding.Stopped when what == Busy.Hello:
                    _problem = result.Sentence;

                    // Windows Hello asks once. A second go only leaves the page standing on
                    // a sentence that was asked before, so it is taken away and offered no
                    // more
                    _hello = false;
                    break;

                default:
                    _problem = result.Sentence;
                    break;
            }
        }
        catch (Exception ex)
        {
            // Signing in does not stand on this, the member still gets in the way they
            // already proved
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // A Passkey's request is used up once it was asked, so a new one is prepared
            // for the next try, without waiting on it here
            if (what is Busy.Passkey && _done is null)
            {
                _ = Passkeys.PrepareSetUpAsync();
            }

            _busy = Busy.Nothing;
        }
    }

    private async Task NotNowAsync()
    {
        // The tick counts only when leaving through Not now; Continue after a success ignores it.
        if (_doNotAsk && Auth.UserAccountId is { } accountId)
        {
            // The tick turns off every way this page offers at once
            if (_hello || _pin)
            {
                try
                {
                    // One stored flag per account covers both Windows ways, so ticking once stops
                    // both Windows Hello and the PIN being offered.
                    await Js.InvokeVoidAsync("localStorage.setItem",
                        ComputerSignInOffers.DeclinedKey(accountId), "1");
                }
                catch
                {
                    // Storage may be unavailable; leaving is not held up by it
                }
            }

            if (_passkey)
            {
                // Unlike the storage write, a failure here is not caught, so it stops the move on
                // to the people list.
                await Passkeys.DeclineAsync(accountId);
            }
        }

        GoOn();
    }

    private void GoOn()
    {
        Nav.NavigateTo("/people");
    }
}
