/*
 * Loads the funding review queue and shows it either as a grid or, once a row is opened, as a
 * single payment, claim or credit panel in its place. FetchAsync pulls the queue from Api, folds
 * split claims with ClaimSplitFold, drops the rows it absorbed and pairs each remaining claim row
 * with its folded split claim before building ReviewRow items. BuildRenderTree checks the
 * selection's payment, then its claim, then its credit, and draws the grid only when none is set.
 * A panel's decision reloads the queue through LoadAsync, and the grid reference captured on
 * render backs BuildExport.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The review queue: every new or changed payment information record, every claim a rule held back, every claim the
/// payments team sent back, and any QuavaVan credit awaiting finance. A row opens the matching panel.
/// </summary>
public class ReviewPane : FundingPaneBase<ReviewRow, ReviewSelection>
{
    /// <summary>
    /// Keyed to the "since" column declared below; being static, one instance is shared by every
    /// pane.
    /// </summary>
    private static readonly GridSort _initialSort = new("since", false);

    /// <summary>
    /// Assigned only by the reference capture on the grid, so it is null until the grid has
    /// rendered at least once, and BuildExport returns null until then.
    /// </summary>
    private DsDataGrid<ReviewRow> _grid;
    /// <summary>
    /// Backing store for _columns, filled on the first read and reused on every later render.
    /// </summary>
    private IReadOnlyList<GridColumn<ReviewRow>> _columnsBuilt;

    /// <summary>Opens a client's record, by its ID.</summary>
    [Parameter] public EventCallback<int> OpenClient { get; set; }

    /// <summary>Opens a contractor's record, by its ID.</summary>
    [Parameter] public EventCallback<int> OpenContractor { get; set; }

    /// <summary>Whether the panels offer to open a contractor.</summary>
    [Parameter] public bool CanOpenContractor { get; set; }

    /// <summary>Whether the panels offer review decisions.</summary>
    [Parameter] public bool CanReview { get; set; }

    /// <summary>Whether the panels offer finance decisions.</summary>
    [Parameter] public bool CanFinance { get; set; }

    /// <summary>Whether the claim panel offers payment.</summary>
    [Parameter] public bool CanPay { get; set; }

    /// <summary>Whether a QuavaVan credit can be moved with an adjustment.</summary>
    [Parameter] public bool CanAdjust { get; set; }

    /// <summary>Opens the adjustment for a QuavaVan credit.</summary>
    [Parameter] public EventCallback OpenAdjust { get; set; }

    /// <summary>Team names by team ID, for the team column.</summary>
    [Parameter] public IReadOnlyDictionary<int, string> TeamNames { get; set; } = new Dictionary<int, string>();

    /// <summary>The grid's rows as a CSV export.</summary>
    public CsvExport BuildExport() => _grid?.BuildExport("Review");

    protected override string LoadingTitle => "Loading what is awaiting review";

    /// <summary>
    /// The three panel checks run in a fixed order and each returns early, so the first filled slot
    /// of the selection wins and the grid is not drawn while a panel is open. Sequence numbers are
    /// fixed literals, distinct across every branch and fragment in this class.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Panel?.Payment is { } payment)
        {
            builder.OpenComponent<PaymentPanelView>(0);
            builder.AddComponentParameter(1, "Panel", payment);
            builder.AddComponentParameter(2, "CanOpenContractor", CanOpenContractor);
            // Both panels are told not to offer a pop-out from inside this queue.
            builder.AddComponentParameter(3, "CanPopOut", false);
            builder.AddComponentParameter(4, "CanReview", CanReview);
            builder.AddComponentParameter(5, "CanFinance", CanFinance);
            // A decision here simply reloads the whole queue through DecidedAsync.
            builder.AddComponentParameter(6, "OnDecided", EventCallback.Factory.Create(this, DecidedAsync));
            // The corrected payment's ID is passed on so ReopenPaymentAsync can reload and then
            // open that same payment again.
            builder.AddComponentParameter(7, "OnCorrected", EventCallback.Factory.Create<int>(this, ReopenPaymentAsync));
            builder.AddComponentParameter(8, "OnBack", EventCallback.Factory.Create(this, ClosePanel));
            builder.AddComponentParameter(9, "OnOpenContractor", EventCallback.Factory.Create<int>(this, OpenContractor));
            builder.CloseComponent();
            return;
        }

        if (Panel?.Claim is { } claim)
        {
            builder.OpenComponent<ClaimPanelView>(10);
            builder.AddComponentParameter(11, "Panel", claim);
            builder.AddComponentParameter(12, "CanOpenContractor", CanOpenContractor);
            builder.AddComponentParameter(13, "CanPopOut", false);
            builder.AddComponentParameter(14, "CanReview", CanReview);
            builder.AddComponentParameter(15, "CanFinance", CanFinance);
            builder.AddComponentParameter(16, "CanPay", CanPay);
            builder.AddComponentParameter(17, "OnDecided", EventCallback.Factory.Create(this, DecidedAsync));
            builder.AddComponentParameter(18, "BackTitle", "Back to the review queue");
            builder.AddComponentParameter(19, "OnBack", EventCallback.Factory.Create(this, ClosePanel));
            // The lambda captures this claim, so the client opened is always the one whose claim
            // is on screen.
            builder.AddComponentParameter(20, "OnOpenClient", EventCallback.Factory.Create(this, () => OpenClient.InvokeAsync(claim.ServiceClientId)));
            builder.AddComponentParameter(21, "OnOpenContractor", EventCallback.Factory.Create<int>(this, OpenContractor));
            builder.CloseComponent();
            return;
        }

        if (Panel?.Credit is { } credit)
        {
            builder.OpenComponent<CreditWriteOffPanelView>(22);
            builder.AddComponentParameter(23, "Row", credit);
            builder.AddComponentParameter(24, "CanAdjust", CanAdjust);
            builder.AddComponentParameter(25, "OnBack", EventCallback.Factory.Create(this, ClosePanel));
            builder.AddComponentParameter(26, "OnDecided", EventCallback.Factory.Create(this, DecidedAsync));
            // Wraps the parent's OpenAdjust in a callback bound to this component, so it is raised
            // without arguments.
            builder.AddComponentParameter(27, "OnAdjust", EventCallback.Factory.Create(this, () => OpenAdjust.InvokeAsync()));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<DsDataGrid<ReviewRow>>(28);
        builder.AddComponentParameter(29, "StateKey", "funding.review");
        builder.AddComponentParameter(30, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(31, "OutsideTeam", (IReadOnlyList<ReviewRow>)OutsideTeam);
        builder.AddComponentParameter(32, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(33, "Tour", "funding-review-grid");
        builder.AddComponentParameter(34, "Updating", Updating);
        builder.AddComponentParameter(35, "Columns", _columns);
        builder.AddComponentParameter(36, "Rows", (IReadOnlyList<ReviewRow>)Rows);
        // Rows are matched between renders by their Key rather than by position.
        builder.AddComponentParameter(37, "RowKey", new Func<ReviewRow, object>(r => r.Key));
        builder.AddComponentParameter(38, "SearchPlaceholder", "Search client, payee or reason");
        builder.AddComponentParameter(39, "InitialSort", _initialSort);
        // Passed as a delegate; FortnightNote returns a note only when the grid is grouped by
        // client.
        builder.AddComponentParameter(40, "GroupNote", new Func<string, string, IReadOnlyList<ReviewRow>, GridGroupNote>(FortnightNote));
        builder.AddComponentParameter(41, "OnRowClick", EventCallback.Factory.Create<ReviewRow>(this, OpenRow));
        builder.AddComponentParameter(42, "Loading", Loading);
        builder.AddComponentParameter(43, "Failure", FailureContent);
        builder.AddComponentParameter(44, "Note", "Every new or changed payment information record, the claims a rule held back, and the claims the payments team put on hold and sent back here to be chased — with the processor's note under the reason. Oldest first. A row opens the record with its checklist; Approve stays absent until every check is done, and a sent-back claim is cleared from its record. Rows Awaiting finance are Finance's to answer, and Finance reads this tab across the whole organisation — including any QuavaVan credit a client has nothing left to allocate to, which Finance writes off or moves with an adjustment.");
        builder.AddComponentParameter(45, "TotalNote", "items awaiting review");
        builder.AddComponentParameter(46, "EmptyTitle", "Nothing awaiting review");
        builder.AddComponentParameter(47, "EmptyNote", "New payment information and claims held by a rule appear here.");
        // Keeps the rendered grid instance so BuildExport can ask it for the CSV.
        builder.AddComponentReferenceCapture(48, value => _grid = (DsDataGrid<ReviewRow>)value);
        builder.CloseComponent();
    }

    /// <summary>The inline error shown when the queue fails to load, with a retry.</summary>
    private RenderFragment FailureContent
    {
        get
        {
            // With no failure the property yields null, so the grid gets no failure content to
            // show.
            if (Failure == null)
            {
                return null;
            }

            return builder =>
            {
                builder.OpenComponent<DsStateInlineError>(49);
                builder.AddComponentParameter(50, "Title", "The review queue did not load");
                builder.AddComponentParameter(51, "Message", Failure);
                builder.AddAttribute(52, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(53, "button");
                    content.AddAttribute(54, "class", "pctl");
                    content.AddAttribute(55, "type", "button");
                    // The button reruns the load through RetryAsync from the base pane.
                    content.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                    content.AddContent(57, "Try again");
                    content.CloseElement();
                }));
                builder.CloseComponent();
            };
        }
    }

    /// <summary>
    /// Rows without a claim, such as payments and credits, pass through untouched. Claims are
    /// folded first, and any row whose claim ID is in the absorbed set is removed. For example, if
    /// Absorbed returns claim 11, that row disappears, while a surviving claim 10 whose folded form
    /// has an IrdPartRow gets that folded claim as the second ReviewRow argument; other rows get
    /// null.
    /// </summary>
    protected override async Task<List<ReviewRow>> FetchAsync()
    {
        var rows = await Api.GetFundingReviewQueueAsync();
        var claims = ClaimSplitFold.Fold(rows.Where(r => r.Claim != null).Select(r => r.Claim));
        var absorbed = ClaimSplitFold.Absorbed(claims);
        // ToDictionary throws if two folded claims share an ID.
        var split = claims.Where(c => c.IrdPartRow != null).ToDictionary(c => c.Id);
        // The null-claim test must come first, because r.Claim.Id would otherwise be read on rows
        // that have no claim.
        return rows
            .Where(r => r.Claim == null || !absorbed.Contains(r.Claim.Id))
            .Select(r => new ReviewRow(r, r.Claim != null && split.TryGetValue(r.Claim.Id, out var p) ? p : null))
            .ToList();
    }

    /// <summary>
    /// Supplies the team IDs the base pane reads from each row.
    /// </summary>
    protected override int[] TeamIdsOf(ReviewRow row) => row.TeamIds;

    /// <summary>
    /// Only claim and payee kinds are reported as listed by this pane.
    /// </summary>
    protected override bool Lists(string kind) => kind == "claim" || kind == "payee";

    /// <summary>
    /// True only when the open panel shows that exact record: a claim compares its Source.Id and a
    /// payee compares the payment panel's Id. A credit panel, and any other kind, never matches.
    /// </summary>
    protected override bool HasOpen(string kind, int id) => kind switch
    {
        "claim" => Panel?.Claim?.Source.Id == id,
        "payee" => Panel?.Payment?.Id is { } p && p == id,
        _ => false,
    };

    /// <summary>
    /// The checks go payment first, then claim, then credit, so a row carrying several opens only
    /// the first. A row with none of the three opens nothing.
    /// </summary>
    private void OpenRow(ReviewRow row)
    {
        if (row.Source.Payment is { } payment)
        {
            Open(new ReviewSelection(new PaymentPanel(payment), null, null));
        }
        else if (row.Claim is { } claim)
        {
            // Uses row.Claim from ReviewRow rather than Source.Claim, so the panel gets whatever
            // claim the row was built around.
            Open(new ReviewSelection(null, new ClaimPanel(claim), null));
        }
        else if (row.Source.Credit is not null)
        {
            Open(new ReviewSelection(null, null, row.Source));
        }
    }

    /// <summary>
    /// Every decision, from any of the three panels, reloads the entire queue.
    /// </summary>
    private Task DecidedAsync() => LoadAsync();

    /// <summary>Reloads the queue and reopens the corrected payment, if it is still waiting.</summary>
    private async Task ReopenPaymentAsync(int id)
    {
        // The reload must finish first so that All holds the fresh rows. If the corrected payment
        // no longer appears there, because it has left the queue, no panel is opened.
        await LoadAsync();
        if (All.FirstOrDefault(r => r.Source.Payment is { } p && p.Id == id)?.Source is { Payment: { } payment })
        {
            Open(new ReviewSelection(new PaymentPanel(payment), null, null));
        }
    }

    /// <summary>The names of a row's teams, for the team column; a row offers every distinct team named.</summary>
    private string TeamOf(ReviewRow row)
    {
        // IDs with no entry in TeamNames are dropped, duplicates are removed and the rest are
        // sorted with the default string comparer. For example, IDs [3, 1, 3] with names {1:
        // "North", 3: "East"} give "East, North", and an empty result gives "No team".
        var names = row.TeamIds
            .Select(id => TeamNames.TryGetValue(id, out var name) ? name : null)
            .Where(n => n != null)
            .Distinct()
            .Order()
            .ToList();
        return names.Count == 0 ? "No team" : string.Join(", ", names);
    }

    /// <summary>A note for a client group, naming the fortnights its claims fall in.</summary>
    private static GridGroupNote FortnightNote(string groupKey, string value, IReadOnlyList<ReviewRow> rows)
    {
        // Groups on any other column get no note.
        if (groupKey != "client")
        {
            return null;
        }

        // Rows without a claim contribute a null fortnight, and the nulls stay in the list handed
        // to ClientFortnight.GroupNote.
        var fortnights = rows.Select(r => r.Source.Claim?.Payment.Fortnight).ToList();
        var note = ClientFortnight.GroupNote(fortnights);
        // When GroupNote has nothing to say, the group shows no note at all.
        if (note == null)
        {
            return null;
        }

        // OfType drops the null entries, DistinctBy keeps the first fortnight for each start, and
        // ordering by start puts the explanations in date order. For example, three claims in two
        // fortnights give two Why texts, earliest first, joined by single spaces.
        var why = fortnights
            .OfType<ClientFortnight>()
            .DistinctBy(f => f.Start)
            .OrderBy(f => f.Start)
            .Select(f => f.Why);
        // The note text and the joined explanations are passed together, with the third argument
        // set to false.
        return new GridGroupNote(note, string.Join(" ", why), false);
    }

    /// <summary>The columns, pinned once rather than rebuilt with every render.</summary>
    private IReadOnlyList<GridColumn<ReviewRow>> _columns => _columnsBuilt ??= new[]
    {
        new GridColumn<ReviewRow> { Key = "item", Label = "Waiting", Width = "minmax(170px,1fr)", Value = r => r.Item, Sub = r => r.ItemSub, Noun = "item" },
        new GridColumn<ReviewRow> { Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(150px,1fr)", Value = r => r.Client, FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "client" },
        new GridColumn<ReviewRow> { Key = "team", FilterSection = "Who", Label = "Team", Width = "minmax(120px,0.8fr)", Value = TeamOf, Tone = "muted", Filter = true, Groupable = true, Noun = "team", AllLabel = "Any team" },
        new GridColumn<ReviewRow> { Key = "payee", FilterSection = "Who", Label = "Payee", Width = "minmax(160px,1fr)", Value = r => r.Payee, Tone = "muted", Filter = true, Groupable = true, Noun = "payee", AllLabel = "Any payee" },
        new GridColumn<ReviewRow> { Key = "amount", Label = "Amount", Width = "110px", Value = r => r.Amount, Sub = r => r.AmountSub, Align = "end", Mono = true, SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"), Noun = "amount" },
        new GridColumn<ReviewRow> { Key = "reason", Label = "What is waiting", Width = "minmax(260px,2fr)", Value = r => r.Reason, Sub = r => r.ReasonSub, Tone = "muted", Sortable = false, Noun = "reason" },
        new GridColumn<ReviewRow> { Key = "entered", FilterSection = "Who", Label = "Entered by", Width = "minmax(130px,0.8fr)", Value = r => r.EnteredBy, Tone = "muted", Filter = true, Groupable = true, Noun = "person", AllLabel = "Anyone" },
        new GridColumn<ReviewRow>
        {
            Key = "since", FilterSection = "When", Label = "Waiting since", Width = "175px", Value = r => r.Since, Mono = true, Tone = "muted", SortValue = r => r.SinceSort,
            Noun = "date", FilterKind = GridFilterKind.Range, RangeValue = r => r.SinceSort == 0 ? null : r.SinceSort,
        },
        new GridColumn<ReviewRow>
        {
            Key = "enteredon", FilterSection = "When", Label = "Entered", Width = "150px", Value = r => r.Entered, Mono = true, Tone = "muted", SortValue = r => r.EnteredSort,
            Noun = "entered date", FilterKind = GridFilterKind.Range, RangeValue = r => r.EnteredRange,
        },
        new GridColumn<ReviewRow>
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(200px,1fr)", Value = r => r.Status, Sub = r => r.StatusSub,
            Filter = true, Groupable = true, Noun = "status", AllLabel = "Any status", PanelFirst = true,
            Render = row => builder =>
            {
                // An outer stacked span holds the status line, then an optional sub line, then an
                // optional checks line, in that order.
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "fstack");
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "fstatus-line");
                builder.OpenComponent<DsStatusDot>(62);
                // A row whose tone maps to no key falls back to "neutral".
                builder.AddComponentParameter(63, "Tone", FundingTones.Key(row.Tone) ?? "neutral");
                builder.AddComponentParameter(64, "Label", row.Status);
                builder.CloseComponent();
                // The credit chip appears only when the row has a CreditTag.
                if (row.CreditTag is { } credit)
                {
                    builder.OpenComponent<DsChip>(65);
                    builder.AddComponentParameter(66, "Label", credit);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                // Both a null and an empty StatusSub are skipped, so no blank sub line is drawn.
                if (row.StatusSub is { Length: > 0 } statusSub)
                {
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "class", "fsub");
                    builder.AddContent(69, statusSub);
                    builder.CloseElement();
                }
                // This test is for null only, so an empty ChecksLine still renders its span; the
                // full check list goes in the title for hovering, while the visible line is
                // clipped by its classes.
                if (row.ChecksLine is { } checks)
                {
                    builder.OpenElement(70, "span");
                    builder.AddAttribute(71, "class", "fsub pq-clip pq-checks");
                    builder.AddAttribute(72, "title", row.ChecksTitle);
                    builder.AddContent(73, checks);
                    builder.CloseElement();
                }
                // Closes the outer stacked span opened at the start of this fragment.
                builder.CloseElement();
            },
        },
        GridColumn<ReviewRow>.RecordId(r => r.Source.Id, sortable: true),
    };
}
