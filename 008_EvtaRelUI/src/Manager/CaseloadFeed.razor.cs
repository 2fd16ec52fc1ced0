#pragma warning disable CS8602
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using Raldalio.Core;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using static EvtaRel.UI.Manager.CaseloadFeedWords;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The feed of a caseload's journal entries and notes: cards by day or one
/// list, narrowed by dates, kind, search, filters or one person. Journals open
/// here, can be pinned, popped out or sent for review.
/// </summary>
public partial class CaseloadFeed : ComponentBase, IAsyncDisposable
{
    /// <summary>Tucked beside the dashboard: the feed starts on the last seven
    /// days rather than any date.</summary>
    [Parameter]
    public bool Compact { get; set; }

    /// <summary>Whose feed the first load asks for.</summary>
    [Parameter]
    public CaseloadFeedScope Scope { get; set; }

    /// <summary>Called with an entry's id when its Review button is pressed.</summary>
    [Parameter]
    public EventCallback<int> OnReview { get; set; }

    /// <summary>Fires once, after the first load has settled on a scope: true
    /// unless the feed turned out to be the whole caseload.</summary>
    [Parameter]
    public EventCallback<bool> CaseloadChanged { get; set; }

    [Parameter]
    public string StateKey { get; set; } = "people.feed";

    private const string LayoutKey = "manager.sm.feed.layout";

    /// <summary>How many entries one page brings; "Show more" pulls the next
    /// page in.</summary>
    private const int PageSize = 50;

    /// <summary>Calls the feed back for a refresh when data changes elsewhere,
    /// and is told when a load has finished.</summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    /// <summary>The person the feed is narrowed to when a request arrives.</summary>
    [Parameter]
    public CaseloadFeedWords.PersonChip? Person { get; set; }

    /// <summary>How many times a person has been asked for, so the window reads
    /// it alone rather than out of every render.</summary>
    [Parameter]
    public int PersonRequest { get; set; }

    private int _personTaken;
    private CaseloadFeedWords.PersonChip? _person;

    [Inject]
    private IRecordPopout Popout { get; set; } = default!;

    [Inject]
    private ChartColours Colours { get; set; } = default!;

    [Inject]
    private PersonalPreferences Prefs { get; set; } = default!;

