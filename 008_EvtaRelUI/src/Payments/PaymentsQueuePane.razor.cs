/*
 * Shows the payments queue in a data grid, or, while a claim panel is open, that panel in the
 * grid's place, with a decision drawer rendered in both cases. FetchAsync folds the API's queue
 * and wraps each claim in a PaymentQueueRow dated today, and Listed then narrows those rows by a
 * flag limit or a picked tile. Ticking rows and pressing a batch button, or choosing a row menu
 * item, arms an Asking record. AnsweredAsync sends it, reloads and raises OnMoved. Single-claim
 * decisions run through a ClaimDecisionWorkflow in the drawer, after which Remember, Mark and a
 * six-second timer report where the claim went and restore the selection. The fields _ticked,
 * _ask, _only, _tile and _selectedId are shared by the render code and the handlers, and most
 * handlers clear _ask or _only when the ticks or view they came from change.
 */
using System.Threading;
using EvtaRel.UI.Components;
using EvtaRel.UI.Funding.Workflows;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Payments;

using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// The payments queue: the claims waiting to be paid, with a tile per queue state, ticks and batch buttons that
/// confirm, take back or release several claims at once, and a menu on each row for what that claim allows.
/// </summary>
public class PaymentsQueuePane : Funding.FundingPaneBase<PaymentQueueRow, Funding.ClaimPanel>
{
    /// <summary>The batch buttons in order, with whether each is the primary one and a sentence that says what it does.</summary>
    private static readonly (QueueBatchAct Act, string Label, bool Primary, string Means)[] BatchButtons =
    [
        (QueueBatchAct.Unconfirm, "Take back", false, "Takes the confirmation back: they return to the queue and come off the direct credit."),
        (QueueBatchAct.Release, "Release", false, "Releases them back to the stage they were held at."),
        (QueueBatchAct.Confirm, "Confirm", true, "Confirms the ticked claims that can be confirmed, and nothing else."),
    ];

    /// <summary>The grid's first sort: the longest waiting first.</summary>
    private static readonly GridSort _initialSort = new("waiting", false);

    /// <summary>The grid's second sort: the largest amount first.</summary>
    private static readonly GridSort _initialThen = new("amount", true);

    /// <summary>
    /// Set by the reference capture when the grid renders, so it is null before the first render;
    /// every use either goes through ?. or checks for null first.
    /// </summary>
    private EvtaRel.UI.Components.DsDataGrid<PaymentQueueRow>? _grid;
    /// <summary>
    /// Shown under the grid by DsStateInlineError when non-empty. Batch, credit and invoice
    /// failures set it, and Arm, AnsweredAsync and CreditActAsync clear it before starting.
    /// </summary>
    private string? _error;
    /// <summary>
    /// True only while a batch or credit call is in flight; together with Updating it disables the
    /// ask buttons and the batch buttons, but not the row menus.
    /// </summary>
    private bool _busy;

    /// <summary>The ids of the ticked rows.</summary>
    private IReadOnlyCollection<object> _ticked = [];

    /// <summary>The scope the ticks were made in.</summary>
    private IReadOnlyList<string> _tickedScope = [];

    /// <summary>The pending batch decision, or <c>null</c> when there is none.</summary>
    private Asking? _ask;

    /// <summary>The ids a flag limited the list to, and the flag's name. <c>null</c> when nothing limits it.</summary>
    private (HashSet<int> Ids, string What)? _only;

    /// <summary>The queue state whose tile is picked, or <c>null</c> when none is.</summary>
    private PaymentQueueState? _tile;

    /// <summary>The decision being worked on, or <c>null</c> when the drawer is shut.</summary>
    private ClaimDecisionWorkflow? _decision;

    /// <summary>Where the reader is looking, so a reload does not throw that away.</summary>
    private object? _selectedId;

    /// <summary>The claim the reader has dealt with, and how, for one line above the list.</summary>
    private (int Id, string What, string? StateWas)? _remembered;

    /// <summary>The line that says what happened to the remembered claim.</summary>
    private string? _notice;

    /// <summary>Cancels the notice's own going, when a second decision lands while the first is still showing.</summary>
    private CancellationTokenSource? _noticeTimer;

    /// <summary>The row next to the remembered claim, to select when that claim has left the queue.</summary>
    private object? _next;

    /// <summary>Whether to reveal the selected row once the panel has closed.</summary>
    private bool _revealOnBack;

    /// <summary>The column catalogue, built once.</summary>
    private IReadOnlyList<EvtaRel.UI.Components.GridColumn<PaymentQueueRow>>? _columnsBuilt;

    public PaymentsQueuePane()
    {
    }

    /// <summary>
    /// Handed to InvoiceWindows.OpenAsync when a row's invoice is opened.
    /// </summary>
    [Inject] private EvtaRel.UI.Services.IFileOpener Files { get; set; } = default!;
    /// <summary>
    /// Invoked from the open panel with that panel's ServiceClientId.
    /// </summary>
    [Parameter] public EventCallback<int> OpenClient { get; set; }
    /// <summary>
    /// Gates ticking, the batch buttons, the ticked note, the foot note and every row-menu action
    /// except opening an invoice and showing a payee; it also goes to the panel as CanPay.
    /// </summary>
    [Parameter] public bool CanDecide { get; set; }
    /// <summary>
    /// Passed straight through to the claim panel.
    /// </summary>
    [Parameter] public bool CanReview { get; set; }
    /// <summary>
    /// Passed straight through to the claim panel.
    /// </summary>
    [Parameter] public bool CanFinance { get; set; }

    /// <summary>Told the number of confirmed claims and their money after every reload.</summary>
    [Parameter] public EventCallback<(int, decimal)> PoolChanged { get; set; }

    /// <summary>Told whenever claims have moved.</summary>
    [Parameter] public EventCallback OnMoved { get; set; }

    /// <inheritdoc />
    protected override string LoadingTitle => "Loading the payments queue";

