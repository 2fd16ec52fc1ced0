/*
 * Lists the journal entries one staff member (AuthorId) has written, in a sortable, filterable
 * grid. On a new author it fetches the reader's own user id and the author's entries together
 * through KeptLoad. The reader's id decides, per row, whether a click opens the review popout or
 * goes to the entry on the client's dashboard. A FreshnessTracker, when one cascades in, is
 * registered once and can ask for a reload. That registration is released in Dispose.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A staff member's **Journals** tab: the entries they have written on clients' goals, newest first.
/// A reviewer opens someone else's entry in its review window; every entry reaches the client's plan
/// and dashboard.
/// </summary>
public class ProfileJournalsTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Replaced as a whole by each load and emptied when a load fails, so the grid never shows a
    /// mix of two authors' entries.
    /// </summary>
    List<CaseloadFeedItemDto> _rows = [];
    /// <summary>
    /// Starts non-null so the very first render shows the loading state before OnParametersSetAsync
    /// has fetched anything. Both the KeptLoad completion callback and LoadAsync's finally set it
    /// back to null.
    /// </summary>
    GridLoading? _loading = new("Loading the journals");
    KeptLoad? _kept;
    FreshnessSource? _freshnessSource;
    string? _failure;
    /// <summary>
    /// The AuthorId the rows belong to; compared on each parameter set so repeated renders for the
    /// same author do not refetch.
    /// </summary>
    int _loadedFor;
    /// <summary>
    /// Filled from the permissions call in the same load as the rows; OffersReview compares it with
    /// each entry's AuthorId.
    /// </summary>
    int _readerId;
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] IRaldalioApiClient Api { get; set; } = default!;
    [Inject] IRecordPopout Popout { get; set; } = default!;
    [Inject] IServiceProvider Provider { get; set; } = default!;
    /// <summary>
    /// Created from the service provider on first use and then reused for every load.
    /// </summary>
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>The staff member whose entries are listed.</summary>
    [Parameter, EditorRequired] public int AuthorId { get; set; }

    /// <summary>
    /// Used only in the empty-grid note; the default text applies when the parent passes nothing.
    /// </summary>
    [Parameter] public string PersonFirst { get; set; } = "this person";

    /// <summary>Whether the reader holds the review key.</summary>
    [Parameter] public bool CanReview { get; set; }

    /// <summary>
    /// May be null, in which case no refresh source is registered and the tab reloads only when the
    /// author changes.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Names the "when" column's key, so the grid opens sorted by the time each entry was written;
    /// the instance is shared by every tab.
    /// </summary>
    static readonly GridSort _initialSort = new("when", true);

    /// <summary>
    /// The "when" column sorts on the DateTime itself, not the "d MMM yyyy" text. Sorting the text
    /// would put "10 Jan 2024" before "2 Jan 2024". The client and status columns can be filtered
    /// and grouped on; the last column shows the record id.
    /// </summary>
    readonly IReadOnlyList<GridColumn<CaseloadFeedItemDto>> _columns =
    [
        new GridColumn<CaseloadFeedItemDto>
        {
            Key = "when", Label = "Written", Width = "150px", Noun = "when it was written",
            Value = r => r.When.ToString("d MMM yyyy"), SortValue = r => r.When,
            SortLabels = ("oldest first", "newest first"),
        },
        new GridColumn<CaseloadFeedItemDto>
        {
            Key = "client", Label = "Client", Width = "minmax(160px,1fr)", Filter = true, Groupable = true,
            Noun = "client", Value = r => r.About,
        },
        new GridColumn<CaseloadFeedItemDto>
        {
            Key = "goal", Label = "Goal", Width = "minmax(180px,1.4fr)", Noun = "goal", Value = ProfileJournals.GoalOf,
        },
        new GridColumn<CaseloadFeedItemDto>
        {
            Key = "status", Label = "Status", Width = "130px", Filter = true, Groupable = true,
            Noun = "status", Value = ProfileJournals.StatusOf,
        },
        GridColumn<CaseloadFeedItemDto>.RecordId(r => r.Id),
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "prof-hist");
        builder.OpenComponent<DsDataGrid<CaseloadFeedItemDto>>(2);
        builder.AddComponentParameter(3, "StateKey", "profile.journals");
        builder.AddComponentParameter(4, "Columns", _columns);
        builder.AddComponentParameter(5, "Rows", (IReadOnlyList<CaseloadFeedItemDto>)_rows);
        builder.AddComponentParameter(6, "RowKey", (Func<CaseloadFeedItemDto, object>)(r => r.Id));
        builder.AddComponentParameter(7, "PopOut", false);
        builder.AddComponentParameter(8, "OnRowClick", EventCallback.Factory.Create<CaseloadFeedItemDto>(this, Open));
        builder.AddComponentParameter(9, "RowMenu", (Func<CaseloadFeedItemDto, IReadOnlyList<GridMenuItem>>)RowMenuOf);
        builder.AddComponentParameter(10, "SearchPlaceholder", "Search journals");
        builder.AddComponentParameter(11, "InitialSort", _initialSort);
        builder.AddComponentParameter(12, "Loading", _loading);
        // A failure fragment is passed only while _failure holds a message; null tells the grid
        // there is nothing to report.
        builder.AddComponentParameter(13, "Failure", _failure is null ? null : (RenderFragment)(b =>
        {
            b.OpenComponent<DsStateInlineError>(0);
            b.AddComponentParameter(1, "Title", "The journals did not load");
            b.AddComponentParameter(2, "Message", _failure);
            b.CloseComponent();
        }));
        builder.AddComponentParameter(14, "CountNoun", new GridCountNoun("entry", "entries"));
        builder.AddComponentParameter(15, "EmptyTitle", "No journal entries");
        builder.AddComponentParameter(16, "EmptyNote", ProfileJournals.EmptyNote(PersonFirst));
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The ??= keeps one registration across parameter sets; while no tracker is cascaded it
        // stays null and is tried again on the next set.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // A render of the page sets the parameters again; only another author reloads.
        if (_loadedFor == AuthorId) return;
        _loadedFor = AuthorId;
        await LoadAsync();
    }

    /// <summary>
    /// Called by the tracker outside Blazor's own event handling, so the re-render is marshalled
    /// through InvokeAsync.
    /// </summary>
    async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Whether the review action applies depends on the review key, the entry's status, and whether
    /// the reader is the author; the rule itself is in ProfileJournals.OffersReview.
    /// </summary>
    bool OffersReview(CaseloadFeedItemDto r) => ProfileJournals.OffersReview(CanReview, r.Status, r.AuthorId, _readerId);

    /// <summary>A reviewer's click opens the review window; anyone else's opens the entry on the client's dashboard.</summary>
    void Open(CaseloadFeedItemDto r)
    {
        if (OffersReview(r)) Popout.Open(JournalReviewWindowRecord.For(r).Handle);
        else Nav.NavigateTo(ProfileJournals.EntryRoute(r.AboutId, r.Id));
    }

    /// <summary>
    /// Review appears only when OffersReview allows it. The links to the entry and to the client's
    /// plan are on every row.
    /// </summary>
    IReadOnlyList<GridMenuItem> RowMenuOf(CaseloadFeedItemDto r)
    {
        var items = new List<GridMenuItem>();
        if (OffersReview(r)) items.Add(new GridMenuItem("Review", () => Popout.Open(JournalReviewWindowRecord.For(r).Handle)));
        items.Add(new GridMenuItem(ProfileJournals.OpenEntryLabel(r.About), () => Nav.NavigateTo(ProfileJournals.EntryRoute(r.AboutId, r.Id))));
        items.Add(new GridMenuItem(ProfileJournals.OpenLabel(r.About), () => Nav.NavigateTo(ProfileJournals.PlanRoute(r.AboutId))));
        return items;
    }

    /// <summary>
    /// Clears any earlier failure and shows loading before fetching. Inside Kept.RunAsync, under a
    /// key built from the author, the permissions and journals calls run concurrently. The second
    /// callback takes the reader id and the rows and tells the freshness source the data is
    /// current. The third clears loading and re-renders.
    /// </summary>
    async Task LoadAsync()
    {
        _loading = new GridLoading("Loading the journals");
        _failure = null;
        try
        {
            await Kept.RunAsync(KeptKeys.Person(AuthorId) + "journals", async () =>
            {
                var me = Api.GetCurrentUserPermissionsAsync();
                var written = Api.GetJournalsWrittenByAsync(AuthorId);
                await Task.WhenAll(me, written);
                return ((await me).UserId, await written);
            }, read =>
            {
                (_readerId, _rows) = read;
                _freshnessSource?.Loaded();
            }, () =>
            {
                _loading = null;
                StateHasChanged();
            });
        }
        catch (Exception ex)
        {
            // On any failure the rows are emptied rather than left from an earlier author, and the
            // message is shown through the Failure fragment.
            _rows = [];
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Runs on success and failure alike, so the grid never stays in its loading state
            // after a load ends.
            _loading = null;
        }
    }

    /// <summary>
    /// Releases the freshness registration so the tracker no longer calls into a disposed tab.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
