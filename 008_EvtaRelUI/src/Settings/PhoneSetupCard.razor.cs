/*
 * Lets the signed-in person make a one-time set-up code for the Raldalio phone app, show it once,
 * send it, or cancel it, with every server call going through Api. LoadAsync fetches the status
 * into _mine, and the card, its status figure and its buttons are all derived from _mine and
 * _issued. While a freshly made code is held in _issued, PhoneSetupCodePanel takes the place of
 * the make and cancel rows, and it reports back through ClosedAsync, which clears the code and
 * reloads the status. A view-as change and the freshness tracker both trigger the same reload.
 * Subscriptions are made in OnInitializedAsync and removed in Dispose.
 */
using Raldalio.Application.DTOs.Auth;
using EvtaRel.UI.Admin;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Settings;

/// <summary>
/// Making a set-up code for the Raldalio app on the phone, for the person who asked.
///
/// A set-up code lets the phone set Raldalio up on that person's account without he types
/// his password into the phone. It works once, and a new one takes the place of an open one.
///
/// The code is shown once, and it cannot be found again, after which only
/// Cancel is something a person can do.
/// </summary>
public class PhoneSetupCard : ComponentBase, IDisposable
{
    private const string IntroLine =
        "A set-up code lets you set up the Raldalio app on your phone without typing your " +
        "password there. It works once, and a new code replaces an open one.";

    private const string AfterLine =
        "After the code, the phone asks you to choose a five-digit PIN, which opens Raldalio " +
        "on that phone from then on.";

    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    // Nothing is shown until the status says, and a person who cannot make one sees nothing.
    private bool Shown => _issued is not null || _mine is { CanMake: true };

    /// <summary>
    /// The last status read from the server, or null when the last read threw; CanMake decides
    /// whether the card is offered, and Open describes a code that is still open.
    /// </summary>
    private MyPhoneSetupDto? _mine;
    /// <summary>
    /// The code that was just made, kept only in this component; it is never read back from the
    /// server, so once it is cleared it cannot be shown again.
    /// </summary>
    private PhoneSetupCodeCard? _issued;
    /// <summary>
    /// Set while a make or cancel call is running; it disables the buttons and makes a second click
    /// return at once.
    /// </summary>
    private bool _busy;
    private string? _failure;
    private string? _notice;
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// For example, with no code just made and _mine.Open set, this gives "A code is open"; with
    /// _mine null it gives "No code open".
    /// </summary>
    private string NowWord
    {
        get
        {
            if (_issued is not null)
            {
                return "Code made";
            }

            return _mine?.Open is null ? "No code open" : "A code is open";
        }
    }

    private string SubLine
    {
        get
        {
            if (_issued is not null)
            {
                return "Shown once. Type it on your phone, or send it.";
            }

            var open = _mine?.Open;
            return open is null
                ? "A code works once, and a new code replaces an open one."
                : PhoneSetupCodeWords.OpenLine(open);
        }
    }

    /// <summary>
    /// While a call is running the label is "Making…" whatever the status; otherwise it depends
    /// only on whether the server reported an open code.
    /// </summary>
    private string MakeLabel => _busy
        ? "Making…"
        : _mine?.Open is null ? "Make a set-up code" : "Make a new code";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When the status read fails and no code was just made, the whole section, heading
        // included, is left out rather than showing an error.
        if (!Shown)
        {
            return;
        }

