using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The head every hours face stands on: the name and a fold, the range control, and the period
/// line. The control is here, where the coordinator reads the period the figure answers to.
/// </summary>
public partial class HoursHead : ComponentBase
{
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public bool Rail { get; set; }
    [Parameter] public EventCallback OnFold { get; set; }
    [Parameter] public string? FoldTip { get; set; }
    [Parameter] public IReadOnlyList<(int Key, string Text)> Ranges { get; set; } = [];
    [Parameter] public int Range { get; set; }
    [Parameter] public EventCallback<int> OnRange { get; set; }
    /// <summary>The period line under the title; none is shown when it is null or empty.</summary>
    [Parameter] public string? Period { get; set; }

    private ElementReference _fold;

    /// <summary>
    /// Moves focus to the fold button. Empty until it is rendered, so a focus before the button
    /// exists does nothing.
    /// </summary>
    public async Task FocusFoldAsync()
    {
        // No button to resolve, so nothing to take focus.
        if (!OnFold.HasDelegate) return;
        // Focus can fail while the button is not yet rendered or the element is gone; the failure
        // is swallowed, as focus is only a courtesy.
        try { await _fold.FocusAsync(preventScroll: true); } catch (JSException) { } catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Picking the range already shown raises nothing, so it does not trigger a load.
    /// </summary>
    private Task PickAsync(int key) => key == Range ? Task.CompletedTask : OnRange.InvokeAsync(key);
}
