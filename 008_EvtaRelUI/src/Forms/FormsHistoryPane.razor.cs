/*
 * Shows the forms history in a shared data grid and keeps it current. On initialisation the pane
 * registers with the cascading freshness tracker, then loads rows through KeptLoad. The tracker
 * can later call back to reload and re-render, and Dispose drops that registration. LoadAsync sets
 * the loading and failure fields that the render tree passes to the grid, and the retry button in
 * the failure slot calls LoadAsync again. Clicking a row passes its record id to the parent
 * through OnOpen.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>The forms history grid: every move on a filed form and every change to a form
/// design, newest first. Clicking a row opens the form; a row without a form opens nothing.</summary>
public class FormsHistoryPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    /// <summary>
    /// Resolved from the service provider on first use, then reused for the component's lifetime.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    /// <summary>The change tracker the content canvas provides; relevant changes refresh this grid.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// The tracker may call this outside the renderer's context, so InvokeAsync moves the reload
    /// there. StateHasChanged is needed because no UI event triggers a render on this path.
    /// </summary>
    private Task RefreshForPillAsync() => InvokeAsync(async () => { await LoadAsync(); StateHasChanged(); });
    /// <summary>
    /// Drops the tracker registration so a disposed pane is no longer reloaded; a pane that never
    /// registered has nothing to dispose.
    /// </summary>
    public void Dispose() { _freshnessSource?.Dispose(); }
    /// <summary>The viewer board. The history reads under the same scope the forms do.</summary>
    [Parameter, EditorRequired] public FormsViewerDto Viewer { get; set; } = new();
    /// <summary>Fires with the form's id when a row is opened.</summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }

    /// <summary>
    /// Viewer.HistoryIsScoped picks only the opening sentence; the rest of the note is the same in
    /// both cases.
    /// </summary>
    private string Note => (Viewer.HistoryIsScoped
            ? "Forms about the teams you lead, and forms their members filed. "
            : "Every form and every form design in your organisation. ")
        + "Every move on a filed form and every change to a form design, kept 7 years. "
        + "A form's own timeline shows its rows. Changes to a person are in the People centre, to a login or a setting in Admin, and to a team in Teams.";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence numbers 0 to 20 here and 21 to 29 in FailureContent are fixed per source
        // position, as Blazor's diffing expects; keep them unique and constant when adding
        // parameters.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tm-admin");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "tm-gridslot");
        __builder.OpenComponent<DsDataGrid<FormHistoryRowDto>>(4);
        __builder.AddComponentParameter(5, "Toolbar", GridToolbar.Full);
        __builder.AddComponentParameter(6, "StateKey", "forms.history");
        __builder.AddComponentParameter(7, "Title", "Forms history");
        __builder.AddComponentParameter(8, "Columns", _columns);
        __builder.AddComponentParameter(9, "Rows", (IReadOnlyList<FormHistoryRowDto>)_all);
        __builder.AddComponentParameter(10, "Tiles", _tiles);
        // Rows are keyed by Id rather than RecordId, so a row without a form still gets a key.
        __builder.AddComponentParameter(11, "RowKey", new Func<FormHistoryRowDto, object>(r => r.Id));
        __builder.AddComponentParameter(12, "OnRowClick", EventCallback.Factory.Create<FormHistoryRowDto>(this, OpenRow));
        __builder.AddComponentParameter(13, "SearchPlaceholder", "Search forms history: reference, person, what happened");
        __builder.AddComponentParameter(14, "InitialSort", _initialSort);
        __builder.AddComponentParameter(15, "Loading", _loading);
        __builder.AddComponentParameter(16, "Failure", FailureContent);
        __builder.AddComponentParameter(17, "Note", Note);
        __builder.AddComponentParameter(18, "CountNoun", new GridCountNoun("event", "events"));
        __builder.AddComponentParameter(19, "EmptyTitle", "Nothing recorded");
        __builder.AddComponentParameter(20, "EmptyNote", "Events appear here as they happen.");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Registers before the first load, and ??= keeps the registration to one. With no tracker
    /// cascaded, _freshnessSource stays null and no automatic refresh happens.
    /// </summary>
    protected override Task OnInitializedAsync()
    { _freshnessSource ??= Freshness?.Register(RefreshForPillAsync); return LoadAsync(); }

    private async Task LoadAsync()
    {
        // Shows the spinner again and clears an earlier error, so a retry does not keep showing
        // the old message.
        _loading = new GridLoading("Loading the forms history", null);
        _failure = null;
        try
        {
            // Uses the "forms.history" key. The first callback stores the rows and tells the
            // freshness source they loaded; the second clears the spinner and re-renders.
            await Kept.RunAsync("forms.history",
                () => Api.GetFormsHistoryAsync(365),
                rows => { _all = rows; _freshnessSource?.Loaded(); },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // Empties the rows so an error is not shown beside rows from an earlier load. An
            // ApiException's own message is shown, and any other exception gets a generic
            // connection message.
            _all = [];
            _failure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
        }
        finally { _loading = null; }
    }

    /// <summary>
    /// A row whose RecordId is null completes at once without raising OnOpen.
    /// </summary>
    private Task OpenRow(FormHistoryRowDto r) => r.RecordId is { } id ? OnOpen.InvokeAsync(id) : Task.CompletedTask;

    private List<FormHistoryRowDto> _all = new();
    /// <summary>
    /// Starts non-null so the first render, before OnInitializedAsync finishes, already shows the
    /// loading state.
    /// </summary>
    private GridLoading? _loading = new("Loading the forms history", null);
    private string? _failure;
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Groups rows by the "area" column's text, Forms before Designs, with a display label for
    /// each.
    /// </summary>
    private static readonly GridTiles<FormHistoryRowDto> _tiles = new()
    {
        Column = "area", Order = new[] { "Forms", "Designs" },
        Labels = new Dictionary<string, string> { ["Forms"] = "On filed forms", ["Designs"] = "On designs" }
    };
    private static readonly GridSort? _initialSort = new("when", true);
    /// <summary>
    /// "when" shows text such as 3 Mar 14:05 but sorts by the raw At value. "area" maps
    /// FormEventArea.Designs to "Designs" and every other value to "Forms", which match the tile
    /// keys. A null Detail shows as an empty string.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<FormHistoryRowDto>> _columns =
    [
        new() { Key = "when", Label = "When", Width = "130px", Mono = true, Tone = "muted", Noun = "when it happened", Value = r => r.At.ToString("d MMM HH:mm"), SortValue = r => r.At },
        new() { Key = "area", FilterSection = "What", Label = "Area", Width = "100px", Filter = true, Groupable = true, Tone = "muted", Noun = "area", AllLabel = "Both", Value = r => r.Area == Raldalio.Core.Forms.FormEventArea.Designs ? "Designs" : "Forms" },
        new() { Key = "event", FilterSection = "What", Label = "Event", Width = "minmax(150px,1fr)", Filter = true, Groupable = true, Noun = "event", Value = r => r.Event },
        new() { Key = "form", FilterSection = "What", Label = "Form", Width = "minmax(190px,1.2fr)", Filter = true, Groupable = true, Noun = "form type", Value = r => r.TypeName, Sub = r => r.Reference },
        new() { Key = "detail", Label = "What happened", Width = "minmax(220px,1.6fr)", Tone = "muted", Sortable = false, Noun = "what happened", Value = r => r.Detail ?? "" },
        new() { Key = "by", FilterSection = "Who", Label = "By", Width = "150px", Filter = true, Groupable = true, Tone = "muted", AllLabel = "Anyone", Noun = "who did it", Value = r => r.By },
        GridColumn<FormHistoryRowDto>.RecordId(r => r.Id, "ID", true)
    ];
    /// <summary>Failure slot: an inline error with a retry button, not an empty-state icon.</summary>
    private RenderFragment? FailureContent => _failure is null ? null
        : __builder =>
        {
            // Built only when _failure is set; otherwise FailureContent is null and the grid gets
            // no failure slot.
            __builder.OpenComponent<DsStateInlineError>(21);
            __builder.AddComponentParameter(22, nameof(DsStateInlineError.Title), "The forms history did not load");
            __builder.AddComponentParameter(23, nameof(DsStateInlineError.Message), _failure);
            __builder.AddAttribute(24, nameof(DsStateInlineError.ChildContent), (RenderFragment)(__b3 =>
            {
                __b3.OpenElement(25, "button");
                __b3.AddAttribute(26, "class", "pctl");
                __b3.AddAttribute(27, "type", "button");
                // Reruns the full load; as an EventCallback bound to this component, it re-renders
                // once LoadAsync completes.
                __b3.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                __b3.AddContent(29, "Try again");
                __b3.CloseElement();
            }));
            __builder.CloseComponent();
        };
}