    [Inject]
    private GridViewStates Views { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private IJSRuntime Js { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    private static readonly GridCountNoun ItemNoun = new("item", "items");

    private readonly Dictionary<string, HashSet<int>> _authorIds = new(StringComparer.Ordinal);
    private readonly Dictionary<string, HashSet<int>> _aboutIds = new(StringComparer.Ordinal);
    private readonly Dictionary<string, HashSet<int>> _goalIds = new(StringComparer.Ordinal);
    /// <summary>
    /// Column key to the labels picked; columns with no picks may be absent or empty, and both mean
    /// no filter.
    /// </summary>
    private IReadOnlyDictionary<string, IReadOnlyList<string>> _picks = new Dictionary<string, IReadOnlyList<string>>();
    private readonly HashSet<string> _expanded = new();
    private List<CaseloadFeedItemDto> _items = [];
    private CaseloadFeedCountsDto? _counts;
    private bool _loading = true;
    private bool _moreLoading;
    private bool _scopeSettled;
    private string? _failure;
    private string? _next;
    private int _version;
    private CaseloadFeedScope _scope;
    private DateTime? _from;
    private DateTime? _to;
    private string? _kind;
    private string? _search;
    private bool _datesOpen;
    private HashSet<string> _dayStarts = new();
    private IReadOnlyList<GridColumn<CaseloadFeedItemDto>>? _columns;
    private CaseloadFeedDto Feed { get; set; } = new();

    private static DateTime Today => NzClock.Today;

    private IReadOnlyList<string> Kinds => CaseloadFeedWords.Kinds(Feed.ReadsJournals, Feed.ReadsNotes);

    /// <summary>"chat" (cards) or "list"; a feed of one kind is always a list.</summary>
    private string FeedLayout => Kinds.Count <= 1 ? "list" : Views.Reading(LayoutKey) ?? "list";

    /// <summary>How many entries the current kind tab holds, once counts have
    /// arrived.</summary>
    private int? Total => _counts is { } c
        ? _kind == "Journal" ? c.Journals : _kind == "Note" ? c.Notes : c.Journals + c.Notes
        : null;

    /// <summary>
    /// Any search, person chip or non-empty filter pick counts as narrowing.
    /// </summary>
    private bool Narrowed =>
        !string.IsNullOrWhiteSpace(_search) || _person is not null || _picks.Any(p => p.Value.Count > 0);

    /// <summary>The kind tabs: "all" first where there is more than one kind,
    /// then one per kind, each with its count.</summary>
    private IEnumerable<(string Key, string Label, int? Count)> Tabs
    {
        get
        {
            var kinds = Kinds;
            // With only one kind its tab takes the empty key, the same as "all", so picking it
            // never sets a kind filter.
            if (kinds.Count > 1)
                yield return (string.Empty, CaseloadFeedWords.KindLabel(string.Empty),
                    _counts is { } all ? all.Journals + all.Notes : (int?)null);
            foreach (var kind in kinds)
                yield return (kinds.Count > 1 ? kind : string.Empty, CaseloadFeedWords.KindLabel(kind),
                    _counts is { } c ? kind == "Journal" ? c.Journals : c.Notes : (int?)null);
        }
    }

    /// <summary>The filter-only columns the grid offers; each is filtered on
    /// the server across the whole caseload.</summary>
    private IReadOnlyList<GridColumn<CaseloadFeedItemDto>> Columns => _columns ??= BuildColumns();

    private static IReadOnlyList<GridColumn<CaseloadFeedItemDto>> BuildColumns() =>
    [
        new()
        {
            Key = "author", Label = "Written by", Value = r => r.Author,
            FilterOnly = true, Filter = true, ServerFilter = true, Sortable = false,
            Groupable = false, FilterSection = "People", Noun = "written by"
        },
        new()
        {
            Key = "about", Label = "About", Value = r => r.About,
            FilterOnly = true, Filter = true, ServerFilter = true, Sortable = false,
            Groupable = false, FilterSection = "People", Noun = "about"
        },
        new()
        {
            Key = "goal", Label = "Goal", Value = r => r.Goal ?? string.Empty,
            FilterOnly = true, Filter = true, ServerFilter = true, Sortable = false,
            Groupable = false, FilterSection = "The entry"
        },
        new()
        {
            Key = "category", Label = "Note category", Value = r => r.Category ?? string.Empty,
            FilterOnly = true, Filter = true, ServerFilter = true, Sortable = false,
            Groupable = false, FilterSection = "The entry", Noun = "category"
        },
        new()
        {
            Key = "review", Label = "Review", Value = ReviewValue,
            FilterOnly = true, Filter = true, ServerFilter = true, Sortable = false,
            Groupable = false, FilterSection = "The entry"
        },
        new()
        {
            Key = "pinned", Label = "Pinned", Value = PinnedValue,
            FilterOnly = true, Filter = true, ServerFilter = true, Sortable = false,
            Groupable = false, FilterSection = "The entry"
        },
    ];

    /// <summary>Each column's options and counts as the server reported them
    /// across the whole caseload. Null until the first page arrives.</summary>
    private IReadOnlyDictionary<string, IReadOnlyList<GridOption>>? ServerOptions =>
        _counts is { } c
            ? new Dictionary<string, IReadOnlyList<GridOption>>(StringComparer.Ordinal)
            {
                ["author"] = Opts(c.Authors),
                ["about"] = Opts(c.About),
                ["goal"] = Opts(c.Goals),
                ["category"] = Opts(c.Categories),
                ["review"] = Opts(c.Review),
                ["pinned"] = Opts(c.Pinned),
            }
            : null;

    /// <summary>
    /// Options with the same label are merged and their counts added, so two people with one name
    /// show as one option; Learn keeps all their ids.
    /// </summary>
    private static IReadOnlyList<GridOption> Opts(List<CaseloadFeedOptionDto> options) =>
        options.GroupBy(o => o.Label, StringComparer.Ordinal)
            .Select(g => new GridOption(g.Key, g.Sum(o => o.Count)))
            .ToList();

    /// <summary>Remembers which ids each label stands for, from the options a
    /// load returns, so a chip naming one label finds all of them.</summary>
    private void Learn(CaseloadFeedCountsDto counts)
    {
        void Into(Dictionary<string, HashSet<int>> map, List<CaseloadFeedOptionDto> options)
        {
            foreach (var option in options)
            {
                // Options whose value is not an integer, such as review or pinned words, are
                // skipped; only id-bearing columns are learned.
                if (!int.TryParse(option.Value, out var id)) continue;
                // Several ids can share one label; all of them are kept, so a chip naming a shared
                // label finds every one.
                if (!map.TryGetValue(option.Label, out var ids)) map[option.Label] = ids = new();
                ids.Add(id);
            }
        }

        Into(_authorIds, counts.Authors);
        Into(_aboutIds, counts.About);
        Into(_goalIds, counts.Goals);
    }

    protected override void OnInitialized()
    {
        _scope = Scope;
        if (Compact)
        {
            var today = Today;
            // Seven days counting today: today and the six days before.
            _from = today.AddDays(-6);
            _to = today;
        }

        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        Colours.Changed += Repaint;
    }

    /// <summary>A fresh entry — a review or a new note — arrived from another
    /// page.</summary>
    private async Task RefreshAsync()
    {
        // An open journal is reloaded together with the feed so the detail does not fall behind
        // the refreshed cards.
        if (_open is { Kind: "Journal" } opened)
            await LoadJournalAsync(opened.Id);
        // Loaded through InvokeAsync because the freshness tracker may call back from outside the
        // renderer's context.
        await InvokeAsync(() => LoadAsync(reset: true));
    }

    /// <summary>A new person request narrows the feed to that person and
    /// reloads it; the first call loads the feed.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // The request count, not the Person value, starts a narrowing, so asking again for the
        // same person still reloads the feed.
        if (PersonRequest != _personTaken)
        {
            _personTaken = PersonRequest;
            _person = Person;
            // A person is asked for to read their feed.
            _kind = null;
            _search = null;
            Close();
            // When the feed has already loaded, the reload happens here and the method returns
            // early, so the load at the end does not run a second time.
            if (_version > 0)
            {
                await LoadAsync(reset: true);
                return;
            }
        }

        // The first parameter pass loads the feed whether or not a person was asked for; later
        // passes with the same request count load nothing.
        if (_version == 0) await LoadAsync(reset: true);
    }

    private RenderFragment DateLinks => builder =>
    {
        builder.OpenComponent<RosterDateSpanPick>(0);
        builder.AddComponentParameter(1, "Open", _datesOpen);
        builder.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, v => _datesOpen = v));
        builder.AddComponentParameter(3, "From", _from);
        builder.AddComponentParameter(4, "To", _to);
        builder.AddComponentParameter(5, "MaxDays", (int?)null);
        builder.AddComponentParameter(6, "Words", "Change dates");
        builder.AddComponentParameter(7, "Label", "Change dates");
        builder.AddComponentParameter(8, "IdPrefix", "feed-dates");
        builder.AddComponentParameter(9, "OnPick", EventCallback.Factory.Create<(DateTime, DateTime)>(this, PickDatesAsync));
        builder.AddComponentParameter(10, "OnClear", EventCallback.Factory.Create(this, AnyDateAsync));
        builder.AddComponentParameter(11, "ClearWords", "Any date");
        builder.CloseComponent();
        if (_from is not null)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "tlink");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnyDateAsync));
            builder.AddContent(16, "Any date");
            builder.CloseElement();
        }
    };

    /// <summary>The waiting counter at the foot of the date bar: only where
    /// reviews belong to this reader.</summary>
    private RenderFragment? WaitingRight => Feed.ReviewsJournals && _counts is { } c
        ? builder =>
        {
            builder.OpenComponent<DsChip>(0);
            builder.AddComponentParameter(1, "Label", WaitingWords(c.WaitingOnReader));
            builder.AddComponentParameter(2, "Tone", c.WaitingOnReader > 0 ? "good" : "neutral");
            builder.CloseComponent();
            builder.AddMarkupContent(3, "<span class=\"ds-datebar-k\">Journals to review</span>");
        }
        : null;

    /// <summary>The error shown in place of the feed when nothing has loaded.</summary>
    private RenderFragment? FailureContent => _failure is { } failure && _items.Count == 0
        ? builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The caseload feed did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.CloseComponent();
        }
        : null;

    private async Task PickDatesAsync((DateTime From, DateTime To) span)
    {
        _from = span.From.Date; _to = span.To.Date; _datesOpen = false;
        // Dates are trimmed to whole days before the reload.
        await LoadAsync(reset: true);
    }

    private async Task AnyDateAsync()
    {
        _from = null; _to = null; // the caseload's whole run
        _datesOpen = false;
        await LoadAsync(reset: true);
    }

    /// <summary>Steps the named period a chevron at a time.</summary>
    private async Task StepAsync(int direction)
    {
        // Stepping needs both ends; with any date there is no period to move.
        if (_from is not { } from || _to is not { } to) return;
        (_from, _to) = Step(from, to, direction);
        await LoadAsync(reset: true);
    }

    private async Task PickKindAsync(string key)
    {
        // The "all" tab has an empty key, which means no kind filter.
        var picked = key.Length == 0 ? null : key;
        if (picked == _kind) return;
        _kind = picked;
        await LoadAsync(reset: true);
    }

    private async Task SearchAsync(string? text)
    {
        // Blank search text counts as no search, and text is trimmed, so "  x " and "x" do not
        // reload twice.
        var searched = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        if (searched == _search) return;
        _search = searched;
        await LoadAsync(reset: true);
    }

    private async Task FilterAsync(IReadOnlyDictionary<string, IReadOnlyList<string>> picks)
    {
        if (SamePicks(picks, _picks)) return;
        _picks = picks;
        await LoadAsync(reset: true);
    }

    /// <summary>Two pick sets name the same filter — the grid's next gesture
    /// can land on the one already held, and reloading for nothing would
    /// leave a page blank and close a card that changed nothing.</summary>
    private static bool SamePicks(IReadOnlyDictionary<string, IReadOnlyList<string>> a,
        IReadOnlyDictionary<string, IReadOnlyList<string>> b)
    {
        // Empty picks are ignored and both keys and values are sorted, so {a=[x,y]} and {a=[y,x],
        // b=[]} compare as equal.
        static IEnumerable<string> Flat(IReadOnlyDictionary<string, IReadOnlyList<string>> d) =>
            d.Where(p => p.Value.Count > 0).OrderBy(p => p.Key, StringComparer.Ordinal)
             .Select(p => p.Key + "="
                 + string.Join("\u0001", p.Value.Order(StringComparer.Ordinal)));

        return Flat(a).SequenceEqual(Flat(b));
    }

    /// <summary>The chip naming the person the feed is narrowed to; taking it
    /// off shows the caseload again.</summary>
    private IReadOnlyList<GridChip> PersonChips =>
        _person is not { } p
            ? Array.Empty<GridChip>()
            : [new GridChip(PersonChipKey(p), p.Name, async () =>
            {
                _person = null;
                await LoadAsync(reset: true);
            })];

    private IReadOnlyList<string> Picked(string key) =>
        _picks.TryGetValue(key, out var v) ? v : Array.Empty<string>();

    /// <summary>The query for the current criteria, from the top or after the
    /// given cursor; counts are asked only with the first page.</summary>
    private CaseloadFeedQuery Query(string? after)
    {
        var query = new CaseloadFeedQuery { Scope = _scope, From = _from, To = _to, Kind = _kind, Search = _search };
        // A person asked for as writer is added to the author ids, and one asked for as subject to
        // the about ids; Distinct drops the copy when a chip already names the same id.
        query.AuthorIds = Ids(_authorIds, Picked("author"))
            .Concat(_person is { WrittenBy: true } writer ? [writer.Id] : Array.Empty<int>())
            .Distinct().ToList();
        query.AboutIds = Ids(_aboutIds, Picked("about"))
            .Concat(_person is { WrittenBy: false } subject ? [subject.Id] : Array.Empty<int>())
            .Distinct().ToList();
        query.GoalIds = Ids(_goalIds, Picked("goal")).Distinct().ToList();
        query.Categories = Picked("category").ToList();
        // Labels the server did not name and that are not among the known words map to an empty
        // word and are dropped.
        query.Review = Picked("review").Select(ReviewWord).Where(w => w.Length > 0).ToList();
        query.Pinned = CaseloadFeedWords.PinnedPick(Picked("pinned").ToList());
        query.After = after;
        query.Take = PageSize;
        // Counts and options are asked only with the first page; a "Show more" page leaves _counts
        // as it was.
        query.Counts = after is null;
        return query;
    }

    /// <summary>
    /// A label that no load has reported yet matches no ids, so picking it narrows the query by
    /// nothing for that column.
    /// </summary>
    private static IEnumerable<int> Ids(Dictionary<string, HashSet<int>> byLabel, IReadOnlyList<string> labels) =>
        labels.SelectMany(l => byLabel.TryGetValue(l, out var ids) ? ids : new HashSet<int>());

    /// <summary>The server's word for a review label, from the counts where
    /// they name it, else the known labels.</summary>
    private string ReviewWord(string label) =>
        _counts?.Review.FirstOrDefault(o => o.Label == label)?.Value
        ?? label switch
        {
            "Waiting on review" => "waiting",
            "Returned" => "returned",
            "Held back" => "held",
            "Approved" => "approved",
            _ => string.Empty,
        };

    /// <summary>One read of the whole caseload for the current criteria.
    /// <paramref name="reset"/> starts from the top once the filters change;
    /// otherwise "Show more" carries the same filters on from its cursor.</summary>
    private async Task LoadAsync(bool reset)
    {
        // The counter does two jobs: it tells stale replies apart, and zero means nothing has
        // loaded yet, which is what OnParametersSetAsync tests.
        _version++;
        var version = _version;
        if (reset)
        {
            _loading = true;
            _moreLoading = false;
            _failure = null;
        }
        else
        {
            _moreLoading = true;
        }
        _error = null;
        StateHasChanged();

        try
        {
            var query = Query(reset ? null : _next);
            var page = await Api.GetCaseloadFeedPageAsync(query);

            // Widen the scope once so an empty default feed does not read as
            // an empty caseload.
            if (reset && !_scopeSettled && _scope == CaseloadFeedScope.List && !page.HasCaseload
                && page.Scope != CaseloadFeedScope.None)
            {
                _scope = CaseloadFeedScope.Caseload;
                // Only the first reset load can widen the scope, and only once: an empty default
                // list with a caseload behind it is asked again as the whole caseload, with counts
                // included because the cursor is null.
                page = await Api.GetCaseloadFeedPageAsync(Query(null));
            }

            // Checked before anything else is applied: each load takes a version, and a reply that
            // arrives after a later load started is dropped whole, so a slow first page can never
            // overwrite the results of a newer filter.
            if (version != _version) return; // a later load has superseded this one
            // The parent hears about the scope only once, after the first load that is not
            // superseded; later reloads never raise it again.
            if (reset && !_scopeSettled)
            {
                _scopeSettled = true;
                await CaseloadChanged.InvokeAsync(page.Scope != CaseloadFeedScope.Caseload);
            }

            // On "Show more" the next page can repeat entries already shown, so items whose kind
            // and id are already held are skipped; on reset the page replaces the list outright.
            var seen = reset ? new HashSet<string>()
                : _items.Select(Key).ToHashSet(StringComparer.Ordinal);
            var fresh = reset ? page.Items : _items.Concat(page.Items.Where(i => !seen.Contains(Key(i)))).ToList();
            _items = fresh;
            _next = page.Next;
            if (page.Counts is { } counts)
            {
                _counts = counts;
                Learn(counts);
            }
            Feed = new CaseloadFeedDto
            {
                Scope = page.Scope,
                HasCaseload = page.HasCaseload,
                ReadsJournals = page.ReadsJournals,
                ReadsNotes = page.ReadsNotes,
                ReviewsJournals = page.ReviewsJournals,
                ReaderId = page.ReaderId,
                Items = _items,
            };
            // The day starts are rebuilt on every load because a "Show more" page can continue the
            // last day already shown.
            _dayStarts = DayStarts(_items);
            _failure = null;
            _freshnessSource?.Loaded();
        }
        catch (Exception exception)
        {
            // A failure from a superseded load is thrown away for the same reason; only the newest
            // load may show an error.
            if (version != _version) return;
            if (reset) _failure = exception.ToUserMessage();
            else _error = exception.ToUserMessage();
        }
        finally
        {
            // Only the newest load clears the spinners; an older load finishing must not switch
            // off the indicator of one still running.
            if (version == _version) { _loading = false; _moreLoading = false; }
        }

        StateHasChanged();
    }

    private Task MoreAsync()
    {
        // "Show more" does nothing without a cursor or while any load is running.
        if (_next is null || _moreLoading || _loading) return Task.CompletedTask;
        return LoadAsync(reset: false);
    }

    /// <summary>The first card of each new day, which carries the day's
    /// label.</summary>
    private static HashSet<string> DayStarts(List<CaseloadFeedItemDto> items)
    {
        var starts = new HashSet<string>(StringComparer.Ordinal);
        DateTime? previous = null;
        foreach (var item in items)
        {
            // A new day starts when an item's date differs from the item before it, so this
            // follows the order of the list, not the calendar; with the first item the previous
            // date is null, so it always starts a day.
            if (item.When.Date != previous) starts.Add(Key(item));
            previous = item.When.Date;
        }
        return starts;
    }

    private RenderFragment CardOf(CaseloadFeedItemDto item) => builder =>
    {
        var it = item;
        var kinds = Kinds;
        // An open body is unclamped and always offers "Show less"; a closed one offers "Show more"
        // only when it was measured to overflow.
        var open = _expanded.Contains(Key(it));
        var clamped = open || _overflowing.Contains(Key(it));
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "jr-day");
        if (_dayStarts.Contains(Key(it)))
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "jr-k jr-dayk");
            builder.AddContent(4, JournalReviewRules.DayLabel(it.When, Today));
            builder.CloseElement();
        }
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "jr-fc");
        builder.AddAttribute(7, "data-a", CaseloadFeedWords.Align(it.Kind, kinds));
        builder.AddAttribute(8, "data-k", it.Kind == "Note" ? "n" : "j");
        builder.AddAttribute(9, "data-c", Shade(it.Kind));
        builder.AddAttribute(10, "data-feed-key", Key(it));
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "jr-fcb");
        builder.AddAttribute(14, "title", $"Open this {it.Kind.ToLowerInvariant()} here");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(it)));
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "jr-fh");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "jr-badge");
        builder.AddAttribute(20, "data-k", "kind");
        builder.AddContent(21, it.Kind);
        builder.CloseElement();
        foreach (var (label, tone) in CaseloadFeedWords.Badges(it, Feed.ReviewsJournals, Feed.ReaderId))
        {
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "jr-badge");
            builder.AddAttribute(24, "data-k", tone);
            builder.AddContent(25, label);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(it.Title))
        {
            builder.OpenElement(26, "b");
            builder.AddContent(27, it.Title);
            builder.CloseElement();
        }
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "jr-meta jr-fhtime");
        builder.AddContent(30, CaseloadFeedWords.Time(it.When));
        builder.CloseElement();
        builder.CloseElement();
        if (!string.IsNullOrEmpty(it.Goal))
        {
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "jr-meta");
            builder.AddMarkupContent(33, "Goal · ");
            builder.AddContent(34, it.Goal);
            builder.CloseElement();
        }
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "jr-text jr-small");
        builder.AddAttribute(37, "data-clamp-key", Key(it));
        builder.AddAttribute(38, "data-clamp", open ? "0" : "1");
        builder.AddContent(39, it.Body);
        builder.CloseElement();
        builder.CloseElement();
        if (clamped)
        {
            builder.OpenElement(40, "span");
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "jr-link");
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleMore(it)));
            builder.AddContent(45, open ? "Show less" : "Show more");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "jr-fa");
        builder.OpenElement(48, "span");
        builder.AddContent(49, CaseloadFeedWords.Meta(it));
        builder.CloseElement();
        if (CaseloadFeedWords.OffersReview(it, Feed.ReviewsJournals, Feed.ReaderId))
        {
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "class", "jr-btn jr-short");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReview.InvokeAsync(it.Id)));
            builder.AddContent(54, "Review");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(55, "a");
            builder.AddAttribute(56, "class", "jr-link");
            builder.AddAttribute(57, "href", CaseloadFeedWords.OpenRoute(it));
            builder.AddContent(58, CaseloadFeedWords.OpenLabel(it));
            builder.CloseElement();
        }
        if (CaseloadFeedWords.OffersPin(it, Feed.ReviewsJournals))
        {
            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "type", "button");
            builder.AddAttribute(61, "class", "jr-pin");
            builder.AddAttribute(62, "data-on", it.Pinned ? "1" : "0");
            builder.AddAttribute(63, "aria-pressed", it.Pinned ? "true" : "false");
            builder.AddAttribute(64, "title", CaseloadFeedWords.PinTitle(it));
            builder.AddAttribute(65, "disabled", _busy);
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PinAsync(it)));
            builder.AddContent(67, it.Pinned ? "Pinned" : "Pin");
            builder.CloseElement();
        }
        builder.AddContent(68, PopButton(it));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    private async Task SetLayout(string layout)
    {
        // The layout preference is only a convenience; failing to save it must not break the feed.
        try { await Prefs.SetReadingAsync(LayoutKey, layout); } catch { }
    }

    /// <summary>The colour preference key for a kind of entry.</summary>
    private static string ColourKey(string kind) =>
        kind == "Note" ? "fn" : "fj";

    private string Shade(string kind) => ShadeOf(Colours, kind);

    /// <summary>The shade a card of the given kind takes: the manager's chosen
    /// colour, else the default for the kind.</summary>
    public static string ShadeOf(ChartColours colours, string kind) =>
        colours.Chosen(ColourKey(kind)) ?? DefaultShade(kind);

    private static string DefaultShade(string kind) =>
        kind == "Note" ? "7" : "1";

    /// <summary>Each card is the unit a manager pops out and holds open beside
    /// other work.</summary>
    private RenderFragment PopButton(CaseloadFeedItemDto item) =>
        !Popout.CanPopOut
            ? builder => builder.AddMarkupContent(0, "<span></span>")
            : builder =>
            {
                builder.OpenElement(1, "button");
                builder.AddAttribute(2, "class", "gm-pop");
                builder.AddAttribute(3, "type", "button");
                builder.AddAttribute(4, "title", "Open this in its own window");
                builder.AddAttribute(5, "aria-label", $"Open this {item.Kind.ToLowerInvariant()} about {item.About} in its own window");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopOut(item)));
                // Stops the click from reaching any surrounding handler, which would open the card
                // in place as well.
                builder.AddEventStopPropagationAttribute(7, "onclick", true);
                builder.OpenComponent<DsStrokeIcon>(8);
                builder.AddComponentParameter(9, "Kind", "popout");
                builder.AddComponentParameter(10, "Size", "14px");
                builder.CloseComponent();
                builder.CloseElement();
            };

    private void PopOut(CaseloadFeedItemDto item)
    {
        Popout.Open(new RecordHandle(FeedCardWindowRecord.KindOf(item), item.Id, FeedCardWindowRecord.TitleOf(item),
            new FeedCardWindowRecord(item, Feed.ReviewsJournals, Shade(item.Kind), Feed.ReaderId)));
    }

    private void Repaint() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// A journal and a note can share an id, so the key joins kind and id, as in "Journal:42" and
    /// "Note:42"; day starts, expansion and measuring all use this key.
    /// </summary>
    private static string Key(CaseloadFeedItemDto item) => item.Kind + ":" + item.Id;

    public async ValueTask DisposeAsync()
    {
        _freshnessSource?.Dispose();
        Colours.Changed -= Repaint;
        try
        {
            // The watcher is told to stop first and then released; the browser may already be
            // gone, so disconnect and script errors are ignored here.
            if (_clampWatch is not null)
            {
                await _clampWatch.InvokeVoidAsync("dispose");
                await _clampWatch.DisposeAsync();
            }
            if (_clamp is not null) await _clamp.DisposeAsync();
            if (_place is not null) await _place.DisposeAsync();
        }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }
        // The relay is disposed last, after the watcher that calls into it has stopped.
        _relay?.Dispose();
    }

    /// <summary>Loads the clamp and place modules on the first paint, puts the
    /// reader back at her place after Back, and measures the just-painted
    /// bodies.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                _clamp = await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/clamp.js");
                _relay = DotNetObjectReference.Create(new ClampRelay(RemeasureAsync));
                _clampWatch = await _clamp.InvokeAsync<IJSObjectReference>(
                    "watch", _root, _relay);
                _place = await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/feedplace.js");
            }

            // Restoring happens only with the list showing, since the place is measured against
            // the list's own elements.
            if (_returnTo is { } place && _open is null && _place is not null)
                await _place.InvokeVoidAsync("restore", _root, place.Window, place.Position);
            // A place is restored only once: after a measure that changes nothing the stored place
            // is dropped, and while it keeps changing the restore runs again after the next
            // render.
            if (!await MeasureAsync()) _returnTo = null;
        }
        catch (JSDisconnectedException) { /* page already torn down */ }
        catch (InvalidOperationException) { /* the renderer has gone */ }
    }

    private Task RemeasureAsync() => InvokeAsync(MeasureAsync);

    private async Task<bool> MeasureAsync()
    {
        // While a card is open the list is not on screen, so there is nothing to measure.
        if (_clamp is null || _open is not null) return false;
        // The browser reports which bodies overflow their clamp; an expanded body no longer
        // overflows once open, so keys already known that are expanded are kept to keep its "Show
        // less" link.
        var now = (await _clamp.InvokeAsync<string[]>("overflowing", _root)).ToHashSet();
        now.UnionWith(_overflowing.Where(_expanded.Contains));
        // The state is set again and a render requested only when the set has changed, so
        // measuring after a render does not start another render.
        if (now.SetEquals(_overflowing)) return false;
        _overflowing = now;
        StateHasChanged();
        return true;
    }

    private void ToggleMore(CaseloadFeedItemDto item)
    {
        if (!_expanded.Remove(Key(item))) _expanded.Add(Key(item));
    }

    /// <summary>Where the reader had got to, read away when she opens a card,
    /// so she comes back at it.</summary>
    private async Task<(string Window, double Position)?> ReadPlaceAsync(CaseloadFeedItemDto item)
    {
        if (_place is null) return null;
        try
        {
            // The read is keyed by the card, so the saved window names the card the reader opened.
            return await _place.InvokeAsync<double?>("read", _root, Key(item)) is { } position
                ? (Key(item), position)
                : null;
        }
        catch (JSDisconnectedException) { /* page already torn down */ return null; }
    }

    /// <summary>Back out of an open card: the reader returns to where she came
    /// from rather than to the head of the list.</summary>
    private void Back()
    {
        // The place read when the card opened is kept for after the next render, when the list is
        // back on screen.
        _returnTo = _cameFrom;
        Close();
    }

    private async Task OpenAsync(CaseloadFeedItemDto item)
    {
        _cameFrom = await ReadPlaceAsync(item);
        _open = item;
        _detail = null;
        _detailFailure = null;
        _error = null;
        if (item.Kind == "Journal") await LoadJournalAsync(item.Id);
    }

    /// <summary>One journal in full — the whole entry a card shows a little of,
    /// with the writer's own entries around it.</summary>
    private async Task LoadJournalAsync(int journalId)
    {
        try
        {
            var detail = await Api.GetCaseloadJournalAsync(journalId);
            // The reader may have opened another entry or closed this one while the request ran;
            // the reply is used only if the same journal is still open.
            if (_open?.Id != journalId) return;
            _detail = detail;
            if (detail is null) _detailFailure = "That entry is no longer in your caseload.";
        }
        catch (Exception exception)
        {
            if (_open?.Id == journalId) _detailFailure = exception.ToUserMessage();
        }
    }

    private void Close()
    {
        _open = null;
        _cameFrom = null;
        _detail = null;
        _detailFailure = null;
    }

    /// <summary>Marks or unmarks an entry as pinned -- the card's Pin, and the
    /// same move on a journal open here.</summary>
    private async Task PinAsync(CaseloadFeedItemDto item)
    {
        // Only one pin call at a time; the pin buttons are disabled while _busy is set.
        if (_busy) return;
        var journal = item.Kind == "Journal";
        // When this journal is open, its detail holds the pin state, so the toggle starts from
        // there; both copies are updated only after the server accepts the change.
        var opened = journal && _detail?.JournalId == item.Id;
        var pinned = !(opened ? _detail!.Pinned : item.Pinned);
        if (!await SetPinAsync(item.Id, pinned, journal)) return;
        item.Pinned = pinned;
        if (opened) _detail!.Pinned = pinned;
    }

    /// <summary>Pins or unpins one of the writer's other journals shown with an
    /// open journal, and the feed's card for it.</summary>
    private async Task PinOtherAsync(JournalOtherEntryDto other)
    {
        if (_busy) return;
        // The call defaults to a journal, which holds because the other entries shown with an open
        // journal are journals.
        if (!await SetPinAsync(other.JournalId, !other.Pinned)) return;
        other.Pinned = !other.Pinned;
        // Keeps the feed card in step with the pin changed inside the open journal.
        var card = _items.FirstOrDefault(i => i.Kind == "Journal" && i.Id == other.JournalId);
        if (card is not null) card.Pinned = other.Pinned;
    }

    /// <param name="journal">Whether the id names a journal rather than a
    /// note.</param>
    private async Task<bool> SetPinAsync(int id, bool pinned, bool journal = true)
    {
        _busy = true;
        _error = null;
        try
        {
            if (journal) await Api.PinJournalAsync(id, pinned);
            else await Api.PinNoteAsync(id, pinned);
            return true;
        }
        catch (Exception exception)
        {
            _error = exception.ToUserMessage();
            return false;
        }
        finally
        {
            _busy = false;
        }
    }

    private CaseloadFeedItemDto? _open;
    private JournalReviewDetailDto? _detail;
    private string? _detailFailure;
    private bool _busy;
    private string? _error;
    private HashSet<string> _overflowing = [];
    private ElementReference _root;
    private IJSObjectReference? _clamp;
    private IJSObjectReference? _clampWatch;
    private DotNetObjectReference<ClampRelay>? _relay;
    /// <summary>The module that reads and restores the reader's place in the
    /// feed.</summary>
    private IJSObjectReference? _place;
    private (string Window, double Position)? _cameFrom;
    private (string Window, double Position)? _returnTo;

    /// <summary>Lets the browser ask the feed to measure its bodies again.</summary>
    public sealed class ClampRelay
    {
        private readonly Func<Task> _remeasure;

        public ClampRelay(Func<Task> remeasure)
        {
            _remeasure = remeasure;
        }

        [JSInvokable]
        public Task Remeasure() => _remeasure();
    }
}