    /// <summary>The saved layout key.</summary>
    protected override string KeptKey => "payments.queue";

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The outer div holds either the panel or the queue view, and then the drawer. The drawer
        // sits outside that choice, so it renders whichever of the two is showing.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pq-host");
        // While a panel is open the grid is not rendered at all. This is why OnAfterRender waits
        // for Panel to be null before it reveals the selected row.
        if (Panel is { } panel)
        {
            // The panel is shown inline, so it gets no contractor link and no pop-out.
            builder.OpenComponent<Funding.ClaimPanelView>(2);
            builder.AddComponentParameter(3, "Panel", panel);
            builder.AddComponentParameter(4, "CanOpenContractor", false);
            builder.AddComponentParameter(5, "CanPopOut", false);
            builder.AddComponentParameter(6, "CanReview", CanReview);
            builder.AddComponentParameter(7, "CanFinance", CanFinance);
            builder.AddComponentParameter(8, "CanPay", CanDecide);
            builder.AddComponentParameter(9, "BackTitle", "Back to the payments queue");
            // DecidedAsync reloads the queue and raises OnMoved; ClosePanel comes from the base
            // class.
            builder.AddComponentParameter(10, "OnDecided", EventCallback.Factory.Create(this, DecidedAsync));
            builder.AddComponentParameter(11, "OnBack", EventCallback.Factory.Create(this, ClosePanel));
            // The lambda captures this render's panel, so the client id sent is the one belonging
            // to the claim on screen.
            builder.AddComponentParameter(12, "OnOpenClient",
                EventCallback.Factory.Create(this, () => OpenClient.InvokeAsync(panel.ServiceClientId)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "pq");

            // _notice is set by Mark and cleared by its timer; an empty string counts as no
            // notice.
            if (_notice is { Length: > 0 } notice)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "pq-notice");
                builder.AddAttribute(17, "role", "status");
                builder.AddAttribute(18, "aria-live", "polite");
                builder.AddContent(19, notice);
                builder.CloseElement();
            }

