using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Asks why, before a record is opened, and again before a change is saved once
/// the access has lapsed. One of the registered reasons or Other with its text;
/// Escape, the close button or a click outside cancels. The confirm button stays
/// disabled until a reason is picked, so it cannot commit a bare action.
/// </summary>
public partial class ReasonOverlay : ComponentBase
{
    private bool _wasOpen;
    private ElementReference _boxRef;

    /// <summary>The reason being chosen; reset each time the overlay opens.</summary>
    private readonly ReasonChoice _choice = new();

    [Parameter] public bool Open { get; set; }
    [Parameter] public ReasonPrompt Prompt { get; set; }
    [Parameter] public IReadOnlyList<AccessReason> Reasons { get; set; } = AccessReason.Defaults;

    [Parameter, EditorRequired]
    public string PersonFirst { get; set; } = string.Empty;

    /// <summary>
    /// Who is being looked at, for the refusal line. Set only for a caller with
    /// no right to open records; the prompt then offers no reason to give.
    /// </summary>
    [Parameter]
    public string? ViewingAs { get; set; }

    /// <summary>
    /// The access that lapsed before the save: on a Save prompt the overlay says
    /// so, and that the change is kept.
    /// </summary>
    [Parameter]
    public AccessBasis? Lapsed { get; set; }

    /// <summary>Called with the basis the chosen reason gives.</summary>
    [Parameter] public EventCallback<AccessBasis> OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    /// <summary>
    /// Can be overridden, so a caller can fix the time used for the basis and the footnote.
    /// </summary>
    [Parameter] public System.Func<System.DateTime> Now { get; set; } = () => NzClock.Now;
    [Parameter] public ReasonWindow Window { get; set; } = ReasonWindow.Default;

    private bool Refused => !string.IsNullOrEmpty(ViewingAs);
    private string Title => RecordAccessRules.OverlayTitle(Prompt, PersonFirst, Refused);

    protected override void OnParametersSet()
    {
        // The choice is reset only on the change from closed to open, so re-renders while open
        // keep what was picked.
        if (Open && !_wasOpen)
        {
            _choice.Reset();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Open && !_wasOpen)
        {
            // The flag is set only after the first render while open, so the box exists when focus
            // is moved into it.
            _wasOpen = true;
            // A failed focus is ignored, so the overlay still opens.
            try { await _boxRef.FocusAsync(); }
            catch { }
            return;
        }
        // Closing clears the flag, so the next open resets the choice and moves focus again.
        if (!Open) { _wasOpen = false; }
    }

    private async Task ConfirmAsync()
    {
        // Nothing is sent while the choice gives no basis, for example Other with empty text.
        var basis = _choice.TryGive(Now(), Window);
        if (basis is not null) { await OnConfirm.InvokeAsync(basis); }
    }
    private Task Cancel() => OnCancel.InvokeAsync();
    private Task OnKeyDown(KeyboardEventArgs e) => e.Key == "Escape" ? Cancel() : Task.CompletedTask;
}
