using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.Export;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

public partial class ModulesTab : IDisposable
{
    /// <summary>
    /// -1 never equals a Version, so the first parameter set always loads.
    /// </summary>
    private int _loadedVersion = -1;
    private FreshnessSource? _freshnessSource;
    private ModuleSet? _set;
    private string? _failure;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [Parameter] public int Version { get; set; }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    // Resolved rather than injected, since the watch may not be registered.
    private ModuleStampWatch? _moduleWatch;
    private System.Threading.CancellationTokenRegistration _moduleWatchClosing;

    protected override void OnInitialized()
    {
        if (Provider.GetService(typeof(ModuleStampWatch)) is ModuleStampWatch watch)
        {
            _moduleWatch = watch; watch.Changed += OnModulesChanged;
            // When the window closes first, the handler is dropped there; with no Lifetime the
            // registration is default and only Dispose unsubscribes.
            _moduleWatchClosing = Lifetime?.Closed.Register(
                () => watch.Changed -= OnModulesChanged) ?? default;
        }
    }

    // Raised off the renderer; InvokeAsync brings the refresh back onto it.
    // Nothing is refreshed once the window has closed.
    private void OnModulesChanged()
    {
        if (Lifetime?.HasClosed == true) return;
        _ = InvokeAsync(RefreshForPillAsync);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once; later parameter sets reuse the same source rather than adding another
        // refresh callback.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Only a change of Version reloads; re-rendering the parent with the same Version keeps
        // the loaded set.
        if (_loadedVersion == Version) return;
        _loadedVersion = Version;
        await LoadAsync();
    }

    // The source is told of a load only when it succeeds.
    private async Task LoadAsync()
    {
        // Clearing the failure first lets Try again show the set if the retry succeeds, while the
        // previous set stays in place until then.
        _failure = null;
        try { _set = ModuleSurfaces.SetOf(await Api.GetCurrentUserPermissionsAsync()); _freshnessSource?.Loaded(); }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // Refreshes come from outside the render cycle, so the tab is re-rendered explicitly.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The open tab's data as an export. Null while nothing has loaded.</summary>
    public CsvExport? BuildExport() => _set is null ? null : AdminModulesRules.ExportOf(_set);

    // Releases the change source as well as the subscription.
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        if (_moduleWatch is not null) _moduleWatch.Changed -= OnModulesChanged;
        _moduleWatchClosing.Dispose();
    }
}
