using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Client.Export;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Offline sign-in. Three views: which positions can use each offline task, the computers
/// registered for offline sign-in, and the organisation's offline switches with one Save.
/// </summary>
public partial class OfflinePane : ComponentBase, IDisposable
{
    private const string TasksView    = "tasks";
    private const string ComputersView = "computers";
    private const string SettingsView = "settings";

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The Administration screen's version. The views and the organisational switches reload
    /// when it changes.
    /// </summary>
    [Parameter] public int Version { get; set; }

    /// <summary>Does the active account hold a tenant role? Decides whether the tasks view shows.</summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    // Bumped by each save of the organisational switches, so the computers view reloads
    // after they change.
    private int _settingsSaves;
    private int PaneVersion => Version + _settingsSaves;

    private string _view = "";
    private readonly HashSet<string> _visited = new();
    private int _tickChanges;
    private int? _waiting;
    private int _settingsVersion = -1;
    private OfflineSettingsDraft? _settings;
    private string? _settingsFailure;
    private bool _settingsNotHere;
    private string? _saveFailure;
    private bool _saving;
    private bool _confirmSignInOff;
    private OfflineComputersView? _computers;
    private IDisposable? _tracked;
    private FreshnessSource? _freshnessSource;

    private int SettingsChanges => _settings?.Changes ?? 0;

    /// <summary>
    /// Only an account that may manage tenant roles sees the tasks view.
    /// </summary>
    private bool ShowsTasks => Holds("TENANT_ADMIN_MANAGE_ROLES");

    /// <summary>
    /// Views this pane exposes. Each entry carries a mark for its unsaved or waiting count.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> ViewTabs
    {
        get
        {
            var tabs = new List<DsSegmentScope.Segment>(3);
            if (ShowsTasks)
                tabs.Add(new(TasksView, "What works offline", Flag: _tickChanges > 0 ? $"{_tickChanges} unsaved" : null));
            tabs.Add(new(ComputersView, "Computers",
                Flag: _waiting is > 0 ? $"{_waiting} waiting" : null));
            tabs.Add(new(SettingsView, "Settings", Flag: SettingsChanges > 0 ? $"{SettingsChanges} unsaved" : null));
            return tabs;
        }
    }

    private string Caption => _view switch
    {
        TasksView     => "Which positions can use each offline task. Administrators always can.",
        ComputersView => "The computers registered for offline sign-in. An administrator who does not use the computer, or the privacy officer, approves each one.",
        _             => "The organisation's offline switches. Each change is recorded in History.",
    };

    /// <summary>
    /// Visited views stay rendered and are hidden with display none, so their state survives
    /// switching tabs.
    /// </summary>
    private string Show(string view) => _view == view ? "flex" : "none";

    protected override void OnInitialized()
    {
        // Reports "Offline settings" as unsaved work only while the draft holds changes.
        _tracked = Editors.Track(() => SettingsChanges > 0 ? "Offline settings" : null,
            Lifetime?.Closed ?? default);
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // The computers view is marked visited from the start so it renders at once and
        // BuildExport has something to read.
        _visited.Add(ComputersView);
    }

    public void Dispose()
    {
        _tracked?.Dispose();
        _freshnessSource?.Dispose();
    }

    private async Task RefreshForPillAsync()
    {
        // A pending draft is never overwritten by a freshness refresh, and an unvisited settings
        // view is not loaded at all.
        if (!_visited.Contains(SettingsView) || SettingsChanges > 0) return;
        await LoadSettingsAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Picks the first tab when none is shown yet or the shown one vanished, as the tasks tab
        // does when Holds stops granting the role.
        if (_view.Length == 0 || ViewTabs.All(t => t.Key != _view))
            await ShowView(ViewTabs[0].Key);

        // Reloads only when the screen's version moved since the last load and no edits are
        // pending, so a version bump never discards a draft.
        if (_visited.Contains(SettingsView) && _settingsVersion != Version && SettingsChanges == 0)
            await LoadSettingsAsync();
    }

    private async Task ShowView(string view)
    {
        _view = view;
        var first = _visited.Add(view);
        // Settings load on the first visit only; later visits keep the existing draft.
        if (view == SettingsView && first) await LoadSettingsAsync();
    }

    private async Task LoadSettingsAsync()
    {
        // Recorded before the request, so a failed load still counts as this version and is not
        // retried on every parameter set.
        _settingsVersion = Version;
        _settingsFailure = null;
        _settingsNotHere = false;
        try
        {
            var dto = await Api.GetOfflineSwitchesAsync();
            _settings = new OfflineSettingsDraft(dto);
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // The route is absent on this server, and a failure strip would offer a retry
            // that cannot help.
            _settings = null;
            _settingsNotHere = true;
        }
        catch (Exception ex)
        {
            _settings = null;
            _settingsFailure = ex.ToUserMessage();
        }
    }

    private void DiscardSettings()
    {
        _settings?.Discard();
        // The earlier save error no longer applies once the draft is reverted.
        _saveFailure = null;
    }

    private async Task AskSaveAsync()
    {
        // Turning sign-in off asks first; the dialog's confirm calls SaveSettingsAsync directly,
        // so this check is not repeated there.
        if (_settings is { TurnsSignInOff: true })
        {
            _confirmSignInOff = true;
            return;
        }
        await SaveSettingsAsync();
    }

    private async Task ConfirmSignInOffAsync()
    {
        _confirmSignInOff = false;
        await SaveSettingsAsync();
    }

    private async Task SaveSettingsAsync()
    {
        var current = _settings;
        // Guards a second click while a save is in flight and a save with nothing changed; the
        // confirm dialog also routes here, so it repeats the check.
        if (current is null || current.Changes <= 0 || _saving) return;

        _saving = true;
        _saveFailure = null;
        try { await current.SaveAsync(Api); }
        catch (Exception ex) { _saveFailure = ex.IsRefusal() ? ex.Message : ex.ToUserMessage(); }
        finally { _saving = false; _settingsSaves++; }
    }

    /// <summary>
    /// What is on screen right now, for the section's Download action. Null before the
    /// computers view has rendered.
    /// </summary>
    public CsvExport? BuildExport() => _computers?.BuildExport();
}
