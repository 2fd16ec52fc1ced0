using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ComputerSignIn;
using EvtaRel.UI.Services.ViewAs;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Settings;

/// <summary>
/// Where the person who holds the device key puts his passkeys (T1410-4, the name and
/// watching come under T1410-9, what is sent to the server is T1410-7).
///
/// He adds one deliberately, on the computer he is sitting at, from his own passkeys, and
/// he can turn one off by name. A person whose setting turns computer sign-in off is not
/// offered any of this, and is offered nothing while he is viewing someone else's data.
/// </summary>
public class PasskeyRows : ComponentBase, IDisposable
{
    [Inject] private PasskeyFlow Passkeys { get; set; } = default!;
    [Inject] private IViewingAs ViewingAs { get; set; } = default!;
    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private ISessionStorage Session { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private bool _shown;
    private bool _busy;
    /// <summary>
    /// Starts as an empty list, not null, so the panel reads as "no passkeys yet" until the first
    /// load; null is kept to mean the list could not be read.
    /// </summary>
    private IReadOnlyList<Raldalio.Application.DTOs.Auth.PasskeyDto>? _mine = Array.Empty<Raldalio.Application.DTOs.Auth.PasskeyDto>();
    private FreshnessSource? _freshnessSource;
    private string? _failure;
    private string? _setUpSay;
    private string? _done;

    /// <summary>
    /// The aria-disabled attribute wants "true" or "false", and bool.ToString gives "True" or
    /// "False", hence the lower-casing.
    /// </summary>
    private string Busy => _busy.ToString().ToLowerInvariant();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is drawn until OnInitializedAsync has passed every check, so a person who may
        // not hold passkeys never sees even the heading.
        // Both view-as checks are made again here, because viewing as another can start after the
        // panel was first shown.
        if (!_shown || ViewAs.IsActive || ViewingAs.IsViewingAs)
        {
            return;
        }

        builder.AddMarkupContent(0, "<h3 class=\"set-grouplabel\">Passkeys</h3>\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "set-row");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "set-row-t");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "set-row-n");
        builder.AddContent(7, "Passkeys");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "set-row-k");
        builder.AddContent(11, _mine is { Count: > 0 }
            ? "Your passkeys sign you in instead of your password. Add one on each device you use."
            : "Sign in with the PIN, fingerprint or face that unlocks this device, instead of your password.");
        builder.CloseElement();
        builder.CloseElement();
        // While a set-up offer is being said, the add button is left out, so the person cannot
        // start a second one over it.
        if (_setUpSay is null)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "ds-btn-control");
            builder.AddAttribute(15, "data-square", "false");
            builder.AddAttribute(16, "aria-disabled", Busy);
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
            builder.AddContent(18, "Add a passkey on this device");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_setUpSay))
        {
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "set-note");
            builder.AddContent(21, _setUpSay);
            builder.CloseElement();
        }

        // A null list draws no rows here, and the note further down says why.
        foreach (var passkey in _mine ?? Array.Empty<Raldalio.Application.DTOs.Auth.PasskeyDto>())
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "set-row");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "set-row-t");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "set-row-n");
            builder.AddContent(28, passkey.Name);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "set-row-k");
            builder.AddContent(32, PasskeyWording.Line(passkey));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n");
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "class", "ds-btn-control");
            builder.AddAttribute(37, "data-square", "false");
            builder.AddAttribute(38, "aria-disabled", Busy);
            builder.AddAttribute(39, "aria-label", "Turn off the passkey on " + passkey.Name);
            // The lambda captures this row's passkey, so each button turns off only its own one.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TurnOffAsync(passkey)));
            builder.AddContent(41, "Turn off");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Null means MineAsync could not say, which differs from an empty list; an empty list
        // draws just the add row.
        if (_mine is null)
        {
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "set-note");
            builder.AddContent(44, "Your passkeys could not be read just now.");
            builder.CloseElement();
        }

        // A failure and a done message are never shown together, and the failure wins.
        if (!string.IsNullOrEmpty(_failure))
        {
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, "class", "set-failure");
            builder.AddAttribute(47, "role", "alert");
            builder.AddContent(48, _failure);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(_done))
        {
            builder.OpenElement(49, "p");
            builder.AddAttribute(50, "class", "set-note");
            builder.AddAttribute(51, "role", "status");
            builder.AddContent(52, _done);
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        var session = Session;
        // Without a session, a user and a tenant there is no one whose passkeys these could be, so
        // the panel stays hidden.
        if (session?.SessionId is null || session.UserAccountId is null || session.TenantId is null)
        {
            return;
        }
        // Both view-as checks are made, because either one alone means the data on screen belongs
        // to someone else.
        if (ViewAs.IsActive || ViewingAs.IsViewingAs)
        {
            return;
        }

        // If the check for passkey support throws, the panel is hidden instead of showing an
        // error.
        try
        {
            if (!await Passkeys.AvailableAsync())
            {
                return;
            }
        }
        catch
        {
            return;
        }

        // This is whose passkeys these are, so it is the person who holds the device key.
        // Someone else's passkeys the holder of the computer keeps out of this screen.
        try
        {
            if (!ComputerSignInOffers.HoldsDeviceKey(await Api.GetCurrentUserPermissionsAsync()))
            {
                return;
            }
        }
        catch
        {
            return;
        }

        _shown = true;
        // The ??= keeps to one registration for the life of the component, even if this code runs
        // more than once.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // MineAsync comes before PrepareSetUpAsync, so _mine is already set when Loaded is decided
        // below.
        _mine = await Passkeys.MineAsync();
        _setUpSay = await Passkeys.PrepareSetUpAsync();
        // Name it and watch it only when it has been looked at, not when what it could not say has.
        if (_mine is not null)
        {
            _freshnessSource?.Loaded();
        }
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private Task AddAsync() => RunAsync(() => Passkeys.SetUpAsync());

    private Task TurnOffAsync(Raldalio.Application.DTOs.Auth.PasskeyDto passkey) =>
        RunAsync(() => Passkeys.RemoveAsync(passkey.Id));

    private async Task RunAsync(Func<Task<ComputerSignInResult>> run)
    {
        // A second click while one run is under way is dropped, not queued; the aria-disabled
        // buttons can still fire onclick.
        if (_busy || ViewAs.IsActive || ViewingAs.IsViewingAs)
        {
            return;
        }

        _busy = true;
        _failure = null;
        _done = null;
        try
        {
            var result = await run();
            switch (result.Ending)
            {
                case ComputerSignInEnding.Done:
                    _done = result.Sentence;
                    // Only a finished run reloads the list; a cancelled or failed one leaves it as
                    // it was.
                    _mine = await Passkeys.MineAsync();
                    break;
                case ComputerSignInEnding.Cancelled:
                    // The person chose not to; nothing is wrong and nothing is shown.
                    break;
                default:
                    _failure = result.Sentence;
                    break;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are turned into a user message, so one bad call never leaves the panel
            // broken or stuck busy.
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // The device key was used to check a sign-in, so it is worth a fresh one.
            _setUpSay = await Passkeys.PrepareSetUpAsync();
            // _busy is cleared only after the fresh set-up offer has been fetched, so no new run
            // can start before it is ready.
            _busy = false;
        }
    }
}
