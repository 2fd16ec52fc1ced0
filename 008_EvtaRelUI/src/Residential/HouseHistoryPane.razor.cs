/*
 * Loads one house's history into a shared data grid, or replaces the grid with an inline error and
 * a retry button when the load fails. OnParametersSetAsync starts a load only when the house id or
 * the version differs from the last pair loaded. A freshness tracker, registered once, can also
 * start a load and then re-render. Every load goes through KeptLoad under a key built from the
 * house id. Its callback stores the rows and marks the freshness source as loaded. The column list
 * defines how each row's time, description, kind and actor are shown, sorted, filtered and
 * grouped.
 */
using Raldalio.Client;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// One house's dated record of what was done to it and by whom.
///
/// <para>
/// Rows recorded in SiteTerminal before the move are <i>shown</i> and marked as such, never
/// turned away on their source.
/// </para>
/// </summary>
public class HouseHistoryPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    /// <summary>
    /// Optional. Without a tracker there is no refresh registration, and loads come only from
    /// parameter changes or the retry button.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>The house whose history is shown.</summary>
    [Parameter, EditorRequired] public int HouseId { get; set; }

    /// <summary>Today, for the day label.</summary>
    [Parameter] public DateTime Today { get; set; }

    /// <summary>Changes when the history should be loaded again.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>
    /// Created on first use from the service provider and then reused for every load.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;
    private List<HouseHistoryRowDto>? _rows;
    private string? _failure;
    /// <summary>
    /// The house id and version of the last load started. It is null before the first load.
    /// </summary>
    private (int HouseId, int Version)? _loaded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A failure replaces the whole grid. Retry calls LoadAsync, which clears _failure before
        // trying again.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The history did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(4, "button");
                retry.AddAttribute(5, "class", "pctl");
                retry.AddAttribute(6, "type", "button");
                retry.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(8, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<DsDataGrid<HouseHistoryRowDto>>(9);
        builder.AddComponentParameter(10, "StateKey", "residential.history");
        builder.AddComponentParameter(11, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(12, "Columns", _columns);
        // Until rows arrive the grid gets an empty list, and the Loading value below is set only
        // while _rows is null.
        builder.AddComponentParameter(13, "Rows", (IReadOnlyList<HouseHistoryRowDto>)(_rows ?? new List<HouseHistoryRowDto>()));
        builder.AddComponentParameter(14, "Loading", _rows is null ? new GridLoading("Loading the history", null) : null);
        builder.AddComponentParameter(15, "RowKey", new Func<HouseHistoryRowDto, object>(r => r.Id));
        builder.AddComponentParameter(16, "InitialSort", new GridSort("at", true));
        builder.AddComponentParameter(17, "SearchPlaceholder", "Search history");
        builder.AddComponentParameter(18, "CountNoun", new GridCountNoun("event", "events"));
        builder.AddComponentParameter(19, "EmptyTitle", "Nothing recorded at this house");
        // A fixed key keeps the same grid instance across renders, so its own state is not reset.
        builder.SetKey("rs.history");
        builder.CloseComponent();
    }

    /// <summary>
    /// Releases the freshness registration so the tracker stops calling back into this pane.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // The ??= registers only on the first parameter set. The callback re-renders through
        // InvokeAsync because it is started by the tracker, not by this component.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });

        // For example, with house 12 and version 3 already loaded, a parent re-render with the
        // same values returns here. Version 4 loads again.
        if (_loaded?.HouseId == HouseId && _loaded?.Version == Version)
        {
            return;
        }

        // The pair is recorded before loading. A failed load is therefore not retried by the same
        // parameters, only by the retry button or a freshness refresh.
        _loaded = (HouseId, Version);
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // Kept under the house reached, not one for the screen: a refresh with the same
            // keys, not a re-download.
            var house = HouseId;
            await Kept.RunAsync(
                KeptScreens.Key("residential.house-history", house),
                () => Api.GetHouseHistoryAsync(house),
                rows => { _rows = rows; _freshnessSource?.Loaded(); },
                StateHasChanged,
                null);
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    private static RenderFragment Two(string top, string sub, string? tone = null) => ResidentialCentre.Two(top, sub, tone);

/// <summary>
/// In the "What happened" column, blank parts are dropped before joining, so a row with no note and
/// no SiteTerminal origin gets no stray separator. In the "By" column, rows with no person show as
/// "Raldalio", so the picker always has a value.
/// </summary>
private IReadOnlyList<GridColumn<HouseHistoryRowDto>> _columns => new[]
    {
        new GridColumn<HouseHistoryRowDto>
        {
            // This key is the one InitialSort names. Display and grouping use the local day text,
            // but SortValue uses the raw time, so rows order by instant.
            Key = "at",
            Label = "When",
            Width = "minmax(130px,0.6fr)",
            Noun = "time",
            Groupable = false,
            Value = r => ResidentialCentreRules.Day(r.At.ToLocalTime()),
            SortValue = r => r.At,
            Render = r => Two(ResidentialCentreRules.Day(r.At.ToLocalTime()), ResidentialCentreRules.Time(r.At.ToLocalTime().TimeOfDay)),
        },
        new GridColumn<HouseHistoryRowDto>
        {
            Key = "what",
            Label = "What happened",
            Width = "minmax(300px,2fr)",
            Noun = "event",
            Groupable = false,
            Value = r => r.What,
            Render = r => Two(r.What, string.Join(" · ", new[]
            {
                r.Note,
                r.FromLegacy ? "Recorded in SiteTerminal, found by the move to EvtaRel" : null,
            }.Where(x => !string.IsNullOrWhiteSpace(x)))),
        },
        new GridColumn<HouseHistoryRowDto>
        {
            Key = "kind",
            FilterSection = "What",
            Label = "Kind",
            Width = "minmax(110px,0.6fr)",
            Filter = true,
            Groupable = true,
            Tone = "muted",
            Noun = "kind",
            Value = r => r.Kind,
        },
        new GridColumn<HouseHistoryRowDto>
        {
            Key = "who",
            FilterSection = "Who",
            Label = "By",
            Width = "minmax(140px,0.8fr)",
            FilterKind = GridFilterKind.Picker,
            Groupable = true,
            Noun = "person",
            Value = r => r.By ?? "Raldalio",
        },
        GridColumn<HouseHistoryRowDto>.RecordId(r => r.Id),
    };
}
