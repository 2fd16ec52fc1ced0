/*
 * Loads the funder rate data once through the kept-load helper and shows it as one of four grids,
 * chosen by a row of view buttons: rates in force, versions, places and regions. Each grid's rows
 * are rebuilt from `_data` whenever a row property is read, so a reload shows up on the next
 * render. A button or row click opens a workflow only if the loaded data grants the matching
 * change permission, and the drawer at the bottom shows that workflow. A save in the workflow
 * reloads the data, and closing it empties the drawer. Initialisation registers with the cascaded
 * freshness tracker before the first load, and `Dispose` releases that registration.
 */
using System.Net.Http;
using EvtaRel.UI.Components;
using EvtaRel.UI.Payments.Workflows;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Funding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>
/// The funder rates: the rates in force today, every version of each schedule, the region and
/// identifier each place holds with a funder, and each funder's regions.
/// </summary>
public class RatesPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Stays null until a load has succeeded, and is set to null again when the API returns no
    /// data. The render treats null with no `_failure` as still loading.
    /// </summary>
    private FunderRatesDto? _data;
    private string? _failure;
    /// <summary>
    /// Set lazily through `Kept` rather than in a field initializer, because it is built from
    /// `Provider`, which is only injected after construction.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad _kept = null!;
    private EvtaRel.UI.Services.KeptLoad Kept => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);
    /// <summary>
    /// The id of the selected view. Any value that is not "versions", "places" or "regions" falls
    /// to the default branch of the render switch, which shows the rates grid.
    /// </summary>
    private string _view = "rates";
    /// <summary>
    /// Stays null when no tracker is cascaded. In that case outside refreshes never reach
    /// `ReloadAsync`, and `Dispose` does nothing.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>Sends the count of rates in force, as the second of the pair, up to the tab section.</summary>
    [Parameter] public EventCallback<(int?, int?)> CountChanged { get; set; }

    /// <summary>
    /// Optional: the pane still loads and renders when no tracker is cascaded from above.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The counts come from the row properties themselves, so each render builds all four row lists
    /// just to count them. A tab's number therefore always matches the rows its grid would show.
    /// </summary>
    private IEnumerable<(string Id, string Label, int Count)> Views =>
    [
        ("rates", "Rates in force", CellRows.Count),
        ("versions", "Versions", VersionRows.Count),
        ("places", "Places", PlaceRows.Count),
        ("regions", "Regions", RegionRows.Count)
    ];

    /// <summary>The funders a place or region is recorded against.</summary>
    private IReadOnlyList<RateFunderDto> RelevantFunders => _data is null
        ? new List<RateFunderDto>()
        : _data.Funders.Where(f =>
                f.Regions.Count > 0
                || _data.Schedules.Any(s => s.FunderId == f.Id)
                || _data.Places.Any(p => p.Funders.Any(x => x.FunderId == f.Id && (x.Identifier ?? x.Region) != null)))
            .ToList();

    /// <summary>
    /// Only versions whose State is exactly "In force" contribute, and each contributes one row per
    /// cell. The key joins the funder, the service type and the cell id; for example funder 3,
    /// service type 7 and cell 12 give "3:7:12".
    /// </summary>
    private List<CellRow> CellRows => _data is null
        ? new List<CellRow>()
        : _data.Schedules.SelectMany(s => s.Versions
            .Where(v => v.State == "In force")
            .SelectMany(v => v.Cells.Select(c => new CellRow(
                $"{s.FunderId}:{s.ServiceTypeId}:{c.Id}", s, v, c)))).ToList();

    /// <summary>
    /// Every version is listed, withdrawn ones included. The key adds the start day's ticks and the
    /// withdrawn flag, so a withdrawn version and a live one starting on the same day get different
    /// keys.
    /// </summary>
    private List<VersionRow> VersionRows => _data is null
        ? new List<VersionRow>()
        : _data.Schedules.SelectMany(s => s.Versions.Select(v => new VersionRow(
            $"{s.FunderId}:{s.ServiceTypeId}:{v.EffectiveFrom.Ticks}:{v.Withdrawn}", s, v))).ToList();

    /// <summary>
    /// Crosses every place with every relevant funder; for example 5 places and 2 funders make 10
    /// rows. `Holds` is null when the place has no entry for that funder, and the columns then show
    /// the default region and no identifier. `RelevantFunders` is evaluated again for each place.
    /// </summary>
    private List<PlaceRow> PlaceRows => _data is null
        ? new List<PlaceRow>()
        : _data.Places.SelectMany(p => RelevantFunders.Select(f => new PlaceRow(
            $"{p.PlaceId}:{f.Id}", p, f, p.Funders.FirstOrDefault(x => x.FunderId == f.Id)))).ToList();

    /// <summary>
    /// One row per region of every funder, not only the relevant ones. A funder with no regions
    /// produces no rows here.
    /// </summary>
    private List<RegionRow> RegionRows => _data is null
        ? new List<RegionRow>()
        : _data.Funders.SelectMany(f => f.Regions.Select(r => new RegionRow(
            $"{f.Id}:{r.Id}", f, r))).ToList();

    /// <summary>
    /// Each record's Key is what the grid receives as RowKey, so two rows must never share a key.
    /// </summary>
    public sealed record CellRow(string Key, RateScheduleDto Schedule, RateVersionDto Version, RateCellDto Cell);
    public sealed record VersionRow(string Key, RateScheduleDto Schedule, RateVersionDto Version);
    public sealed record PlaceRow(string Key, RatePlaceDto Place, RateFunderDto Funder, RatePlaceFunderDto? Holds);
    public sealed record RegionRow(string Key, RateFunderDto Funder, RateRegionDto Region);

    /// <summary>
    /// Sequence numbers are fixed per source position. The loops reuse the same numbers for every
    /// button they emit, which the diffing allows because a number identifies the place in code,
    /// not the item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pr");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pr-card");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pr-views");
        foreach (var (id, label, count) in Views)
        {
            // The click closure captures this iteration's id. Because the callback is created with
            // this component as receiver, the pane re-renders after `_view` changes, with no
            // explicit StateHasChanged.
            var key = id;
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "pr-view");
            // Marks only the selected view's button with "1", for styling.
            builder.AddAttribute(9, "data-on", _view == key ? "1" : "0");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _view = key; }));
            builder.AddContent(11, label);
            builder.AddContent(12, " ");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "pr-view-n");
            builder.AddContent(15, count);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddMarkupContent(16, "<span class=\"pgap\"></span>");
        // Shown only on the rates view, with rate-change permission, when there is exactly one
        // schedule. With several schedules the target is chosen by clicking a rate row, which
        // opens its own schedule.
        if (_data is { CanChangeRates: true } rates && _view == "rates" && rates.Schedules.Count == 1)
        {
            builder.OpenComponent<DsButtonOutlinePrimary>(17);
            builder.AddComponentParameter(18, "Label", "Add a version");
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, () => OpenVersion(rates.Schedules[0])));
            builder.CloseComponent();
        }
        // One button per relevant funder on the regions view, given either permission. Passing a
        // null region to `OpenRegion` asks for a new region rather than an edit.
        if (_data is { } data && (data.CanChangeIdentifiers || data.CanChangeRates) && _view == "regions")
        {
            foreach (var funder in RelevantFunders)
            {
                // A local copy, so each button's closure keeps its own funder.
                var forFunder = funder;
                builder.OpenComponent<DsButtonOutlinePrimary>(20);
                builder.AddComponentParameter(21, "Label", "Add a region for " + forFunder.Name);
                builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, () => OpenRegion(forFunder, null)));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n        ");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "pr-mount");
        // A failure message takes precedence over the loading state and the grids. Its retry
        // button calls `LoadAsync` directly, which clears `_failure` before fetching again.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(26);
            builder.AddComponentParameter(27, "Title", "The rates did not load");
            builder.AddComponentParameter(28, "Message", failure);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(30, "button");
                retry.AddAttribute(31, "class", "pctl");
                retry.AddAttribute(32, "type", "button");
                retry.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(34, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_data is null)
        {
            builder.OpenComponent<DsStateLoading>(35);
            builder.AddComponentParameter(36, "Label", "Loading the rates");
            builder.CloseComponent();
        }
        else
        {
            // Each case hands the grid its static column set, its freshly built rows and a
            // distinct StateKey. The grid keeps view settings such as grouping separately for each
            // table.
            switch (_view)
            {
                case "versions":
                    builder.OpenComponent<DsDataGrid<VersionRow>>(37);
                    builder.AddComponentParameter(38, "StateKey", "payments.rates.versions");
                    builder.AddComponentParameter(39, "Columns", _versionColumns);
                    builder.AddComponentParameter(40, "Rows", (IReadOnlyList<VersionRow>)VersionRows);
                    builder.AddComponentParameter(41, "RowKey", (Func<VersionRow, object>)(r => r.Key));
                    builder.AddComponentParameter(42, "InitialGroup", "schedule");
                    builder.AddComponentParameter(43, "OnRowClick", EventCallback.Factory.Create<VersionRow>(this, OpenVersionRow));
                    builder.AddComponentParameter(44, "SearchPlaceholder", "Search versions");
                    builder.AddComponentParameter(45, "CountNoun", new GridCountNoun("version", "versions"));
                    builder.AddComponentParameter(46, "EmptyTitle", "No versions yet");
                    builder.AddComponentParameter(47, "Note", "A version starts on its day; one not yet in force can be withdrawn. Open it to withdraw.");
                    builder.SetKey("pay.rates.versions");
                    builder.CloseComponent();
                    break;
                case "places":
                    builder.OpenComponent<DsDataGrid<PlaceRow>>(48);
                    builder.AddComponentParameter(49, "StateKey", "payments.rates.places");
                    builder.AddComponentParameter(50, "Columns", _placeColumns);
                    builder.AddComponentParameter(51, "Rows", (IReadOnlyList<PlaceRow>)PlaceRows);
                    builder.AddComponentParameter(52, "RowKey", (Func<PlaceRow, object>)(r => r.Key));
                    builder.AddComponentParameter(53, "InitialGroup", "funder");
                    builder.AddComponentParameter(54, "OnRowClick", EventCallback.Factory.Create<PlaceRow>(this, OpenPlace));
                    builder.AddComponentParameter(55, "SearchPlaceholder", "Search places");
                    builder.AddComponentParameter(56, "CountNoun", new GridCountNoun("place", "places"));
                    builder.AddComponentParameter(57, "EmptyTitle", "No places");
                    builder.AddComponentParameter(58, "Note", "The region a place is priced in, and what the funder calls it. A place with no region takes the funder's default.");
                    builder.SetKey("pay.rates.places");
                    builder.CloseComponent();
                    break;
                case "regions":
                    builder.OpenComponent<DsDataGrid<RegionRow>>(59);
                    builder.AddComponentParameter(60, "StateKey", "payments.rates.regions");
                    builder.AddComponentParameter(61, "Columns", _regionColumns);
                    builder.AddComponentParameter(62, "Rows", (IReadOnlyList<RegionRow>)RegionRows);
                    builder.AddComponentParameter(63, "RowKey", (Func<RegionRow, object>)(r => r.Key));
                    builder.AddComponentParameter(64, "InitialGroup", "funder");
                    builder.AddComponentParameter(65, "OnRowClick", EventCallback.Factory.Create<RegionRow>(this, r => OpenRegion(r.Funder, r.Region)));
                    builder.AddComponentParameter(66, "SearchPlaceholder", "Search regions");
                    builder.AddComponentParameter(67, "CountNoun", new GridCountNoun("region", "regions"));
                    builder.AddComponentParameter(68, "EmptyTitle", "No regions");
                    builder.SetKey("pay.rates.regions");
                    builder.CloseComponent();
                    break;
                default:
                    builder.OpenComponent<DsDataGrid<CellRow>>(69);
                    builder.AddComponentParameter(70, "StateKey", "payments.rates.cells");
                    builder.AddComponentParameter(71, "Columns", _cellColumns);
                    builder.AddComponentParameter(72, "Rows", (IReadOnlyList<CellRow>)CellRows);
                    builder.AddComponentParameter(73, "RowKey", (Func<CellRow, object>)(r => r.Key));
                    builder.AddComponentParameter(74, "InitialGroup", "schedule");
                    // Any rate cell opens the add-version flow for its schedule. Without
                    // rate-change permission `OpenVersion` does nothing, so the click has no
                    // effect.
                    builder.AddComponentParameter(75, "OnRowClick", EventCallback.Factory.Create<CellRow>(this, r => OpenVersion(r.Schedule)));
                    builder.AddComponentParameter(76, "SearchPlaceholder", "Search rates");
                    builder.AddComponentParameter(77, "CountNoun", new GridCountNoun("rate", "rates"));
                    builder.AddComponentParameter(78, "EmptyTitle", "No rates in force");
                    builder.AddComponentParameter(79, "Note", _data.CanChangeRates
                        ? "Today's rates. Open one to add a version of its schedule from a day."
                        : "Today's rates.");
                    builder.SetKey("pay.rates.cells");
                    builder.CloseComponent();
                    break;
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(80, "\r\n\r\n");
        // The drawer is always rendered and receives `_workflow`, which is null when nothing is
        // open. The body is filled only while a workflow exists.
        builder.OpenComponent<DsWorkflowDrawer>(81);
        builder.AddComponentParameter(82, "Workflow", _workflow);
        builder.AddAttribute(83, "ChildContent", (RenderFragment)(body =>
        {
            if (_workflow is { } flow)
            {
                body.OpenComponent<RatesBody>(84);
                body.AddComponentParameter(85, "Flow", flow);
                body.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Registers before the first load, so a refresh signalled during loading already reaches
    /// `ReloadAsync`. The `??=` stops a second call from registering twice.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        _freshnessSource ??= Freshness?.Register(ReloadAsync);
        return LoadAsync();
    }

    /// <summary>Releases the freshness source when the pane is taken away.</summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The fetch and apply callbacks run through the kept helper under the "payments.rates" key,
    /// with StateHasChanged passed along. Any exception becomes a user-facing message in
    /// `_failure`, which the render then shows instead of the grids.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            await Kept.RunAsync("payments.rates",
                () => Api.GetFunderRatesAsync(),
                async data =>
                {
                    _data = data;
                    // The freshness source is told the load finished even when the result is null.
                    _freshnessSource?.Loaded();
                    // A null result is treated as missing permission, and the message names the
                    // three permissions that open the rates.
                    if (_data is null)
                    {
                        _failure = "The rates need View payments, Change funder rates or Change funder identifiers.";
                    }
                    else
                    {
                        // The count is taken from the freshly assigned data. The first slot of the
                        // pair is sent as null.
                        await CountChanged.InvokeAsync((null, CellRows.Count));
                    }
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// The one workflow shown in the drawer, or null when the drawer is closed.
    /// </summary>
    private WfWorkflow? _workflow;

    /// <summary>
    /// Wires the workflow before it is shown. Changed re-renders the pane, Saved reloads the data,
    /// and Closed clears the drawer. Callers reach this from event callbacks, which re-render
    /// afterwards, so the drawer appears without an explicit StateHasChanged here.
    /// </summary>
    private void Open(WfWorkflow flow)
    {
        flow.Changed += StateHasChanged;
        // The reload is started and discarded so that the event handler stays synchronous; its
        // failures land in `_failure` through `LoadAsync`.
        flow.Saved += saved => _ = ReloadAsync();
        flow.Closed += () =>
        {
            _workflow = null;
            StateHasChanged();
        };
        _workflow = flow;
    }

    /// <summary>
    /// Called from the freshness tracker and from workflow saves, which may run outside the render
    /// flow. InvokeAsync moves the re-render onto the renderer's context.
    /// </summary>
    private async Task ReloadAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Adds a version to an existing schedule — an amount, or withdrawal, from a day.
    /// </summary>
    private void OpenVersion(RateScheduleDto s)
    {
        // Opens nothing without rate-change permission. The workflow is given the server's notion
        // of today from the loaded data.
        if (_data is { CanChangeRates: true })
        {
            Open(new RateVersionWorkflow(Api, s, _data.Today));
        }
    }

    /// <summary>
    /// Opens a version not yet in force so that it can be withdrawn.
    /// </summary>
    private void OpenVersionRow(VersionRow r)
    {
        // Only versions whose State is "Future" open, for withdrawal. Clicking versions in force
        // or in the past does nothing.
        if (_data is { CanChangeRates: true } && r.Version.State == "Future") Open(new RateWithdrawWorkflow(Api, r.Schedule, r.Version));
    }

    private void OpenPlace(PlaceRow r)
    {
        // Either permission opens the flow, and both flags are passed so the workflow can limit
        // what may be edited.
        if (_data is { } d && (d.CanChangeRates || d.CanChangeIdentifiers))
        {
            Open(new PlaceFundingWorkflow(Api, r.Place, r.Funder, d.CanChangeRates, d.CanChangeIdentifiers));
        }
    }

    private void OpenRegion(RateFunderDto funder, RateRegionDto? region)
    {
        if (_data is { } d && (d.CanChangeIdentifiers || d.CanChangeRates))
        {
            Open(new FunderRegionWorkflow(Api, funder, region));
        }
    }

    /// <summary>
    /// Builds a muted span; the place and region grids use it for placeholder text such as "None".
    /// </summary>
    private static RenderFragment Muted(string text) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "rs-muted");
        b.AddContent(2, text);
        b.CloseElement();
    };

    private static string Schedule(RateScheduleDto s) =>
        $"{s.Funder} · {s.ServiceType}";

    /// <summary>
    /// Uses the NZ culture for a day without a leading zero, an abbreviated month name and a
    /// four-digit year.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);
    /// <summary>
    /// Invariant culture with the dollar sign in the pattern, so 1234.5 shows as "$1,234.50"
    /// whatever the user's culture.
    /// </summary>
    private static string Money(decimal m) => m.ToString("$#,##0.00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// An expression-bodied property, so the column list is built anew on each render. Value is the
    /// display and search text, and SortValue, where given, is a padded string whose text order
    /// matches numeric order.
    /// </summary>
    private static IReadOnlyList<GridColumn<CellRow>> _cellColumns =>
    [
        new GridColumn<CellRow>
        {
            // The band column sorts by a two-digit form, so band 2 ("02") comes before band 10
            // ("10"), and cells without a band sort as "00". The rate column pads to seven integer
            // digits, so 95.5 ("0000095.50") sorts before 120 ("0000120.00").
            Key = "schedule", FilterSection = "When", Label = "Schedule", Width = "minmax(200px,1fr)", Filter = true,
            Groupable = true, Noun = "schedule",
            Value = r => Schedule(r.Schedule),
        },
        new GridColumn<CellRow>
        {
            Key = "region", FilterSection = "Where", Label = "Region", Width = "minmax(110px,0.6fr)", Filter = true,
            Groupable = true, Noun = "region",
            Value = r => r.Cell.Region ?? "",
        },
        new GridColumn<CellRow>
        {
            Key = "band", Label = "Band", Width = "minmax(80px,0.4fr)", Noun = "band", Groupable = false,
            Value = r => r.Cell.Band is { } b ? $"Band {b}" : "",
            SortValue = r => (r.Cell.Band ?? 0).ToString("00", System.Globalization.CultureInfo.InvariantCulture),
        },
        new GridColumn<CellRow>
        {
            Key = "class", FilterSection = "What", Label = "Support", Width = "minmax(80px,0.4fr)", Filter = true,
            Groupable = true, Noun = "support class",
            Value = r => FunderRateRules.ClassWord(r.Cell.SupportClass),
        },
        new GridColumn<CellRow>
        {
            Key = "rate", Label = "Rate", Width = "minmax(110px,0.5fr)", Align = "end", Mono = true, Noun = "rate", Groupable = false,
            Value = r => $"{Money(r.Cell.Rate)} {FunderRateRules.UnitWord(r.Cell.Unit)}",
            SortValue = r => r.Cell.Rate.ToString("0000000.00", System.Globalization.CultureInfo.InvariantCulture),
        },
        new GridColumn<CellRow>
        {
            Key = "code", Label = "Code", Width = "minmax(110px,0.5fr)", Mono = true, Noun = "code", Groupable = false,
            Value = r => r.Cell.UnitCode ?? "",
        },
        new GridColumn<CellRow>
        {
            Key = "from", Label = "From", Width = "minmax(110px,0.5fr)", Noun = "date", Groupable = false,
            Value = r => Day(r.Version.EffectiveFrom),
        },
        GridColumn<CellRow>.RecordId(r => r.Cell.Id),
    ];

    /// <summary>
    /// The From column sorts by year-month-day text, so text order equals date order. Why shows the
    /// withdrawal reason for a withdrawn version and the added reason otherwise. Added by shows a
    /// fixed label for versions flagged FromLegacy.
    /// </summary>
    private static IReadOnlyList<GridColumn<VersionRow>> _versionColumns =>
    [
        new GridColumn<VersionRow>
        {
            Key = "schedule", FilterSection = "When", Label = "Schedule", Width = "minmax(200px,1fr)", Filter = true,
            Groupable = true, Noun = "schedule",
            Value = r => Schedule(r.Schedule),
        },
        new GridColumn<VersionRow>
        {
            Key = "from", Label = "From", Width = "minmax(120px,0.5fr)", Noun = "date", Groupable = false,
            Value = r => Day(r.Version.EffectiveFrom),
            SortValue = r => r.Version.EffectiveFrom.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
        },
        new GridColumn<VersionRow>
        {
            Key = "state", FilterSection = "Status", Label = "State", Width = "minmax(110px,0.5fr)", Filter = true,
            Groupable = true, Noun = "state",
            Value = r => r.Version.State,
        },
        new GridColumn<VersionRow>
        {
            Key = "reason", Label = "Why", Width = "minmax(220px,1.4fr)", Noun = "reason", Groupable = false,
            Value = r => r.Version.Withdrawn ? $"Withdrawn: {r.Version.WithdrawReason}" : r.Version.Reason ?? "",
        },
        new GridColumn<VersionRow>
        {
            Key = "by", Label = "Added by", Width = "minmax(130px,0.6fr)", Tone = "muted", Noun = "person", Groupable = false,
            Value = r => r.Version.FromLegacy ? "From SiteTerminal" : r.Version.AddedBy ?? "",
        },
        new GridColumn<VersionRow>
        {
            Key = "cells", Label = "Rates", Width = "minmax(70px,0.3fr)", Align = "end", Noun = "count", Groupable = false,
            Value = r => r.Version.Cells.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
        },
    ];

    /// <summary>
    /// Region and identifier have two forms: Value gives plain text for search and filtering
    /// ("Default" or empty), while Render shows the held value or a muted placeholder.
    /// </summary>
    private static IReadOnlyList<GridColumn<PlaceRow>> _placeColumns =>
    [
        new GridColumn<PlaceRow>
        {
            Key = "place", Label = "Place", Width = "minmax(180px,1fr)", Noun = "place", Groupable = false,
            Value = r => r.Place.Name,
        },
        new GridColumn<PlaceRow>
        {
            Key = "funder", FilterSection = "Who", Label = "Funder", Width = "minmax(180px,0.9fr)", Filter = true,
            Groupable = true, Noun = "funder",
            Value = r => r.Funder.Name,
        },
        new GridColumn<PlaceRow>
        {
            Key = "region", FilterSection = "Where", Label = "Region", Width = "minmax(130px,0.6fr)", Filter = true,
            Groupable = true, Noun = "region",
            Value = r => r.Holds?.Region ?? "Default",
            Render = r => r.Holds?.Region is { } reg ? (RenderFragment)(b =>
            {
                // A separate fragment, so its sequence numbers start again at 0. The trailing
                // space follows the span, as in the identifier cells.
                b.OpenElement(0, "span");
                b.AddContent(1, reg);
                b.CloseElement();
                b.AddContent(2, " ");
            }) : Muted("Funder's default"),
        },
        new GridColumn<PlaceRow>
        {
            Key = "identifier", Label = "Funder's identifier", Width = "minmax(140px,0.6fr)", Mono = true, Noun = "identifier",
            Groupable = false,
            Value = r => r.Holds?.Identifier ?? "",
            Render = r => r.Holds?.Identifier is { } id ? (RenderFragment)(b =>
            {
                b.OpenElement(0, "span");
                b.AddContent(1, id);
                b.CloseElement();
                b.AddContent(2, " ");
            }) : Muted("None"),
        },
        new GridColumn<PlaceRow>
        {
            Key = "kind", FilterSection = "What", Label = "Kind", Width = "minmax(90px,0.4fr)", Filter = true, Groupable = true,
            Tone = "muted", Noun = "kind",
            Value = r => r.Place.IsHouse ? "House" : "Place",
        },
    ];

    /// <summary>
    /// Regions sort by SortOrder padded to three digits, not by name, so order 2 ("002") comes
    /// before 10 ("010"). The In use column gives a filterable "In use" or "Out of use" state.
    /// </summary>
    private static IReadOnlyList<GridColumn<RegionRow>> _regionColumns =>
    [
        new GridColumn<RegionRow>
        {
            Key = "funder", FilterSection = "Who", Label = "Funder", Width = "minmax(180px,0.9fr)", Filter = true,
            Groupable = true, Noun = "funder",
            Value = r => r.Funder.Name,
        },
        new GridColumn<RegionRow>
        {
            Key = "region", Label = "Region", Width = "minmax(140px,0.7fr)", Noun = "region", Groupable = false,
            Value = r => r.Region.Name,
            SortValue = r => r.Region.SortOrder.ToString("000", System.Globalization.CultureInfo.InvariantCulture),
        },
        new GridColumn<RegionRow>
        {
            Key = "identifier", Label = "Funder's identifier", Width = "minmax(140px,0.6fr)", Mono = true, Noun = "identifier",
            Groupable = false,
            Value = r => r.Region.Identifier ?? "",
            Render = r => r.Region.Identifier is { } id ? (RenderFragment)(b =>
            {
                b.OpenElement(0, "span");
                b.AddContent(1, id);
                b.CloseElement();
                b.AddContent(2, " ");
            }) : Muted("None"),
        },
        new GridColumn<RegionRow>
        {
            Key = "default", Label = "Default", Width = "minmax(80px,0.4fr)", Noun = "default", Groupable = false,
            Value = r => r.Region.IsDefault ? "Default" : "",
        },
        new GridColumn<RegionRow>
        {
            Key = "use", FilterSection = "Status", Label = "In use", Width = "minmax(80px,0.4fr)", Filter = true, Groupable = true,
            Noun = "state",
            Value = r => r.Region.IsActive ? "In use" : "Out of use",
        },
        GridColumn<RegionRow>.RecordId(r => r.Region.Id),
    ];
}
