using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Profile;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The server-side invoice lines of one service authorisation, for a service profile tab.
/// </summary>
public class ProfileFunderBillingPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Built per instance in OnInitialized rather than shared statically, so each grid gets its own
    /// column objects.
    /// </summary>
    static IReadOnlyList<GridColumn<FunderBillingLineDto>> Columns() => new[]
    {
        new GridColumn<FunderBillingLineDto>
        {
            Key = "ref", Label = "Invoiced", Width = "minmax(150px,0.8fr)", Mono = true,
            Noun = "reference",
            Value = r => r.RunReference,
            Sub = r => "Raised " + FunderBillingRules.Day(r.RaisedAt),
            SortValue = r => r.RaisedAt,
            SortLabels = ("oldest first", "newest first")
        },
        new GridColumn<FunderBillingLineDto>
        {
            Key = "kind", FilterSection = "What", Label = "Kind", Width = "minmax(130px,0.6fr)",
            Tone = "muted",
            Filter = true, Groupable = true, Noun = "kind",
            Value = FunderBillingRules.Kind
        },
        new GridColumn<FunderBillingLineDto>
        {
            Key = "period", Label = "Service period", Width = "minmax(210px,1.3fr)",
            Noun = "service period",
            Value = r => FunderBillingRules.Period(r.LineStart, r.LineEnd),
            Sub = FunderBillingRules.Detail,
            SortValue = r => r.LineStart,
            SortLabels = ("earliest first", "latest first")
        },
        new GridColumn<FunderBillingLineDto>
        {
            Key = "amount", Label = "Amount", Width = "130px", Align = "end", Mono = true,
            Noun = "amount",
            Value = r => FunderBillingRules.Money(r.Amount),
            SortValue = r => r.Amount, SortLabels = ("smallest first", "largest first"),
            // Only the lines that count are added up -- report lines are shown
            // and not summed -- and SumFormat is needed because without it the
            // footer would render this column's decimal as a bare number, with
            // no currency on a figure that is read as money.
            Sum = true, SumFormat = FunderBillingRules.Money, SumValue = r => FunderBillingRules.Counts(r) ? r.Amount : 0
        },
        new GridColumn<FunderBillingLineDto>
        {
            Key = "funder", Label = "Funder", Width = "minmax(200px,1.2fr)",
            Noun = "funder's answer",
            Value = FunderBillingRules.Answer,
            Sub = FunderBillingRules.AnswerLine
        },
        GridColumn<FunderBillingLineDto>.RecordId(r => r.Id)
    };

    // The funder's answer, as tiles that filter the grid, in the order
    // FunderBillingRules.Answers gives.
    static readonly GridTiles<FunderBillingLineDto> _tiles = new()
    {
        Column = "answer",
        Value = FunderBillingRules.Answer,
        Label = "Funder",
        Order = FunderBillingRules.Answers
    };

    // The newest invoice first.
    static readonly GridSort _initialSort = new("ref", Descending: true);

    IReadOnlyList<FunderBillingLineDto> _rows = Array.Empty<FunderBillingLineDto>();
    /// <summary>
    /// Starts as loading so the first render shows the spinner, not the empty state, before ids
    /// arrive.
    /// </summary>
    GridLoading? _loading = new("Loading what was invoiced", null);
    string? _failure;

    IReadOnlyList<GridColumn<FunderBillingLineDto>> _columns = Array.Empty<GridColumn<FunderBillingLineDto>>();

    KeptLoad? _kept;

    /// <summary>
    /// Created on first use because the grid's Updating flag is read while rendering, which can
    /// come before any load.
    /// </summary>
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    [Parameter, EditorRequired] public int ClientId { get; set; }
    [Parameter, EditorRequired] public int DocumentId { get; set; }
    [Parameter] public int? LineId { get; set; }
    [Parameter] public string Label { get; set; } = string.Empty;

    [CascadingParameter] public ProfileContext? Ctx { get; set; }

    // Registered once, in OnParametersSetAsync, where the cascade has arrived, so
    // the tab strip's freshness pill can refresh this pane.
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pcard fund-list fb-card");
        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "Funder billing");
        // Null rather than zero when there are no lines, so the head shows no count instead of a
        // 0.
        builder.AddComponentParameter(4, "Count", _read?.Lines is { Count: > 0 } lines ? lines.Count : (int?)null);
        builder.AddComponentParameter(5, "Hint", Label + " · invoiced to the funder");
        builder.AddComponentParameter(6, "Class", "fb-head");
        builder.AddAttribute(7, "Actions", (RenderFragment)Figures);
        builder.CloseComponent();
        builder.AddMarkupContent(39, "\r\n    ");

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "fund-grid");
        // A fixed key keeps the grid instance, and its sort, filter and selection, across
        // re-renders.
        builder.SetKey("billing");
        builder.OpenComponent<DsDataGrid<FunderBillingLineDto>>(42);
        builder.AddComponentParameter(43, "StateKey", "profile.funding.billing");
        builder.AddComponentParameter(44, "Updating", Kept.Updating);
        builder.AddComponentParameter(45, "Columns", _columns);
        builder.AddComponentParameter(46, "Rows", _rows);
        builder.AddComponentParameter(47, "RowKey", (Func<FunderBillingLineDto, object>)(r => r.Id));
        builder.AddComponentParameter(48, "SelectedKey", _selected);
        builder.AddComponentParameter(49, "OnRowClick", EventCallback.Factory.Create<FunderBillingLineDto>(this, Open));
        builder.AddComponentParameter(50, "RowMenu", (Func<FunderBillingLineDto, IReadOnlyList<GridMenuItem>>)RowMenuOf);
        builder.AddComponentParameter(51, "Tiles", _tiles);
        builder.AddComponentParameter(52, "SearchPlaceholder", "Search references and periods");
        builder.AddComponentParameter(53, "InitialSort", _initialSort);
        builder.AddComponentParameter(54, "Loading", _loading);
        builder.AddComponentParameter(55, "Failure", FailureContent);
        builder.AddComponentParameter(56, "CountNoun", new GridCountNoun("line", "lines"));
        builder.AddComponentParameter(57, "Note", "One line for each invoice this service authorisation was on. A re-invoice is its own line, and names the line it sends back. Report lines are shown and not added up: those reports invoiced the same claims again.");
        builder.AddComponentParameter(58, "EmptyTitle", "Nothing invoiced to the funder");
        builder.AddComponentParameter(59, "EmptyNote", "This service authorisation has not been on an invoice.");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    // The header's four figures, shown once any line on the list counts towards them.
    void Figures(RenderTreeBuilder builder)
    {
        // Also hidden when every line is a report line, since all four sums would then be zero and
        // misleading.
        if (_read?.Lines is not { Count: > 0 } lines || !lines.Any(FunderBillingRules.Counts)) return;

        var (invoiced, paid, unanswered, rejected) = FunderBillingRules.Figures(lines);
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "fb-figs");
        Figure(builder, "Invoiced", invoiced, null);
        builder.AddMarkupContent(19, "\r\n                    ");
        Figure(builder, "Paid by the funder", paid, null);
        // The same sequence number on each separator is tolerated because they are siblings with
        // identical static content; changing one to differ would need a distinct number.
        builder.AddMarkupContent(19, "\r\n                    ");
        // An outstanding amount is left untoned so it reads as normal; zero is muted. Rejections
        // above zero warn.
        Figure(builder, "No answer recorded", unanswered, unanswered > 0 ? null : "muted");
        builder.AddMarkupContent(19, "\r\n                    ");
        Figure(builder, "Rejected", rejected, rejected > 0 ? "warn" : "muted");
        builder.CloseElement();
    }

    // One labelled sum; a null tone leaves data-t off.
    static void Figure(RenderTreeBuilder builder, string label, decimal amount, string? tone)
    {
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "fb-fig");
        builder.OpenElement(12, "span"); builder.AddAttribute(13, "class", "fb-fl"); builder.AddContent(14, label); builder.CloseElement();
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "fb-fv");
        // A null value makes Blazor omit the attribute entirely.
        builder.AddAttribute(17, "data-t", tone);
        builder.AddContent(18, FunderBillingRules.Money(amount));
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized() => _columns = Columns();

    protected override async Task OnParametersSetAsync()
    {
        // Registered in the first parameter pass because the cascade is not yet present in the
        // constructor; ??= keeps it to one registration.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Load once for the page's current identity -- OnInitialized runs before the
        // page has resolved the authorisation/client ids that unlock the query.
        // Guarded by the identity last loaded for, so a re-render of the page
        // does not load again.
        if (_loadedFor == (ClientId, DocumentId) && _loadedLine == LineId) return;

        // Recorded before the await so a parameter pass arriving mid-load for the same ids does
        // not start a second load.
        _loadedFor = (ClientId, DocumentId);
        _loadedLine = LineId;
        await LoadAsync();
    }

    // (ClientId, DocumentId). Null until the first load.
    (int, int)? _loadedFor;

    // The LineId last loaded for.
    int? _loadedLine;

    FunderBillingDto? _read;

    // The freshness pill's refresh: load again, then repaint, since the call does
    // not come from an event of this component.
    async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // Marshalled because the pill's refresh can arrive off this component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Keyed by the client, the authorisation and the line, so the lines of an
    /// earlier visit can be shown while the read refreshes them.
    /// </summary>
    async Task LoadAsync()
    {
        // Reset at the start so a retry clears a shown failure and shows the loading state in its
        // place.
        _loading = new("Loading what was invoiced", null);
        _failure = null;

        try
        {
            // The kept value for this key may be delivered before the fresh read, so the apply
            // step can run more than once per load.
            await Kept.RunAsync(
                KeptScreens.Key(KeptKeys.Person(ClientId) + "funder-billing", DocumentId, LineId),
                () => Api.GetFunderBillingAsync(ClientId, DocumentId, LineId),
                read =>
                {
                    _read = read;
                    _freshnessSource?.Loaded();
                    // Rows come from the same read as the figures, keeping the grid and the header
                    // sums in step.
                    _rows = _read.Lines;

                    // And out to the profile, for the tab strip's count.
                    Ctx!.FunderBillingLoaded?.Invoke(_read);
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // A failure drops the earlier read so the header's count and sums disappear with the
            // rows rather than showing stale totals.
            _read = null;
            _rows = Array.Empty<FunderBillingLineDto>();
            _failure = ex.ToUserMessage();
        }
        finally { _loading = null; }
    }

    // The inline error the grid shows when the read failed, with a retry. Null
    // when healthy or mid-load.
    RenderFragment? FailureContent => _failure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(60);
        builder.AddComponentParameter(61, "Title", "What was invoiced did not load");
        builder.AddComponentParameter(62, "Message", _failure);
        builder.AddAttribute(63, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(64, "button");
            content.AddAttribute(65, "class", "pctl");
            content.AddAttribute(66, "type", "button");
            // Retry reuses LoadAsync directly without touching _loadedFor, so it reloads the same
            // ids.
            content.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(68, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    // Opening a line shows it through the profile's view of it; the menu also
    // offers copying its reference.
    void Open(FunderBillingLineDto r)
    {
        // Kept on the pane so the opened line stays highlighted after the grid re-renders.
        _selected = r.Id;
        // The view key is "view:billedline:" plus the line id, e.g. "view:billedline:42"; the
        // profile's edit handler reads it.
        Ctx!.Edit.Invoke("view:billedline:" + r.Id);
    }

    IReadOnlyList<GridMenuItem> RowMenuOf(FunderBillingLineDto r) =>
        new[]
        {
            new GridMenuItem("Open", () => Open(r)),
            new GridMenuItem("Copy the reference", () => Ctx!.Copy(r.RunReference))
        };

    // The line last opened, shown selected in the grid.
    int? _selected;
}
