using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>
/// Claim generation. Shows the register of past claim runs, the claim types that are ready to
/// generate, and opens either a run's record or a proposal for a new run.
///
/// CanRun gates opening a preview at all; CanMark/CanMarkNoFeeDue are handed to the proposal
/// view. Generating is intent-driven from the screen's point of view - it lists what is ready and
/// shows a preview; nothing is created until the operator commits it in the proposal view.
///
/// The register is a DsDataGrid; its loading state is shown through DsDataGrid.Loading.
/// </summary>
public class GenerationPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    private static readonly GridSort _initialSort = new("ref", true);

    private static readonly IReadOnlyList<GridColumn<GenerationPassRow>> _columns =
    [
        new GridColumn<GenerationPassRow>
        {
            Key = "ref", Label = "Run", Width = "200px",
            Value = r => r.Reference, Sub = r => r.ReferenceSub,
            Mono = true, Noun = "run",
            SortValue = r => r.Reference, SortLabels = ("oldest first", "newest first"),
        },
        new GridColumn<GenerationPassRow>
        {
            Key = "kind", FilterSection = "What", Label = "Type", Width = "190px",
            Value = r => r.Kind,
            Filter = true, Groupable = true, Noun = "type", AllLabel = "Any type",
        },
        new GridColumn<GenerationPassRow>
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "160px",
            Value = r => r.Status,
            Filter = true, Groupable = true, Noun = "status", AllLabel = "Any status",
            Render = row => builder =>
            {
                builder.OpenComponent<DsStatusDot>(0);
                builder.AddComponentParameter(1, "Tone", FundingTones.Key(row.Tone) ?? "neutral");
                builder.AddComponentParameter(2, "Label", row.Status);
                builder.CloseComponent();
            },
        },
        new GridColumn<GenerationPassRow>
        {
            Key = "claims", Label = "Claims", Width = "110px",
            Value = r => r.Claims,
            Align = "end", Mono = true, Noun = "claim count",
            SortValue = r => r.ClaimsSort, SortLabels = ("fewest first", "most first"),
            Sum = true, SumLabel = "claims", SumValue = r => r.ClaimsSort, SumFormat = n => n.ToString("N0"),
        },
        new GridColumn<GenerationPassRow>
        {
            Key = "total", FilterSection = "Money", Label = "Total", Width = "160px",
            Value = r => r.Total,
            Align = "end", Mono = true, Noun = "total",
            SortValue = r => r.TotalSort, SortLabels = ("smallest first", "largest first"),
            FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number, RangeValue = r => r.TotalSort,
            Sum = true, SumLabel = "total", SumValue = r => r.TotalSort, SumFormat = n => FundingText.Cents(n),
        },
        new GridColumn<GenerationPassRow>
        {
            Key = "skipped", Label = "Skipped", Width = "130px",
            Value = r => r.Skipped,
            Align = "end", Mono = true, Tone = "muted", Noun = "skipped count",
            SortValue = r => r.SkippedSort, SortLabels = ("fewest first", "most first"),
        },
        new GridColumn<GenerationPassRow>
        {
            Key = "period", FilterSection = "When", Label = "Covers", Width = "180px",
            Value = r => r.Period,
            Mono = true, Tone = "muted", Noun = "dates covered",
            SortValue = r => r.PeriodSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.PeriodSort == 0 ? null : r.PeriodSort,
        },
        new GridColumn<GenerationPassRow>
        {
            Key = "committed", FilterSection = "When", Label = "Created", Width = "205px",
            Value = r => r.Committed, Sub = r => r.CommittedSub,
            Mono = true, Tone = "muted", Noun = "date created",
            SortValue = r => r.CommittedSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.CommittedSort == 0 ? null : r.CommittedSort,
        },
        GridColumn<GenerationPassRow>.RecordId(r => r.Id, "ID", true),
    ];

    /// <summary>Whether the signed-in reader may run generation.</summary>
    [Parameter] public bool CanRun { get; set; }
    /// <summary>Whether the reader may mark individual occurrences.</summary>
    [Parameter] public bool CanMark { get; set; }
    /// <summary>Whether the reader may mark occurrences against no fee.</summary>
    [Parameter] public bool CanMarkNoFeeDue { get; set; }

    /// <summary>Register total to the Payments sub-tab chip.</summary>
    [Parameter] public EventCallback<(int? Ready, int? Failed)> CountChanged { get; set; }

    /// <summary>From the shell's freshness tracker, so the register reloads when it goes stale.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Bumped when something elsewhere on the page commits a run. The ready counts and the past
    /// runs register both go stale the moment that happens.
    /// </summary>
    [Parameter] public int Version { get; set; }
    private int _appliedVersion = -1;

    /// <summary>
    /// A run to open, by id, from the URL (<c>payments?run=12</c>). The pane loads the run itself.
    /// Null opens no run from the outside.
    /// </summary>
    [Parameter] public int? InitialRun { get; set; }

    /// <summary>
    /// A run type's proposal to open, as the enum's own name (<c>payments?preview=CarePackage</c>).
    /// Only a name that parses AND survives IsDefined is honoured. Needs CanRun - the same gate
    /// as the Preview button. Ignored while InitialRun names a run.
    /// </summary>
    [Parameter] public string? InitialPreview { get; set; }

    /// <summary>Whether the opened run or proposal starts on its skipped view.</summary>
    [Parameter] public bool InitialSkipped { get; set; }

    /// <summary>
    /// The address the page should hold for what is open - a run id or a preview, with
    /// "view=skipped" appended when the skipped view is showing. Null closes back to the register.
    /// </summary>
    [Parameter] public EventCallback<string?> PlaceChanged { get; set; }

    // The page address of what is open, tracked here so that switching the skipped view on or off
    // can rebuild it without asking the page for its parameters.
    private string? _base;
    private bool _skipped;
    private string? _place;

    /// <summary>
    /// The base address is null while the register shows, so the skipped flag alone never yields an
    /// address.
    /// </summary>
    private string? Place => _base == null ? null : _skipped ? _base + "&view=skipped" : _base;

    private async Task RaisePlaceAsync()
    {
        _place = Place;
        await PlaceChanged.InvokeAsync(_place);
    }

    private async Task OnSkippedAsync(bool skipped)
    {
        _skipped = skipped;
        await RaisePlaceAsync();
    }

    /// <summary>
    /// The address for a run or a preview, with the skipped view when asked for; null when
    /// neither is given.
    /// </summary>
    public static string? PlaceOf(int? run, string? preview, bool skipped)
    {
        // A run wins over a preview when both are given, matching the rule that InitialPreview is
        // ignored while InitialRun is set.
        var view = run is { } id ? $"run={id}"
            : preview is { Length: > 0 } kind ? "preview=" + kind.ToLowerInvariant()
            : null;
        return view == null ? null : skipped ? view + "&view=skipped" : view;
    }

    /// <summary>The register as seen, for CSV export. Null while a record is open - there is no grid to ask.</summary>
    public CsvExport? BuildExport() => _record != null ? null : _grid?.BuildExport("Claim runs");

    private RenderFragment? FailureContent
    {
        get
        {
            if (_failure == null)
            {
                return null;
            }

            return builder =>
            {
                builder.OpenComponent<DsStateInlineError>(0);
                builder.AddComponentParameter(1, "Title", "The claim runs did not load");
                builder.AddComponentParameter(2, "Message", _failure);
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(4, "button");
                    content.AddAttribute(5, "class", "pctl");
                    content.AddAttribute(6, "type", "button");
                    // Retry reruns the full load, including the readiness list, and clears this
                    // failure before fetching.
                    content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                    content.AddContent(8, "Try again");
                    content.CloseElement();
                }));
                builder.CloseComponent();
            };
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_proposal is { } proposal)
        {
            builder.OpenComponent<GenerationProposalView>(0);
            builder.AddComponentParameter(1, "Proposal", proposal);
            builder.AddComponentParameter(2, "CanRun", CanRun);
            builder.AddComponentParameter(3, "CanMark", CanMark);
            builder.AddComponentParameter(4, "CanMarkNoFeeDue", CanMarkNoFeeDue);
            builder.AddComponentParameter(5, "OnBack", EventCallback.Factory.Create(this, CloseProposal));
            builder.AddComponentParameter(6, "OnCommitted", EventCallback.Factory.Create<GenerationPassDto>(this, OnCommittedAsync));
            builder.AddComponentParameter(7, "StartOnSkipped", _skipped);
            builder.AddComponentParameter(8, "SkippedChanged", EventCallback.Factory.Create<bool>(this, OnSkippedAsync));
            builder.CloseComponent();
            return;
        }

        if (_record is { } record)
        {
            builder.OpenComponent<GenerationPassRecordView>(9);
            builder.AddComponentParameter(10, "Record", record);
            builder.AddComponentParameter(11, "CanOpenClaims", CanRun);
            builder.AddComponentParameter(12, "OnBack", EventCallback.Factory.Create(this, BackToRegisterAsync));
            builder.AddComponentParameter(13, "StartOnSkipped", _skipped);
            builder.AddComponentParameter(14, "SkippedChanged", EventCallback.Factory.Create<bool>(this, OnSkippedAsync));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "pr");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "pr-card");

        // The ready panel hides both when the reader cannot run and when nothing is ready of any
        // kind.
        if (CanRun && _ready.Count > 0)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "pg-kinds");

            foreach (var kind in _ready)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "pg-kind");

                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "pg-kind-name");
                builder.AddContent(25, kind.KindLabel);
                builder.CloseElement();
                builder.AddMarkupContent(26, " ");

                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "pg-kind-row");
                builder.OpenComponent<DsChip>(29);
                builder.AddComponentParameter(30, "Label", $"{kind.Ready} {kind.ReadyNoun}");
                builder.CloseComponent();
                var period = PeriodOf(kind);
                if (!string.IsNullOrEmpty(period))
                {
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "fp-k");
                    builder.AddContent(33, period);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(34, " ");

                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "pg-kind-why");
                builder.AddContent(37, kind.PeriodWhy);
                builder.CloseElement();

                // A kind with nothing ready still lists its name and reason but offers no Preview
                // button.
                if (kind.Ready > 0)
                {
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "pg-kind-act");
                    builder.OpenElement(40, "button");
                    builder.AddAttribute(41, "type", "button");
                    builder.AddAttribute(42, "class", "fp-btn");
                    builder.AddAttribute(43, "disabled", _proposing);
                    builder.AddAttribute(44, "title", TitleOf(kind));
                    builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProposeAsync(kind.Kind)));
                    builder.AddContent(46, "Preview");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "pr-mount");
        builder.OpenComponent<DsDataGrid<GenerationPassRow>>(49);
        builder.AddComponentParameter(50, "StateKey", "payments.generation");
        builder.AddComponentParameter(51, "Columns", _columns);
        builder.AddComponentParameter(52, "Rows", _rows);
        // Rows are keyed by run id so the grid keeps selection and row state across reloads.
        builder.AddComponentParameter(53, "RowKey", new Func<GenerationPassRow, object>(r => r.Id));
        builder.AddComponentParameter(54, "SearchPlaceholder", "Search a run or who ran it");
        builder.AddComponentParameter(55, "InitialSort", _initialSort);
        builder.AddComponentParameter(56, "OnRowClick", EventCallback.Factory.Create<GenerationPassRow>(this, r => OpenAsync(r.Id)));
        builder.AddComponentParameter(57, "Loading", _loading);
        builder.AddComponentParameter(58, "Failure", FailureContent);
        builder.AddComponentParameter(59, "TotalNote", "claim runs");
        builder.AddComponentParameter(60, "EmptyTitle", "No claim runs yet");
        builder.AddComponentParameter(61, "EmptyNote", EmptyNote);
        builder.AddComponentReferenceCapture(62, value => _grid = (DsDataGrid<GenerationPassRow>)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenComponent<DsStateInlineError>(63);
            builder.AddComponentParameter(64, "Title", "That did not go through");
            builder.AddComponentParameter(65, "Message", _error);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once; the tracker calls back when the register has gone stale.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        if (_appliedVersion != Version)
        {
            _appliedVersion = Version;
            await LoadAsync();
        }

        // Honour a deep link once per change of the parameters. Comparing against what was last
        // applied means a repaint does nothing, and so does a parameter set this pane's own clicks
        // have written into the URL. When what is wanted differs from what is open, follow it.
        var place = PlaceOf(InitialRun, InitialPreview, InitialSkipped);
        // When the pane's own clicks wrote the address, _place already equals the incoming place,
        // so following it again is skipped and an open run or proposal is not refetched.
        if (place == _place)
        {
            return;
        }

        // Recorded before opening, so a run that fails to load still counts as applied and the
        // same parameters do not retry it on every repaint.
        _place = place;
        _skipped = InitialSkipped;

        if (InitialRun is int run)
        {
            // raise is false because the address already says this; raising it again would echo
            // the same place back to the page.
            await OpenAsync(run, skipped: _skipped, raise: false);
        }
        else if (InitialPreview is { Length: > 0 } kind && CanRun
            && Enum.TryParse<GenerationKind>(kind, true, out var type) && Enum.IsDefined(type))
        {
            await ProposeAsync(type, raise: false);
        }
        else if (place == null)
        {
            // Cleared from the outside: close onto the register rather than leaving an open run
            // that no longer matches the address. Closing is not a commit, so this does not reload.
            Close();
        }
    }

    // The register and the ready summary, fetched together as one kept load.
    private sealed record GenerationRead(List<GenerationPassDto> Passes, List<GenerationReadyDto> Ready);

    private async Task LoadAsync()
    {
        _loading = new GridLoading("Loading the claim runs");
        _failure = null;
        StateHasChanged();

        try
        {
            // The kept-load key includes CanRun, so a reader without it never shares a cached
            // result that holds the readiness list.
            await Kept.RunAsync(
                KeptScreens.Key("payments.generation", CanRun),
                fetch: async () => new GenerationRead(
                    await Api.GetGenerationPassesAsync(),
                    CanRun ? await Api.GetGenerationReadinessAsync() : []),
                apply: async read =>
                {
                    _rows = read.Passes.Select(r => new GenerationPassRow(r)).ToList();
                    _ready = read.Ready;

                    // Tells the freshness tracker the register is current again, so the stale
                    // callback is not raised until it goes stale anew.
                    _freshnessSource?.Loaded();

                    // Both parts of the chip tuple carry the row count; on failure both are null,
                    // so the chip shows no number.
                    await CountChanged.InvokeAsync((_rows.Count, _rows.Count));
                },
                changed: () =>
                {
                    // changed may fire before the finally does; clearing loading here lets the
                    // grid show kept data as soon as it is applied.
                    _loading = null;
                    StateHasChanged();
                });
        }
        catch (Exception ex)
        {
            // On failure the grid is emptied rather than left on old rows, so the error state does
            // not sit beside a stale register.
            _rows = new List<GenerationPassRow>();
            _failure = ex.ToUserMessage();
            await CountChanged.InvokeAsync((null, null));
        }
        finally
        {
            // Clears the loading state on every path, including a throw from the fetch or from
            // apply.
            _loading = null;
            StateHasChanged();
        }
    }

    // -- Record mode ---------------------------------------------------------

    private DsDataGrid<GenerationPassRow>? _grid;
    private List<GenerationPassRow> _rows = new();
    private GenerationPassDetailDto? _record;
    private GridLoading? _loading;
    private string? _failure;

    public Task OpenAsync(int id) => OpenAsync(id, skipped: false);

    /// <summary>
    /// raise is false only when the open comes from the address itself; then the page already holds
    /// the place.
    /// </summary>
    private async Task OpenAsync(int id, bool skipped, bool raise = true)
    {
        _error = null;
        _proposal = null;
        try
        {
            _record = await Api.GetGenerationPassAsync(id);
            if (_record == null)
            {
                _error = "That claim run could not be opened.";
            }
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }

        // A failed open leaves no base, so Place becomes null and the page is sent back to the
        // register address.
        _base = _record == null ? null : $"run={id}";
        // The skipped view only sticks when a record actually opened; for example opening run 12
        // with skipped true gives "run=12&view=skipped".
        _skipped = _record != null && skipped;

        if (raise)
        {
            await RaisePlaceAsync();
        }

        StateHasChanged();
    }

    public void Close()
    {
        _record = null;
        _proposal = null;
        _base = null;
        _skipped = false;
        // The address is handled by OnParametersSetAsync when the parameter actually changes.
        StateHasChanged();
    }

    private async Task BackToRegisterAsync()
    {
        // Close clears _base, so the place raised next is null and the page drops the run from its
        // address.
        Close();
        await RaisePlaceAsync();
    }

    // -- Proposal ------------------------------------------------------------

    private GenerationProposalDto? _proposal;
    private List<GenerationReadyDto> _ready = [];
    private bool _proposing;
    private string? _error;
    private FreshnessSource? _freshnessSource;

    private const string EmptyNote = "Preview the admin fee, support claims or setup fees above.";

    private async Task CloseProposal()
    {
        _proposal = null;
        _base = null;
        _skipped = false;
        await RaisePlaceAsync();
        StateHasChanged();
    }

    private Task ProposeAsync(GenerationKind kind) => ProposeAsync(kind, raise: true);

    // Asks the server what a generation of this kind would create, and stops there: the proposal
    // is the operator's chance to see the occurrences and amounts and change them before anything
    // becomes a claim. Nothing is generated until they commit it.
    private async Task ProposeAsync(GenerationKind kind, bool raise)
    {
        // While true, every Preview button renders disabled, so a second proposal cannot be
        // requested mid-flight.
        _proposing = true;
        _error = null;
        StateHasChanged();

        try
        {
            _proposal = await Api.ProposeGenerationAsync(kind);
            if (_proposal == null)
            {
                _error = "The preview could not be worked out.";
            }

            // The kind is lowercased for the address; reading it back works because the parse is
            // case-insensitive.
            _base = _proposal == null ? null : "preview=" + kind.ToString().ToLowerInvariant();
            // Only a proposal opened from a link keeps the skipped view it asked for.
            _skipped = _proposal != null && !raise && _skipped;

            if (raise)
            {
                await RaisePlaceAsync();
            }
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _proposing = false;
            StateHasChanged();
        }
    }

    // Reload the register and open the run that was just committed.
    private async Task OnCommittedAsync(GenerationPassDto pass)
    {
        // Cleared before the reload so the register, not the proposal view, renders while the runs
        // reload.
        _proposal = null;
        await LoadAsync();
        // Raising the place moves the page address from the preview to the new run, for example
        // "preview=careplan" becomes "run=12".
        await OpenAsync(pass.Id, skipped: false, raise: true);
    }

    // The period this kind would cover: a single day, a range, or nothing when either bound is missing.
    private static string PeriodOf(GenerationReadyDto kind)
    {
        // kind is never null when called from the ready loop; the null check still returns empty
        // rather than throwing.
        if (kind?.PeriodStart is not { } start || kind.PeriodEnd is not { } end)
        {
            return string.Empty;
        }

        // Bounds on the same calendar day show as one day; times of day are ignored by the
        // comparison.
        return start.Date == end.Date ? FundingText.Day(start) : FundingText.Range(start, end);
    }

    private static string TitleOf(GenerationReadyDto kind) =>
        "Shows the claims this would create. Nothing is created until you say so.";

}
