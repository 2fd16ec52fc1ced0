/*
 * Shows the last fourteen days of shift changes as a row of count buttons above a filterable grid,
 * reading the rows from the API page by page. A load starts when Version differs from the last one
 * loaded, on a freshness refresh, or on a retry. Each load takes a new _loadSeq number, and every
 * write of rows, failure or completion first checks that its number is still current, so only the
 * newest load lands. The count buttons count every row, while the Rows property caches the list
 * filtered by the chosen count. Clicking a row that has a shift key raises OnSlide for that shift.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments;

public class ApptHistoryPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Reads each history page through GetApptHistoryPageAsync.
    /// </summary>
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Its Now sets which day the "Today" count and filter match, so those follow the centre's
    /// clock rather than the browser's.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    /// <summary>
    /// Any change from the value last loaded triggers a fresh load in OnParametersSetAsync.
    /// </summary>
    [Parameter] public int Version { get; set; }

    /// A change's row opens back into the roster. The link is the shift's own page.
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// When present, it gets a refresh callback registered once, and it is told when a full load
    /// has finished.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Resolved from the service provider on first use and reused for the component's lifetime.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    /// <summary>
    /// Sent to the API as the window length and also printed in the header as "The last 14 days".
    /// </summary>
    private const int Days = 14;
    private const string KeptKey = "roster.history";
    /// <summary>
    /// Null means no page has arrived yet, which renders the grid in its loading state. Each page
    /// that arrives replaces this with a new list.
    /// </summary>
    private List<ApptHistoryRowDto>? _rows;
    /// <summary>
    /// A user-facing message from the latest load's exception. It is cleared at the start of every
    /// load, so a retry hides the error panel.
    /// </summary>
    private string? _failure;

    /// Which change classes are shown. Null shows all of them.
    private string? _stat;

    /// <summary>
    /// Static, so every instance shares one column set. The "when" column sorts on the DateTime
    /// itself rather than its "d MMM" text, so "1 Feb" sorts after "28 Jan".
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<ApptHistoryRowDto>> _columns =
    [
        new() { Key = "when", Label = "When", Width = "130px", Noun = "when it happened", Groupable = false,
            Mono = true, Tone = "muted", Value = r => r.At.ToString("d MMM", RosterView.En), Sub = r => r.At.ToString("h:mmtt", RosterView.En).ToLowerInvariant(),
            SortValue = r => r.At },

        // The detail is a sentence and sorts nowhere.
        new() { Key = "area", FilterSection = "What", Label = "Area", Width = "130px", FilterKind = GridFilterKind.Picker,
            Groupable = true, Tone = "muted", Noun = "area", Value = r => AreaWords(r.Area) },
        new() { Key = "what", FilterSection = "What", Label = "Change", Width = "minmax(140px,0.9fr)",
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "change", Value = r => r.Action },

        new() { Key = "appt", FilterSection = "What", Label = "Shift", Width = "minmax(190px,1.2fr)",
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "client", Value = r => r.Appointment, Sub = AppointmentWhen },

        new() { Key = "staff", FilterSection = "Who", Label = "Staff", Width = "140px", FilterKind = GridFilterKind.Picker,
            Groupable = true, AllLabel = "Anyone", Noun = "staff member", Value = r => r.Staff ?? "" },

        new() { Key = "detail", Label = "What changed", Width = "minmax(220px,1.6fr)", Tone = "muted",
            Sortable = false, Groupable = false, Noun = "what changed", Value = r => r.Summary ?? r.Action, Sub = r => r.Reason },

        new() { Key = "by", FilterSection = "Who", Label = "By", Width = "140px", FilterKind = GridFilterKind.Picker,
            Groupable = true, Tone = "muted", AllLabel = "Anyone", Noun = "who did it", Value = r => r.By ?? "The system" },

        GridColumn<ApptHistoryRowDto>.RecordId(r => r.Id),
    ];

    /// The line under when a change happened: which visit it was, and when the visit is.
    private static string AppointmentWhen(ApptHistoryRowDto r) => ShellHistory.When(r.AppointmentStart, r.AppointmentEnd);

    /// <summary>
    /// Any area not listed here, including values added later to ChangeArea, reads as "System".
    /// </summary>
    private static string AreaWords(ChangeArea a) => a switch
    {
        ChangeArea.Roster => "Roster", ChangeArea.VarianceReview => "Variance review", ChangeArea.Cover => "Cover",
        ChangeArea.Import => "Import", ChangeArea.Payroll => "Payroll", _ => "System",
    };

    /// The change counts, then the grid of changes.
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Keyed by what the stack keys on, so the grid under it is the one for this filter,
        // sorted and scrolled for it, and switching filter back and forth lands on the same filter's shelf.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rost ahs");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "ahs-stats");
        // Each button toggles its own filter. Clicking the active one sets _stat back to null,
        // which shows all rows again.
        foreach (var (key, label, n) in Stats)
        {
            // The loop values are copied into locals so each click lambda captures its own key.
            var key1 = key;
            var label1 = label;
            var n1 = n;
            __builder.OpenElement(4, "button");
            __builder.AddAttribute(5, "type", "button");
            __builder.AddAttribute(6, "class", "ahs-st");
            __builder.AddAttribute(7, "data-on", _stat == key1 ? "1" : "0");
            __builder.AddAttribute(8, "aria-pressed", _stat == key1 ? "true" : "false");
            __builder.AddAttribute(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _stat = _stat == key1 ? null : key1));
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "acv-n");
            __builder.AddContent(12, n1);
            __builder.CloseElement();
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "class", "k");
            __builder.AddContent(15, label1);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.AddMarkupContent(16, "<span style=\"flex:1\"></span>\r\n        ");
        __builder.OpenElement(17, "span");
        __builder.AddAttribute(18, "class", "k");
        __builder.AddContent(19, "The last ");
        __builder.AddContent(20, Days);
        __builder.AddContent(21, " days");
        __builder.CloseElement();
        __builder.CloseElement();
        // The retry button calls LoadAsync directly, which starts a new sequence number and clears
        // this message.
        if (_failure is not null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(22);
            __builder.AddComponentParameter(23, "Title", "History did not load");
            __builder.AddComponentParameter(24, "Message", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_failure));
            __builder.AddAttribute(25, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment((__builder2) => {
                __builder2.OpenElement(26, "button");
                __builder2.AddAttribute(27, "class", "pctl");
                __builder2.AddAttribute(28, "type", "button");
                __builder2.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAsync));
                __builder2.AddContent(30, "Try again");
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
        // The grid is hidden only when a load failed before any page arrived. A failure after some
        // pages leaves both the error and the partial rows on screen.
        if (_rows is not null || _failure is null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<ApptHistoryRowDto>>(31);
            __builder.AddComponentParameter(32, "StateKey", "appointments.history");
            __builder.AddComponentParameter(33, "Title", "Shift history");
            __builder.AddComponentParameter(34, "Toolbar", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridToolbar>(GridToolbar.Compact));
            __builder.AddComponentParameter(35, "Columns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn < Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto >>>(_columns));
            __builder.AddComponentParameter(36, "Rows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto>>(Rows));
            // The loading banner shows only while no page has arrived; after the first page, later
            // pages simply append.
            __builder.AddComponentParameter(37, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading?>(_rows is null ? new GridLoading("Loading the history") : null));
            // Changes whenever a new load starts, including a retry or a refresh. Pages appended
            // within one load keep the same value.
            __builder.AddComponentParameter(38, "RowsResetKey", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(_loadSeq));
            __builder.AddComponentParameter(39, "RowKey", (Func<Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto, object>)((r) => r.Id));
            __builder.AddComponentParameter(40, "InitialSort", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort?>(new GridSort("when", true)));
            __builder.AddComponentParameter(41, "OnRowClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto> >(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Raldalio.Application.DTOs.AppointmentCentre.ApptHistoryRowDto>(this, OpenAsync)));
            __builder.AddComponentParameter(42, "SearchPlaceholder", "Search shift history: client, staff, what changed");
            __builder.AddComponentParameter(43, "CountNoun", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun?>(new GridCountNoun("change", "changes")));
            __builder.AddComponentParameter(44, "EmptyTitle", "Nothing recorded");
            __builder.AddComponentParameter(45, "EmptyNote", "Changes appear here as they happen.");
            // A null filter keys as "all", so the unfiltered grid has its own key like each count.
            __builder.SetKey("appt.history." + (_stat ?? "all"));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// The change counts shown above the grid.
    private IEnumerable<(string Key, string Label, int N)> Stats
    {
        get
        {
            // Counts run over every loaded row, not the filtered ones, so the numbers stay the
            // same while a filter is active.
            var rows = _rows ?? [];

            // Centre.Now, not which days the rows run to. A week with no rota change in it
            // counts "Today" as 0.
            yield return ("today", "Today", rows.Count(r => r.At.Date == Centre.Now.Date));
            yield return ("roster", "On the roster", rows.Count(r => r.Area == ChangeArea.Roster));
            yield return ("review", "In variance review", rows.Count(r => r.Area == ChangeArea.VarianceReview));
        }
    }

    private List<ApptHistoryRowDto>? _shown;
    private List<ApptHistoryRowDto>? _shownFrom;
    private string? _shownStat;
    private DateTime _shownDay;

    /// Allocates the filtered list only when its inputs have moved.
    private List<ApptHistoryRowDto> Rows
    {
        get
        {
            // The day is part of the cache key, so a list filtered to "today" is rebuilt once
            // Centre.Now passes midnight.
            var day = Centre.Now.Date;
            // ReferenceEquals is enough to notice new rows, because every page assignment builds a
            // new list rather than adding to the old one.
            if (_shown is null || !ReferenceEquals(_shownFrom, _rows) || _shownStat != _stat || _shownDay != day)
            {
                _shownFrom = _rows; _shownStat = _stat; _shownDay = day;
                _shown = (_rows ?? []).Where(r => _stat switch
                {
                    "today" => r.At.Date == day,
                    "roster" => r.Area == ChangeArea.Roster,
                    "review" => r.Area == ChangeArea.VarianceReview,
                    _ => true,
                }).ToList();
            }

            return _shown;
        }
    }

    /// <summary>
    /// Starting at -1 means the first parameter set loads, unless Version itself is -1.
    /// </summary>
    private int _version = -1;
    private int _loadSeq;                                                                         // a load superseded mid-refresh must not restore its rows

    protected override async Task OnParametersSetAsync()
    {
        // Registered only on the first call. The refresh runs outside the render cycle, so it
        // re-renders through InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // A parent re-render that leaves Version unchanged does not refetch.
        if (_version == Version)
        {
            return;
        }

        _version = Version;
        await LoadAsync();
    }

    /// Reads the history page by page. Each page arrives before the next is asked for, so a failure
    /// partway along keeps the pages already arrived.
    private async Task LoadAsync()
    {
        // Claiming the next number here makes any earlier load still running stale, so its later
        // writes are dropped.
        var seq = ++_loadSeq;
        _failure = null;

        // When an earlier result is held under KeptKey, loading goes through RunAsync. Its loader
        // collects every page into one list before returning, and its apply callback writes rows
        // only while this load is current.
        if (Kept.Kept is { } kept && kept.TryGet<List<ApptHistoryRowDto>>(KeptKey, out var held))
        {
            try
            {
                await Kept.RunAsync<List<ApptHistoryRowDto>>(KeptKey, async () =>
                {
                    var arrived = new List<ApptHistoryRowDto>();
                    long? after = null;
                    while (true)
                    {
                        var page = await Api.GetApptHistoryPageAsync(Days, PageSize, after);
                        arrived.AddRange(page);

                        // A short page ends the loop, as does a last id equal to the cursor. For
                        // 1000 rows, the pages come back 500, 500, then 0; the empty page stops at
                        // the Count test, before page[^1] is read.
                        if (page.Count < PageSize || page[^1].Id == after)
                        {
                            return arrived;
                        }

                        after = page[^1].Id;
                    }
                }, rows =>
                {
                    if (seq == _loadSeq)
                    {
                        _rows = rows;
                    }
                }, StateHasChanged);

                // Freshness is marked loaded only when this load is still the newest.
                if (seq == _loadSeq)
                {
                    _freshnessSource?.Loaded();
                }
            }
            catch (Exception ex)
            {
                // A stale load's failure is dropped, so it cannot cover rows from a newer load.
                if (seq == _loadSeq)
                {
                    _failure = ex.ToUserMessage();
                }
            }

            // The held branch ends here, so the incremental path below never runs when a result
            // was held.
            return;
        }

        try
        {
            long? after = null;
            while (true)
            {
                var page = await Api.GetApptHistoryPageAsync(Days, PageSize, after);
                // Another load may have started during the await, and then this one stops without
                // touching _rows.
                if (seq != _loadSeq)
                {
                    return;
                }

                // The first page replaces any earlier rows. Later pages are appended into a fresh
                // list.
                _rows = after is null ? [.. page] : [.. (_rows ?? []), .. page];

                if (page.Count < PageSize || page[^1].Id == after)
                {
                    break;
                }

                // The cursor for the next request is the last id of this page.
                after = page[^1].Id;
                // Renders each page as it arrives. The check after it is needed because a newer
                // load may have begun during the render.
                await InvokeAsync(StateHasChanged);
                if (seq != _loadSeq)
                {
                    return;
                }
            }

            // Reached only after the final page, so freshness never reports a partial load as
            // done.
            _freshnessSource?.Loaded();

            // Keep the completed result once all pages have arrived.
            if (_rows is { } final)
            {
                // Only a completed result is stored; a failure partway never reaches this line.
                Kept.Kept?.Keep(KeptKey, final);
            }
        }
        catch (Exception ex)
        {
            if (seq == _loadSeq)
            {
                _failure = ex.ToUserMessage();
            }
        }
    }

    /// Goes back to the shift's own page.
    private Task OpenAsync(ApptHistoryRowDto r)
    {
        var key = r.ShiftKey;
        // Rows without a shift key do nothing when clicked.
        return key is null ? Task.CompletedTask : OnSlide.InvokeAsync(RosterSlides.Visit(key));
    }

    public void Dispose()
    {
        // Bumping the sequence makes any load still awaiting a page see itself as stale, so it
        // writes nothing after disposal.
        _loadSeq++;                                                                                 // nothing a load was still reading lands
        _freshnessSource?.Dispose();
    }

    /// One page of history.
    internal const int PageSize = 500;
}
