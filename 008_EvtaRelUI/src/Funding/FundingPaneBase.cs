using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The loading-and-panel frame every funding queue pane shares: the whole data set from the
/// last load, its narrowing to the team scope, whether a load failed and how, and one panel
/// that only ever shows one thing.
/// </summary>
public abstract partial class FundingPaneBase<TRow, TPanel> : ComponentBase, System.IDisposable
    where TRow : class
    where TPanel : class
{
    private FreshnessSource? _freshnessSource;
    private bool _loaded;
    private Task? _load;
    private bool _telling;

    /// <summary>Fetches the pane's whole data set.</summary>
    protected abstract Task<List<TRow>> FetchAsync();

    /// <summary>The team ids a row belongs to, read by the scope narrowing.</summary>
    protected abstract int[] TeamIdsOf(TRow row);

    [Inject] protected IRaldalioApiClient Api { get; set; } = null!;
    [Inject] protected IRecordPopout Popout { get; set; } = null!;

    [Inject] protected System.IServiceProvider Provider { get; set; } = null!;
    protected KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    protected bool Updating => Kept.Updating;

    /// <summary>
    /// The key the load is kept under; by default the pane's class name.
    /// </summary>
    protected virtual string KeptKey => "funding." + GetType().Name;

    [Inject] protected SaveStatusState SaveStatus { get; set; } = null!;

    /// <summary>
    /// The page's freshness tracker, which the pane registers its reload with.
    /// </summary>
    [CascadingParameter] protected FreshnessTracker? Freshness { get; set; }

    [Parameter]
    public RenderFragment? TeamMenu { get; set; }

    [Parameter]
    public string? TeamLabel { get; set; }

    /// <summary>
    /// Raised whenever the scope or the data changes — but only once the load has landed, so a
    /// zero is never reported ahead of the real count. Both counts are null after a failed load.
    /// </summary>
    [Parameter]
    public EventCallback<(int? Shown, int? Total)> CountChanged { get; set; }

    /// <summary>
    /// The pane's whole data set, kept from the last load — narrowing a scope is answered from
    /// here, never with another request.
    /// </summary>
    protected IReadOnlyList<TRow> All => _all;
    private List<TRow> _all = new();

    /// <summary>
    /// Set while a load is in flight.
    /// </summary>
    protected GridLoading? Loading { get; private set; }

    protected string? Failure { get; private set; }

    /// <summary>
    /// Further narrows the rows in scope; by default leaves them as they are.
    /// </summary>
    protected virtual IEnumerable<TRow> Narrow(IEnumerable<TRow> inScope) => inScope;

    /// <summary>
    /// Called at the end of each refresh with the rows in scope.
    /// </summary>
    protected virtual void OnRefreshed(IReadOnlyList<TRow> inScope) { }


    /// <summary>
    /// Called whenever the panel is opened or closed.
    /// </summary>
    protected virtual void OnPanelChanged(TPanel? panel) { }

    /// <summary>
    /// A change of scope closes the panel and is answered from the data already loaded,
    /// never with another request.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The scope is compared by value, so a new list with the same teams neither closes the
        // panel nor refreshes.
        if (!Raldalio.Client.Teams.TeamScopeRules.Same(_appliedScope, Scope))
        {
            _appliedScope = Scope;
            ClosePanel();
            // After a failed load the rows stay empty and the counts stay unknown; only a retry
            // loads again.
            if (Failure is null)
            {
                await RefreshAsync();
            }
        }
    }

    protected override Task OnInitializedAsync()
    {
        // The tracker calls back into a full reload, which drops the shared load task first.
        _freshnessSource = Freshness?.Register(ReloadAsync);
        Hub.RecordChanged += OnHubRecordChanged;
        return EnsureLoadedAsync();
    }

    private Task ReloadAsync() => RetryAsync();

    public void Dispose()
    {
        // Unsubscribing here keeps a disposed pane from being reloaded by changes raised
        // elsewhere.
        Hub.RecordChanged -= OnHubRecordChanged;

        _freshnessSource?.Dispose();
    }

    [Inject] protected RecordPopoutHub Hub { get; set; } = null!;

    /// <summary>Whether the pane lists records of this kind.</summary>
    protected virtual bool Lists(string kind) => false;

    /// <summary>Whether the pane's panel holds this record open.</summary>
    protected virtual bool HasOpen(string kind, int id) => false;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Reloads when a record of a kind the pane lists changes, unless the change is the pane's
    /// own tell, the window has closed, or the record is the one its panel holds open.
    /// </summary>
    private void OnHubRecordChanged(string kind, int id)
    {
        // Set by TellChanged, so this pane does not reload for the changes it raised itself.
        if (_telling)
        {
            return;
        }

        if (Lifetime is { HasClosed: true } || !Lists(kind))
        {
            return;
        }

        // Marshalled onto the renderer's context because the change can be raised from outside
        // this component; an open record is left alone so the panel is not reloaded underneath it.
        InvokeAsync(() => HasOpen(kind, id) ? Task.CompletedTask : RetryAsync());
    }

    /// <summary>
    /// Raises a change once per distinct record, without reloading this pane for its own tell.
    /// </summary>
    protected void TellChanged(string kind, IEnumerable<int> ids)
    {
        // Cleared in finally so one failed raise cannot leave the pane ignoring every later
        // change.
        _telling = true;
        try
        {
            foreach (var id in ids.Distinct())
            {
                Hub.RaiseRecordChanged(kind, id);
            }
        }
        finally
        {
            _telling = false;
        }
    }

    /// <summary>
    /// Begins the load once, on whichever comes first: this component's own initialisation, or a
    /// parent asking for it before rendering it.
    /// </summary>
    public Task EnsureLoadedAsync() => _load ?? (_load = LoadAsync());

    /// <summary>
    /// Loads the whole data set through <see cref="KeptLoad"/>, then narrows it. A failure
    /// empties the rows, keeps the message and reports the counts as unknown.
    /// </summary>
    protected async Task LoadAsync()
    {
        // The failure is cleared before loading so a retry shows the spinner in place of the old
        // message.
        Loading = new GridLoading(LoadingTitle);
        Failure = null;
        StateHasChanged();

        try
        {
            try
            {
                await Kept.RunAsync(KeptKey, FetchAsync, async (loaded) =>
                {
                    // The whole set is kept so a later change of scope is answered without another
                    // request.
                    _all = loaded;
                    // Counts are reported only after this is set, so a zero is never sent ahead of
                    // the real count.
                    _loaded = true;
                    _freshnessSource?.Loaded();
                    await RefreshAsync();
                }, () =>
                {
                    Loading = null;
                    StateHasChanged();
                });
            }
            catch (System.Exception exception)
            {
                // The failure path empties every row list and reports both counts as null, meaning
                // unknown rather than zero.
                _all = new List<TRow>();
                _loaded = false;
                Rows = new List<TRow>();
                Failure = exception.ToUserMessage();
                await CountChanged.InvokeAsync((null, null));
            }
        }
        finally
        {
            // Loading is cleared whether the load landed, failed or was answered from the kept
            // result.
            Loading = null;
            StateHasChanged();
        }
    }

    /// <summary>The title shown while a load is in flight.</summary>
    protected virtual string LoadingTitle => "Loading";

    protected Task RetryAsync()
    {
        // Dropping the stored task lets EnsureLoadedAsync start a fresh load instead of returning
        // the finished one.
        _load = null;
        return EnsureLoadedAsync();
    }

    /// <summary>
    /// Narrows the loaded data to the applied scope, keeps the rows outside it, and reports the
    /// counts once the load has landed.
    /// </summary>
    protected async Task RefreshAsync()
    {
        var inScope = All.Where(r => Raldalio.Client.Funding.FundingText.InScope(TeamIdsOf(r), _appliedScope)).ToList();

        Rows = Narrow(inScope).ToList();
        // With no teams in scope every row is in scope, so nothing is outside the team.
        OutsideTeam = _appliedScope.Count == 0
            ? new List<TRow>()
            : Narrow(All.Where(r => !Raldalio.Client.Funding.FundingText.InScope(TeamIdsOf(r), _appliedScope))).ToList();

        if (_loaded)
        {
            // The total counts every loaded row after Narrow but ignores the team scope, so Shown
            // is never more than Total.
            await CountChanged.InvokeAsync(
                (Rows.Count, Narrow(All).Count()));
        }

        // Receives the rows before Narrow, in scope by team only.
        OnRefreshed(inScope);
    }

    /// <summary>
    /// Shows the panel for this record, in place of whatever it showed before.
    /// </summary>
    protected void Open(TPanel panel)
    {
        Panel = panel;
        OnPanelChanged(panel);
    }

    /// <summary>
    /// Opens the record in a window of its own and closes the panel.
    /// </summary>
    protected void PopOut(string kind, int id, string title, object record)
    {
        Popout.Open(new RecordHandle(kind, id, title, record));
        ClosePanel();
    }

    public void ClosePanel()
    {
        // Closing an empty panel raises no change and forces no render.
        if (Panel is null)
            return;
        Panel = null;
        OnPanelChanged(null);
        StateHasChanged();
    }

    protected List<TRow> OutsideTeam { get; private set; } = new();

    /// <summary>
    /// The team scope the pane's rows are narrowed to.
    /// </summary>
    [Parameter]
    public IReadOnlyList<string> Scope { get; set; } = Array.Empty<string>();

    private IReadOnlyList<string> _appliedScope = Array.Empty<string>();

    /// <summary>
    /// The rows in scope, after narrowing.
    /// </summary>
    protected List<TRow> Rows { get; private set; } = new();

    protected TPanel? Panel { get; private set; }

    protected FundingPaneBase() { }
}
