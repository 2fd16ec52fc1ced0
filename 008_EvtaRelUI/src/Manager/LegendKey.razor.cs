using EvtaRel.UI.Services;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

public partial class LegendKey : ComponentBase, IDisposable
{
    /// <summary>The colour's key, as <see cref="ChartColours"/> knows it.</summary>
    [Parameter, EditorRequired] public string Key { get; set; } = string.Empty;

    /// <summary>What the key is, read as a word. Also what the dialog is called.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    /// <summary>The dot next to the word.</summary>
    [Parameter] public string SwatchClass { get; set; } = "gm-ch-k";

    /// <summary>What the dot is left at when nothing is picked.</summary>
    [Parameter] public string? Default { get; set; }

    [Inject] private ChartColours Colours { get; set; } = null!;

    private bool _open;
    private string? _failure;

    private string Title => "Colour for " + Label.ToLowerInvariant();

    /// <summary>
    /// Subscribes once per instance; Dispose must remove the same handler, or the service keeps
    /// this component alive and repaints it after removal.
    /// </summary>
    protected override void OnInitialized() => Colours.Changed += Repaint;
    public void Dispose() => Colours.Changed -= Repaint;
    /// <summary>
    /// Changed may fire outside the renderer's context, so the repaint is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void Repaint() => InvokeAsync(StateHasChanged);

    private async Task PickAsync(string? code)
    {
        _failure = null;
        // The dialog closes only when the save succeeds; on failure it stays open to show the
        // message.
        try { await Colours.SetAsync(Key, code); _open = false; }
        catch (Exception exception) { _failure = "Changed for now, but not saved: " + exception.ToUserMessage(); }
    }

    private void OnKey(KeyboardEventArgs e)
    {
        // Only Escape closes the dialog; other keys are ignored.
        if (e.Key == "Escape") _open = false;
    }
}
