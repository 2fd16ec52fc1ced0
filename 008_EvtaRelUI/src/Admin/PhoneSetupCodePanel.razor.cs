using System;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Auth;
using EvtaRel.UI.Components;
using EvtaRel.UI.Help;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Admin;

/// <summary>Shows a newly made phone set-up code once, with ways to copy it, send it by email or
/// text, or cancel it, and a QR code for the phone to scan where the card carries one.</summary>
public partial class PhoneSetupCodePanel : ComponentBase
{
    [Parameter, EditorRequired] public PhoneSetupCodeCard Card { get; set; } = null!;

    /// <summary>Sends the code to the person by the channel named, "Email" or "Text".</summary>
    [Parameter, EditorRequired] public Func<string, string, Task<PhoneSetupCodeSentDto>> Send { get; set; } = null!;

    /// <summary>Throws when the code would not be cancelled; the page reads the throw.</summary>
    [Parameter, EditorRequired] public Func<Task> Cancel { get; set; } = null!;

    /// <summary>Fires once Done or Cancel is pressed, so the page can drop the whole card. It carries
    /// true when the code was cancelled.</summary>
    [Parameter] public EventCallback<bool> OnClosed { get; set; }

    /// <summary>An optional line saying where the code is to be used; shown only when not empty.</summary>
    [Parameter] public string HowTo { get; set; }

    [Inject] IJSRuntime Js { get; set; } = null!;

    PhoneSetupCodeCard _shown; // the card the markup was rendered for — see OnParametersSet
    string _qr, _sending, _status;
    bool _cancelling;
    string _statusTone, _failure;

    bool Busy => _sending != null || _cancelling;

    protected override void OnParametersSet()
    {
        // Blazor calls this on every parent render; the work below runs only when a different card
        // object arrives, so a re-render keeps the status line and QR as they are.
        if (ReferenceEquals(_shown, Card)) return;

        _shown = Card;
        // A new card starts with no message and no action in progress, whatever the last card was
        // left showing.
        _status = null; _statusTone = null; _failure = null;
        _sending = null; _cancelling = false;

        // A QR that cannot be made is left out and the code is still shown; a card without QrText
        // shows none.
        try { _qr = Card.QrText is null ? null : PhoneSetupQr.Svg(Card.QrText); }
        catch (Exception) { _qr = null; }
    }

    async Task CopyAsync()
    {
        _failure = null;
        try
        {
            // The browser may refuse clipboard access, which surfaces here as an exception.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", Card.Code);
            _status = "Copied."; _statusTone = null;
        }
        catch (Exception)
        {
            _status = "The code could not be copied. Read it from the screen instead.";
            _statusTone = "warn";
        }
    }

    async Task SendAsync(string channel)
    {
        // Send and Cancel share one busy flag, so only one request is in flight at a time.
        if (Busy) return;

        _sending = channel; _status = null; _failure = null;
        try
        {
            PhoneSetupCodeSentDto sent = await Send(Card.Code, channel);
            _status = PhoneSetupCodeWords.Result(sent);
            // A reply that did not send is shown as a warning, not a failure; only a throw sets
            // the failure line.
            _statusTone = sent.Sent ? null : "warn";
        }
        catch (Exception ex)
        {
            _failure = PhoneSetupCodeWords.Failure(ex);
        }
        finally { _sending = null; }
    }

    async Task CancelAsync()
    {
        if (Busy) return;
        _cancelling = true; _status = null; _failure = null;

        try { await Cancel(); }
        catch (Exception ex)
        {
            _failure = PhoneSetupCodeWords.Failure(ex);
            // On failure the panel stays open so the code is still shown and the manager can
            // retry.
            _cancelling = false;
            return;
        }

        _cancelling = false;
        await OnClosed.InvokeAsync(true);
    }

    Task DoneAsync() => OnClosed.InvokeAsync(false);
}
