/*
 * Shows a band while the one-client state is on, with buttons to widen to the whole app or to sign
 * out, and hosts two confirm dialogs. The first opens whenever the state's AskingToStay is true,
 * and cancelling it calls Answered on the state. The second opens from the band's "Use the whole
 * app" button, and cancelling it just closes it. Both confirm through LeaveAsync. That method asks
 * the shift start to leave, then closes the warning and raises OnLeft; on failure it keeps the
 * dialog open with an inline error. Redraws follow the state's Changed.
 */
namespace EvtaRel.UI.Shell;

using EvtaRel.UI.Components;
using EvtaRel.UI.Services.OneClient;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>The notice that this shift shows one client's record only, and the two ways out of that: widen the shift, or sign out.</summary>
/// <remarks>
/// The notice says exactly what stays off the screen while it is on. Widening asks first; when it succeeds the band is
/// told through <see cref="OnLeft"/>.
/// </remarks>
public class OneClientBand : ComponentBase, IDisposable
{
    [Inject] private OneClientState OneClient { get; set; } = null!;
    [Inject] private OneClientShiftStart ShiftStart { get; set; } = null!;

    [Parameter] public EventCallback OnSignOut { get; set; }
    [Parameter] public EventCallback OnLeft { get; set; }

    /// <summary>The band's verb: what stays off while only one client shows.</summary>
    private const string Verb = "Other people, the To do list, notifications and search are off until you sign out.";

    /// <summary>
    /// True while the second, button-opened confirm dialog is open. It is cleared by its cancel or
    /// by a successful leave.
    /// </summary>
    private bool _warning;
    /// <summary>
    /// Guards LeaveAsync against overlapping calls and switches the confirm labels to "Opening…"
    /// meanwhile.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// The last leave failure's message. Both dialogs show it, and it is cleared on cancel, on Stay
    /// and at the start of each attempt.
    /// </summary>
    private string? _failure;

    private string Who => OneClient.ClientName ?? "this client";
    /// <summary>
    /// Takes the first space-separated word of the name, so "A B" gives "A". Falls back to "this
    /// client" only when the name is null.
    /// </summary>
    private string First => OneClient.ClientName?.Split(' ')[0] ?? "this client";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When the state is off, nothing is drawn, including both dialogs.
        if (!OneClient.IsOn)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mx-band");
        builder.AddAttribute(2, "data-tone", "info");
        builder.AddAttribute(3, "role", "status");
        builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n        ");
        builder.AddMarkupContent(5, "<span class=\"mx-band-word\">Secret squirrel</span>\r\n        ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "mx-band-lead");
        var name = OneClient.ClientName;
        builder.AddContent(8, name is not null ? "Showing " + name + " only" : "Showing one client only");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n        ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "mx-band-verb");
        builder.AddAttribute(12, "title", Verb);
        builder.AddContent(13, Verb);
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n        <span class=\"mx-band-gap\"></span>\r\n        ");
        builder.OpenComponent<DsButtonControl>(15);
        builder.AddComponentParameter(16, "Label", "Use the whole app");
        builder.AddComponentParameter(17, "Size", "band");
        // This only sets the flag. The EventCallback re-renders the component, which opens the
        // second dialog.
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, () => { _warning = true; }));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\r\n        ");
        builder.OpenComponent<DsButtonControl>(20);
        builder.AddComponentParameter(21, "Label", "Sign out");
        builder.AddComponentParameter(22, "Size", "band");
        // Wraps the parent's callback, so signing out is handled entirely by the parent.
        builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create(this, OnSignOut));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DsConfirm>(24);
        // Whether this dialog is open depends on the state alone. Stay calls Answered rather than
        // setting a local flag.
        builder.AddComponentParameter(25, "Open", OneClient.AskingToStay);
        builder.AddComponentParameter(26, "Title", "Showing " + Who + " only");
        builder.AddComponentParameter(27, "Body", "You signed in during your shift with " + Who + ", so only their record is open. Other clients' names and details stay off this screen until you sign out. Use the whole app only where nobody else can see it.");
        builder.AddComponentParameter(28, "CancelLabel", "Keep showing " + First + " only");
        builder.AddComponentParameter(29, "ConfirmLabel", _busy ? "Opening…" : "Use the whole app");
        builder.AddComponentParameter(30, "OnCancel", EventCallback.Factory.Create(this, Stay));
        builder.AddComponentParameter(31, "OnConfirm", EventCallback.Factory.Create(this, LeaveAsync));
        // Both dialogs read the same _failure, so an error from LeaveAsync shows in whichever
        // dialog is open.
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
        {
            var failure = _failure;
            if (failure is not null)
            {
                content.OpenComponent<DsStateInlineError>(33);
                content.AddComponentParameter(34, "Title", "The whole app did not open");
                content.AddComponentParameter(35, "Message", failure);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<DsConfirm>(36);
        builder.AddComponentParameter(37, "Open", _warning);
        builder.AddComponentParameter(38, "Title", "Use the whole app?");
        builder.AddComponentParameter(39, "Body", "Other clients' names and details will show on this screen again, not only " + Who + "'s. Do this only where nobody else can see it.");
        builder.AddComponentParameter(40, "CancelLabel", "Keep showing " + First + " only");
        builder.AddComponentParameter(41, "ConfirmLabel", _busy ? "Opening…" : "Use the whole app");
        builder.AddComponentParameter(42, "Danger", true);
        // Cancelling the warning closes it and clears the error, but does not call Answered on the
        // state.
        builder.AddComponentParameter(43, "OnCancel", EventCallback.Factory.Create(this, () =>
        {
            _warning = false;
            _failure = null;
        }));
        builder.AddComponentParameter(44, "OnConfirm", EventCallback.Factory.Create(this, LeaveAsync));
        builder.AddAttribute(45, "ChildContent", (RenderFragment)(content =>
        {
            var failure = _failure;
            if (failure is not null)
            {
                content.OpenComponent<DsStateInlineError>(46);
                content.AddComponentParameter(47, "Title", "The whole app did not open");
                content.AddComponentParameter(48, "Message", failure);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized() => OneClient.Changed += OnChanged;

    public void Dispose() => OneClient.Changed -= OnChanged;

    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>
    /// Stay leaves _warning alone and hands the answer to the state.
    /// </summary>
    private void Stay()
    {
        _failure = null;
        OneClient.Answered();
    }

    private async Task LeaveAsync()
    {
        // A second confirm while a leave is in progress is ignored.
        if (_busy) return;

        _busy = true;
        _failure = null;

        try
        {
            await ShiftStart.LeaveAsync();
            // The warning closes only after a successful leave. On failure it stays open with the
            // error in it.
            _warning = false;
            await OnLeft.InvokeAsync();
        }
        catch (Exception ex)
        {
            // The user message from the exception gets a sentence appended saying the screen still
            // shows only this client.
            _failure = ex.ToUserMessage() + " Raldalio still shows " + Who + " only.";
        }
        finally
        {
            // The flag is reset whether the leave succeeds or fails, so the confirm labels change
            // back from "Opening…".
            _busy = false;
        }
    }
}
