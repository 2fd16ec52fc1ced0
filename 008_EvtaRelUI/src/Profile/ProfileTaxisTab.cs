/*
 * Renders one person's taxi accounts card and taxi bookings grid, and loads the data for both.
 * OnParametersSetAsync calls LoadAsync only when the client id or revision changes; the freshness
 * tracker callback and the retry button call it too. LoadAsync reads through the kept-state store
 * and fills _taxis, _rows and possibly _columns. It then passes the read up through
 * Ctx.TaxisLoaded. Rendering reads those fields: BuildRenderTree draws the accounts card unless
 * bookings-only applies, then always draws the bookings grid. Every user action goes through Ctx
 * as a string edit key, or as a call, email or copy.
 */
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>One person's taxis: the taxi accounts held for them, and the bookings made with the company for them.</summary>
public class ProfileTaxisTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only inside the fetch that LoadAsync hands to the kept-state store.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The kept-state store the read goes through.</summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    /// <summary>
    /// Backing field for Kept. It is created on first use from Provider, so the injected provider
    /// must already be set by then.
    /// </summary>
    private KeptLoad? _kept;
    /// <summary>
    /// Needed only to build the KeptLoad store.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// With Revision, this forms the pair that decides whether OnParametersSetAsync rereads. It is
    /// also part of the kept-state key.
    /// </summary>
    [Parameter, EditorRequired] public int ClientId { get; set; }

    /// <summary>Who the page is <i>for</i>.</summary>
    [Parameter] public string PersonFirst { get; set; } = string.Empty;

    /// <summary>Whether the taxi bookings can be recorded, changed or cancelled.</summary>
    [Parameter] public bool CanChangeBookings { get; set; }

    /// <summary>Whether the taxi accounts can be set up or changed.</summary>
    [Parameter] public bool CanChangeAccounts { get; set; }

    /// <summary>
    /// Render only the bookings, without the accounts card. The read still loads both.
    /// </summary>
    [Parameter] public bool BookingsOnly { get; set; }

    /// <summary>
    /// Raising this rereads the same client. Other parameter changes alone never trigger a reread.
    /// </summary>
    [Parameter] public int Revision { get; set; }

    /// <summary>
    /// Receives every edit key, call, email and copy request, and the TaxisLoaded hand-up. It is
    /// read without a null check.
    /// </summary>
    [CascadingParameter] public ProfileContext Ctx { get; set; } = default!;

    /// <summary>
    /// Told when a save behind the page's back has made this tab's read wrong, so it knows to reread
    /// &#x2014; the contract is on <see cref="FreshnessTracker"/>.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Null both before the first read and after a failed one; _failure tells the two apart.
    /// </summary>
    private ClientTaxisDto? _taxis;
    /// <summary>
    /// The grid's rows, always the Bookings list of the last good read. A failed read resets this
    /// to empty.
    /// </summary>
    private IReadOnlyList<TaxiBookingDto> _rows = Array.Empty<TaxiBookingDto>();
    /// <summary>
    /// Starts non-null so the grid shows its loading state before the first read finishes.
    /// </summary>
    private GridLoading? _loading = new("Loading the bookings", null);
    /// <summary>
    /// User-facing message from the last failed read, or null. It drives both the accounts error
    /// and GridFailure.
    /// </summary>
    private string? _failure;

    /// <summary>The booking whose row is open.</summary>
    private int? _selected;

    /// <summary>The accounts whose detail block is open. A set rather than one key &#x2014; several are open at once.</summary>
    private readonly HashSet<string> _open = [];

    /// <summary>
    /// Built once in OnInitialized and rebuilt only when the visit column appears or goes away.
    /// </summary>
    private IReadOnlyList<GridColumn<TaxiBookingDto>> _columns = Array.Empty<GridColumn<TaxiBookingDto>>();
    /// <summary>
    /// Names the "pick" key defined in BaseColumns.
    /// </summary>
    private static readonly GridSort _initialSort = new("pick", false);
    /// <summary>
    /// Date used by the tiles, sort keys and lines. It is refreshed at each load and read by the
    /// lambdas at call time, so everything is relative to the last load.
    /// </summary>
    private DateTime _today = NzClock.Now.Date;
    /// <summary>
    /// Tile filter for the grid; its Value reads _today at call time, not at construction.
    /// </summary>
    private GridTiles<TaxiBookingDto>? _tiles;

    /// <summary>Whether the roster answers who is at the pick-up, so the column is there only when it does.</summary>
    private bool _visitColumn;

    /// <summary>The last read of this person's taxis, with the taxi companies read beside it.</summary>
    private sealed record TaxisRead(ClientTaxisDto Taxis, List<TaxiCompanyDto> Companies);

    /// <summary>The key under which an account's detail block is held open.</summary>
    private static string AccountKey(int id) => $"account:{id}";

    /// <summary>
    /// A null _taxis, or any Visits value other than the two named, gives the plain sentence
    /// without the roster part.
    /// </summary>
    private string GridNote => _taxis?.Visits switch
    {
        TaxiVisitsRead.AsRecorded =>
            "Bookings made with the company and recorded here. Support person at pick-up is read from the roster.",
        TaxiVisitsRead.Partially =>
            "Bookings made with the company and recorded here. Support person at pick-up reads your own shifts on the roster.",
        _ => "Bookings made with the company and recorded here."
    };

    /// <summary>
    /// Tiles and columns are set up once. Columns depends on _visitColumn, which is still false
    /// here, so the visit column first appears after a load.
    /// </summary>
    protected override void OnInitialized()
    {
        _tiles = new GridTiles<TaxiBookingDto>
        {
            Column = "when",
            Value = row => TaxiRules.When(row, _today),
            Label = "Bookings",
            Order = TaxiRules.Tiles,
            Initial = "Coming up"
        };
        _columns = Columns();
    }

    /// <summary>
    /// Registration comes before the reload check, so it happens even when no reread is needed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The ??= registers once. If no tracker cascades yet, the field stays null and the next
        // parameter set tries again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Reread when the person or the page's revision changes.
        if (_loadedFor is { } done && done.Client == ClientId && done.Revision == Revision)
        {
            // Example: loaded for (5, 2) and set again with (5, 2) means no read; a change to (5,
            // 3) rereads.
            return;
        }

        // The key is recorded before the await, so a parameter set that arrives during this load
        // with the same pair returns early.
        _loadedFor = (ClientId, Revision);
        await LoadAsync();
    }

    /// <summary>Called by the freshness tracker when this tab's read has gone stale.</summary>
    private async Task RefreshForPillAsync()
    {
        // Unlike the parameter path, this rereads without touching _loadedFor.
        await LoadAsync();
        // InvokeAsync runs the rerender on the component's dispatcher, because this callback comes
        // from the tracker and not from a Blazor event.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unregisters from the freshness tracker; nothing else is held.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    private (int Client, int Revision)? _loadedFor;
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Remove returns false when the key was absent, so one call closes an open block or opens a
    /// closed one.
    /// </summary>
    private void Toggle(string key)
    {
        if (!_open.Remove(key))
        {
            _open.Add(key);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Before the first read _taxis is null, so the comparison with true passes and the card
        // shows its loading line. Either the parameter or the read's own BookingsOnly hides the
        // card.
        if (!BookingsOnly && _taxis?.BookingsOnly != true)
        {
            BuildAccounts(builder);
        }

        BuildBookings(builder);
    }

    private void BuildAccounts(RenderTreeBuilder builder)
    {
        // Passes null rather than 0 when there are no accounts or nothing is loaded yet.
        int? count = _taxis?.Accounts is { Count: > 0 } accounts ? accounts.Count : null;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pcard tx-card");
        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "Taxi accounts");
        builder.AddComponentParameter(4, "Count", count);
        builder.AddComponentParameter(5, "Hint", "How taxis are charged for " + PersonFirst);
        builder.AddComponentParameter(6, "Actions", (RenderFragment)AddAccountAction);
        builder.CloseComponent();

        // The failure is checked before loading, so a failed read never shows as still loading.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(7);
            builder.AddComponentParameter(8, "Title", "The taxis did not load");
            builder.AddComponentParameter(9, "Message", failure);
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)RetryButton);
            builder.CloseComponent();
        }
        else if (_taxis is null)
        {
            builder.AddMarkupContent(11, "<p class=\"tx-quiet\">Loading the taxi accounts…</p>");
        }
        else
        {
            // The empty message depends on permission, and the empty tx-acc div is still rendered
            // below it.
            if (_taxis.Accounts.Count == 0)
            {
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "class", "tx-quiet");
                builder.AddContent(14, CanChangeAccounts
                    ? "No taxi accounts for " + PersonFirst + ". Add account sets one up: the company, and the reference it charges against."
                    : "No taxi accounts for " + PersonFirst + ". Ask your manager to have one set up.");
                builder.CloseElement();
            }

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tx-acc");
            foreach (var account in _taxis.Accounts)
            {
                // The total count goes along so ShowsPrimary can decide by how many accounts there
                // are.
                BuildAccount(builder, account, _taxis.Accounts.Count);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void AddAccountAction(RenderTreeBuilder builder)
    {
        // The button is hidden without account rights, after a failed read, and before the first
        // read.
        if (!CanChangeAccounts || _failure is not null || _taxis is null)
        {
            return;
        }

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "lact tx-add");
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "title", "Add a taxi account for " + PersonFirst);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("addtaxiaccount")));
        // Icon uses sequence numbers 5 to 7, which is why the markup below starts at 8.
        Icon(builder, 5, "plus", "14px");
        builder.AddMarkupContent(8, "Add account\n");
        builder.CloseElement();
    }

    private void BuildAccount(RenderTreeBuilder builder, TaxiAccountDto account, int accountCount)
    {
        // Every derived value is worked out before any markup. The detail block uses several of
        // them only when it is open.
        var card = TaxiRules.CardInUse(account);
        var oldCards = TaxiRules.OldCards(account);
        var contact = TaxiRules.Contact(account.CompanyPhone, account.CompanyEmail);
        var (referenceLabel, reference) = TaxiRules.ReferenceFact(account.Reference);
        // The open state is looked up by the "account:{id}" key, so it survives rereads as long as
        // the id stays the same.
        var open = _open.Contains(AccountKey(account.Id));
        var detailId = $"tx-acc-{account.Id}";
        // A blank or whitespace-only account number counts as none.
        var hasNumber = !string.IsNullOrWhiteSpace(account.CompanyAccountNumber);

        // These fixed sequence numbers repeat for each account in the caller's loop.
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "tx-row");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "tx-line");

        builder.OpenElement(104, "span");
        builder.AddAttribute(105, "class", "tx-co");
        builder.AddContent(106, account.CompanyName);
        builder.CloseElement();

        if (TaxiRules.ShowsPrimary(account, accountCount))
        {
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "tx-prim");
            builder.AddContent(109, "Primary");
            builder.CloseElement();
        }

        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "class", "tx-kv");
        builder.AddMarkupContent(112, "<span class=\"tx-fl\">Our account</span>\n");
        builder.OpenElement(113, "span");
        builder.AddAttribute(114, "class", "tx-fv");
        // data-none marks the placeholder text so it can be styled differently from a real value.
        builder.AddAttribute(115, "data-none", hasNumber ? "0" : "1");
        builder.AddContent(116, hasNumber ? account.CompanyAccountNumber : "None");
        if (hasNumber)
        {
            // CopyButton uses sequence numbers 117 to 123, so the next element starts at 124.
            CopyButton(builder, 117, "Copy our account number", "Copy our account number", account.CompanyAccountNumber);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(124, "\n");

        builder.OpenElement(125, "span");
        builder.AddAttribute(126, "class", "tx-kv");
        builder.OpenElement(127, "span");
        builder.AddAttribute(128, "class", "tx-fl");
        // The label comes from ReferenceFact along with the display value, so it can differ by
        // account.
        builder.AddContent(129, referenceLabel);
        builder.CloseElement();
        builder.AddMarkupContent(130, "\n");
        builder.OpenElement(131, "span");
        builder.AddAttribute(132, "class", "tx-fv");
        builder.AddAttribute(133, "data-none", reference is null ? "1" : "0");
        builder.AddContent(134, reference ?? "None");
        if (reference is not null)
        {
            // The display value comes from ReferenceFact, but the copy puts the recorded
            // reference, only trimmed, on the clipboard.
            CopyButton(builder, 135, "Copy the reference as recorded", "Copy the reference", account.Reference.Trim());
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(142, "\n");

        builder.OpenElement(143, "span");
        builder.AddAttribute(144, "class", "tx-acts");
        if (!string.IsNullOrWhiteSpace(account.CompanyPhone))
        {
            // ContactButton uses ten sequence numbers, seq to seq+9. Call therefore takes 145 to
            // 154, email 155 to 164, and the details button starts at 165.
            ContactButton(builder, 145, "call", "Call", account.CompanyName, account.CompanyPhone, () => Ctx.Call(account.CompanyPhone));
        }

        if (!string.IsNullOrWhiteSpace(account.CompanyEmail))
        {
            ContactButton(builder, 155, "email", "Email", account.CompanyName, account.CompanyEmail, () => Ctx.Email(account.CompanyEmail));
        }

        builder.OpenElement(165, "button");
        builder.AddAttribute(166, "class", "tact");
        builder.AddAttribute(167, "type", "button");
        builder.AddAttribute(168, "aria-expanded", open ? "true" : "false");
        // Points at the detail block's id, which is in the markup only while the block is open.
        builder.AddAttribute(169, "aria-controls", detailId);
        builder.AddAttribute(170, "aria-label", (open ? "Hide" : "Show") + " the details of the " + account.CompanyName + " account");
        // Each button's closure captures its own account, so toggling one leaves the others as
        // they are.
        builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(AccountKey(account.Id))));
        builder.AddMarkupContent(172, "\nDetails");
        Icon(builder, 173, open ? "chev-up" : "chev-down", "14px");
        builder.CloseElement();

        // The pencil opens the edit keyed "taxiaccount:{id}" and appears only with account rights.
        if (CanChangeAccounts)
        {
            builder.OpenElement(176, "button");
            builder.AddAttribute(177, "class", "ppencil");
            builder.AddAttribute(178, "type", "button");
            builder.AddAttribute(179, "title", "Edit this taxi account");
            builder.AddAttribute(180, "aria-label", "Edit the " + account.CompanyName + " account");
            builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("taxiaccount:" + account.Id)));
            Icon(builder, 182, "pencil", "13px");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The closing element below ends tx-row, so the open detail sits inside the account's row.
        if (open)
        {
            BuildAccountDetail(builder, account, card, oldCards, contact, detailId);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the company contact, the voucher card, the budget, the archived note and the
    /// account notes. The card, old cards and contact come in already worked out by BuildAccount.
    /// </summary>
    private void BuildAccountDetail(RenderTreeBuilder builder, TaxiAccountDto account, TaxiVoucherCardDto? card,
        string? oldCards, string contact, string detailId)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "tx-detail");
        builder.AddAttribute(202, "id", detailId);
        builder.OpenElement(203, "div");
        builder.AddAttribute(204, "class", "tx-facts");

        builder.OpenElement(205, "div");
        builder.AddAttribute(206, "class", "tx-f");
        builder.AddMarkupContent(207, "<span class=\"tx-fl\">The company</span>\n");
        builder.OpenElement(208, "span");
        builder.AddAttribute(209, "class", "tx-fv");
        // Contact is an empty string, not null, when no phone or email is recorded.
        builder.AddAttribute(210, "data-none", contact.Length == 0 ? "1" : "0");
        builder.AddContent(211, contact.Length == 0 ? "No contact recorded" : contact);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(account.CompanyBookingNotes))
        {
            builder.OpenElement(212, "span");
            builder.AddAttribute(213, "class", "tx-sub");
            builder.AddContent(214, account.CompanyBookingNotes);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(215, "\n");

        builder.OpenElement(216, "div");
        builder.AddAttribute(217, "class", "tx-f");
        builder.AddMarkupContent(218, "<span class=\"tx-fl\">Voucher card</span>\n");
        builder.OpenElement(219, "span");
        builder.AddAttribute(220, "class", "tx-fv");
        builder.AddAttribute(221, "data-none", card is null ? "1" : "0");
        // With no card in use, this shows "None" and leaves out the copy button.
        builder.AddContent(222, card?.CardNumber ?? "None");
        if (card is not null)
        {
            CopyButton(builder, 223, "Copy card number", "Copy card number", card.CardNumber);
        }
        builder.CloseElement();
        // Only present when OldCards returned text; null means no old-card line.
        if (oldCards is not null)
        {
            builder.OpenElement(230, "span");
            builder.AddAttribute(231, "class", "tx-sub");
            builder.AddContent(232, oldCards);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(233, "\n");

        builder.OpenElement(234, "div");
        builder.AddAttribute(235, "class", "tx-f");
        builder.AddMarkupContent(236, "<span class=\"tx-fl\">Budget</span>\n");
        builder.OpenElement(237, "span");
        builder.AddAttribute(238, "class", "tx-fv");
        builder.AddAttribute(239, "data-none", account.Budget.HasValue ? "0" : "1");
        // Budget goes through TaxiRules.Money; a missing budget reads "Not set".
        builder.AddContent(240, account.Budget is { } budget ? TaxiRules.Money(budget) : "Not set");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // An archived company still shows the account, with a line saying it can still be charged.
        if (!account.CompanyIsActive)
        {
            builder.AddMarkupContent(241, "<span class=\"tx-sub\">The company is archived in People › Taxi companies. New bookings can still be charged to this account.</span>");
        }

        if (!string.IsNullOrWhiteSpace(account.Note))
        {
            builder.OpenElement(242, "div");
            builder.AddAttribute(243, "class", "tx-notes");
            builder.AddMarkupContent(244, "<span class=\"tx-fl\">Notes</span>\n");
            builder.OpenElement(245, "p");
            builder.AddAttribute(246, "class", "tx-note");
            // The note is trimmed for display. A whitespace-only note was already skipped by the
            // check above.
            builder.AddContent(247, account.Note.Trim());
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The grid is always rendered, even after a failure, because the failure reaches it through
    /// GridFailure instead of replacing it.
    /// </summary>
    private void BuildBookings(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "section");
        builder.AddAttribute(301, "class", "pcard tx-book");
        builder.OpenComponent<DsCardHead>(302);
        builder.AddComponentParameter(303, "Title", "Bookings");
        builder.AddComponentParameter(304, "Hint", "Booked with the company, kept here for whoever is with " + PersonFirst);
        builder.CloseComponent();
        builder.AddMarkupContent(305, "\n");
        builder.OpenElement(306, "div");
        builder.AddAttribute(307, "class", "tx-grid");
        builder.OpenComponent<DsDataGrid<TaxiBookingDto>>(308);
        builder.AddComponentParameter(309, "StateKey", "profile.taxis");
        // Reflects the kept-state store's own updating flag.
        builder.AddComponentParameter(310, "Updating", Kept.Updating);
        builder.AddComponentParameter(311, "Columns", _columns);
        builder.AddComponentParameter(312, "Rows", _rows);
        // Rows are keyed by booking id, the same value Open stores in _selected.
        builder.AddComponentParameter(313, "RowKey", new Func<TaxiBookingDto, object>(r => r.Id));
        builder.AddComponentParameter(314, "SelectedKey", _selected);
        builder.AddComponentParameter(315, "OnRowClick", EventCallback.Factory.Create<TaxiBookingDto>(this, Open));
        builder.AddComponentParameter(316, "RowMenu", new Func<TaxiBookingDto, IReadOnlyList<GridMenuItem>>(RowMenuOf));
        builder.AddComponentParameter(317, "Tiles", _tiles);
        builder.AddComponentParameter(318, "SearchPlaceholder", "Search places, companies and names");
        builder.AddComponentParameter(319, "InitialSort", _initialSort);
        builder.AddComponentParameter(320, "Loading", _loading);
        builder.AddComponentParameter(321, "Failure", GridFailure);
        builder.AddComponentParameter(322, "CountNoun", new GridCountNoun("booking", "bookings"));
        builder.AddComponentParameter(323, "Note", GridNote);
        builder.AddComponentParameter(324, "EmptyTitle", "No taxi bookings");
        builder.AddComponentParameter(325, "EmptyNote",
            CanChangeBookings ? "Press Add booking to record one after it is booked with the company." : null);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Takes seven sequence numbers, seq to seq+6; callers leave that gap before their next number.
    /// </summary>
    private void CopyButton(RenderTreeBuilder builder, int seq, string title, string label, string text)
    {
        builder.OpenElement(seq, "button");
        builder.AddAttribute(seq + 1, "class", "tx-copy");
        builder.AddAttribute(seq + 2, "type", "button");
        builder.AddAttribute(seq + 3, "title", title);
        builder.AddAttribute(seq + 4, "aria-label", label);
        builder.AddAttribute(seq + 5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Copy(text)));
        builder.AddMarkupContent(seq + 6, "⧉");
        builder.CloseElement();
    }

    /// <summary>
    /// Takes ten sequence numbers, seq to seq+9, because the icon inside uses seq+6 to seq+8.
    /// </summary>
    private void ContactButton(RenderTreeBuilder builder, int seq, string icon, string verb, string company, string detail,
        Func<Task> onClick)
    {
        builder.OpenElement(seq, "button");
        builder.AddAttribute(seq + 1, "class", "tact");
        builder.AddAttribute(seq + 2, "type", "button");
        builder.AddAttribute(seq + 3, "title", verb + " " + company + ", " + detail);
        builder.AddAttribute(seq + 4, "aria-label", verb + " " + company);
        builder.AddAttribute(seq + 5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        Icon(builder, seq + 6, icon, "14px");
        builder.AddMarkupContent(seq + 9, verb + "\n");
        builder.CloseElement();
    }

    /// <summary>
    /// Takes three sequence numbers, seq to seq+2.
    /// </summary>
    private static void Icon(RenderTreeBuilder builder, int seq, string kind, string size)
    {
        builder.OpenComponent<DsStrokeIcon>(seq);
        builder.AddComponentParameter(seq + 1, "Kind", kind);
        builder.AddComponentParameter(seq + 2, "Size", size);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by the accounts error and the grid error. Its EventCallback targets this component,
    /// so Blazor rerenders once LoadAsync finishes.
    /// </summary>
    private void RetryButton(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "pctl");
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddContent(4, "Try again");
        builder.CloseElement();
    }

    /// <summary>
    /// Resets the loading, failure and date state, then runs the read through the kept-state store.
    /// It passes a fetch, a callback that applies the read, and one that clears loading. Any
    /// exception becomes _failure, and only a good read is handed up.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = new GridLoading("Loading the bookings", null);
        _failure = null;
        // Refreshed here so tiles, sort keys and the change check are relative to this load's day.
        _today = NzClock.Now.Date;

        // Filled only by the apply callback; it stays empty when the read fails.
        IReadOnlyList<TaxiCompanyDto> companies = [];

        try
        {
            // Whether the companies are read as well is part of the key, so the two reads are kept apart.
            var changesAccounts = CanChangeAccounts;
            // Example: the same client read with and without account rights gives two separate
            // keys, so a cached read without companies is never served where companies are needed.
            await Kept.RunAsync(
                KeptScreens.Key(KeptKeys.Person(ClientId) + "taxis", changesAccounts),
                async () =>
                {
                    // Both requests are started before either is awaited, so they run at the same
                    // time.
                    var taxis = Api.GetClientTaxisAsync(ClientId);

                    // A failed companies read leaves the list empty rather than failing the screen.
                    var companiesTask = changesAccounts
                        ? Api.GetTaxiCompaniesAsync()
                        : Task.FromResult<List<TaxiCompanyDto>>([]);

                    var read = await taxis;

                    List<TaxiCompanyDto> resolved;
                    try
                    {
                        resolved = await companiesTask;
                    }
                    catch
                    {
                        // Swallows only the companies failure. An exception from the taxis read
                        // still propagates and fails the whole load.
                        resolved = [];
                    }

                    return new TaxisRead(read, resolved);
                },
                read =>
                {
                    // Apply callback: stores the read and tells the freshness tracker this tab is
                    // current again.
                    _taxis = read.Taxis;
                    companies = read.Companies;

                    _freshnessSource?.Loaded();

                    _rows = _taxis.Bookings;

                    // The columns are rebuilt only when the answer flips. Example: false before
                    // and true now adds the visit column; true both times keeps the same list.
                    if (TaxiRules.ShowsVisits(_taxis.Visits) != _visitColumn)
                    {
                        _visitColumn = TaxiRules.ShowsVisits(_taxis.Visits);
                        _columns = Columns();
                    }
                },
                () =>
                {
                    // Clears the loading state and rerenders once the store has finished.
                    _loading = null;
                    StateHasChanged();
                });
        }
        catch (Exception e)
        {
            // A failed check is not the same as "there are none" &#x2014; the grid says which.
            _taxis = null;
            _rows = Array.Empty<TaxiBookingDto>();
            // ToUserMessage turns the exception into the text shown in both error states.
            _failure = e.ToUserMessage();
        }
        finally
        {
            // Runs on success and on failure, so the grid never stays stuck in its loading state.
            _loading = null;
        }

        // A failed read hands nothing up, or it would clear a summary that may well still be right.
        if (_taxis is not null)
        {
            // The companies list is empty when the read ran without account rights or the
            // companies request failed.
            Ctx.TaxisLoaded?.Invoke(_taxis, companies);
        }
    }

    /// <summary>
    /// Null when there is no failure, so the grid shows rows or its empty state instead.
    /// </summary>
    private RenderFragment? GridFailure => _failure is null
        ? null
        : builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The bookings did not load");
            builder.AddComponentParameter(2, "Message", _failure);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)RetryButton);
            builder.CloseComponent();
        };

    /// <summary>
    /// Marks the row as selected in the grid, then asks Ctx for the read-only view of the booking.
    /// </summary>
    private void Open(TaxiBookingDto r)
    {
        _selected = r.Id;
        Ctx.Edit("view:taxibooking:" + r.Id);
    }

    /// <summary>
    /// "Open" is always offered. Change and cancel are added only with booking rights and when
    /// IsChangeable accepts the booking against _today.
    /// </summary>
    private IReadOnlyList<GridMenuItem> RowMenuOf(TaxiBookingDto r)
    {
        var items = new List<GridMenuItem> { new("Open", () => Open(r)) };
        if (CanChangeBookings && TaxiRules.IsChangeable(r, _today))
        {
            items.Add(new GridMenuItem("Change", () => Ctx.Edit("taxibooking:" + r.Id)));

            // Cancelling names the <i>booking</i> &#x2014; "Cancel booking", not a bare "Cancel" that would
            // read as closing this form.
            items.Add(new GridMenuItem("Cancel booking", () => Ctx.Edit("canceltaxibooking:" + r.Id), Danger: true));
        }

        return items;
    }

    /// <summary>
    /// The grid for the booking rows: pick-up, trip, company, the support person at pick-up when the roster
    /// answers it, who booked it, and the record id last.
    /// </summary>
    private IReadOnlyList<GridColumn<TaxiBookingDto>> Columns()
    {
        // Assembled in a fixed order: base columns, then the optional visit column, then the
        // booked-by column, then the record id. Example: 3 + 1 + 1 + 1 gives 6 columns with the
        // visit column, and 5 without it.
        IReadOnlyList<GridColumn<TaxiBookingDto>> leading = BaseColumns();
        GridColumn<TaxiBookingDto>[] visit = _visitColumn ?
        [
            new()
            {
                Key = "visit",
                FilterSection = "Who",
                Label = "Support person at pick-up",
                Width = "minmax(160px,1fr)",
                Filter = true,
                Groupable = true,
                Noun = "shift at pick-up",
                Value = r => TaxiRules.VisitWho(r, _taxis?.Visits ?? TaxiVisitsRead.Unavailable),
                Sub = TaxiRules.VisitSub
            }
        ] : [];
        IReadOnlyList<GridColumn<TaxiBookingDto>> trailing = ByColumn();
        // The extra 1 reserves the last slot for the record-id column.
        var all = new GridColumn<TaxiBookingDto>[leading.Count + visit.Length + trailing.Count + 1];
        var at = 0;
        foreach (GridColumn<TaxiBookingDto> column in leading) { all[at++] = column; }
        ReadOnlySpan<GridColumn<TaxiBookingDto>> rest = visit;
        rest.CopyTo(all.AsSpan(at));
        at += rest.Length;
        foreach (GridColumn<TaxiBookingDto> column in trailing) { all[at++] = column; }
        all[at] = GridColumn<TaxiBookingDto>.RecordId(r => r.Id);
        // Copies the array into a fresh list for the grid.
        return [.. all];
    }

    private IReadOnlyList<GridColumn<TaxiBookingDto>> BaseColumns() =>
    [
        new()
        {
            // This key is the one _initialSort names, so the grid opens sorted by pick-up.
            Key = "pick",
            Label = "Pick-up",
            Width = "170px",
            Noun = "pick-up",
            Value = r => TaxiRules.Pickup(r.PickupAt, _today),
            Sub = TaxiRules.PickupSub,
            SortValue = r => TaxiRules.SortKey(r, _today),
            SortLabels = ("soonest first", "latest first")
        },
        new()
        {
            Key = "trip",
            Label = "Trip",
            Width = "minmax(240px,1.6fr)",
            Noun = "trip",
            Value = TaxiRules.Trip,
            Sub = TaxiRules.TripSub
        },
        new()
        {
            Key = "company",
            FilterSection = "What",
            Label = "Company",
            Width = "minmax(170px,1fr)",
            Filter = true,
            Groupable = true,
            Noun = "company",
            Value = r => r.CompanyName,
            Sub = TaxiRules.BookingLine
        }
    ];

    /// <summary>Who booked each booking, and when.</summary>
    private IReadOnlyList<GridColumn<TaxiBookingDto>> ByColumn() =>
    [
        new()
        {
            // A missing booker shows as "Not recorded"; the sub line dates are relative to _today.
            Key = "by",
            FilterSection = "Who",
            Label = "Booked by",
            Width = "minmax(170px,1fr)",
            Tone = "muted",
            Filter = true,
            Groupable = true,
            Noun = "who booked it",
            Value = r => r.BookedByName ?? "Not recorded",
            Sub = r => TaxiRules.ByLine(r, _today)
        }
    ];
}
