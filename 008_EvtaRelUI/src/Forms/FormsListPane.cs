/*
 * Shows a module's forms in a data grid and narrows them to one reading: on you, waiting, or
 * everything. The parent owns that reading through Reading and ReadingChanged. Each parameter set
 * loads again when Version changes and otherwise only filters again. Loading first shows the kept
 * list, if there is one, then fetches from the API and keeps the result. Apply derives the shown
 * rows from the full list. A row opens either a staff review page through navigation or the
 * parent's OnOpen callback.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Time;
using Raldalio.Client;
using System.Linq;

#pragma warning disable CS8603, CS1998, CS8619

namespace EvtaRel.UI.Forms;

/// This is a module's centre pane of forms. The grid is a table like the other grids:
/// search every column, sort by pressing one, filter on what the columns offer.
///
/// "On you" and "Waiting" are the readings picked from the tiles above the grid, and the
/// parent holds which one is picked.
/// The row opens that form itself through <see cref="OnOpen"/>. A form tied to a staff review
/// opens in Reviews, where signing lives.
///
/// It watches the tracker's pill and reloads when the pill asks; see
/// <see cref="EvtaRel.UI.Services.FreshnessTracker"/>.
public class FormsListPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Tile keys; ReadingTiles maps them to and from FormsReading in both directions.
    /// </summary>
    private const string OnYouKey = "onyou";
    private const string WaitingKey = "waiting";

    /// <summary>
    /// _all is the full list as last loaded or kept; _rows is the subset for the current reading,
    /// and only Apply rebuilds it.
    /// </summary>
    private List<FormListRowDto> _all = new();
    private List<FormListRowDto> _rows = new();
    /// <summary>
    /// The reading actually in force. It can differ from Reading: null becomes the default, and
    /// OnYou with nothing on you becomes Waiting.
    /// </summary>
    private FormsReading _reading = FormsReading.Waiting;
    /// <summary>
    /// A non-null value shows the grid's loading state; it is cleared once kept rows are drawn and
    /// after every fetch.
    /// </summary>
    private GridLoading _loading = new("Loading forms");
    /// <summary>
    /// Non-null makes FailureContent render the inline error with this text.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Starts at -1 so the first parameter set, with Version at its default of 0 or any other
    /// value, triggers a load.
    /// </summary>
    private int _loadedVersion = -1;

    /// <summary>
    /// Its key matches the Key of the "submitted" column below.
    /// </summary>
    private static readonly GridSort _initialSort = new("submitted", true);

    // A kept list is shown straight away, with no loading in front of it, while the fresh one
    // is fetched behind it.
    [Inject] LastRead Last { get; set; } = default!;

    /// <summary>
    /// Used by Open for rows tied to a staff review.
    /// </summary>
    [Inject] NavigationManager Nav { get; set; } = default!;

    /// What the whole app shares about which forms are owed; refreshed with each load.
    [Inject] FormsOwed Owed { get; set; } = default!;

    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    /// The pill's tracker. Cascades down from the parent.
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// The Forms section's bump; a new value reloads the list.
    [Parameter] public int Version { get; set; }

    /// The reading the parent holds; null until a default has been picked.
    [Parameter] public FormsReading? Reading { get; set; }

    /// <summary>
    /// Raised by a tile pick, and by LoadAsync when no reading has been picked yet.
    /// </summary>
    [Parameter] public EventCallback<FormsReading> ReadingChanged { get; set; }

    /// One form's number: the centre pane asks the record one pane along to show it.
    [Parameter] public EventCallback<int> OnOpen { get; set; }

    /// The tracker's handle on this tab; null when there is no tracker.
    private FreshnessSource? _freshnessSource;

    /// Reloads when the tracker's pill asks for it.
    private async Task RefreshForPillAsync()
    {
        // The tracker's call does not come from a component event, so the load runs through the
        // component's dispatcher and asks for a render itself.
        await InvokeAsync(async () => { await LoadAsync(); StateHasChanged(); });
    }

    public void Dispose()
    {
        // Drops the tracker registration; nothing to drop if no tracker was cascaded.
        _freshnessSource?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-list");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tm-gridslot");
        builder.OpenComponent<DsDataGrid<FormListRowDto>>(4);
        builder.AddComponentParameter(5, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(6, "StateKey", "forms.list");
        builder.AddComponentParameter(7, "Tour", "forms-list");
        builder.AddComponentParameter(8, "Columns", _columns);
        builder.AddComponentParameter(9, "Rows", (IReadOnlyList<FormListRowDto>)_rows);
        builder.AddComponentParameter(10, "Tiles", ReadingTiles);
        builder.AddComponentParameter(11, "RowKey", new Func<FormListRowDto, object>(r => r.Id));
        builder.AddComponentParameter(12, "OnRowClick", EventCallback.Factory.Create<FormListRowDto>(this, Open));
        builder.AddComponentParameter(13, "SearchPlaceholder", "Search forms: person, who it is about, reference, detail");
        builder.AddComponentParameter(14, "InitialSort", _initialSort);
        builder.AddComponentParameter(15, "Loading", _loading);
        builder.AddComponentParameter(16, "Failure", FailureContent);
        // Note and empty texts follow _reading, the effective reading, not the raw parameter.
        builder.AddComponentParameter(17, "Note", FormsCentreRules.Note(_reading));
        builder.AddComponentParameter(18, "CountNoun", new GridCountNoun("form", "forms"));
        builder.AddComponentParameter(19, "EmptyTitle", FormsCentreRules.EmptyTitle(_reading));
        builder.AddComponentParameter(20, "EmptyNote", FormsCentreRules.EmptyNote(_reading));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Built anew on each render, so the counts follow _all and ignore search and filters. The
    /// "_all" count uses FormsReading.All. OnChange only tells the parent; the new Reading comes
    /// back as a parameter and Apply filters with it.
    /// </summary>
    private GridTiles<FormListRowDto> ReadingTiles => new()
    {
        Column = "reading",
        Value = _ => string.Empty,
        Label = "Which forms",
        AllLabel = "Everything",
        Order = [OnYouKey, WaitingKey],
        Labels = new Dictionary<string, string> { [OnYouKey] = "On you", [WaitingKey] = "Waiting" },
        Offered = [OnYouKey, WaitingKey],
        Attention = [OnYouKey],
        Counts = new Dictionary<string, int>
        {
            ["_all"] = _all.Count(r => FormsCentreRules.InReading(r, FormsReading.All)),
            [OnYouKey] = _all.Count(r => FormsCentreRules.InReading(r, FormsReading.OnYou)),
            [WaitingKey] = _all.Count(r => FormsCentreRules.InReading(r, FormsReading.Waiting)),
        },
        Picked = _reading switch
        {
            FormsReading.OnYou => OnYouKey,
            FormsReading.Waiting => WaitingKey,
            _ => string.Empty,
        },
        OnChange = v => ReadingChanged.InvokeAsync(v switch
        {
            OnYouKey => FormsReading.OnYou,
            WaitingKey => FormsReading.Waiting,
            _ => FormsReading.All,
        }),
    };

    /// <summary>
    /// Null while there is no failure, so the grid gets no failure content.
    /// </summary>
    private RenderFragment? FailureContent => _failure == null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(21);
        builder.AddComponentParameter(22, "Title", "The forms did not load");
        builder.AddComponentParameter(23, "Message", _failure);
        builder.AddComponentParameter(24, "ChildContent", new RenderFragment(content =>
        {
            content.OpenElement(25, "button");
            content.AddAttribute(26, "class", "pctl");
            content.AddAttribute(27, "type", "button");
            // Retry runs the whole LoadAsync again, kept-list step included.
            content.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(29, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    private readonly IReadOnlyList<GridColumn<FormListRowDto>> _columns = new GridColumn<FormListRowDto>[]
    {
        new()
        {
            // Undated rows sort as DateTime.MinValue, so they land with the oldest. RangeValue
            // packs the date as yyyymmdd, which keeps date order. For example, 5 Mar 2024 gives
            // 2024*10000 + 3*100 + 5 = 20240305.
            Key = "submitted", FilterSection = "When", Label = "Submitted",
            Width = "minmax(165px,0.7fr)", SortLabels = ("oldest first", "newest first"),
            Mono = true, Noun = "submission date",
            Value = r => r.SubmittedAt.ToStamp("d MMM yy"),
            SortValue = r => r.SubmittedAt ?? DateTime.MinValue,
            FilterKind = GridFilterKind.Range,
            RangeValue = r => r.SubmittedAt is { } a
                ? a.Year * 10000 + a.Month * 100 + a.Day : null,
        },
        new()
        {
            Key = "type", FilterSection = "What", Label = "Type",
            Width = "minmax(150px,1fr)",
            Filter = true, Groupable = true, PanelFirst = true, Noun = "form type",
            Value = r => r.TypeName, Sub = r => r.Reference,
        },
        new()
        {
            Key = "person", FilterSection = "Who", Label = "Person",
            Width = "minmax(130px,1fr)",
            Filter = true, Noun = "person",
            Value = r => r.SentToName ?? r.AuthorName,
            Sub = r => r.SentToName == null ? null : "Sent by " + r.AuthorName,
        },
        new()
        {
            Key = "about", FilterSection = "Who", Label = "About",
            Width = "minmax(130px,1fr)",
            Filter = true, Noun = "who it is about",
            Value = r => About(r) ?? "Staff form",
            Render = r => builder =>
            {
                builder.OpenElement(30, "span");
                // The muted class appears only on the "Staff form" fallback; a null value leaves
                // the attribute off.
                builder.AddAttribute(31, "class", About(r) == null ? "fm-k" : null);
                builder.AddContent(32, About(r) ?? "Staff form");
                builder.CloseElement();
                builder.AddContent(33, " ");
            },
        },
        new()
        {
            Key = "detail", Label = "Detail",
            Width = "minmax(180px,1.5fr)",
            Sortable = false, Tone = "muted", Noun = "detail",
            Value = r => r.Detail ?? "",
        },
        new()
        {
            Key = "state", FilterSection = "Status", Label = "State",
            Width = "minmax(150px,1fr)",
            Filter = true, Groupable = true, Noun = "state",
            Value = r => r.Status,
            Render = r => builder =>
            {
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "fm-stack");
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "fm-state");
                // data-open is "1" or "0" from FormsCentreRules.IsOpen, for styling.
                builder.AddAttribute(38, "data-open", FormsCentreRules.IsOpen(r) ? "1" : "0");
                builder.AddContent(39, r.Status);
                if (r.Urgent)
                {
                    builder.AddMarkupContent(40, "<span class=\"fm-urgent\">Urgent</span>");
                }
                builder.CloseElement();
                // A second line, "by <name>", appears only when an approver is set.
                if (r.ApprovedBy is string who)
                {
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "fm-k");
                    builder.AddContent(43, "by ");
                    builder.AddContent(44, who);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddContent(45, " ");
            },
        },
        new()
        {
            Key = "waiting", FilterSection = "Who", Label = "Waiting on",
            Width = "minmax(150px,1fr)",
            Filter = true, Groupable = true, Tone = "muted",
            Noun = "who is waited on",
            Value = r => r.WaitingOn ?? "Nobody · finished",
            SortValue = r => r.WaitingSince is { } s && FormsCentreRules.IsOpen(r)
                ? (NzClock.Now - s).TotalDays : -1,
            SortLabels = ("shortest wait first", "longest waiting first"),
            Render = r => builder =>
            {
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "fm-stack");
                if (r.WaitingOn is string who)
                {
                    builder.OpenElement(48, "span");
                    builder.AddContent(49, who);
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "\r\n                        ");
                    builder.OpenElement(51, "span");
                    builder.AddAttribute(52, "class", "fm-k");
                    // Marks the wait line as bad only when the row is overdue.
                    builder.AddAttribute(53, "data-tone", r.Overdue ? "bad" : null);
                    builder.AddContent(54, FormsCentreRules.WaitLine(r, NzClock.Now));
                    builder.CloseElement();
                }
                else
                {
                    // Same text as the column's Value, so the cell reads the same as what search
                    // and filter see.
                    builder.AddMarkupContent(55, "<span class=\"fm-k\">Nobody · finished</span>");
                }
                builder.CloseElement();
                builder.AddContent(56, " ");
            },
        },
        // The record's own number, unshown.
        GridColumn<FormListRowDto>.RecordId(r => r.Id),
    };

    protected override async Task OnParametersSetAsync()
    {
        // ??= registers once; with no tracker it stays null and is tried again on the next
        // parameter set.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        if (_loadedVersion != Version)
        {
            _loadedVersion = Version;
            await LoadAsync();
        }
        else
        {
            // Same Version: no fetch, only the current Reading filtered again.
            Apply();
        }
    }

    private async Task LoadAsync()
    {
        _failure = null;

        var drawnFromKept = false;
        // Same key as Keep below, so the list kept by the last load is shown at once.
        if (Last.Get<List<FormListRowDto>>("forms.list") is { } kept)
        {
            drawnFromKept = true;
            _all = kept;
            _loading = null!;
            // With no reading picked, the parent hears a default from the kept rows. Reading is
            // still null inside this call, so Apply works out the same default itself.
            if (Reading is null) await ReadingChanged.InvokeAsync(FormsCentreRules.DefaultReading(_all));
            Apply();
        }
        else
        {
            _loading = new GridLoading("Loading forms");
        }

        try
        {
            _all = await Api.GetFormsAsync();
            Last.Keep("forms.list", _all);
            // Marks the tracker loaded and refreshes the shared owed state, both only after a
            // fetch that succeeded.
            _freshnessSource?.Loaded(); Owed.RefreshAsync(Api);
            // Checked again for when nothing was kept, or the parent has still not set a reading.
            if (Reading is null) await ReadingChanged.InvokeAsync(FormsCentreRules.DefaultReading(_all));
        }
        catch (Exception) when (drawnFromKept)
        {
            // Keep the kept rows on the screen rather than replace a long list with a message.
        }
        catch (Exception ex)
        {
            // With nothing kept, the grid is emptied. An ApiException shows its own message; any
            // other exception shows the generic connection message.
            _all = new();
            _failure = ex is ApiException ? ex.Message : "The server did not answer. Check the connection and try again.";
        }
        finally { _loading = null!; }
        Apply();
    }

    private void Apply()
    {
        _reading = Reading ?? FormsCentreRules.DefaultReading(_all);
        // "On you" reads as "On you" — but only when there is something on you; with nothing
        // on you it reads as "Waiting".
        if (_reading == FormsReading.OnYou && !_all.Any(r => r.OnYou)) _reading = FormsReading.Waiting;

        _rows = _all.Where(r => FormsCentreRules.InReading(r, _reading)).ToList();
    }

    /// <summary>
    /// Opening in Reviews needs both the review and the subject ids. Rows lacking either go to the
    /// parent through OnOpen with the form's Id.
    /// </summary>
    private Task Open(FormListRowDto r)
    {
        if (r.StaffReviewId is int review && r.SubjectId is int subject)
        {
            Nav.NavigateTo($"/people/{subject}/reviews/{review}?from=forms");
            return Task.CompletedTask;
        }
        return OnOpen.InvokeAsync(r.Id);
    }

    /// <summary>
    /// The client's name comes first, then the subject's name; null when both are missing, which
    /// the About column shows as "Staff form".
    /// </summary>
    private static string? About(FormListRowDto r) => r.ClientName ?? r.SubjectName;
}
