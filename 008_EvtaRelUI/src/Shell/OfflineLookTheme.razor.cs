namespace EvtaRel.UI.Shell;

using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;

/// <summary>
/// Keeps the body's marker in step with <see cref="OfflineLook.Wears"/>.
/// Renders nothing of its own.
/// </summary>
public class OfflineLookTheme : ComponentBase, IDisposable
{
    [Inject] private ThemeState Themes { get; set; } = default!;
    [Inject] private OfflineLook Look { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Look outlives this component; Dispose unhooks this handler.
        Look.Changed += OnLookChanged;
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        // The marker resets with the page, so the first render after a
        // load sets it again.
        return firstRender ? Themes.WearOfflineAsync(Look.Wears) : Task.CompletedTask;
    }

    private void OnLookChanged()
    {
        // InvokeAsync puts the theme call on the renderer's context; the returned task is not
        // awaited.
        _ = InvokeAsync(() => Themes.WearOfflineAsync(Look.Wears));
    }

    public void Dispose()
    {
        Look.Changed -= OnLookChanged;
    }
}
