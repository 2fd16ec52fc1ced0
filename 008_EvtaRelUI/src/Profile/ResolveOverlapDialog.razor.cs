using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Decides what becomes of a service flagged as overlapping another: the two periods
/// side by side, the days they share, and the outcomes on offer.
/// </summary>
public partial class ResolveOverlapDialog : ComponentBase
{
    [Parameter] public bool Open { get; set; }

    /// <summary>The finding being resolved.</summary>
    [Parameter] public ServiceOverlapDto? Overlap { get; set; }

    /// <summary>The earlier of the two services, for the first row.</summary>
    [Parameter] public ServiceDocumentRow? Earlier { get; set; }

    /// <summary>The later of the two, for the second row.</summary>
    [Parameter] public ServiceDocumentRow? Later { get; set; }

    /// <summary>First name of who this is about, for the footer note.</summary>
    [Parameter] public string PersonFirst { get; set; } = string.Empty;

    /// <summary>The service label shown under the title.</summary>
    [Parameter] public string ServiceLabel { get; set; } = string.Empty;

    /// <summary>The figure shown against the earlier service.</summary>
    [Parameter] public string EarlierFigure { get; set; } = string.Empty;

    /// <summary>The figure shown against the later service.</summary>
    [Parameter] public string LaterFigure { get; set; } = string.Empty;

    [Parameter] public bool Busy { get; set; }

    /// <summary>Why the last attempt was refused; shown in the footer in place of the note.</summary>
    [Parameter] public string? Error { get; set; }

    /// <summary>The picked outcome and, for <see cref="ServiceOverlapOutcome.Neither"/>
    /// only, the reason.</summary>
    [Parameter] public EventCallback<(ServiceOverlapOutcome Outcome, ServiceOverlapKeepReason? Reason)> OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    // Which of the two kinds of outcome are offered.
    [Parameter] public bool OffersFirst { get; set; } = true;
    [Parameter] public bool OffersKeep { get; set; } = true;

    private ServiceOverlapOutcome? _pick;
    private ServiceOverlapKeepReason? _reason;

    /// <summary>
    /// These return the string forms the markup expects for data-on and aria-checked.
    /// </summary>
    private string On(ServiceOverlapOutcome outcome) => _pick == outcome ? "1" : "0";
    private string Checked(ServiceOverlapOutcome outcome) => _pick == outcome ? "true" : "false";

    // Fresh picks on every rising edge.
    // The dialog sits mounted across opens, so state initialised where it is declared
    // would not survive the second open.
    private bool _wasOpen;

    // Focus the panel on every open so Escape reaches it.
    private ElementReference _boxRef;

    protected override void OnParametersSet()
    {
        // The reset runs here, before OnAfterRenderAsync sets _wasOpen, so the first parameter
        // pass of each open sees the rising edge and starts with no outcome and no reason.
        if (Open && !_wasOpen)
        {
            _pick = null;
            _reason = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _wasOpen is set only after a render, which keeps it in step with the reset above. If the
        // focus call fails, the dialog still opens; it just won't hear Escape until clicked.
        if (Open && !_wasOpen) { _wasOpen = true; try { await _boxRef.FocusAsync(); } catch { } }
        else if (!Open) _wasOpen = false;
    }

    private void Pick(ServiceOverlapOutcome outcome)
    {
        if (outcome != ServiceOverlapOutcome.Neither)
        {
            // These checks repeat the button's hidden and disabled rules, so a stale click cannot
            // pick an outcome that isn't on offer.
            if (!OffersFirst || Overlap is null || !ServiceOverlapWords.CanFirst(Overlap)) return;
        }
        if (outcome == ServiceOverlapOutcome.Neither && !OffersKeep) return;
        _pick = outcome;
    }

    private async Task ConfirmAsync()
    {
        // CanGo is checked again here because the button's disabled state may be a render behind
        // the latest pick.
        if (_pick is not { } outcome) return;
        if (!ServiceOverlapWords.CanGo(outcome, _reason)) return;
        // A reason chosen under Neither stays in _reason after switching to the other outcome, so
        // it is dropped here unless Neither is the pick.
        await OnConfirm.InvokeAsync((outcome, outcome == ServiceOverlapOutcome.Neither ? _reason : null));
    }

    private Task Cancel() => OnCancel.InvokeAsync();

    // Escape backs out.
    private Task OnKeyDown(KeyboardEventArgs e) =>
    e.Key == "Escape" ? Cancel() : Task.CompletedTask;
}
