/*
 * The component lists the account's feedback reports in a data grid, and swaps the whole pane for
 * a single-report view when one is opened. On initialization it takes the report to open from
 * OpenId, registers a quiet reload with the cascaded freshness tracker when there is one, and
 * loads the list through the kept-load helper under the key "settings.my-feedback". Loaded items
 * pass through the answers service before they become rows. Closing a report settles answers again
 * and rebuilds the rows only if that changed something. A not-found reply shows a not-ready notice
 * instead of the grid, and any other failure shows an error with a retry button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Updates;

namespace EvtaRel.UI.Settings;

/// <summary>
/// Your feedback pane: everything this account has sent, and where it stands.
/// </summary>
/// <remarks>
/// Built on <see cref="DsDataGrid{TItem}"/>, so it sorts, filters, groups,
/// searches, pages, opens a row and saves its layout under one name. The columns
/// passed in say what each attribute is called and how it behaves; the grid keeps
/// the rest.
///
/// It shows everything sent, including what has been resolved, so nothing that
/// was said seems to vanish.
///
/// Loads once when it is first looked at and can be reloaded from here.
/// </remarks>
public class YourFeedbackPane : ComponentBase, IDisposable
{
    [Inject] private IUpdateService Updates { get; set; } = default!;
    [Inject] private FormFactor Form { get; set; } = default!;
    [Inject] private FeedbackAnswers Answers { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// Resolved from the service provider on first use and then cached in _kept.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    /// <summary>
    /// The report to open when this opens, taken from the address.
    /// </summary>
    [Parameter] public int? OpenId { get; set; }

    /// <summary>
    /// Each load replaces this list with a new one rather than changing it in place.
    /// </summary>
    private List<YourFeedbackRow> _rows = new();

    /// <summary>The report open on screen, null when the list is showing.</summary>
    private int? _open;

    /// <summary>
    /// Set only by a non-quiet load and cleared in LoadAsync's finally block; while it is null the
    /// grid shows its rows with no loading banner.
    /// </summary>
    private GridLoading? _loading;
    private string? _failure;
    /// <summary>
    /// Set when the API answers not found. It is cleared only by a later load that succeeds.
    /// </summary>
    private bool _notReady;
    /// <summary>
    /// Sorts on the "sent" column key, oldest first.
    /// </summary>
    private static readonly GridSort _initialSort = new("sent", Descending: false);
    /// <summary>
    /// The tiles read the scope value of each row; Order gives the three tiles in turn and Initial
    /// names the one the grid starts on.
    /// </summary>
    private static readonly GridTiles<YourFeedbackRow> _tiles = new()
    {
        Column = "scope",
        Value = r => r.Scope,
        Label = "Reports",
        Order = ["In progress", "Fixed", "Closed"],
        Initial = "In progress",
    };

    /// <summary>
    /// Static, so every instance of the pane shares these column definitions. Keys such as "sent"
    /// are what _initialSort refers to.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<YourFeedbackRow>> _columns =
    [
        new()
        {
            // The shown Number is display only; sorting uses the numeric Id through SortValue.
            Key = "number", Label = "No.", Width = "56px", Value = r => r.Number,
            Mono = true, Tone = "muted", Noun = "number",
            SortValue = r => r.Id, SortLabels = ("lowest first", "highest first"),
        },
        new()
        {
            Key = "heading", Label = "Heading", Width = "minmax(240px,2fr)", Value = r => r.Heading,
            Noun = "report",
        },
        new()
        {
            Key = "words", Label = "What you said", Value = r => r.Words,
            FilterOnly = true, Sortable = false, Groupable = false, Noun = "what you said",
        },
        new()
        {
            Key = "kind", FilterSection = "What", Label = "Kind", Width = "110px", Value = r => r.Kind,
            Filter = true, Groupable = true, Noun = "kind", AllLabel = "Any kind",
        },
        new()
        {
            Key = "stage", FilterSection = "Status", Label = "Where it stands", Width = "minmax(200px,1fr)",
            Value = r => r.Stage, Filter = true, Groupable = true, Noun = "stage", AllLabel = "Any stage",
            Render = row => builder =>
            {
                // These sequence numbers, 40 to 45, are kept apart from those used in
                // BuildRenderTree (0 to 30) and FailureContent (31 to 39). The data-tone attribute
                // carries the row's tone for styling the stage.
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "ds-status");
                builder.AddAttribute(42, "data-tone", row.Tone);
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "ds-status-word");
                builder.AddContent(45, row.Stage);
                builder.CloseElement();
                builder.CloseElement();
            },
        },
        new()
        {
            Key = "screen", FilterSection = "What", Label = "Screen", Width = "170px", Value = r => r.Screen,
            Filter = true, Groupable = true, Noun = "screen", AllLabel = "Any screen",
        },
        new()
        {
            Key = "app", FilterSection = "What", Label = "App", Width = "80px", Value = r => r.App,
            Filter = true, Groupable = true, Noun = "app", AllLabel = "Either app",
        },
        new()
        {
            Key = "sent", Label = "Sent", Width = "170px", Value = r => r.Sent,
            Mono = true, Tone = "muted", Noun = "send date",
            SortValue = r => r.SentSort, SortLabels = ("oldest first", "newest first"),
        },
        new()
        {
            Key = "answered", Label = "Last answer", Width = "170px", Value = r => r.Answered,
            Mono = true, Tone = "muted", Noun = "answer date",
            SortValue = r => r.AnsweredSort, SortLabels = ("oldest first", "newest first"),
        },
    ];

    private const string Note =
        "What you sent with Send feedback, and where each stands. Open one to read all" +
        " of it, with every answer, and to change it, add to it or withdraw it.";

    private const string EmptyNote =
        "Use Report a problem or Suggest an idea in Help at the top of the window," +
        " or Ctrl+Shift+F, on the screen it is about. It is listed here with its answers.";

    /// <summary>
    /// This pane's place in the window's freshness set.
    /// Null when there is no window above it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Ends the freshness registration, so the tracker no longer calls this pane's reload.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Which app this is, as the rows name it.
    /// </summary>
    private string Product => Form.IsPhone ? "Phone" : "Desktop";

    /// <summary>
    /// Renders one of two views: the opened report, or the list card. The list card holds either
    /// the not-ready notice or the grid.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_open is int id)
        {
            builder.OpenComponent<YourFeedbackRecord>(0);
            builder.AddComponentParameter(1, "ReportId", id);
            // NewAnswer comes from the matching row. It is false when no row has that id, for
            // example when OpenId names a report before the list has loaded.
            builder.AddComponentParameter(2, "NewAnswer", _rows.FirstOrDefault(r => r.Id == id)?.Source.NewAnswer ?? false);
            builder.AddComponentParameter(3, "OnBack", EventCallback.Factory.Create(this, Close));
            // Edits made in the record trigger a quiet reload, so the list is current when the
            // user goes back.
            builder.AddComponentParameter(4, "OnChanged", EventCallback.Factory.Create(this, ReloadAsync));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "pr");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "pr-card");
        if (_notReady)
        {
            builder.OpenComponent<DsStateInlineError>(9);
            builder.AddComponentParameter(10, "Title", "Your feedback cannot be read here yet");
            builder.AddComponentParameter(11, "Message",
                "Your organisation's Raldalio needs the update that brings this page. Until then, Send feedback lists what you sent.");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "pr-mount");
            builder.OpenComponent<DsDataGrid<YourFeedbackRow>>(14);
            builder.AddComponentParameter(15, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(16, "StateKey", "settings.feedback");
            builder.AddComponentParameter(17, "Columns", _columns);
            builder.AddComponentParameter(18, "Rows", (IReadOnlyList<YourFeedbackRow>)_rows);
            // The cast makes the lambda return object; without it the lambda's natural type would
            // return int.
            builder.AddComponentParameter(19, "RowKey", (Func<YourFeedbackRow, object>)(r => r.Id));
            builder.AddComponentParameter(20, "Tiles", _tiles);
            builder.AddComponentParameter(21, "SearchPlaceholder", "Search what you said, a screen or a number");
            builder.AddComponentParameter(22, "InitialSort", _initialSort);
            // The predicate is true for rows that are not waiting on them.
            builder.AddComponentParameter(23, "SortLast", (Func<YourFeedbackRow, bool>)(r => !r.WaitingOnThem));
            builder.AddComponentParameter(24, "OnRowClick", EventCallback.Factory.Create<YourFeedbackRow>(this, r => Open(r.Id)));
            builder.AddComponentParameter(25, "Loading", _loading);
            builder.AddComponentParameter(26, "Failure", FailureContent);
            builder.AddComponentParameter(27, "Note", Note);
            builder.AddComponentParameter(28, "TotalNote", "reports");
            builder.AddComponentParameter(29, "EmptyTitle", "Nothing sent yet");
            builder.AddComponentParameter(30, "EmptyNote", EmptyNote);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // OpenId is read only here, so a later change to the parameter does not open another
        // report.
        _open = OpenId;
        // The ??= keeps a single registration. The callback reloads quietly, then re-renders
        // through InvokeAsync so the render runs on the component's dispatcher.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync(quiet: true);
            await InvokeAsync(StateHasChanged);
        });
        // Non-quiet first load, so the grid shows its loading banner.
        await LoadAsync();
    }

    /// <summary>
    /// The account's own list.
    /// </summary>
    private Task LoadAsync() => LoadAsync(quiet: false);

    /// <summary>
    /// A quiet load keeps the current rows on screen with no banner and forces a fresh fetch. A
    /// non-quiet load shows the banner and may reuse a kept result.
    /// </summary>
    private async Task LoadAsync(bool quiet)
    {
        if (!quiet)
            _loading = new GridLoading("Loading what you sent");
        _failure = null;
        // Renders before the await so the banner, or the cleared failure, shows while the request
        // runs.
        StateHasChanged();
        try
        {
            if (quiet)
                Kept.Kept?.Invalidate("settings.my-feedback");
            await Kept.RunAsync("settings.my-feedback",
                load: () => Api.GetMyFeedbackAsync(),
                use: mine =>
                {
                    // Answers are settled before the rows are built, so each new row is built
                    // after the answers service has seen the list.
                    Answers.Settle(mine);
                    _rows = mine
                        .Select(m => new YourFeedbackRow(m, Product, Updates.CurrentVersion))
                        .ToList();
                    _notReady = false;
                    // Tells the freshness tracker this pane's data has just been loaded.
                    _freshnessSource?.Loaded();
                },
                done: () => { _loading = null; StateHasChanged(); },
                paint: mine => Answers.Listed(mine));
        }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A not-found reply is shown as the not-ready notice rather than as a failure, with an
            // empty list behind it.
            _rows = [];
            _notReady = true;
        }
        catch (Exception e)
        {
            // Any other error empties the list and stores a user-facing message for
            // FailureContent.
            _rows = [];
            _failure = e.ToUserMessage();
        }
        finally
        {
            // Runs on every path, so neither success nor either catch leaves the loading banner
            // up.
            _loading = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Passed to the record view as OnChanged; reloads without the banner.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(quiet: true);

    /// <summary>
    /// Null when there is no failure, so the grid shows no error. Otherwise it builds an inline
    /// error with a Try again button.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(31);
        builder.AddComponentParameter(32, "Title", "Your feedback did not load");
        builder.AddComponentParameter(33, "Message", _failure);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(35, "button");
            content.AddAttribute(36, "class", "pctl");
            content.AddAttribute(37, "type", "button");
            // The method group binds to the parameterless LoadAsync, so a retry is a non-quiet
            // load that shows the banner.
            content.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(39, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    private void Open(int id)
    {
        // Only switches the view; the record component is given the id and does its own loading.
        _open = id;
        StateHasChanged();
    }

    /// <summary>
    /// A report closed. Where its answers have been settled since the list was built,
    /// the rows are built again so their flags drop on this view as well.
    /// </summary>
    private void Close()
    {
        // Settle returns true when it changed anything. Only then are rows rebuilt from their
        // Source, so their flags are worked out again; otherwise the same list is kept.
        if (Answers.Settle(_rows.Select(r => r.Source)))
            _rows = _rows.Select(r => new YourFeedbackRow(r.Source, Product, Updates.CurrentVersion)).ToList();
        // Clearing the open id brings back the grid on the next render.
        _open = null;
        StateHasChanged();
    }
}
