/*
 * Shows the demo's scenarios in a DsDataGrid, with a tiles view grouped by centre, and sends the
 * user to a scenario's page when its row or its Open button is clicked. OnInitializedAsync builds
 * the columns once, registers a reload with the cascaded FreshnessTracker when one is present,
 * then runs LoadAsync. LoadAsync alone sets the rows, tiles, loading marker and failure text,
 * which BuildRenderTree passes to the grid on each render. The load runs again from the failure's
 * "Try again" button and from the tracker, and Dispose ends the tracker registration.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Demo;
using Raldalio.Client;
using Raldalio.Client.Demo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace EvtaRel.UI.Demo;

/// <summary>
/// The scenarios the running demo carries, in a grid grouped by centre. Each scenario opens the page it centres on, and
/// "Where it shows" lists the records it appears in, each opening its own page.
/// </summary>
public class DemoScenariosPane : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// Optional: with no tracker cascaded, nothing is registered and the pane loads only at
    /// initialisation and on "Try again".
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// LoadAsync reports each successful fetch through this registration and Dispose releases it;
    /// it stays null without a tracker.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>A failure to show in the grid slot - kept until the next load.</summary>
    private string? _failure;
    /// <summary>The tiles view, grouped by centre.</summary>
    private GridTiles<DemoScenarioDto>? _tiles;

    /// <summary>The scenarios this demo carries.</summary>
    private List<DemoScenarioDto> _rows = new();

    /// <summary>Shown from the first frame.</summary>
    private GridLoading _loading = new("Loading the scenarios");

    /// <summary>The columns, built once.</summary>
    private IReadOnlyList<GridColumn<DemoScenarioDto>> _columns = Array.Empty<GridColumn<DemoScenarioDto>>();

    /// <summary>
    /// Each render passes whatever LoadAsync last left in _rows, _loading, _failure and _tiles, so
    /// new data appears only after a re-render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "demo-gridslot");
        builder.OpenComponent<DsDataGrid<DemoScenarioDto>>(2);
        builder.AddComponentParameter(3, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(4, "StateKey", "demo.scenarios");
        builder.AddComponentParameter(5, "Columns", _columns);
        builder.AddComponentParameter(6, "Rows", (IReadOnlyList<DemoScenarioDto>)_rows);
        builder.AddComponentParameter(7, "RowKey", (Func<DemoScenarioDto, object>)(r => r.Key));
        // A row click opens the scenario's page; the two cells with their own buttons stop their
        // clicks from reaching this.
        builder.AddComponentParameter(8, "OnRowClick", EventCallback.Factory.Create<DemoScenarioDto>(this, Open));
        builder.AddComponentParameter(9, "SearchPlaceholder", "Search a scenario, a person, a centre");
        builder.AddComponentParameter(10, "InitialGroup", "centre");
        builder.AddComponentParameter(11, "Loading", _loading);
        // Null while there is no failure, so after a successful load the grid gets no failure
        // content.
        builder.AddComponentParameter(12, "Failure", FailureContent);
        builder.AddComponentParameter(13, "CountNoun", new GridCountNoun("scenario", "scenarios"));
        builder.AddComponentParameter(14, "EmptyTitle", "No scenarios in this demo");
        builder.AddComponentParameter(15, "EmptyNote", "The scenarios come with the demo when it is built. This one was built without them.");
        // Null until the first successful load; a later failed load leaves the previous tiles in
        // place.
        builder.AddComponentParameter(16, "Tiles", _tiles);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Rebuilt from _failure on each render; the message stays until the next LoadAsync clears it.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : (RenderFragment)(builder =>
    {
        builder.OpenComponent<DsStateInlineError>(17);
        builder.AddComponentParameter(18, "Title", "The scenarios did not load");
        builder.AddComponentParameter(19, "Message", _failure);
        builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(21, "button");
            content.AddAttribute(22, "class", "pctl");
            content.AddAttribute(23, "type", "button");
            // The callback is bound to this component, so it re-renders once LoadAsync finishes,
            // showing the rows or a new failure.
            content.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(25, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    });

    protected override async Task OnInitializedAsync()
    {
        // Registered before the first load so that load can already report through
        // _freshnessSource. The tracker calls back outside a UI event, so the callback asks for
        // the re-render itself through InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadAsync(); await InvokeAsync(StateHasChanged); });
        _columns = new GridColumn<DemoScenarioDto>[]
        {
            new() { Key = "scenario", Label = "Scenario", Width = "minmax(260px,3fr)", Value = r => r.Name, Sub = r => r.Line,
                Noun = "scenario", Sortable = false },
            new() { Key = "centre", Label = "Centre", Width = "minmax(130px,1fr)", Value = r => r.Centre,
                Filter = true, Groupable = true, Tone = "muted", AllLabel = "Every centre", Noun = "centre",
                HiddenAtFirst = true },
            new() { Key = "where", Label = "Where it shows", Width = "minmax(220px,2fr)", Sortable = false, Copy = false,
                Value = r => string.Join(", ", r.Records.Select(x => x.Name)), Noun = "record",
                // A record with a page opens it; the cell keeps the click from also opening the row.
                Render = r => builder =>
                {
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "demo-where");
                    // Stopping propagation keeps a click on a record button from also firing the
                    // row's OnRowClick.
                    builder.AddEventStopPropagationAttribute(28, "onclick", true);
                    foreach (var b in r.Records)
                    {
                        // Only records with a route get a button to their page; the rest show
                        // their name as plain text. The cell's Value still joins every name, so
                        // records "Intake" and "Review" read "Intake, Review" either way.
                        if (b.Route is { } route)
                        {
                            builder.OpenComponent<DsButtonTextPrimary>(29);
                            builder.AddComponentParameter(30, "Label", b.Name);
                            builder.AddComponentParameter(31, "AriaLabel", "Open " + b.Name);
                            builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, () => Nav.NavigateTo(route)));
                            builder.CloseComponent();
                        }
                        else
                        {
                            builder.OpenElement(33, "span");
                            builder.AddAttribute(34, "class", "demo-k");
                            builder.AddContent(35, b.Name);
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    builder.AddContent(36, " ");
                } },
            // Opening is a control of its own, so a keyboard can reach it.
            new() { Key = "open", Label = "Page", Width = "96px", Sortable = false, Copy = false, Export = false,
                Value = _ => "Open",
                Render = r => builder =>
                {
                    builder.OpenElement(37, "span");
                    builder.AddAttribute(38, "class", "demo-open");
                    // As in the records cell, the stop keeps the row's click handler from also
                    // running when the Open button is pressed.
                    builder.AddEventStopPropagationAttribute(39, "onclick", true);
                    builder.OpenComponent<DsButtonControl>(40);
                    builder.AddComponentParameter(41, "Label", "Open");
                    builder.AddComponentParameter(42, "Title", DemoCentreRules.OpenTitle(r));
                    // The lambda captures this row's r, so each button opens its own scenario.
                    builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create(this, () => Open(r)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddContent(44, " ");
                } }
        };
        // The grid shows _loading until this first load ends.
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Each load starts with a fresh loading marker and no failure, so a retry shows loading
        // instead of the old error; the finally sets _loading to null whether the fetch succeeds
        // or throws.
        _loading = new GridLoading("Loading the scenarios");  _failure = null;
        try
        {
            // An exception here empties the rows and stores a user message for FailureContent, and
            // skips both the freshness report and the tiles rebuild.
            _rows = await Api.GetDemoScenariosAsync();
            // Reached only after a successful fetch, so the tracker hears only of good loads.
            _freshnessSource?.Loaded();
            // Group scenarios by centre for the tiles view too.
            _tiles = new GridTiles<DemoScenarioDto> { Column = "centre", Value = r => r.Centre, Label = "Centre",
                Order = DemoCentreRules.CentresOf(_rows) };
        }
        catch (Exception ex) { _rows = new(); _failure = ex.ToUserMessage(); }
        finally { _loading = null!; }
    }

    /// <summary>Opens the page the scenario centres on.</summary>
    private void Open(DemoScenarioDto s) => Nav.NavigateTo(s.Route!);

    /// <summary>
    /// Ends the registration made in OnInitializedAsync; does nothing when no tracker was cascaded.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