        builder.OpenComponent<DsSection>(0);
        builder.AddComponentParameter(1, "Key", "phone");
        builder.AddComponentParameter(2, "Title", "Your phone");
        builder.AddComponentParameter(3, "Lead", "The Raldalio app on your phone, set up without typing your password there.");
        builder.AddComponentParameter(4, "Label", "Set-up code");
        builder.AddComponentParameter(5, "Figure", NowWord);
        builder.AddComponentParameter(6, "Sub", SubLine);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildSection);
        builder.CloseComponent();
    }

    private void BuildSection(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(8, "<h3 class=\"set-grouplabel\">Set up my phone</h3>\n");
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "set-note");
        builder.AddContent(11, IntroLine);
        builder.CloseElement();

        // Copied to a local so the panel's parameters and its HowTo call all use the same card in
        // this render.
        var issued = _issued;
        if (issued is not null)
        {
            builder.OpenComponent<PhoneSetupCodePanel>(12);
            builder.AddComponentParameter(13, "Card", issued);
            // The panel calls back into this card to send or cancel, and reports the end through
            // OnClosed, with true meaning the code was cancelled.
            builder.AddComponentParameter(14, "Send", (Func<string, string, Task<PhoneSetupCodeSentDto>>)SendAsync);
            builder.AddComponentParameter(15, "Cancel", (Func<Task>)CancelAsync);
            builder.AddComponentParameter(16, "OnClosed", EventCallback.Factory.Create<bool>(this, ClosedAsync));
            builder.AddComponentParameter(17, "HowTo", issued.HowTo(true, null));
            builder.CloseComponent();
        }
        else
        {
            var open = _mine?.Open;
            // The open-code row appears only when no code is held in this component, so the panel
            // and this row are never drawn together.
            if (open is not null)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "set-row");
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "set-row-t");
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "set-row-n");
                builder.AddContent(24, PhoneSetupCodeWords.OpenLine(open));
                builder.CloseElement();
                var sent = PhoneSetupCodeWords.SentLine(open);
                if (sent is not null)
                {
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "class", "set-row-k");
                    builder.AddContent(27, sent);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n");
                builder.OpenComponent<DsButtonControl>(29);
                builder.AddComponentParameter(30, "Label", "Cancel the open code");
                builder.AddComponentParameter(31, "Disabled", _busy);
                builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, CancelOpenAsync));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "set-row");
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "set-row-t");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "set-row-n");
            builder.AddContent(39, open is null ? "A set-up code" : "A new code");
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n");
            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "set-row-k");
            builder.AddContent(43, AfterLine);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\n");
            builder.OpenComponent<DsButtonControl>(45);
            builder.AddComponentParameter(46, "Label", MakeLabel);
            builder.AddComponentParameter(47, "Disabled", _busy);
            builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create(this, MakeAsync));
            builder.CloseComponent();
            builder.CloseElement();

            // The notice is shown only in this branch, and it is always set in the same step that
            // clears _issued.
            if (_notice is not null)
            {
                builder.OpenElement(49, "p");
                builder.AddAttribute(50, "class", "set-note");
                builder.AddAttribute(51, "role", "status");
                builder.AddContent(52, _notice);
                builder.CloseElement();
            }
        }

        // A failure is shown in both branches, beneath the panel as well as beneath the make row.
        if (_failure is not null)
        {
            builder.OpenElement(53, "p");
            builder.AddAttribute(54, "class", "set-failure");
            builder.AddAttribute(55, "role", "alert");
            builder.AddContent(56, _failure);
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Paired with the unsubscription in Dispose, so a disposed card no longer reloads when
        // view-as changes.
        ViewAs.Changed += OnViewAsChanged;
        // With no cascading tracker, _freshnessSource stays null and every Loaded and Dispose call
        // on it is skipped.
        _freshnessSource = Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    public void Dispose()
    {
        ViewAs.Changed -= OnViewAsChanged;
        _freshnessSource?.Dispose();
    }

    /// <summary>
    /// The event comes from outside the renderer, so the work runs through InvokeAsync and ends
    /// with an explicit StateHasChanged; the code just made and all messages are dropped before the
    /// status is read again.
    /// </summary>
    private void OnViewAsChanged() => InvokeAsync(async () =>
    {
        _issued = null;
        _notice = null;
        _failure = null;
        await LoadAsync();
        StateHasChanged();
    });

    /// <summary>
    /// Called by the freshness tracker, outside Blazor's event handling, so the redraw is
    /// marshalled onto the renderer.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        try
        {
            _mine = await Api.GetMyPhoneSetupAsync();
            // Reached only when the read succeeds, so a failed read never marks the data as fresh.
            _freshnessSource?.Loaded();

            // A deleted device or a stopped account can take the code with it, so one the
            // person was shown is checked against what the server would accept. Only the
            // Cancel it things to do remain, so a dead one is closed.
            if (_issued is not null && !PhoneSetupCodeWords.StillOpen(_issued, _mine.Open))
            {
                // Replacing the panel with the notice leaves only the make row, so the person can
                // make a new code.
                _issued = null;
                _notice = "That code no longer works. It was used, cancelled or replaced, or it ran out.";
            }
        }
        catch (Exception)
        {
            // A null status hides the card unless a code is still held in _issued.
            _mine = null;
        }
    }

    private async Task MakeAsync()
    {
        // The Disabled parameter on the button alone does not stop a second click that arrives
        // before the next render.
        if (_busy)
        {
            return;
        }

        _busy = true;
        _failure = null;
        _notice = null;
        try
        {
            // The status is not read again here; _issued drives the figure and the sub line until
            // the panel closes and ClosedAsync reloads.
            _issued = PhoneSetupCodeCard.From(await Api.MakeMyPhoneSetupCodeAsync());
        }
        catch (Exception ex)
        {
            // On failure _issued keeps whatever it held before, which is null here because the
            // make button is drawn only when no code is held.
            _failure = PhoneSetupCodeWords.Failure(ex);
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task CancelOpenAsync()
    {
        if (_busy)
        {
            return;
        }

        _busy = true;
        _failure = null;
        _notice = null;
        try
        {
            await Api.CancelMyPhoneSetupCodeAsync();
            _notice = "The code was cancelled. It no longer works.";
            // Reading again clears _mine.Open, so the open-code row and its Cancel button go away.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _failure = PhoneSetupCodeWords.Failure(ex);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Passed straight through to the server; any exception goes back to the panel that called it.
    /// </summary>
    private Task<PhoneSetupCodeSentDto> SendAsync(string code, string channel) =>
        Api.SendMyPhoneSetupCodeAsync(code, channel);

    /// <summary>
    /// Changes no state here; the panel reports the cancel through OnClosed, where ClosedAsync sets
    /// the notice and reloads.
    /// </summary>
    private Task CancelAsync() => Api.CancelMyPhoneSetupCodeAsync();

    private async Task ClosedAsync(bool cancelled)
    {
        // Closed from the open line means a new one is wanted, so it has to be asked of
        // the server at once, not from what the page already knew.
        _issued = null;
        _failure = null;
        _notice = cancelled ? "The code was cancelled. It no longer works." : null;
        // The status is read from the server instead of being cleared locally, so a code that is
        // still open reappears as the open-code row.
        await LoadAsync();
    }
}
