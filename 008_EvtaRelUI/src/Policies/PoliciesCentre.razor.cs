/*
 * Lists the policies a user can read in the shared data grid and, when one is opened by route or
 * by row click, swaps the grid for a reader of that policy. OnParametersSetAsync registers one
 * freshness source, loads the list once through LoadAsync, then opens any routed id. SearchAsync
 * asks the server for matches into _found, and Shown chooses between _found and _all for the grid.
 * Open sets _openId and starts ReadAsync without waiting; ReadAsync discards answers for a policy
 * no longer open, and Reader draws the header, then a failure, loading, resource or text body. The
 * freshness pill calls RefreshForPillAsync, which reloads the list and rereads the open policy,
 * and Dispose releases that registration.
 */
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Policies;
using Raldalio.Core.Governance;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Governance;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Policies;

/// <summary>
/// The Policies Centre is the shared reading surface for policies: a grid of the policies a user can read and a
/// reader for one open policy, which shows its approved version, its words and its details.
/// </summary>
[Route("/policies")]
[Route("/policies/{Id:int}")]
[Layout(typeof(Shell.AppLayout))]
public class PoliciesCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// The grid starts sorted on the title column; the value is static, so every page instance
    /// hands the grid the same object.
    /// </summary>
    private static readonly GridSort _initialSort = new("title", false);

    /// <summary>
    /// Every list, search and single-policy read in this page goes through this client.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// The trimmed search text; empty means no search is in force and Shown falls back to the full
    /// list.
    /// </summary>
    private string _query = "";
    /// <summary>
    /// Null until the first load succeeds; OnParametersSetAsync treats null here together with a
    /// null _failure as the signal to load.
    /// </summary>
    private List<PolicyReadRowDto>? _all;
    /// <summary>
    /// The server's answer for the current _query; cleared to null when the query is emptied.
    /// </summary>
    private List<PolicyReadRowDto>? _found;
    /// <summary>
    /// Set by a failed list load or a failed search; while set, FailureContent is non-null and
    /// OnParametersSetAsync no longer loads by itself.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Starts set, so the first render shows the loading state before LoadAsync has run; LoadAsync
    /// clears it in its finally block.
    /// </summary>
    private GridLoading? _loading = new("Loading the policies");
    /// <summary>
    /// When this holds an id, the body shows the reader for that id instead of the grid.
    /// </summary>
    private int? _openId;
    /// <summary>
    /// The last policy read; ReadAsync nulls it when it belongs to another id, so the reader shows
    /// loading rather than the previous policy.
    /// </summary>
    private PolicyReadDto? _policy;
    /// <summary>
    /// Words for a failed or refused read of the open policy; shown in the reader in place of its
    /// body.
    /// </summary>
    private string? _readFailure;

    /// <summary>The route may open a policy directly.</summary>
    [Parameter] public int? Id { get; set; }

    /// <summary>The page registers one freshness source; the shell's pill refreshes through it.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Assigned at most once through ??=, so repeated parameter sets never register a second
    /// source.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Starts at -1, which no routed value or null equals, so the first parameter set always
    /// records the route and opens a routed id; later parameter sets with the same Id leave the
    /// view alone.
    /// </summary>
    private int? _routeId = -1;

    /// <summary>Sorting, search, the count line, the empty words and loading states live in the shared data grid;
    /// the reader keeps only the policy columns.</summary>
    private readonly IReadOnlyList<GridColumn<PolicyReadRowDto>> _columns =
    [
        new GridColumn<PolicyReadRowDto>
        {
            // The keys "area" and "kind" are also named by AreaTiles and InitialGroup, so they
            // must change together. The string sort values below are padded so text order matches
            // the real order: version 9 becomes "0009" and sorts before 12 as "0012"; review sorts
            // resources and missing dates as "99999999", after any real yyyyMMdd day.
            Key = "title",
            Label = "Policy",
            Width = "minmax(260px,2.6fr)",
            Value = r => r.Title,
            Render = r => builder =>
            {
                // The title cell is the title with an optional second line for the row's Match;
                // sequence numbers are fixed constants so the diff lines up whether or not the
                // Match span is emitted.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "po-two");
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "po-top");
                builder.AddContent(4, r.Title);
                builder.CloseElement();
                // Rows without a Match render only the title span.
                if (r.Match is not null)
                {
                    builder.OpenElement(5, "span");
                    builder.AddAttribute(6, "class", "po-match");
                    builder.AddContent(7, r.Match);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddContent(8, " ");
            },
        },
        new GridColumn<PolicyReadRowDto>
        {
            Key = "area",
            Label = "Area",
            Width = "minmax(130px,1fr)",
            Value = r => r.Area,
            Filter = true,
            Groupable = true,
        },
        new GridColumn<PolicyReadRowDto>
        {
            Key = "version",
            Label = "Version",
            Width = "150px",
            Value = PolicyReaderRules.VersionCell,
            SortValue = r => r.Version.ToString("D4"),
        },
        new GridColumn<PolicyReadRowDto>
        {
            Key = "live",
            Label = "Live from",
            Width = "130px",
            Value = r => PolicyReaderRules.Day(r.LiveFrom),
            SortValue = r => r.LiveFrom.ToString("yyyyMMdd"),
        },
        new GridColumn<PolicyReadRowDto>
        {
            Key = "review",
            Label = "Next review",
            Width = "120px",
            Value = PolicyReaderRules.ReviewCell,
            SortValue = r => r.IsResource || r.NextReview is null ? "99999999" : r.NextReview.Value.ToString("yyyyMMdd"),
        },
        new GridColumn<PolicyReadRowDto>
        {
            Key = "kind",
            Label = "Kind",
            Width = "120px",
            Value = PolicyReaderRules.KindWord,
            Filter = true,
            Groupable = true,
            HiddenAtFirst = true,
        },
    ];

    /// <summary>
    /// The render tree is built by hand; each sequence number must stay constant for its position,
    /// and exactly one of the two body branches is emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Policies")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "centre dhost gv");
        builder.OpenComponent<DsCentreHeader>(6);
        builder.AddComponentParameter(7, "Icon", "book");
        builder.AddComponentParameter(8, "Title", "Policies");
        // Meta receives null until the list has loaded, then the number of policies in the full
        // list, not the search results.
        builder.AddComponentParameter(9, "Meta", PolicyReaderRules.Meta(_all?.Count));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "centre-body");
        // An open policy replaces the grid entirely; the grid is not rendered while the reader is
        // shown.
        if (_openId is int openId)
        {
            builder.OpenComponent<RecordOpen>(13);
            builder.AddComponentParameter(14, "Kind", "Policy");
            builder.AddComponentParameter(15, "Id", openId);
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\n");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "po-read");
            // Reader returns a fragment that is evaluated inside this div, reading the current
            // field values at render time.
            builder.AddContent(19, Reader(openId));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "po-gridslot");
            builder.OpenComponent<DsDataGrid<PolicyReadRowDto>>(22);
            builder.AddComponentParameter(23, "Toolbar", GridToolbar.Full);
            // Lists holding resources keep their grid state under a separate key, so the grouped
            // layout and the plain layout are remembered apart.
            builder.AddComponentParameter(24, "StateKey", HasResources ? "policies.list.grouped" : "policies.list");
            builder.AddComponentParameter(25, "ViewsKey", "policies.list");
            builder.AddComponentParameter(26, "Title", "Policies");
            builder.AddComponentParameter(27, "Columns", _columns);
            // Shown is recomputed on every render, so a search answer or reload appears on the
            // next render.
            builder.AddComponentParameter(28, "Rows", Shown);
            builder.AddComponentParameter(29, "Tiles", AreaTiles);
            builder.AddComponentParameter(30, "RowKey", (Func<PolicyReadRowDto, object>)(r => r.Id));
            // A row click opens the policy in place; the route and its Id stay unchanged.
            builder.AddComponentParameter(31, "OnRowClick", EventCallback.Factory.Create<PolicyReadRowDto>(this, r => Open(r.Id)));
            builder.AddComponentParameter(32, "SearchPlaceholder", "Search policies and their text");
            builder.AddComponentParameter(33, "SearchText", _query);
            // The EventCallback renders this page again after SearchAsync finishes.
            builder.AddComponentParameter(34, "OnSearchChanged", EventCallback.Factory.Create<string>(this, SearchAsync));
            builder.AddComponentParameter(35, "InitialSort", _initialSort);
            // Groups by the column keyed "kind" only when resources exist; otherwise no grouping.
            builder.AddComponentParameter(36, "InitialGroup", HasResources ? "kind" : "");
            builder.AddComponentParameter(37, "Loading", _loading);
            builder.AddComponentParameter(38, "Failure", FailureContent);
            builder.AddComponentParameter(39, "CountNoun", new GridCountNoun("policy", "policies"));
            builder.AddComponentParameter(40, "EmptyTitle", PolicyReaderRules.EmptyTitle(_query));
            builder.AddComponentParameter(41, "EmptyNote", PolicyReaderRules.EmptyNote(_query));
            // Keying on HasResources makes the grid a new component instance when that value
            // flips, for example after the first load finds a resource, so the new StateKey and
            // InitialGroup start fresh rather than being fed to the existing grid.
            builder.SetKey(HasResources);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The order matters: the freshness source exists before the first load so Loaded can reach it,
    /// and the list is loaded before a routed policy is opened so the reader can fall back to its
    /// row.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // If no tracker is cascaded, nothing is registered here and the next parameter set tries
        // again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // After a failure the page does not reload by itself; only Try again or the pill refresh
        // loads again.
        if (_all == null && _failure == null) await LoadAsync();
        if (Id != _routeId)
        {
            _routeId = Id;
            // A route without an id records null but leaves any policy already open as it is.
            if (Id is int routed) Open(routed);
        }
    }

    public void Dispose()
    {
        // Releases the registration so the tracker stops calling RefreshForPillAsync on this page.
        _freshnessSource?.Dispose();
    }

    /// <summary>The pill refresh reloads the list and then rereads the policy that is open.</summary>
    private async Task RefreshForPillAsync()
    {
        // The list reload runs first, so its rows are current when the reader falls back to them.
        await LoadAsync();
        // Rereading the same id keeps the shown policy until the new answer arrives, since
        // ReadAsync only nulls _policy for another id.
        if (_openId is int id) await ReadAsync(id);
        // The call comes from the tracker rather than from one of this page's own events, so the
        // render is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The policies a user holds arrive once a page has loaded them; an outage keeps its own words and the
    /// Try again button, not an empty list.</summary>
    private async Task LoadAsync()
    {
        // Clearing the failure hides FailureContent while the reload is in progress.
        _failure = null;
        // The loading state appears only for the first load; a reload of a list already shown
        // keeps its rows on screen.
        _loading = _all == null ? new GridLoading("Loading the policies") : null;
        try
        {
            // If this throws, _all keeps its previous value, and the search below is not asked
            // again.
            _all = await Api.GetPoliciesAsync();
            // A search that is in force is asked again, so its results are refreshed with the full
            // list. Its answer is dropped when the search box has moved on meanwhile.
            var asked = _query;
            if (asked.Length > 0) { var found = await Api.GetPoliciesAsync(asked); if (_query == asked) _found = found; }
        }
        catch (Exception ex)
        {
            // The failure words replace the grid's empty state through FailureContent.
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _loading = null;
        }
        // Sits after the try, so the source is told of the load whether it succeeded or failed.
        _freshnessSource?.Loaded();
    }

    /// <summary>The search is asked of the server rather than filtered on the page; an empty query shows every
    /// policy.</summary>
    private async Task SearchAsync(string query)
    {
        // Null becomes empty, and surrounding spaces are dropped, so "  fire " is asked as "fire"
        // and a query of only spaces clears the search.
        _query = (query ?? "").Trim();
        // Clearing needs no server call; Shown falls back to _all at once.
        if (_query.Length == 0) { _found = null; return; }
        // A search failure sets the list failure, so the grid shows the failure content and its
        // Try again button. That button reloads the list and reruns the query.
        // An answer for a query that is no longer in the search box is dropped.
        var asked = _query;
        // _found is not cleared before asking, so the previous results stay in the grid until the
        // new answer arrives.
        try { var found = await Api.GetPoliciesAsync(asked); if (_query == asked) _found = found; }
        catch (Exception ex) { if (_query == asked) _failure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// With a query in force but no answer yet, the grid shows an empty list rather than the full
    /// one.
    /// </summary>
    private IReadOnlyList<PolicyReadRowDto> Shown => _query.Length > 0 ? _found ?? [] : _all ?? [];

    /// <summary>Whether any resource is among the policies; the grid then groups by kind under its own state key.</summary>
    private bool HasResources => _all?.Any(r => r.IsResource) == true;

    /// <summary>The grid's area tiles. Area stays where it belongs, sortable and filterable in the column.</summary>
    private GridTiles<PolicyReadRowDto> AreaTiles => new()
        {
            Column = "area",
            Label = "Area",
            AllLabel = "All",
            Rank = GridTileRank.Count,
            Noun = "an area",
        };

    /// <summary>The load-failure words and its Try again button, handed to the shared grid in place of the empty
    /// state rather than next to it.</summary>
    private RenderFragment? FailureContent => _failure is { } failure
        ? builder =>
        {
            // Handed to the grid only while _failure is set; null otherwise, so the grid shows its
            // own empty state.
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The policies did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "class", "pctl");
                content.AddAttribute(6, "type", "button");
                // Try again runs LoadAsync, which clears the failure, reloads the list and asks
                // the current search again.
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        : null;

    /// <summary>
    /// The id is set before the read starts, because ReadAsync keeps an answer only while _openId
    /// still matches.
    /// </summary>
    private void Open(int id)
    {
        _openId = id;
        // Not awaited, so the reader renders at once with its loading state; ReadAsync catches its
        // own failures and renders when done.
        _ = ReadAsync(id);
    }

    /// <summary>
    /// The route Id and _routeId are left alone, so going back does not reopen a routed policy on
    /// the next parameter set.
    /// </summary>
    private void Back()
    {
        _openId = null;
        _policy = null;
        _readFailure = null;
    }

    /// <summary>Reads one policy; an answer for a policy that is no longer open is dropped.</summary>
    private async Task ReadAsync(int id)
    {
        _readFailure = null;
        // Keeping the same policy during a reread avoids flashing the loading state; a different
        // id shows loading until its answer.
        if (_policy?.Policy.Id != id) _policy = null;
        try
        {
            var read = await Api.GetPolicyAsync(id);
            // Back, or opening another policy, changes _openId and so discards this answer.
            if (_openId != id) return;
            _policy = read;
            // A null answer means the user may not read the policy, which is shown as a read
            // failure rather than a loading state.
            _readFailure = read is null
                ? "This policy is not one you can read. It may have been changed, or it is not for your position."
                : null;
        }
        catch (Exception ex)
        {
            // A failure for a policy that is no longer open is not shown.
            if (_openId == id) _readFailure = "The policy did not open: " + ex.ToUserMessage();
        }
        // A render is asked for on every path, including a discarded answer.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The reader for one policy, shared by the route that opened it and the inline open a grid row gives.</summary>
    private RenderFragment Reader(int id) => builder =>
    {
        // The list row supplies the title and headline while the full read is pending or has
        // failed.
        var row = _all?.FirstOrDefault(r => r.Id == id);
        // Prefers the policy from the read; before it arrives, the list row, and null if the id is
        // not in the list.
        var read = _policy?.Policy ?? row;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gvm gvp");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gvm-head");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "gvm-ib");
        builder.AddAttribute(7, "title", "Back to policies");
        builder.AddAttribute(8, "aria-label", "Back to policies");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        builder.AddContent(10, "←");
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "gvm-titles");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "gvm-title-row");
        builder.OpenElement(16, "h2");
        builder.AddAttribute(17, "class", "gvm-title");
        // With neither read nor row, the title falls back to a generic word.
        builder.AddContent(18, read?.Title ?? (row?.IsResource == true ? "Resource" : "Policy"));
        builder.CloseElement();
        // The chip and the headline appear only when some policy data is at hand.
        if (read != null)
        {
            builder.OpenComponent<DsChip>(19);
            builder.AddComponentParameter(20, "Label", PolicyReaderRules.Tag(read));
            builder.AddComponentParameter(21, "Tone", "good");
            builder.CloseComponent();
        }
        builder.CloseElement();
        if (read != null)
        {
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "gv-k");
            builder.AddContent(24, PolicyReaderRules.HeadLine(read));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        // The body chooses in this order: read failure, then pending read, then a resource, then a
        // policy with or without text.
        if (_readFailure is { } readFailure)
        {
            builder.OpenComponent<DsStateInlineError>(25);
            builder.AddComponentParameter(26, "Title", "The policy did not open");
            builder.AddComponentParameter(27, "Message", readFailure);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(29, "button");
                content.AddAttribute(30, "class", "pctl");
                content.AddAttribute(31, "type", "button");
                // Try again rereads the same id this reader was built for.
                content.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReadAsync(id)));
                content.AddContent(33, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_policy is null)
        {
            builder.OpenComponent<DsStateLoading>(34);
            builder.AddComponentParameter(35, "Label", "Reading the policy");
            builder.CloseComponent();
        }
        else if (_policy.Policy.IsResource)
        {
            // A resource shows its line and the file component, with no text card and no details
            // aside.
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "gvm-body");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "gvm-main");
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "gv-k");
            builder.AddContent(42, PolicyReaderRules.ResourceLine(_policy.Policy));
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n");
            builder.OpenComponent<PolicyResourceFile>(44);
            builder.AddComponentParameter(45, "DocumentId", _policy.Policy.Id);
            builder.AddComponentParameter(46, "Title", _policy.Policy.Title);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "gvm-body");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "gvm-main");
            // A policy without text shows its version, approval and a note that its words are not
            // yet available.
            if (_policy.Text is { } text)
            {
                builder.OpenElement(51, "article");
                builder.AddAttribute(52, "class", "gvm-card");
                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "gvp-meta");
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "gvm-sh");
                builder.AddContent(57, GovernanceRules.VersionName(text.Number));
                builder.CloseElement();
                builder.AddMarkupContent(58, "\n");
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "gv-k");
                builder.AddContent(61, PolicyReaderRules.Approval(_policy));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(62, "\n");
                builder.OpenComponent<GovPolicyText>(63);
                builder.AddComponentParameter(64, "Blocks", (IReadOnlyList<PolicyBlock>)text.Blocks);
                builder.AddComponentParameter(65, "Numbered", text.Numbered);
                builder.AddComponentParameter(66, "Summary", text.Summary);
                // The change note passes through ChangeForReaders with the version number before
                // the text component shows it.
                builder.AddComponentParameter(67, "WhatChanged", PolicySummary.ChangeForReaders(text.Number, text.WhatChanged));
                // The label joins the title and the lower-cased version name, separated by a
                // comma.
                builder.AddComponentParameter(68, "Label", $"{_policy.Policy.Title}, {GovernanceRules.VersionName(text.Number).ToLowerInvariant()}");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "gvm-card");
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "gvm-sh");
                // Without text, the version name comes from the policy row itself rather than from
                // the text.
                builder.AddContent(73, GovernanceRules.VersionName(_policy.Policy.Version));
                builder.CloseElement();
                builder.AddMarkupContent(74, "\n");
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "gv-k");
                builder.AddContent(77, PolicyReaderRules.Approval(_policy));
                builder.CloseElement();
                builder.AddMarkupContent(78, "\n");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "gv-k");
                builder.AddContent(81, "This policy's words are not in Raldalio yet. Ask the people who look after your policies when it will be ready to read.");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n");
            builder.OpenElement(83, "aside");
            builder.AddAttribute(84, "class", "gvm-aside");
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "gvm-card");
            builder.AddMarkupContent(87, "<span class=\"gvm-sh\">Details</span>\n");
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "gvm-fact");
            builder.AddMarkupContent(90, "<span class=\"gv-k\">Area</span>");
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "gv-v");
            builder.AddContent(93, _policy.Policy.Area);
            builder.CloseElement();
            builder.CloseElement();
            // The Owner row is left out when the policy has no owner.
            if (_policy.Owner is { } owner)
            {
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "gvm-fact");
                builder.AddMarkupContent(96, "<span class=\"gv-k\">Owner</span>");
                builder.OpenElement(97, "span");
                builder.AddAttribute(98, "class", "gv-v");
                builder.AddContent(99, owner);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "gvm-fact");
            builder.AddMarkupContent(102, "<span class=\"gv-k\">Approved by</span>");
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "gv-v");
            builder.AddContent(105, _policy.ApprovedBy);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "gvm-fact");
            builder.AddMarkupContent(109, "<span class=\"gv-k\">Live from</span>");
            builder.OpenElement(110, "span");
            builder.AddAttribute(111, "class", "gv-v");
            // Dates in the details use the same Day formatting as the grid's Live from column.
            builder.AddContent(112, PolicyReaderRules.Day(_policy.Policy.LiveFrom));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(113, "\n");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "gvm-fact");
            builder.AddMarkupContent(116, "<span class=\"gv-k\">Next review</span>");
            builder.OpenElement(117, "span");
            builder.AddAttribute(118, "class", "gv-v");
            builder.AddContent(119, PolicyReaderRules.Review(_policy.Policy.NextReview));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the outer reader div opened at the top, whichever body branch ran.
        builder.CloseElement();
    };
}