            // The ticked note shows only while no ask is pending, so the ask block takes its
            // place. TickedNote may return null, and then nothing is drawn.
            if (_ask is null && CanDecide && PaymentsBatchRules.TickedNote(Ticked) is { } tickedNote)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "pq-ticked");
                builder.AddAttribute(22, "role", "status");
                builder.AddAttribute(23, "aria-live", "polite");
                builder.AddContent(24, tickedNote);
                builder.CloseElement();
            }

            // The ask block needs at least one claim that the act still applies to. If a reload
            // leaves none, the block is not drawn even though _ask is still set.
            if (_ask is { } asking && AskRows is { Count: > 0 } askRows)
            {
                // The question is built from the act, the claims it will touch and the whole
                // ticked set, so its text can mention ticked claims that the act skips.
                var question = PaymentsBatchRules.Ask(asking.Act, askRows, Ticked);
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "pq-ask");
                builder.AddAttribute(27, "role", "group");
                builder.AddAttribute(28, "aria-label", question.Title);
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "pq-ask-t");
                builder.AddContent(31, question.Title);
                builder.CloseElement();
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "pq-ask-b");
                builder.AddContent(35, question.Body);
                builder.CloseElement();

                if (question.Flags.Count > 0)
                {
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "pq-flags");
                    foreach (var flag in question.Flags)
                    {
                        // A flag's button is pressed when the current limit came from a flag with
                        // the same name. The match is by name, not by the set of ids.
                        var on = _only is { } only && only.What == flag.Name;
                        builder.OpenElement(38, "div");
                        builder.AddAttribute(39, "class", "pq-flagline");
                        builder.AddMarkupContent(40, "<span aria-hidden=\"true\" class=\"pq-flag-mark\">▲</span>");
                        builder.OpenElement(41, "span");
                        builder.AddAttribute(42, "class", "pq-flag-t");
                        builder.AddContent(43, flag.Text);
                        if (flag.Means is { } means)
                        {
                            builder.OpenElement(44, "span");
                            builder.AddAttribute(45, "class", "pq-flag-m");
                            builder.AddContent(46, means);
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                        builder.OpenElement(48, "button");
                        builder.AddAttribute(49, "type", "button");
                        builder.AddAttribute(50, "class", "fp-btn");
                        builder.AddAttribute(51, "data-on", on ? "1" : "0");
                        builder.AddAttribute(52, "aria-pressed", on ? "true" : "false");
                        builder.AddAttribute(53, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleOnly(flag)));
                        // The count is the size of the flag's own id set, not the number of those
                        // claims still in the queue.
                        builder.AddContent(54, on ? "Show all" : $"Show {flag.Ids.Count}");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "pq-ask-row");
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "type", "button");
                builder.AddAttribute(59, "class", "fp-btn");
                // ToneOf is null only for Confirm, so only the Confirm answer button is marked
                // primary; Unconfirm gets the warn tone and Release the info tone.
                builder.AddAttribute(60, "data-primary", ToneOf(asking.Act) is null ? "1" : null);
                builder.AddAttribute(61, "data-tone", ToneOf(asking.Act));
                // Disabled while a send runs or the grid is updating, so the answer cannot be
                // pressed a second time mid-send.
                builder.AddAttribute(62, "disabled", _busy || Updating);
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnsweredAsync));
                builder.AddContent(64, question.Action);
                builder.CloseElement();
                builder.OpenElement(66, "button");
                builder.AddAttribute(67, "type", "button");
                builder.AddAttribute(68, "class", "fp-btn");
                builder.AddAttribute(69, "disabled", _busy || Updating);
                // CancelAsk drops the ask and any flag limit, then scrolls the grid back to the
                // selected row.
                builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsk));
                builder.AddContent(71, "Cancel");
                builder.CloseElement();
                builder.AddMarkupContent(72, "<span class=\"pgap\"></span>");
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "fp-k");
                builder.AddContent(75, question.Gate);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Listed.Count counts only the flagged ids still present in Rows, so after a reload it
            // can be lower than the count on the flag's button.
            if (_only is { } limit)
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "pq-only");
                builder.AddAttribute(78, "role", "status");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "pq-only-t");
                builder.AddContent(81, "Showing ");
                builder.AddContent(82, Listed.Count);
                builder.AddMarkupContent(83, " · ");
                builder.AddContent(84, limit.What);
                builder.CloseElement();
                builder.OpenElement(86, "button");
                builder.AddAttribute(87, "type", "button");
                builder.AddAttribute(88, "class", "fp-btn");
                // ShowAll clears only the flag limit; a picked tile stays, but Listed ignores the
                // tile while a limit is set.
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAll));
                builder.AddContent(90, "Show all claims");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "pq-card");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "pq-mount");
            builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<PaymentQueueRow>>(95);
            builder.AddComponentParameter(96, "StateKey", "payments.queue");
            builder.AddComponentParameter(97, "TeamMenu", TeamMenu);
            builder.AddComponentParameter(98, "OutsideTeam", OutsideTeam);
            builder.AddComponentParameter(99, "TeamLabel", TeamLabel);
            builder.AddComponentParameter(100, "Tour", "payments-queue-grid");
            builder.AddComponentParameter(101, "TableLabel", "Claims waiting to be paid");
            builder.AddComponentParameter(102, "Updating", Updating);
            builder.AddComponentParameter(103, "Columns", _columns);
            // The grid is given Listed, the limited or tiled view, as its rows, while the full
            // Rows go in as OptionRows.
            builder.AddComponentParameter(104, "Rows", Listed);
            builder.AddComponentParameter(105, "OptionRows", Rows);
            builder.AddComponentParameter(106, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(107, "Tiles", QueueTiles);
            // The key is the claim id as a boxed int. _ticked, _selectedId and _next all hold
            // these boxed ints, which is why the tick and menu code casts keys back to int.
            builder.AddComponentParameter(108, "RowKey", new Func<PaymentQueueRow, object>(r => r.Id));
            // The grid only offers a tick box where the reader may decide and the batch rules
            // allow ticking that claim.
            builder.AddComponentParameter(109, "Selectable", new Func<PaymentQueueRow, bool>(TickableRow));
            // Denied claims are pushed to the end whatever sort is chosen.
            builder.AddComponentParameter(110, "SortLast",
                new Func<PaymentQueueRow, bool>(r => r.State == PaymentQueueState.Denied));
            // _ticked holds the set after pair expansion, so the grid shows a claim's companion as
            // ticked too.
            builder.AddComponentParameter(111, "SelectedKeys", _ticked);
            builder.AddComponentParameter(112, "SelectedKeysChanged",
                EventCallback.Factory.Create<IReadOnlyList<object>>(this, OnTicksChanged));
            builder.AddComponentParameter(113, "SearchPlaceholder", "Search client, who is paid or invoice number");
            builder.AddComponentParameter(114, "InitialSort", _initialSort);
            builder.AddComponentParameter(115, "InitialThen", _initialThen);
            builder.AddComponentParameter(116, "InitialGroup", "client");
            builder.AddComponentParameter(117, "GroupNote",
                new Func<string, string, IReadOnlyList<PaymentQueueRow>, GridGroupNote?>(FortnightNote));
            // _selectedId survives reloads, so the grid can keep the reader's place after the rows
            // are rebuilt.
            builder.AddComponentParameter(118, "SelectedKey", _selectedId);
            builder.AddComponentParameter(119, "OnRowSelect",
                EventCallback.Factory.Create<PaymentQueueRow>(this, r => { _selectedId = r.Id; }));
            builder.AddComponentParameter(120, "OnRowClick", EventCallback.Factory.Create<PaymentQueueRow>(this, OpenRow));
            // RowMenuOf feeds both the row actions and the row menu, so the two always list the
            // same items.
            builder.AddComponentParameter(121, "RowActions", new Func<PaymentQueueRow, IReadOnlyList<GridMenuItem>>(RowMenuOf));
            builder.AddComponentParameter(122, "RowMenu", new Func<PaymentQueueRow, IReadOnlyList<GridMenuItem>>(RowMenuOf));
            builder.AddComponentParameter(123, "Loading", Loading);
            builder.AddComponentParameter(124, "Failure", FailureContent);
            builder.AddComponentParameter(125, "TotalNote", "claims in the queue");
            // The foot note appears only for a reader who may decide and has nothing ticked; it is
            // built from the counts of confirmable claims and of all claims.
            builder.AddComponentParameter(126, "FootNote",
                CanDecide && Ticked.Count == 0 ? PaymentsBatchRules.NothingTicked(Confirmable.Count, Rows.Count) : null);
            // StatusEmptied separates an empty tile from a truly empty queue, so the reader is
            // pointed at All only when claims exist.
            builder.AddComponentParameter(127, "EmptyTitle", StatusEmptied ? "No claim at this status" : "Nothing in the queue");
            builder.AddComponentParameter(128, "EmptyNote", StatusEmptied
                ? "Press All to see the rest of the queue."
                : "A claim arrives here as soon as it is entered, whether or not it needs a review, and leaves when it is paid or denied.");
            // One button per BatchButtons entry whose act applies to at least one ticked claim.
            // Each button shows that count, and pressing it arms the act for those claims. For
            // example, three ticked claims of which two are confirmable give a Confirm button
            // showing 2.
            builder.AddAttribute(129, "Actions", (RenderFragment)(actions =>
            {
                if (!CanDecide || Ticked.Count == 0)
                {
                    return;
                }

                // Ticked builds a new list on every read, so it is read once here and shared by
                // every button.
                var ticked = Ticked;
                foreach (var (act, label, primary, means) in BatchButtons)
                {
                    var acting = PaymentsBatchRules.RowsFor(act, ticked);
                    if (acting.Count == 0)
                    {
                        continue;
                    }

                    actions.OpenElement(130, "button");
                    actions.AddAttribute(131, "type", "button");
                    actions.AddAttribute(132, "class", "fp-btn");
                    actions.AddAttribute(133, "data-primary", primary ? "1" : null);
                    actions.AddAttribute(134, "data-tone", ToneOf(act));
                    actions.AddAttribute(135, "disabled", _busy || Updating);
                    actions.AddAttribute(136, "title", means);
                    actions.AddAttribute(137, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Arm(act, acting.Select(r => r.Id))));
                    actions.AddContent(138, label);
                    actions.AddContent(139, " ");
                    actions.OpenElement(140, "span");
                    actions.AddAttribute(141, "class", "pq-tile-m");
                    actions.AddContent(142, acting.Count);
                    actions.CloseElement();
                    actions.CloseElement();
                }
            }));
            // Captures the grid instance for RevealSelected, ApplyFilter, KeyNextTo and
            // BuildExport.
            builder.AddComponentReferenceCapture(143,
                value => _grid = (EvtaRel.UI.Components.DsDataGrid<PaymentQueueRow>)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // A failed action's message shows below the grid card and stays until the next action
            // clears it.
            if (_error is { Length: > 0 })
            {
                builder.OpenComponent<DsStateInlineError>(144);
                builder.AddComponentParameter(145, "Title", "That did not go through");
                builder.AddComponentParameter(146, "Message", _error);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // The drawer gets null as its workflow when no decision is open.
        builder.OpenComponent<DsWorkflowDrawer>(147);
        builder.AddComponentParameter(148, "Workflow", _decision);
        // The body renders only while a workflow exists; otherwise the fragment draws nothing.
        builder.AddAttribute(149, "ChildContent", (RenderFragment)(body =>
        {
            if (_decision is { } flow)
            {
                body.OpenComponent<ClaimDecisionBody>(150);
                body.AddComponentParameter(151, "Flow", flow);
                body.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>True when a picked tile has emptied the list while the queue still holds claims.</summary>
    private bool StatusEmptied => _only == null && _tile != null && Rows.Count > 0;

    /// <summary>Picks a tile; picking the picked one again puts the queue back.</summary>
    private void PickTile(PaymentQueueState? state)
    {
        // Toggling applies only when no flag limit is set, because a limit makes the tiles show
        // nothing picked. With tile Held picked and no limit, picking Held gives null (All), and
        // picking Confirmed gives Confirmed. With a limit set, picking Held gives Held.
        _tile = state is not null && _only is null && _tile == state ? null : state;
        // Picking a tile always drops any flag limit, since Listed would otherwise ignore the
        // tile.
        _only = null;
        // Scrolls the grid back to the selected row after the view changes.
        _grid?.RevealSelected();
    }

    /// <summary>What the grid's reload loads after awaiting the queue.</summary>
    protected override async Task<List<PaymentQueueRow>> FetchAsync()
    {
        // Fold runs over the API's rows before the row wrappers are made, so the grid sees the
        // folded claims.
        var folded = ClaimSplitFold.Fold(await Api.GetPaymentQueueAsync());
        // Taken once, so every row in one load measures its waiting time against the same day.
        var today = DateTime.Today;
        return [.. folded.Select(r => new PaymentQueueRow(r, today))];
    }

    /// <summary>Which teams a queue row belongs to.</summary>
    protected override int[] TeamIdsOf(PaymentQueueRow row) => row.TeamIds;

    /// <summary>Only claims are listed here.</summary>
    protected override bool Lists(string kind) => kind == "claim";

    /// <summary>True when the open panel shows that claim.</summary>
    protected override bool HasOpen(string kind, int id) => kind == "claim" && Panel?.Source.Id == id;

    /// <summary>A tick list chosen in one scope does not ride into the next; the pool is reported after every reload.</summary>
    protected override void OnRefreshed(IReadOnlyList<PaymentQueueRow> inScope)
    {
        // If the scope has changed since the ticks were made, the ticks and any pending ask are
        // dropped, so a batch chosen under one team cannot act under another. When both scopes are
        // empty nothing is cleared.
        if (!_tickedScope.SequenceEqual(Scope))
        {
            _tickedScope = Scope;
            _ticked = [];
            _ask = null;
        }

        // The callback is not awaited. It reports the pool count of the confirmed claims together
        // with their summed amount.
        PoolChanged.InvokeAsync((PaymentsText.PoolCount(Confirmed.Select(r => r.Source)), ConfirmedTotal));
    }

    /// <summary>The rows that can be confirmed, for the footer.</summary>
    private List<PaymentQueueRow> Confirmable => Rows.Where(r => r.Confirmable).ToList();

    /// <summary>Everything confirmed but not yet paid.</summary>
    private List<PaymentQueueRow> Confirmed => Rows.Where(r => r.State == PaymentQueueState.Confirmed).ToList();

    /// <summary>The money in that group.</summary>
    private decimal ConfirmedTotal => Confirmed.Sum(r => r.Source.Amount);

    /// <summary>Why the queue did not load, with a way to try again.</summary>
    private RenderFragment? FailureContent => Failure is null ? null : builder =>
    {
        // Only built while Failure is set; the button re-runs the load through RetryAsync.
        builder.OpenComponent<DsStateInlineError>(152);
        builder.AddComponentParameter(153, "Title", "The payments queue did not load");
        builder.AddComponentParameter(154, "Message", Failure);
        builder.AddAttribute(155, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(156, "button");
            content.AddAttribute(157, "class", "pctl");
            content.AddAttribute(158, "type", "button");
            content.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
            content.AddContent(160, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>True when the reader may tick the row.</summary>
    private bool TickableRow(PaymentQueueRow row) => CanDecide && PaymentsBatchRules.CanTick(row.Source);

    /// <summary>The ticked claims that can still be ticked.</summary>
    private List<FundingClaimRowDto> Ticked => Rows.Where(r => _ticked.Contains(r.Id) && TickableRow(r))
        .Select(r => r.Source).ToList();

    /// <summary>
    /// A grid change: the reader ticked or unticked claims. A claim's pair companion is taken in with it.
    /// </summary>
    private void OnTicksChanged(IReadOnlyList<object> next)
    {
        // The grid reports keys as objects, and both the old and new sets are read back as claim
        // ids.
        var before = _ticked.Cast<int>().ToList();
        var after = next.Cast<int>().ToList();
        // ToDictionary requires every row id to be unique; a duplicate id would throw here.
        var byId = Rows.ToDictionary(r => r.Id);
        // WithPairs is given a way to find each claim's pair and whether an id may be ticked, so
        // companions come in with a tick only when they are tickable rows in the queue.
        _ticked = PaymentsBatchRules.WithPairs(before, after,
            id => byId.TryGetValue(id, out var r) ? r.Source.PairClaimId : null,
            id => byId.TryGetValue(id, out var r) && TickableRow(r)).Cast<object>().ToList();
        // Any change to the ticks drops the pending ask, because its ids were taken from the old
        // ticks.
        _ask = null;
    }

    /// <summary>The tone of a batch act's button.</summary>
    private static string? ToneOf(QueueBatchAct act) => act switch
    {
        QueueBatchAct.Unconfirm => "warn",
        QueueBatchAct.Release => "info",
        _ => null,
    };

    /// <summary>The claims the pending batch will act on.</summary>
    private List<FundingClaimRowDto> AskRows => _ask is null ? [] : PaymentsBatchRules.RowsFor(
        _ask.Act, Rows.Where(r => _ask.Ids.Contains(r.Id)).Select(r => r.Source));

    /// <summary>Arms an ask for the given claims and the claims paired with them.</summary>
    private void Arm(QueueBatchAct act, IEnumerable<int> ids)
    {
        // Example: ids [12], where row 12 pairs with 13 and 13 is in the queue, gives [12, 13]. A
        // pair that is absent from Rows or already listed is not added.
        var byId = Rows.ToDictionary(r => r.Id);
        var all = ids.ToList();
        // The loop walks a copy because it adds to the list. Only pairs of the given ids are
        // added, not pairs of the pairs that were added.
        foreach (var id in all.ToList())
        {
            if (byId.TryGetValue(id, out var row) && row.Source.PairClaimId is { } pair
                && !all.Contains(pair) && byId.ContainsKey(pair))
            {
                all.Add(pair);
            }
        }

        // Arming replaces any earlier ask and drops the flag limit, so the flags shown belong to
        // this ask alone.
        _ask = new Asking(act, all);
        _only = null;
        // Clears the previous failure so it does not sit next to the new question.
        _error = null;
    }

    /// <summary>Drops the pending ask and the limit with it.</summary>
    private void CancelAsk()
    {
        _ask = null;
        _only = null;
        _grid?.RevealSelected();
    }

    /// <summary>Carries out the pending ask, then reloads the queue whether it went through or not.</summary>
    private async Task AnsweredAsync()
    {
        // The ask is held locally because _ask is cleared on success, while both branches still
        // need its act and ids.
        var ask = _ask;
        if (ask is null)
        {
            return;
        }

        // The claims are fixed from the current rows before anything is sent, and it is this list
        // that goes to the API.
        var rows = AskRows;
        _busy = true;
        _error = null;
        // Renders the busy state before the first await so the buttons disable at once.
        StateHasChanged();

        // The status entry is disposed when the method ends, after it has been marked succeeded or
        // failed.
        using var status = SaveStatus.Begin(PaymentsBatchRules.StatusTitle(ask.Act, rows.Count));
        try
        {
            if (ask.Act is QueueBatchAct.Confirm or QueueBatchAct.Unconfirm)
            {
                // Confirm and Unconfirm share one sender; the bool picks the direction and
                // Api.ConfirmClaimsAsync goes in as a method group.
                await PaymentsBatchRules.SendConfirmAsync(rows, ask.Act == QueueBatchAct.Confirm, Api.ConfirmClaimsAsync);
            }
            else
            {
                // Release sends the claims through Api.ReleaseClaimAsync, one id at a time as the
                // batch rules call it.
                await PaymentsBatchRules.SendReleaseAsync(rows, id => Api.ReleaseClaimAsync(id));
            }

            await status.SucceededAsync();
            // Only the sent ids are unticked; other ticks remain for a later batch.
            _ticked = _ticked.Where(k => !ask.Ids.Contains((int)k)).ToList();
            _ask = null;
            _only = null;
            // Reloads first, so that the TellChanged and OnMoved listeners run after the queue
            // holds the new states.
            await RetryAsync();
            TellChanged("claim", ask.Ids);
            await OnMoved.InvokeAsync();
            _grid?.RevealSelected();
        }
        catch (Exception e)
        {
            // On failure the ticks and the ask stay as they were, so the reader can try again. The
            // queue is still reloaded, because part of the batch may have gone through.
            _error = e.ToUserMessage();
            await status.FailedAsync(_error);
            await RetryAsync();
            TellChanged("claim", ask.Ids);
        }
        finally
        {
            // Runs on both paths, so the buttons are never left disabled after a send.
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The rows the grid shows: those a flag limited it to, else those at the picked tile's state, else all.
    /// </summary>
    private List<PaymentQueueRow> Listed
    {
        get
        {
            // A flag limit wins over a picked tile. With a limit on ids {4, 9} and the Held tile
            // picked, only claims 4 and 9 are shown, whatever their state.
            if (_only is { } only)
            {
                return Rows.Where(r => only.Ids.Contains(r.Id)).ToList();
            }

            // With no tile picked, the full Rows list itself is returned rather than a copy.
            return _tile is not { } state ? Rows : Rows.Where(r => r.State == state).ToList();
        }
    }

    /// <summary>Limits the list to one flag's claims, or puts it back when that flag already limits it.</summary>
    private void ToggleOnly(QueueFlag flag)
    {
        // Pressing the active flag clears the limit; pressing another flag replaces it. The ids
        // are copied into a new set, and _tile is left alone.
        _only = _only is { } only && only.What == flag.Name ? null : new(new HashSet<int>(flag.Ids), flag.Name);
    }

    /// <summary>Puts the whole queue back.</summary>
    private void ShowAll()
    {
        // Re-renders before revealing, so the grid has the full rows when it scrolls to the
        // selection.
        _only = null;
        StateHasChanged();
        _grid?.RevealSelected();
    }

    /// <summary>The tiles, in queue order, with what each holds.</summary>
    private IReadOnlyList<PaymentTile> Tiles => PaymentsText.Tiles(Rows.Select(r => r.Source).ToList(), DateTime.Today);

    /// <summary>The tiles above the grid: one per queue state, plus All.</summary>
    private EvtaRel.UI.Components.GridTiles<PaymentQueueRow> QueueTiles
    {
        get
        {
            // Tiles is rebuilt on every read, so it is read once and every dictionary below comes
            // from the same list.
            var tiles = Tiles;
            // Tiles are keyed by their state's word, which assumes every tile carries a state. The
            // extra "_all" key holds the All tile's count of every claim in the queue.
            var counts = tiles.ToDictionary(t => PaymentQueueRules.Word(t.State!.Value), t => t.Count);
            counts["_all"] = Rows.Count;

            // Each tile's sub line is its Meta text; the All tile's is AllMoney.
            var subs = tiles.ToDictionary(t => PaymentQueueRules.Word(t.State!.Value), t => t.Meta);
            subs["_all"] = AllMoney;

            // Max is the state tiles plus one for All. Picked is empty, meaning All, whenever a
            // flag limit is on, which matches how PickTile toggles.
            return new EvtaRel.UI.Components.GridTiles<PaymentQueueRow>
            {
                Column = "status",
                Order = [.. tiles.Select(t => PaymentQueueRules.Word(t.State!.Value))],
                Labels = tiles.ToDictionary(t => PaymentQueueRules.Word(t.State!.Value), t => t.Label),
                Subs = subs,
                Counts = counts,
                Attention = [.. tiles.Where(t => t.Tone == FundingTone.Readiness)
                    .Select(t => PaymentQueueRules.Word(t.State!.Value))],
                Max = tiles.Count + 1,
                Picked = _only is not null ? string.Empty
                    : _tile is { } state ? PaymentQueueRules.Word(state) : string.Empty,
                OnChange = v =>
                {
                    // The word is mapped back to its tile's state. A word that matches no tile,
                    // such as "_all", gives null and so clears the tile.
                    PickTile(tiles.FirstOrDefault(t => PaymentQueueRules.Word(t.State!.Value) == v)?.State);
                    StateHasChanged();
                },
            };
        }
    }

    /// <summary>The money of every claim in the queue but the available ones: the All tile's figure.</summary>
    private string AllMoney
    {
        get
        {
            // Claims in the Credit state are left out of the All figure; the rest are summed by
            // AmountSort, and "None" is shown when nothing remains.
            var claims = Rows.Where(r => r.State != PaymentQueueState.Credit).ToList();
            return claims.Count == 0 ? "None" : FundingText.Cents(claims.Sum(r => r.AmountSort));
        }
    }

    /// <summary>Opens the decision drawer for one claim at one scope.</summary>
    private void OpenDecision(FundingClaimRowDto claim, ClaimDecisionScope scope)
    {
        // Changed re-renders the pane as the workflow moves, Saved updates the queue, and Closed
        // shuts the drawer.
        var flow = new ClaimDecisionWorkflow(Api, claim, scope);
        flow.Changed += StateHasChanged;
        flow.Saved += savedId =>
        {
            // The decided claim and its pair are unticked, so a later batch cannot include a claim
            // that was just decided.
            _ticked = _ticked.Where(k => (int)k != claim.Id && (int)k != claim.PairClaimId).ToList();
            Remember(claim);
            // The reload runs without being awaited. The handler returns at once, and the notice
            // appears when the reload finishes.
            _ = ReloadAndMarkAsync();
        };
        flow.Closed += () =>
        {
            _decision = null;
            StateHasChanged();
        };
        // Selects the claim and drops any pending ask while its drawer is open.
        _selectedId = claim.Id;
        _decision = flow;
        _ask = null;
    }

    private void Remember(FundingClaimRowDto claim)
    {
        // Stores the id, the display name and the payment state word as they are now, so Mark can
        // tell later whether the state changed.
        _remembered = (claim.Id, ClaimRules.Name(claim.ReferenceShown, claim.Id), claim.Payment.StateWord);
        // The neighbouring key is taken now, while the claim is still in the grid, in case it
        // leaves the queue.
        _next = _grid?.KeyNextTo(claim.Id);
    }

    private void OpenRow(PaymentQueueRow row)
    {
        // The claim is remembered before the panel opens; when the panel closes, OnPanelChanged
        // runs Mark against it.
        _selectedId = row.Id;
        Remember(row.Source);
        Open(new Funding.ClaimPanel(row.Source));
    }

    /// <summary>Applies a credit, or takes the credit off again when the target is null.</summary>
    private async Task CreditActAsync(FundingClaimRowDto credit, FundingClaimRowDto? target)
    {
        // The busy state is rendered before the call, as in AnsweredAsync.
        _busy = true;
        _error = null;
        StateHasChanged();
        // The status text depends on whether a target was given: none takes the credit off, one
        // applies it.
        using var status = SaveStatus.Begin(target is null ? "Taking the credit off" : "Applying the credit");
        try
        {
            if (target is null)
            {
                await Api.RemoveCreditAsync(credit.Id);
            }
            else
            {
                await Api.ApplyCreditAsync(credit.Id, target.Id);
            }

            await status.SucceededAsync();
            await RetryAsync();
            // Example: taking off credit 40 that was applied to claim 55 gives [40, 55]; with no
            // applied claim, GetValueOrDefault gives 0, which the i > 0 filter drops, leaving
            // [40]. Applying 40 to 55 gives [40, 55].
            var ids = (target is null ? new[] { credit.Id, credit.AppliedToClaimId.GetValueOrDefault() } : [credit.Id, target.Id])
                .Where(i => i > 0).ToList();
            TellChanged("claim", ids);
            await OnMoved.InvokeAsync();
        }
        catch (Exception e)
        {
            // Unlike a failed batch, a failed credit call does not reload the queue.
            _error = e.ToUserMessage();
            await status.FailedAsync(_error);
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>Opens the claim's invoice in its own window.</summary>
    private async Task OpenInvoiceAsync(FundingClaimRowDto claim)
    {
        try
        {
            // Popout comes from the base class and is passed along with the file opener and the
            // API.
            await Funding.InvoiceWindows.OpenAsync(Popout, Files, Api, claim);
        }
        catch (Exception e)
        {
            // A failure is shown in the same inline error as the other actions.
            _error = e.ToUserMessage();
            StateHasChanged();
        }
    }

    /// <summary>Opens the claim when Enter is pressed on the client cell, the way a row opens.</summary>
    private void OpenOnEnter(KeyboardEventArgs e, PaymentQueueRow row)
    {
        // Every key other than Enter is ignored; the cell's own keydown handler stops the event
        // from reaching the grid.
        if (e.Key == "Enter")
        {
            OpenRow(row);
        }
    }

    /// <summary>Filters the grid to the row's payee on the row's client.</summary>
    private void ShowPayee(PaymentQueueRow row)
    {
        // Filters by payee and then by client, so the grid shows that payee on this client only.
        _grid?.ApplyFilter("payee", [row.Payee]);
        _grid?.ApplyFilter("client", [row.Client]);
        // Selects the row so the grid keeps it in view after filtering.
        _selectedId = row.Id;
    }

    /// <inheritdoc />
    protected override void OnPanelChanged(Funding.ClaimPanel? panel)
    {
        // When a panel shuts with a claim remembered, Mark reports what happened to it. The reveal
        // waits for OnAfterRender, because the grid only comes back on the next render.
        if (panel is null && _remembered is not null)
        {
            Mark();
            _revealOnBack = true;
        }
    }

    /// <inheritdoc />
    protected override void OnAfterRender(bool firstRender)
    {
        // Waits for a render in which the grid exists and no panel is open.
        if (!_revealOnBack || _grid is null || Panel is not null)
        {
            return;
        }

        // The flag is cleared before the reveal so it happens once per closed panel.
        _revealOnBack = false;
        _grid.RevealSelected();
    }

    /// <summary>Reloads the queue and then says what happened to the claim the reader just decided.</summary>
    private async Task ReloadAndMarkAsync()
    {
        // DecidedAsync reloads the rows, so Mark compares against the queue as it stands after the
        // decision.
        await DecidedAsync();
        Mark();
        StateHasChanged();
        _grid?.RevealSelected();
    }

    /// <summary>After a decision: says where the claim went, and puts the reader back near where they were.</summary>
    ///
    /// The line goes again after six seconds, unless a later decision has replaced it.
    private void Mark()
    {
        // Example: a claim remembered as Held that reloads as Confirmed gives "… is now
        // Confirmed."; one no longer in the queue gives "… has left the queue."; one whose status
        // is unchanged gives no notice.
        if (_remembered is not { } was)
        {
            return;
        }

        // The remembered id is looked up in the freshly reloaded rows.
        var now = Rows.FirstOrDefault(r => r.Id == was.Id);
        _notice = now is null
            ? was.What + " has left the queue."
            : now.Status != was.StateWas ? was.What + " is now " + now.Status + "." : null;
        if (now is not null)
        {
            // It is still here: keep it selected.
            _selectedId = now.Id;
        }
        else if (_next is not null && Rows.Any(r => Equals(r.Id, _next)))
        {
            _selectedId = _next;
        }

        // A claim still present stays remembered under its current status, so the next Mark
        // compares against that. A claim that has gone is forgotten.
        _remembered = now is null ? null : (now.Id, was.What, now.Status);
        // Any earlier timer is cancelled first, so an older delay cannot clear a newer notice.
        _noticeTimer?.Cancel();
        if (_notice is null)
        {
            return;
        }

        // The delay continues on the default scheduler, so the clearing is routed back through
        // InvokeAsync. A cancelled delay completes as canceled, so its continuation leaves the
        // notice alone.
        var timer = _noticeTimer = new CancellationTokenSource();
        Task.Delay(TimeSpan.FromSeconds(6), timer.Token).ContinueWith(
            t => { if (!t.IsCanceled) { _ = InvokeAsync(() => { _notice = null; StateHasChanged(); }); } },
            TaskScheduler.Default);
    }

    /// <summary>What the current view holds, ready to a file.</summary>
    public CsvExport? BuildExport() => _grid?.BuildExport("Payments queue");

    /// <summary>Re-reads the queue.</summary>
    public Task ReloadAsync() => RetryAsync();

    /// <summary>The menu on a queue row: the actions that claim is eligible for.</summary>
    private IReadOnlyList<GridMenuItem> RowMenuOf(PaymentQueueRow row)
    {
        // Items are built in a fixed order: the invoice first, then the credit items, then the
        // decision items. Credit rows return early, before any decision items.
        var claim = row.Source;
        var items = new List<GridMenuItem>();
        if (Funding.InvoiceWindows.HasInvoice(claim))
        {
            items.Add(new GridMenuItem("Open the invoice", () => { _ = OpenInvoiceAsync(claim); }, false, null));
        }

        // A credit already applied to a claim, in the Confirmed or Credit state, gets only the
        // item that takes the credit off, and only for a reader who may decide.
        if (claim.IsCredit && row.State is PaymentQueueState.Confirmed or PaymentQueueState.Credit
            && claim.AppliedToClaimId.HasValue)
        {
            if (CanDecide)
            {
                // Falls back to "its claim" when the applied claim has no name.
                items.Add(new GridMenuItem("Take the credit off " + (claim.AppliedToName ?? "its claim"),
                    () => { _ = CreditActAsync(claim, null); }, false, null));
            }

            return items;
        }

        // Apply targets are chosen from every row in the queue, not just the listed ones. Each
        // target is listed with its amount and name.
        if (row.State == PaymentQueueState.Credit && CanDecide)
        {
            var claims = Rows.Select(r => r.Source).ToList();
            foreach (var target in PaymentsBatchRules.ApplyTargets(claim, claims))
            {
                items.Add(new GridMenuItem(
                    "Apply to " + FundingText.Cents(target.Amount) + " claim " + ClaimRules.Name(target.ReferenceShown, target.Id),
                    () => { _ = CreditActAsync(claim, target); }, false, null));
            }
        }

        // Credit rows never reach the confirm, hold or deny items. At most they also get a payee
        // filter, and only when a payee name is present.
        if (row.State == PaymentQueueState.Credit)
        {
            if (claim.PayeeName is { Length: > 0 } payee)
            {
                items.Add(new GridMenuItem("Show " + payee + " on " + row.Client, () =>
                {
                    ShowPayee(row);
                    StateHasChanged();
                }, false, null));
            }

            return items;
        }

        // A reader who may not decide, a quoted claim, and a claim in review whose review is still
        // pending all get the invoice item at most.
        if (!CanDecide || row.State == PaymentQueueState.Quoted
            || (row.State == PaymentQueueState.InReview && claim.ReviewStatus == ClaimReviewStatus.Pending))
        {
            return items;
        }

        // The single-claim menu items reuse the batch path: Arm asks first and adds the pair
        // companion, just as the batch buttons do.
        if (claim.Payment.Confirmable)
        {
            items.Add(new GridMenuItem("Confirm for payment", () =>
            {
                Arm(QueueBatchAct.Confirm, [row.Id]);
                StateHasChanged();
            }, false, null));
        }

        if (row.State == PaymentQueueState.Confirmed)
        {
            items.Add(new GridMenuItem("Take the confirmation back", () =>
            {
                Arm(QueueBatchAct.Unconfirm, [row.Id]);
                StateHasChanged();
            }, false, null));
        }

        if (row.State == PaymentQueueState.Held)
        {
            items.Add(new GridMenuItem("Release into the queue", () =>
            {
                Arm(QueueBatchAct.Release, [row.Id]);
                StateHasChanged();
            }, false, null));
        }

        // Offers decides, for each scope, whether the claim may take that decision; each of these
        // items opens the drawer instead of arming an ask.
        if (ClaimDecisionWorkflow.Offers(ClaimDecisionScope.Advance, claim))
        {
            items.Add(new GridMenuItem("Pay in advance…", () =>
            {
                OpenDecision(claim, ClaimDecisionScope.Advance);
                StateHasChanged();
            }, false, null));
        }

        if (ClaimDecisionWorkflow.Offers(ClaimDecisionScope.Hold, claim))
        {
            items.Add(new GridMenuItem("Hold with a reason…", () =>
            {
                OpenDecision(claim, ClaimDecisionScope.Hold);
                StateHasChanged();
            }, false, null));
        }

        if (ClaimDecisionWorkflow.Offers(ClaimDecisionScope.Deny, claim))
        {
            items.Add(new GridMenuItem("Deny with a reason…", () =>
            {
                OpenDecision(claim, ClaimDecisionScope.Deny);
                StateHasChanged();
            }, true, null));
        }

        if (ClaimDecisionWorkflow.Offers(ClaimDecisionScope.Correct, claim))
        {
            items.Add(new GridMenuItem("Correct the purpose or dates…", () =>
            {
                OpenDecision(claim, ClaimDecisionScope.Correct);
                StateHasChanged();
            }, false, null));
        }

        return items;
    }

    /// <summary>The reader's answer to a decision: reloads, and tells the page the queue moved.</summary>
    private async Task DecidedAsync()
    {
        // LoadAsync comes from the base class; OnMoved is raised after it completes.
        await LoadAsync();
        await OnMoved.InvokeAsync();
    }

    /// <summary>The note under a client's group when its claims do not fall in one fortnight.</summary>
    private static GridGroupNote? FortnightNote(string groupKey, string value, IReadOnlyList<PaymentQueueRow> rows)
    {
        // Only client groups get a note; grouping by any other column returns null.
        if (groupKey != "client")
        {
            return null;
        }

        // A row may have no fortnight; OfType below drops those nulls.
        var fortnights = rows.Select(r => r.Source.Payment.Fortnight).ToList();
        var note = ClientFortnight.GroupNote(fortnights);
        if (note is null)
        {
            return null;
        }

        // The second text joins the reason of each distinct fortnight, one per start date and
        // ordered by start, after the note itself.
        return new GridGroupNote(note, string.Join(" ", fortnights.OfType<ClientFortnight>()
            .DistinctBy(f => f.Start).OrderBy(f => f.Start).Select(f => f.Why)), false);
    }

    /// <summary>The grid's columns: what each is called, how it is filtered, and how its cell is drawn.</summary>
    private IReadOnlyList<EvtaRel.UI.Components.GridColumn<PaymentQueueRow>> _columns => _columnsBuilt ??=
    [
        new()
        {
            // The column list is built on first read and kept in _columnsBuilt. Its render lambdas
            // capture this pane, so they always act on the live instance.
            Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(150px,1fr)",
            Value = r => r.Client, Sub = r => r.Code,
            // The code under the client's name, clipped to one line.
            FilterKind = EvtaRel.UI.Components.GridFilterKind.Picker, Groupable = true,
            Noun = "client",
            Render = row => builder =>
            {
                builder.OpenElement(161, "span");
                builder.AddAttribute(162, "class", "fstack");
                builder.OpenElement(163, "span");
                builder.AddAttribute(164, "class", "pq-open");
                builder.AddAttribute(165, "role", "link");
                builder.AddAttribute(166, "tabindex", "0");
                builder.AddAttribute(167, "title", "Open this claim");
                // The cell opens the claim itself and stops the click from bubbling, so the grid's
                // row click does not open it a second time.
                builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRow(row)));
                builder.AddEventStopPropagationAttribute(169, "onclick", true);
                // Keyboard users open the claim with Enter on this link-role span; the keydown
                // also stops there.
                builder.AddAttribute(170, "onkeydown",
                    EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OpenOnEnter(e, row)));
                builder.AddEventStopPropagationAttribute(171, "onkeydown", true);
                builder.AddContent(172, row.Client);
                builder.CloseElement();
                builder.OpenElement(173, "span");
                builder.AddAttribute(174, "class", "fsub pq-clip");
                builder.AddAttribute(175, "style", "padding-left:0");
                builder.AddAttribute(176, "title", row.Code);
                builder.AddContent(177, row.Code);
                builder.CloseElement();
                builder.CloseElement();
            },
        },
        new()
        {
            Key = "payee", FilterSection = "Who", Label = "Paid to", Rank = 4, Width = "minmax(160px,0.8fr)",
            Value = r => r.Payee, Sub = r => r.Reference, Tone = "muted",
            Filter = true, Groupable = true, Noun = "who is paid", AllLabel = "Anyone paid",
        },
        new()
        {
            Key = "files", FilterSection = "What", Label = "Files", Rank = 6, Width = "72px",
            Value = r => r.Files, Align = "end", Mono = true, Filter = true,
            Noun = "file count", AllLabel = "Any count",
            SortValue = r => r.FilesSort,
            Render = row => builder =>
            {
                // A claim with nothing attached is marked in the cell itself.
                builder.OpenElement(178, "span");
                // NoFileOwed wins over NothingAttached, so a claim that owes no file is never
                // given the zero style.
                builder.AddAttribute(179, "class", row.NoFileOwed ? "pq-files-none" : row.NothingAttached ? "pq-files-zero" : null);
                builder.AddAttribute(180, "title", row.NoFileOwed ? "No file of its own" : row.NothingAttached ? "Nothing attached" : null);
                // Claims with nothing attached also get a warning mark before their count.
                if (row.NothingAttached)
                {
                    builder.AddMarkupContent(181, "<span aria-hidden=\"true\">▲</span>");
                }

                builder.AddContent(182, row.Files);
                builder.CloseElement();
            },
        },
        new()
        {
            Key = "purpose", FilterSection = "Money", Label = "Purpose", Rank = 5, Width = "minmax(120px,0.6fr)",
            Value = r => r.Purpose, Tone = "muted",
            Filter = true, Groupable = true, Noun = "purpose", AllLabel = "Any purpose",
        },
        new()
        {
            Key = "route", FilterSection = "Money", Label = "Paid into", Rank = 7, Width = "160px",
            Value = r => r.RouteWord, Sub = r => r.RouteSub, Tone = "muted",
            Filter = true, Groupable = true, Noun = "route", AllLabel = "Any route",
        },
        new()
        {
            // A number, so its filter is a range rather than a string set.
            Key = "amount", FilterSection = "Money", Label = "Amount", Rank = 1, Width = "152px",
            Value = r => r.Amount, Sub = r => r.AmountSub, Align = "end", Mono = true,
            SortValue = r => r.AmountSort,
            SortLabels = ("smallest first", "largest first"),
            Noun = "amount", FilterKind = EvtaRel.UI.Components.GridFilterKind.Range,
            RangeKind = EvtaRel.UI.Components.GridRangeKind.Number, RangeValue = r => r.AmountSort,
            Sum = true, SumLabel = "with GST", SumValue = r => r.AmountSort, SumFormat = n => FundingText.Cents(n),
            SumParts =
            [
                new("before GST", r => r.ExcludingGst),
                new("GST", r => r.GstAmount),
                new("with GST", r => r.AmountSort),
                new("of it to IRD", r => r.ToIrd),
            ],
        },
        new()
        {
            Key = "waiting", FilterSection = "When", Label = "Waiting", Rank = 3,
            Width = "calc(var(--font-size-body) * 15)",
            Value = r => r.Waiting, Sub = r => r.WaitingSub, Mono = true, Tone = "muted",
            SortValue = r => r.WaitingSort,
            Noun = "date",
            SubField = new("period", "Service period", "service period"),
            FilterKind = EvtaRel.UI.Components.GridFilterKind.Range, RangeValue = r => (decimal)r.WaitingSort,
        },
        new()
        {
            Key = "enteredon", FilterSection = "When", Label = "Entered", Rank = 8,
            Width = "calc(var(--font-size-body) * 9)",
            Value = r => r.Entered, Mono = true, Tone = "muted",
            SortValue = r => r.EnteredSort,
            Noun = "entered date", FilterKind = EvtaRel.UI.Components.GridFilterKind.Range,
            RangeValue = r => r.EnteredRange,
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Rank = 2, Width = "minmax(260px,1.6fr)",
            Value = r => r.Status, Sub = r => r.StatusSub, Filter = true,
            Groupable = true,
            Noun = "status", AllLabel = "Any status",
            PanelFirst = true,
            Render = row => builder =>
            {
                // The status cell stacks the dot line, an optional sub line and an optional checks
                // line.
                builder.OpenElement(183, "span");
                builder.AddAttribute(184, "class", "fstack");
                builder.OpenElement(185, "span");
                builder.AddAttribute(186, "class", "fstatus-line");
                builder.OpenComponent<DsStatusDot>(187);
                // A tone with no key falls back to neutral.
                builder.AddComponentParameter(188, "Tone", Funding.FundingTones.Key(row.Tone) ?? "neutral");
                builder.AddComponentParameter(189, "Label", row.Status);
                builder.CloseComponent();
                // A credit tag is added as a chip beside the status dot only when the row has one.
                if (row.CreditTag is { } credit)
                {
                    builder.OpenComponent<DsChip>(190);
                    builder.AddComponentParameter(191, "Label", credit);
                    builder.CloseComponent();
                }

                builder.CloseElement();
                if (row.StatusSub is { Length: > 0 } sub)
                {
                    builder.OpenElement(192, "span");
                    builder.AddAttribute(193, "class", "fsub pq-clip");
                    builder.AddAttribute(194, "title", sub);
                    builder.AddContent(195, sub);
                    builder.CloseElement();
                }

                // The checks line is drawn only when present, with its full text in the tooltip.
                if (row.ChecksLine is { } checks)
                {
                    builder.OpenElement(196, "span");
                    builder.AddAttribute(197, "class", "fsub pq-clip pq-checks");
                    builder.AddAttribute(198, "title", row.ChecksTitle);
                    builder.AddContent(199, checks);
                    builder.CloseElement();
                }

                builder.CloseElement();
            },
        },
        // The claim number, last: an exact number, filtered like one.
        EvtaRel.UI.Components.GridColumn<PaymentQueueRow>.RecordId(r => r.Id, "ID", true),
    ];

    /// <summary>A batch asked for and not yet answered: what it does, and to which claims.</summary>
    private sealed record Asking(QueueBatchAct Act, IReadOnlyList<int> Ids);
}
