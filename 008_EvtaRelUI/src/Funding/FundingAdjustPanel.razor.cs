/*
 * Lets office staff post a funding adjustment between a client's funded service authorisations and
 * the sides a movement sets against them, such as another client, administration, the client's
 * deposit or accrual, or a write-off. It also moves or corrects a paid claim, or reverses an
 * earlier entry. The component starts with a finder, or with a subject the parent hands in. It
 * then reads every funded authorisation, and AdjustmentRules works out the periods that can take
 * the other leg and any refusal. The footer status and CanPost check the same conditions in the
 * same order, and PostAsync sends the move, reversal or create request. Generation counters let
 * only the newest of overlapping reads write their result, and a fingerprint of the form tells the
 * editor registry whether unposted typing would be lost on close.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

public partial class FundingAdjustPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// Decorative arrow placed between the two legs in both the ordinary form and the move form;
    /// aria-hidden keeps screen readers from announcing it, because each leg already has its own
    /// "out of" or "into" heading.
    /// </summary>
    private const string LegsArrow = "<span class=\"fadj-legs-arrow\" aria-hidden=\"true\">→</span>";

    /// <summary>
    /// Every value of the enum, read once for all instances; Offered filters this list on each
    /// render to decide which options the movement select shows.
    /// </summary>
    private static readonly AdjustmentMovement[] Movements = Enum.GetValues<AdjustmentMovement>();

    /// <summary>
    /// The registry is asked in OnInitialized to track this form, so the parent can learn whether
    /// closing would lose typing; the API client serves every read and every post below.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Which container the panel sits in, written to data-chrome: "pane" or
    /// "sheet". In the pane a further adjustment starts from the finder again.
    /// </summary>
    [Parameter] public string Chrome { get; set; } = "pane";

    /// <summary>
    /// Subject is copied into _subject only when its ServiceDocumentId differs from the last one
    /// handed in, so the component keeps its own working copy and later reads can replace it with a
    /// fresher row.
    /// </summary>
    [Parameter] public FundedAuthorisationDto? Subject { get; set; }
    /// <summary>
    /// The Cancel button is rendered only when a handler is bound; OnPosted receives the reference
    /// the service returned, or the "Moved to …" sentence for a claim move.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }
    [Parameter] public EventCallback<string> OnPosted { get; set; }

    /// <summary>
    /// Hand it a balance the funder just handed back and the form opens as the
    /// move it is: the amount typed at the client, the movement preselected.
    /// </summary>
    [Parameter] public AdjustmentMovement? InitialMovement { get; set; }
    /// <summary>
    /// Applied once in OnParametersSetAsync and only when above zero, rounded to two places; the
    /// claim's own amount is used only when this is null.
    /// </summary>
    [Parameter] public decimal? InitialAmount { get; set; }

    /// <summary>
    /// The invoice run the request came from. Handing it on tells the credit
    /// screen not to make the office identify the credit that is sitting there.
    /// </summary>
    [Parameter] public int? InvoiceAlertId { get; set; }

    /// <summary>
    /// Whether a write-off is offered. One already chosen stays offered.
    /// </summary>
    [Parameter] public bool CanWriteOff { get; set; }

    /// <summary>
    /// A paid claim to be corrected. When set it fixes what the window is
    /// about: a credit or a charge against another client for that claim,
    /// or, for a claim being moved, the period it moves to.
    /// </summary>
    [Parameter] public ServiceClaimListDto? Claim { get; set; }

    /// <summary>
    /// The entry this one reverses. Reversing is its own magnitude and signs,
    /// so it adopts both legs and the reason is the whole of the form.
    /// </summary>
    [Parameter] public FundingMovementDto? ReverseOf { get; set; }

    /// <summary>
    /// The movement shown until InitialMovement or a handed-in claim replaces it; every leg, check
    /// and request below is keyed on it.
    /// </summary>
    private AdjustmentMovement _movement = AdjustmentMovement.BringForward;
    /// <summary>
    /// Picks between the two write-off choices; true makes the subject the side money comes out of,
    /// so the two legs swap places on the next render.
    /// </summary>
    private bool _writeOffIsCredit;
    private FundedAuthorisationDto? _subject;
    private FundedAuthorisationDto? _counterparty;
    /// <summary>
    /// The paid claim picked from _anchorClaims when no Claim parameter is given; EffectiveClaim
    /// prefers the parameter over this.
    /// </summary>
    private ServiceClaimListDto? _claim;
    /// <summary>
    /// Set by Recompute from AdjustmentRules.RefusalFor; while it is non-null the amount, date and
    /// reason fields are not rendered and CanPost stays false.
    /// </summary>
    private AdjustmentRefusal? _refusal;
    private string _query = string.Empty;
    private List<FundedAuthorisationDto> _results = new();
    /// <summary>
    /// TotalFound from the server can exceed _results.Count because searches ask for a page of 8;
    /// FinderNote compares the two.
    /// </summary>
    private int _totalFound;
    /// <summary>
    /// _amountText is kept as typed so the input and the fingerprint show exactly what the office
    /// entered, while _amount is its parsed value and falls back to 0 when the text does not parse.
    /// </summary>
    private decimal _amount;
    private string _amountText = string.Empty;
    /// <summary>
    /// Effective reads this only once the office has picked a date or no run credit applies. For
    /// example, with nothing picked and a Recoup whose paying period has a RunCreditDate, Effective
    /// is that date; after OnEffectiveChanged sets _effectiveChosen the picked date wins.
    /// </summary>
    private DateTime _effective = DateTime.Today;
    private bool _effectiveChosen;
    private string _reason = string.Empty;
    /// <summary>
    /// Non-null once a post succeeded: the body switches to RenderPosted, the footer disappears,
    /// HoldsTyping goes false and CanPost refuses a second post until Reset clears it.
    /// </summary>
    private string? _posted;
    /// <summary>
    /// Shown first in the footer status ahead of every other message; also carries a failed read of
    /// the period's claims.
    /// </summary>
    private string? _postFailure;
    /// <summary>
    /// Fingerprint of the form at the moment it counts as untouched; reset after seeding and after
    /// Reset so that values the panel filled in itself are not reported as typing.
    /// </summary>
    private string _openedAs = "";
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Both handles are released in Dispose: the freshness registration and the editor tracking.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// Without a claim, every movement except WriteOff is offered, and WriteOff joins when
    /// CanWriteOff is true or it is already the chosen movement, so a choice made earlier never
    /// vanishes from the select. With a claim the choice narrows to Credit and MoveToSibling.
    /// </summary>
    private IEnumerable<AdjustmentMovement> Offered => Claim is null
        ? Movements.Where(m => m != AdjustmentMovement.WriteOff || CanWriteOff || _movement == AdjustmentMovement.WriteOff)
        : new[] { AdjustmentMovement.Credit, AdjustmentMovement.MoveToSibling };

    /// <summary>
    /// IsMove and IsReverse pick the form's mode; RenderForm, FooterStatus, CanPost and PostAsync
    /// all test move first, then reverse, then the ordinary adjustment.
    /// </summary>
    private bool IsMove => Claim?.Correction == ClaimCorrection.Move;
    private bool IsReverse => ReverseOf is not null;
    private bool IsAccrualMovement => AdjustmentRules.IsAccrual(_movement);
    private bool IsDepositMovement => _movement == AdjustmentMovement.DepositPaidOut;

    // A credit, or a charge moved to another client, corrects a paid claim.
    private bool IsClaimMovement => _movement is AdjustmentMovement.Credit or AdjustmentMovement.MoveToSibling;

    // The paid claims of the chosen period, offered when no claim was handed
    // in. Choosing one is what sets the amount.
    private List<ServiceClaimListDto> _anchorClaims = new();
    /// <summary>
    /// ClaimPickerShown is true only for a Credit or MoveToSibling with a subject and no handed-in
    /// claim; it drives LoadAnchorClaimsAsync and the extra claim select in the subject's leg.
    /// </summary>
    private ServiceClaimListDto? EffectiveClaim => Claim ?? _claim;
    private bool _anchorClaimsLoading;
    /// <summary>
    /// Bumped on each read of the period's claims so that an answer arriving after a newer read
    /// started is dropped.
    /// </summary>
    private int _anchorClaimsGeneration;

    // Moving a claim chooses a period of the same child, not an account's
    // other service authorisation.
    private int? _moveTargetId;

    /// <summary>True when a claim is being corrected but none is chosen yet.</summary>
    private bool ClaimPickerShown => Claim is null && IsClaimMovement && _subject is not null;

    // The slot is the credit's own day when there is a credit and none was
    // chosen, so the entry lands in the week it
    // corrects rather than today's. Once the office picks a date it is kept.
    private DateTime Effective =>
        !_effectiveChosen && CarriesRunCredit && Paying?.RunCreditDate is { } run
            ? run
            : _effective;

    // ---- freshness -----

    [CascadingParameter] private EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The parent's lifetime. Tracking of what was typed ends when it closes.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The freshness tracker is handed RefreshAsync so the finder and counterparties can be read
    /// again later; the returned source is told of each successful search and disposed with the
    /// component.
    /// </summary>
    protected override void OnInitialized()
    {
        _freshnessSource = Freshness?.Register(() => RefreshAsync());
        // HoldsTyping compares Typing() with this baseline. Typing() fingerprints the movement,
        // write-off choice, amount text, Effective and reason, not the subject, so choosing or
        // changing whose funding alone is not typing.
        _openedAs = Typing();
        // A posting stops answering, so the parent's close is always allowed.
        _tracked = Editors.Track(
            () => HoldsTyping ? "Funding adjustment" : null,
            Lifetime?.Closed ?? CancellationToken.None);
    }

    /// <summary>
    /// Something typed since the form opened and not yet posted.
    /// </summary>
    private bool HoldsTyping => _posted is null && Typing() != _openedAs;

    /// <summary>
    /// The whole of the half-made entry, which is what "changed" means here.
    /// Whose funding is not part of it: the parent decides whether the form
    /// opens from the table at all.
    /// </summary>
    private string Typing() => EvtaRel.UI.Services.Editors.FormFingerprint.Of(
        new { _movement, _writeOffIsCredit, _amountText, Effective, _reason });

    /// <summary>
    /// The finder always, and the other service authorisations once a subject
    /// is chosen.
    /// </summary>
    private async Task RefreshAsync()
    {
        // A blank query is sent as null, the same request OnParametersSetAsync makes when nothing
        // is handed in.
        await SearchAsync(string.IsNullOrWhiteSpace(_query) ? null : _query);
        // Counterparties are reread only when a subject exists, since LoadCounterpartiesAsync
        // returns at once without one.
        if (_subject is not null) await LoadCounterpartiesAsync();
    }

    // One request at a time. SearchAsync runs from both the typing path and
    // parameter application, and CancelPendingRequests does not touch a call
    // the server has already returned: without these two, a slow "" landing
    // after the user's own query reverts the list.
    private CancellationTokenSource? _typing;
    private int _searchGeneration;
    /// <summary>
    /// True while a search is in flight; the finder shows "Searching…" in place of the result list
    /// and status line.
    /// </summary>
    private bool _searching;
    private string? _searchFailure;

    /// <summary>
    /// Both handles are null-conditional, so disposing before OnInitialized assigned them does not
    /// throw.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    // The initial movement and amount, and the claim, seed the form once.
    private bool _claimApplied;
    /// <summary>
    /// Each flag makes its block run on the first parameter set that carries the value; later
    /// parameter sets with the same values leave the office's edits alone.
    /// </summary>
    private bool _initialApplied;

    protected override async Task OnParametersSetAsync()
    {
        // Seeding is skipped entirely when neither initial value was given, so the default
        // movement and an empty amount stand.
        if (!_initialApplied && (InitialMovement is not null || InitialAmount is not null))
        {
            _initialApplied = true;
            if (InitialMovement is { } starting) _movement = starting;
            if (InitialAmount is { } amount && amount > 0)
            {
                // Math.Round on a decimal uses banker's rounding: 12.345 becomes 12.34 and 12.355
                // becomes 12.36. The invariant culture keeps a dot separator, which the number
                // input accepts.
                _amount = Math.Round(amount, 2);
                _amountText = _amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }
            // Rebasing the fingerprint here means the seeded movement and amount do not make the
            // form report unposted typing.
            _openedAs = Typing();
        }
        if (!_claimApplied && Claim is { } given)
        {
            _claimApplied = true;
            // A claim being corrected rather than moved starts as a Credit unless the caller asked
            // for a movement; a move keeps whatever movement is set because the move form never
            // shows it.
            if (!IsMove && InitialMovement is null) _movement = AdjustmentMovement.Credit;
            // The claim's amount excluding GST fills the amount only when no initial amount was
            // handed in, so an explicit InitialAmount wins over the claim.
            if (InitialAmount is null)
            {
                _amount = given.AmountExcludingGst;
                _amountText = _amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }
            _openedAs = Typing();
        }

        // Re-read the freshly fetched subject each time the page hands this
        // component a newer instance, so the panel tracks data reloads rather
        // than keeping whatever it was first opened with. The change guard
        // breaks the set->reload->set loop: LoadCounterpartiesAsync's own
        // StateHasChanged is what re-enters this method, and the equal subject
        // it reads back falls through rather than re-fetching.
        if (Subject is { } given2 && _givenSubjectId != given2.ServiceDocumentId)
        {
            // Recording the id before the read means a re-entrant call made during
            // LoadCounterpartiesAsync sees an equal id and does not start another read.
            _givenSubjectId = given2.ServiceDocumentId;
            _subject = given2;
            await LoadCounterpartiesAsync();
        }
        else if (Subject is null && _subject is null && _results.Count == 0)
        {
            // Nothing handed in, nothing chosen and an empty list: load the finder's first page so
            // it does not open blank.
            await SearchAsync(null);
        }
    }

    private int? _givenSubjectId;

    /// <summary>
    /// Debounces the finder. Each keystroke cancels the previous delay, so typing "ab" quickly
    /// starts a delay for "a", cancels it on "b", and only "ab" is searched 220 ms after the last
    /// key.
    /// </summary>
    private async Task OnQueryAsync(ChangeEventArgs e)
    {
        _query = e.Value?.ToString() ?? string.Empty;
        _typing?.Cancel();
        // The local copy matters: _typing is replaced on the next keystroke, and the check after
        // the delay must test this call's own token.
        var cts = _typing = new CancellationTokenSource();
        try
        {
            await Task.Delay(220, cts.Token);   // trim keystrokes, never block typing
            if (!cts.IsCancellationRequested) await SearchAsync(_query);
        }
        catch (TaskCanceledException) { }
    }

    private async Task SearchAsync(string? query)
    {
        // The generation taken here is compared after the await; only the call whose number is
        // still current writes results, failures or the searching flag.
        var generation = ++_searchGeneration;
        _searching = true;
        _searchFailure = null;
        StateHasChanged();
        try
        {
            // Asks for at most 8 rows; TotalFound reports how many matched in all, which
            // FinderNote uses.
            var found = await Api.SearchFundedAuthorisationsAsync(query, 8);
            if (generation != _searchGeneration) return;   // a later keystroke answered first
            _results = found.Results;
            _totalFound = found.TotalFound;
            // Reports the successful read to the freshness source; failed or superseded reads do
            // not.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // A superseded call's failure is dropped too, so an old error cannot overwrite newer
            // results.
            if (generation != _searchGeneration) return;
            // An empty page and a failed call answer differently, which is
            // the whole reason the search cannot throw into the board.
            _results = [];
            _totalFound = 0;
            _searchFailure = "The search did not finish: " + ex.ToClause();
        }
        finally
        {
            // Only the newest call clears the flag, so a stale call finishing early cannot hide
            // "Searching…" while the current one is still running.
            if (generation == _searchGeneration)
            {
                _searching = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// With 23 matches and 8 shown the note reads "Showing 8 of 23 …"; with 1 match and 1 shown it
    /// uses the singular; N0 adds thousands separators.
    /// </summary>
    private string FinderNote =>
        _totalFound == 0
            ? "No funded service authorisation matches."
            : _results.Count >= _totalFound
                ? $"{_totalFound:N0} funded service {(_totalFound == 1 ? "authorisation" : "authorisations")}."
                : $"Showing {_results.Count} of {_totalFound:N0} funded service authorisations. Narrow the search to find a particular one.";

    /// <summary>
    /// Choosing a row sets the subject before the read, so the form renders at once and fills in
    /// its options when the read returns.
    /// </summary>
    private async Task ChooseSubjectAsync(FundedAuthorisationDto row)
    {
        _subject = row;
        await LoadCounterpartiesAsync();
    }

    /// <summary>
    /// Resets everything tied to the subject and bumps each read's generation, so a counterparty,
    /// accrual or deposit read still in flight for the old subject drops its answer. Movement,
    /// amount, date and reason are left as they are.
    /// </summary>
    private void ClearSubject()
    {
        _subject = null;
        _counterparty = null;
        _counterparties = new();
        _scope = new();
        _otherQuery = string.Empty;
        _claim = null;
        _refusal = null;
        _counterpartyFailure = null;
        _counterpartyGeneration++;
        _accrualHeld = null;
        _accrualClientId = null;
        _accrualFailure = null;
        _accrualGeneration++;
        _depositHeld = null;
        _depositClientId = null;
        _depositFailure = null;
        _depositGeneration++;
    }

    private async Task OnMovementAsync(ChangeEventArgs e)
    {
        // The select's value is the enum's integer; a value that does not parse leaves the
        // movement unchanged while the clearing below still runs.
        if (int.TryParse(e.Value?.ToString(), out var chosen)) _movement = (AdjustmentMovement)chosen;
        // A counterparty, the other-client search and a picked claim belong to the previous
        // movement's rules, so they are cleared before the new rules are applied.
        _counterparty = null;
        _otherQuery = string.Empty;
        _claim = null;
        // With no authorisations read yet the full read runs, and it loads the claims and held
        // balances itself; otherwise the existing read is reused through Recompute.
        if (_scope.Count == 0) await LoadCounterpartiesAsync();
        else Recompute();
        // These three return early when the new movement does not use them, and the balance loads
        // also return when the same client's figure is already held.
        await LoadAnchorClaimsAsync();
        await LoadAccrualAsync();
        await LoadDepositAsync();
    }

    private async Task LoadDepositAsync()
    {
        // Only a DepositPaidOut with a subject needs the deposit; a figure already held for the
        // same client is reused.
        if (!IsDepositMovement || _subject is not { } chosen) return;
        if (_depositClientId == chosen.ClientId && _depositHeld is not null) return;
        var mine = ++_depositGeneration;
        _depositFailure = null;
        // The held figure is cleared before the read, so the footer shows "Reading the deposit"
        // and CanPost stays false until this read answers.
        _depositHeld = null;
        StateHasChanged();
        try
        {
            var deposit = await Api.GetDepositAsync(chosen.ClientId);
            if (mine != _depositGeneration) return;
            // No deposit record counts as nothing held. Otherwise the movements are mapped to
            // DepositMovement values and DepositRules.Figures supplies the unspent figure the
            // amount is checked against.
            _depositHeld = deposit is null
                ? 0m
                : DepositRules.Figures(deposit.Movements.Select(m =>
                    new DepositMovement(m.Id, m.Date, m.What, m.Detail, m.Reference, m.Amount, null))).Unspent;
            // The client id is recorded only on success, so after a failure the cache check above
            // does not match and Try again reads afresh.
            _depositClientId = chosen.ClientId;
        }
        catch (Exception ex)
        {
            if (mine != _depositGeneration) return;
            _depositFailure = chosen.ClientName + "'s deposit did not load: " + ex.ToClause();
        }
        // Runs for success and failure alike, but a superseded read has already returned above
        // without rendering.
        StateHasChanged();
    }

    private async Task LoadAccrualAsync()
    {
        // Used for AccrualRepaid and AccrualPaidOut; like the deposit, the held figure is cached
        // per client.
        if (!IsAccrualMovement || _subject is not { } chosen) return;
        if (_accrualClientId == chosen.ClientId && _accrualHeld is not null) return;
        var mine = ++_accrualGeneration;
        _accrualFailure = null;
        _accrualHeld = null;
        StateHasChanged();
        try
        {
            var claims = await Api.GetAccrualClaimsForClientAsync(chosen.ClientId);
            if (mine != _accrualGeneration) return;
            // Only claims that draw down funding count. For example, claims of 100 (drawing down),
            // 40 (not) and 25 (drawing down) hold 125.
            _accrualHeld = claims.Where(c => c.DrawsDownFunding).Sum(c => c.AmountExcludingGst);
            _accrualClientId = chosen.ClientId;
        }
        catch (Exception ex)
        {
            if (mine != _accrualGeneration) return;
            _accrualFailure = chosen.ClientName + "'s accrual did not load: " + ex.ToClause();
        }
        StateHasChanged();
    }

    private async Task LoadAnchorClaimsAsync()
    {
        // Outside the claim picker the list is emptied, so a list from a previous period or
        // movement is never offered.
        if (!ClaimPickerShown || _subject is not { } anchor)
        {
            _anchorClaims = new();
            return;
        }
        var generation = ++_anchorClaimsGeneration;
        _anchorClaimsLoading = true;
        StateHasChanged();
        try
        {
            var page = await Api.GetClaimsForDocumentAsync(anchor.ServiceDocumentId);
            if (generation != _anchorClaimsGeneration) return;
            // A missing page counts as no claims. Only claims without a correction and that are
            // not IrdClaim are offered, with the latest start first.
            _anchorClaims = (page?.SupportClaims ?? new())
                .Where(c => c.Correction == ClaimCorrection.None && !c.IrdClaim)
                .OrderByDescending(c => c.ClaimStartDate)
                .ToList();
        }
        catch (Exception ex)
        {
            if (generation != _anchorClaimsGeneration) return;
            _anchorClaims = new();
            // Written to _postFailure, so the footer status shows this failure ahead of every
            // other message.
            _postFailure = "The claims on this period did not load: " + ex.ToClause();
        }
        finally
        {
            // The loading flag belongs to the newest read only, as in SearchAsync.
            if (generation == _anchorClaimsGeneration)
            {
                _anchorClaimsLoading = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// The placeholder option carries 0, and a value that does not parse also yields 0. When no
    /// claim has the id, _claim becomes null and the amount typed so far is kept.
    /// </summary>
    private void OnClaimChanged(ChangeEventArgs e)
    {
        int.TryParse(e.Value?.ToString(), out var id);
        _claim = _anchorClaims.FirstOrDefault(c => c.Id == id);
        if (_claim is { } c)
        {
            // Picking a claim replaces the amount with that claim's amount excluding GST,
            // formatted as SearchAsync seeds it.
            _amount = c.AmountExcludingGst;
            _amountText = _amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// One line per claim: purpose, payee or a note that none is recorded, the claim's date range
    /// and its amount excluding GST.
    /// </summary>
    private static string ClaimText(ServiceClaimListDto c) =>
        $"{c.PurposeDisplay} · {(string.IsNullOrWhiteSpace(c.PayeeName) ? "No payee recorded" : c.PayeeName)} · {FundingText.Range(c.ClaimStartDate, c.ClaimEndDate)} · {FundingText.Cents(c.AmountExcludingGst)}";

    /// <summary>
    /// Every funded service authorisation of the client, so either side can be
    /// swapped for any of them. A failed read is a state, not an empty client.
    /// </summary>
    private async Task LoadCounterpartiesAsync()
    {
        // Without a subject there is nothing to set anything against, so nothing is read.
        if (_subject is not { } anchor) return;
        var myGeneration = ++_counterpartyGeneration;
        _counterpartyFailure = null;
        FundedAuthorisationSearchDto found;
        try
        {
            // The read is not limited to the subject's client: int.MaxValue asks for every funded
            // authorisation, and the other-client search and pickers filter this same list.
            found = await Api.SearchFundedAuthorisationsAsync(null, int.MaxValue);
        }
        catch (Exception ex)
        {
            // On failure the whole derived state is cleared and a message is set, which
            // RenderAdjustment shows with a Try again button that calls this method again.
            if (myGeneration != _counterpartyGeneration) return;
            _counterparties = new();
            _scope = new();
            _refusal = null;
            _counterparty = null;
            _counterpartyFailure = "The other service authorisations did not load: " + ex.ToClause();
            StateHasChanged();
            return;
        }
        // The success path checks the generation after the await too, so a read started for an
        // earlier subject cannot overwrite the current one.
        if (myGeneration != _counterpartyGeneration) return;
        // Swapping the subject for its row from this read keeps the refusal and figures in step
        // with balances that may have changed elsewhere; if the row is gone the old one is kept.
        _scope = found.Results;
        // The subject comes from the same fresh read, or a balance changed
        // elsewhere leaves the pair refusing on a figure that has moved on.
        if (_subject is { } keep)
            _subject = _scope.FirstOrDefault(r => r.ServiceDocumentId == keep.ServiceDocumentId) ?? _subject;
        // The counterparty is kept only while it is in that read as well.
        if (_counterparty is { } held)
            _counterparty = _scope.FirstOrDefault(r => r.ServiceDocumentId == held.ServiceDocumentId);
        // Recompute depends on the fresh list, and the claims and held balances depend on the
        // refreshed subject, hence this order.
        Recompute();
        await LoadAnchorClaimsAsync();
        // The held balances are read once the subject is known.
        await LoadAccrualAsync();
        await LoadDepositAsync();
    }

    private int _counterpartyGeneration;
    /// <summary>
    /// Non-null after a failed read: the adjustment form stops at the message and CanPost refuses.
    /// </summary>
    private string? _counterpartyFailure;

    /// <summary>
    /// Rebuilds the periods the current movement can be set against, with its refusal, from _scope
    /// and the subject. AdjustmentRules works on core FundedAuthorisation values, so results are
    /// mapped back to their DTO rows by ServiceDocumentId.
    /// </summary>
    private void Recompute()
    {
        if (_subject is not { } anchor) return;
        var all = _scope.Select(ToCore).ToList();
        var candidates = AdjustmentRules.CounterpartiesFor(_movement, ToCore(anchor), all);
        // A credit offers its periods in the order the pickers show them.
        var ordered = _movement == AdjustmentMovement.Credit
            ? AdjustmentRules.PickerOrder(candidates, DateTime.Today)
            : candidates;
        _counterparties = ordered
            .Select(a => _scope.First(r => r.ServiceDocumentId == a.ServiceDocumentId))
            .ToList();
        // The refusal is judged against the DTO rows actually offered, converted back to core
        // values.
        _refusal = AdjustmentRules.RefusalFor(_movement, ToCore(anchor), _counterparties.Select(ToCore).ToList());
        // For movements that cross clients the other client is picked through the search, so a
        // choice is kept unless it belongs to the subject's own client; nothing is picked for the
        // office.
        if (AdjustmentRules.CrossesClients(_movement))
        {
            // A period of the subject's own client cannot be the other client.
            if (_counterparty is { } c && c.ClientId == anchor.ClientId) _counterparty = null;
        }
        else
        {
            // Otherwise the current counterparty is kept when it is still offered, else the first
            // offered one is picked, or none when nothing is offered.
            _counterparty = _counterparties.FirstOrDefault(c => c.ServiceDocumentId == _counterparty?.ServiceDocumentId)
                            ?? _counterparties.FirstOrDefault();
        }
        StateHasChanged();
    }

    private void OnCounterpartyChanged(ChangeEventArgs e)
    {
        int.TryParse(e.Value?.ToString(), out var id);
        // A cross-client pick comes from OtherClientOptions, which is built from the whole scope,
        // so it is looked up there rather than in _counterparties.
        _counterparty = AdjustmentRules.CrossesClients(_movement)
            ? _scope.FirstOrDefault(c => c.ServiceDocumentId == id)
            : _counterparties.FirstOrDefault(c => c.ServiceDocumentId == id);
    }

    /// <summary>
    /// Switches the subject between periods of the same client. An id not in the read is ignored.
    /// </summary>
    private async Task OnAnchorChanged(ChangeEventArgs e)
    {
        int.TryParse(e.Value?.ToString(), out var id);
        if (_scope.FirstOrDefault(r => r.ServiceDocumentId == id) is not { } next) return;
        _subject = next;
        _claim = null;
        Recompute();
        // Accrual and deposit are not reread: they are held per client and AnchorOptions offers
        // only the subject's own client, so the cached figures still apply.
        await LoadAnchorClaimsAsync();
    }

    /// <summary>
    /// Converts a DTO row into the core type AdjustmentRules takes; the allocation and the
    /// carried-on figure are not passed.
    /// </summary>
    private static FundedAuthorisation ToCore(FundedAuthorisationDto a) => new(
        a.ServiceDocumentId, a.ClientId, a.ClientName, a.ServiceLineId, a.ServiceName,
        a.StartDate, a.EndDate, a.Remaining);

    // Whether the chosen service authorisation is the side the money comes
    // out of. A write-off of a credit nothing can use takes it out.
    private bool AnchorIsOut => _movement switch
    {
        AdjustmentMovement.Recoup or AdjustmentMovement.AccrualPaidOut => true,
        AdjustmentMovement.WriteOff => _writeOffIsCredit,
        _ => false,
    };

    /// <summary>
    /// Who stands on each leg. AnchorIsOut, above, is true for Recoup and AccrualPaidOut and for a
    /// write-off of a credit; for every other movement the subject receives the money.
    /// </summary>
    private enum Side { Anchor, Counterparty, OtherClient, Administration, Deposit, WrittenOff, Accrual }

    // Which account a leg is: the chosen one, or what the movement sets
    // against it.
    private Side SideOf(bool outgoing)
    {
        // When the leg asked for matches the subject's direction it is the subject. For example,
        // with Administration AnchorIsOut is false, so SideOf(true) falls through to
        // Administration (money comes out of it) and SideOf(false) is the subject.
        if (outgoing == AnchorIsOut) return Side.Anchor;
        return _movement switch
        {
            AdjustmentMovement.MoveToSibling => Side.OtherClient,
            AdjustmentMovement.Administration => Side.Administration,
            AdjustmentMovement.DepositPaidOut => Side.Deposit,
            AdjustmentMovement.WriteOff => Side.WrittenOff,
            AdjustmentMovement.AccrualRepaid or AdjustmentMovement.AccrualPaidOut => Side.Accrual,
            _ => Side.Counterparty,
        };
    }

    /// <summary>
    /// Sides that are not a funded authorisation have no DTO to show figures for, so they return
    /// null; Counterparty and OtherClient both use _counterparty.
    /// </summary>
    private FundedAuthorisationDto? AccountOf(bool outgoing) => SideOf(outgoing) switch
    {
        Side.Anchor => _subject,
        Side.Administration => null,
        Side.Deposit => null,
        Side.WrittenOff => null,
        Side.Accrual => null,
        _ => _counterparty,
    };

    // The side the money comes out of, which is where a refused amount is
    // measured against. Null where the held amount is read from the client's
    // own pot rather than from one authorisation's remainder.
    private FundedAuthorisationDto? Paying => SideOf(outgoing: true) switch
    {
        Side.Anchor or Side.Counterparty or Side.OtherClient => AccountOf(outgoing: true),
        _ => null,
    };

    /// <summary>
    /// Paying is the DTO on the outgoing leg only when that leg is a funded authorisation;
    /// otherwise the held accrual or deposit limits the amount. For example, with 50 remaining and
    /// no run credit, 60 is too much.
    /// </summary>
    private bool TooMuch => Paying is { } p ? _amount > Holds(p) : AccrualTooMuch || DepositTooMuch;

    /// <summary>
    /// Zero when nothing pays or the paying period has no run credit.
    /// </summary>
    private decimal RunCredit => Paying?.RunCredit ?? 0m;

    /// <summary>A settlement may spend the credit the invoice run found.</summary>
    private bool CarriesRunCredit =>
        _movement == AdjustmentMovement.Recoup
        && Paying is { RunCredit: > 0m } p
        && p.ServiceDocumentId == _subject?.ServiceDocumentId;

    /// <summary>
    /// With the invoice run's credit in play (a Recoup paid from the subject), the limit comes from
    /// AdjustmentRules.CarryOnLimit over remaining, run credit and the amount already carried on;
    /// otherwise it is simply what remains.
    /// </summary>
    private decimal Holds(FundedAuthorisationDto paying) => CarriesRunCredit
        ? AdjustmentRules.CarryOnLimit(paying.Remaining, RunCredit, paying.CarriedOnBelowZero)
        : paying.Remaining;

    // Read when the form opens and when the window is next in focus.
    // Its own generation, and the balance is
    // cleared before the read so a slow one cannot revalidate against a
    // stale one.
    private decimal? _accrualHeld;
    /// <summary>
    /// A read on focus or on changing movement replaces the figure; the client id records whose
    /// figure is held so another client's figure is never reused.
    /// </summary>
    private int? _accrualClientId;
    private string? _accrualFailure;
    private int _accrualGeneration;

    private decimal? _depositHeld;
    private int? _depositClientId;
    private string? _depositFailure;
    private int _depositGeneration;

    /// <summary>
    /// Only AccrualRepaid takes money out of the accrual; AccrualPaidOut pays from the subject and
    /// is checked through Holds instead.
    /// </summary>
    private bool AccrualTooMuch => _movement == AdjustmentMovement.AccrualRepaid
        && _accrualHeld is { } held && _amount > held;

    /// <summary>
    /// For example, with 200 held in the deposit, paying out 250 is too much and blocks posting.
    /// </summary>
    private bool DepositTooMuch => IsDepositMovement
        && _depositHeld is { } held && _amount > held;

    /// <summary>
    /// The service authorisations the movement can be set against, and every
    /// funded service authorisation read for the subject.
    /// </summary>
    private List<FundedAuthorisationDto> _counterparties = [];
    /// <summary>
    /// Every funded authorisation from the last successful read, across all clients;
    /// _counterparties is the subset the current movement allows.
    /// </summary>
    private List<FundedAuthorisationDto> _scope = [];

    /// <summary>
    /// The subject's own client's periods in picker order, feeding the subject's period select;
    /// empty without a subject.
    /// </summary>
    private List<FundedAuthorisationDto> AnchorOptions => _subject is { } chosen
        ? AdjustmentRules.PickerOrder([.. _scope.Where(r => r.ClientId == chosen.ClientId).Select(ToCore)], DateTime.Today)
            .Select(a => _scope.First(r => r.ServiceDocumentId == a.ServiceDocumentId))
            .ToList()
        : new();

    /// <summary>
    /// Periods of the chosen other client, so once a client is picked the office can switch between
    /// its periods.
    /// </summary>
    private List<FundedAuthorisationDto> OtherClientOptions => _counterparty is { } other
        ? AdjustmentRules.PickerOrder([.. _scope.Where(r => r.ClientId == other.ClientId).Select(ToCore)], DateTime.Today)
            .Select(a => _scope.First(r => r.ServiceDocumentId == a.ServiceDocumentId))
            .ToList()
        : new();

    /// <summary>
    /// Finder for a cross-client movement: other clients' periods whose client name, service name
    /// and start and end years match the query, ordered by client then newest period first.
    /// AdjustmentRules.TakeWholeClients is then given the client id as key and a limit of 8.
    /// </summary>
    private List<FundedAuthorisationDto> OtherResults => _subject is { } chosen
        ? AdjustmentRules.TakeWholeClients(
            _scope.Where(r => r.ClientId != chosen.ClientId
                              && AdjustmentRules.FinderMatches($"{r.ClientName} {r.ServiceName} {r.StartDate:yyyy} {r.EndDate:yyyy}", _otherQuery))
                .OrderBy(r => r.ClientName).ThenBy(r => r.ClientId).ThenByDescending(r => r.StartDate)
                .ToList(),
            r => r.ClientId,
            8)
        : new();

    /// <summary>
    /// Service, date range and what is left, as FundingText.Left words it from the remaining and
    /// carried-on figures.
    /// </summary>
    private static string OptionText(FundedAuthorisationDto a) =>
        $"{a.ServiceName} · {FundingText.Range(a.StartDate, a.EndDate)} · {FundingText.Left(a.Remaining, a.CarriedOnBelowZero)}";

    private string _otherQuery = string.Empty;
    private void OnOtherQuery(ChangeEventArgs e) => _otherQuery = e.Value?.ToString() ?? string.Empty;
    /// <summary>
    /// The query is cleared with the pick, so pressing Change later shows an empty search rather
    /// than the old one.
    /// </summary>
    private void ChooseOther(FundedAuthorisationDto row)
    {
        _counterparty = row;
        _otherQuery = string.Empty;
    }

    /// <summary>
    /// Sequence numbers are literal constants, as Blazor's diffing expects one stable number per
    /// place in the source; renumbering changes how the UI is patched between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fadj");
        builder.AddAttribute(2, "data-chrome", Chrome);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fadj-head");
        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "class", "fadj-title");
        if (_subject is { } from)
        {
            builder.AddContent(7, from.ClientName);
            // The arrow and second name show only for a counterparty of another client; a period
            // of the same client leaves the title as one name.
            if (_counterparty is { } to && to.ClientId != from.ClientId)
            {
                builder.AddMarkupContent(8, "<span class=\"fadj-arrow\" aria-label=\"to\">→</span>");
                builder.AddContent(9, to.ClientName);
            }
        }
        else
        {
            builder.AddContent(10, "Adjust funding");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "fadj-body");
        // Precedence: a posted result, then the finder when no subject is chosen, then the form.
        if (_posted is not null) builder.AddContent(13, RenderPosted());
        else if (_subject is null) builder.AddContent(14, RenderFinder());
        else builder.AddContent(15, RenderForm());
        builder.CloseElement();

        // The footer, with Cancel and the post button, belongs to the form only.
        if (_posted is null && _subject is not null) builder.AddContent(16, RenderFooter());
        builder.CloseElement();
    }

    private RenderFragment RenderPosted() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fadj-posted");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "fadj-posted-t");
        builder.AddContent(4, PostedLine);
        builder.CloseElement();
        // "Raise another" is offered after accrual and ordinary adjustments; a move or a reversal
        // ends with its confirmation line alone.
        if (IsAccrualMovement)
        {
            builder.AddMarkupContent(5, "<p class=\"fadj-hint\">An accrual claim on the period, so it shows on the client's Accrual statement and among the period's claims.</p>");
            builder.AddContent(6, RenderRaiseAnother());
        }
        else if (!IsMove && !IsReverse)
        {
            builder.AddMarkupContent(7, "<p class=\"fadj-hint\">Both legs carry this reference, so the two halves are one act. A later revision by the funder never reopens this transfer — anything further is a second adjustment that names this one.</p>");
            builder.AddContent(8, RenderRaiseAnother());
        }
        builder.CloseElement();
    };

    private RenderFragment RenderRaiseAnother() => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "pctl");
        builder.AddAttribute(2, "type", "button");
        // Reset clears the posted state; in the pane it also returns to the finder.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
        builder.AddContent(4, "Raise another");
        builder.CloseElement();
    };

    private RenderFragment RenderFinder() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fadj-find");
        builder.AddMarkupContent(2, "<label class=\"pfield-lab\" for=\"fadj-q\">Whose funding</label>");
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "id", "fadj-q");
        builder.AddAttribute(5, "class", "inp");
        builder.AddAttribute(6, "type", "search");
        builder.AddAttribute(7, "placeholder", "Search a client or a service");
        // One-way binding: value comes from _query and oninput feeds OnQueryAsync, which debounces
        // before searching.
        builder.AddAttribute(8, "value", _query);
        builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnQueryAsync));
        builder.AddAttribute(10, "autocomplete", "off");
        builder.CloseElement();
        // While searching the list and status line are replaced, so stale rows cannot be clicked
        // during a search.
        if (_searching)
        {
            builder.AddMarkupContent(11, "<p class=\"fadj-hint\">Searching…</p>");
        }
        else
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "fadj-results");
            builder.AddAttribute(14, "role", "listbox");
            builder.AddAttribute(15, "aria-label", "Funded service authorisations");
            foreach (var row in _results)
            {
                builder.AddContent(16, RenderRow(row, EventCallback.Factory.Create(this, () => ChooseSubjectAsync(row))));
            }
            builder.CloseElement();
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "fadj-hint");
            builder.AddAttribute(19, "role", "status");
            // A failure message takes the place of the count note, so an empty list from a failed
            // call reads differently from no matches.
            builder.AddContent(20, _searchFailure ?? FinderNote);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Static, so the same row markup serves the main finder and the other-client search; the
    /// caller supplies what a click does.
    /// </summary>
    private static RenderFragment RenderRow(FundedAuthorisationDto row, EventCallback choose) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "fadj-row");
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "role", "option");
        builder.AddAttribute(4, "aria-selected", "false");
        builder.AddAttribute(5, "onclick", choose);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "fadj-row-1");
        builder.AddContent(8, row.ClientName);
        builder.CloseElement();
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "fadj-row-2");
        builder.AddContent(11, row.ServiceName);
        builder.AddContent(12, " · ");
        builder.AddContent(13, FundingText.Range(row.StartDate, row.EndDate));
        builder.CloseElement();
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "fadj-row-3");
        builder.AddContent(16, FundingText.Left(row.Remaining, row.CarriedOnBelowZero));
        builder.CloseElement();
        builder.CloseElement();
    };

    private RenderFragment RenderForm() => builder =>
    {
        // The header names what the form is about: a handed-in claim, the entry being reversed, or
        // the chosen client with a Change button that clears the subject.
        if (Claim is { } claim)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fadj-claim");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "fadj-claim-k");
            builder.AddContent(4, IsMove ? "Moving this claim" : "Correcting this claim");
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "fadj-claim-v");
            builder.AddContent(7, ClaimText(claim));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (ReverseOf is { } reversed)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "fadj-claim");
            builder.AddMarkupContent(10, "<span class=\"fadj-claim-k\">Reversing</span>");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "fadj-claim-v");
            builder.AddContent(13, reversed.Reference);
            builder.AddContent(14, " · ");
            // An entry with no movement is labelled simply "Adjustment".
            builder.AddContent(15, reversed.Movement is { } moved ? AdjustmentRules.Label(moved) : "Adjustment");
            builder.AddContent(16, " · ");
            builder.AddContent(17, LedgerRules.Signed(reversed.Amount, FundingText.Cents));
            builder.AddContent(18, " on this service authorisation · ");
            builder.AddContent(19, reversed.Detail);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "fadj-chosen");
            builder.OpenElement(22, "span");
            builder.AddContent(23, "Whose funding · ");
            builder.AddContent(24, _subject?.ClientName);
            builder.CloseElement();
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "pctl");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSubject));
            builder.AddContent(29, "Change");
            builder.CloseElement();
            builder.CloseElement();
        }

        // A move shows only the two periods and a reason; a reversal shows only an explanation and
        // a reason, because its amount and legs come from the original entry.
        if (IsMove)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "fadj-legs");
            builder.AddContent(32, RenderMoveSide(true));
            builder.AddMarkupContent(33, LegsArrow);
            builder.AddContent(34, RenderMoveSide(false));
            builder.CloseElement();
            builder.AddContent(35, RenderReason("Why",
                " Kept with the move and never shown to a client. Its IRD part and accrual, where it has them, move with it."));
        }
        else if (IsReverse)
        {
            builder.AddMarkupContent(36, "<p class=\"fadj-hint\">A second entry with the same two legs, signs turned. Both stay on the record, and together they move nothing.</p>");
            builder.AddContent(37, RenderReason("Why", " Kept with the entry and never shown to a client."));
        }
        else
        {
            builder.AddContent(38, RenderAdjustment());
        }
    };

    private RenderFragment RenderAdjustment() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fld");
        builder.AddMarkupContent(2, "<label class=\"lbl\" for=\"fadj-move\">What is being done</label>");
        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "id", "fadj-move");
        builder.AddAttribute(5, "class", "inp");
        // The select holds the enum's integer, which OnMovementAsync parses back.
        builder.AddAttribute(6, "value", (int)_movement);
        builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMovementAsync));
        foreach (var movement in Offered)
        {
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value", (int)movement);
            builder.AddContent(10, AdjustmentRules.Label(movement));
            builder.AddContent(11, " — ");
            builder.AddContent(12, AdjustmentRules.Describes(movement));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (_movement == AdjustmentMovement.WriteOff)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "fld");
            builder.AddAttribute(15, "role", "radiogroup");
            builder.AddAttribute(16, "aria-label", "What is being written off");
            builder.AddContent(17, RenderWriteOffChoice(false,
                "<span class=\"fadj-choice-b\"><span>An amount the funder will not pay</span><span class=\"fadj-hint\">Written off into this service authorisation, so the claims it already paid are covered.</span></span>"));
            builder.AddContent(18, RenderWriteOffChoice(true,
                "<span class=\"fadj-choice-b\"><span>A credit nothing can use</span><span class=\"fadj-hint\">Written off out of this service authorisation, so the balance no longer shows as funding.</span></span>"));
            builder.CloseElement();

            // Advisory only: the warning shows when a write-off is chosen for a period that ends
            // today or later and still has funding left, and CanPost does not check it. For
            // example, a period ending next month with 300 left shows it.
            if (_subject is { } running && running.EndDate.Date >= DateTime.Today && running.Remaining > 0m)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "fadj-stop");
                builder.AddAttribute(21, "role", "status");
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "fadj-stop-t");
                builder.AddContent(24, running.ClientName);
                builder.AddContent(25, " still has ");
                builder.AddContent(26, FundingText.Cents(running.Remaining));
                builder.AddContent(27, " of funding running on this service authorisation, to ");
                builder.AddContent(28, FundingText.Day(running.EndDate));
                builder.AddContent(29, ".");
                builder.CloseElement();
                builder.AddMarkupContent(30, "<span class=\"fadj-hint\">Check whether bringing funding forward or carrying it on would settle this first. A write-off can still be posted.</span>");
                builder.CloseElement();
            }
        }

        // With the counterparty read failed, the form stops at the message and Try again, because
        // the legs and any refusal would rest on a read that did not happen.
        if (_counterpartyFailure is { } failure)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "fadj-stop");
            builder.AddAttribute(33, "role", "status");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "fadj-hint");
            builder.AddContent(36, failure);
            builder.CloseElement();
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "pctl");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadCounterpartiesAsync));
            builder.AddContent(41, "Try again");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // A refusal still shows both legs so the office can see why, but the return below skips
        // the amount, date and reason fields.
        if (_refusal is { } refusal)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "fadj-stop");
            builder.AddAttribute(44, "role", "status");
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "fadj-stop-t");
            builder.AddContent(47, refusal.Title);
            builder.CloseElement();
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "fadj-hint");
            builder.AddContent(50, refusal.Why + " " + refusal.Next);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "fadj-legs");
        builder.AddContent(53, RenderSide(true));
        builder.AddMarkupContent(54, LegsArrow);
        builder.AddContent(55, RenderSide(false));
        builder.CloseElement();

        if (_refusal is not null) return;

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "fadj-row2");
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "fld");
        builder.AddMarkupContent(60, "<label class=\"lbl\" for=\"fadj-amt\">Amount</label>");
        builder.OpenElement(61, "input");
        builder.AddAttribute(62, "id", "fadj-amt");
        builder.AddAttribute(63, "class", "inp");
        // The type, step and min attributes only guide the browser; OnAmountChanged parses
        // whatever text arrives.
        builder.AddAttribute(64, "type", "number");
        builder.AddAttribute(65, "step", "0.01");
        builder.AddAttribute(66, "min", "0");
        builder.AddAttribute(67, "value", _amountText);
        builder.AddAttribute(68, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAmountChanged));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "fld");
        builder.AddMarkupContent(71, "<label class=\"lbl\" for=\"fadj-eff\">Effective</label>");
        builder.OpenComponent<DsDateField<string>>(72);
        builder.AddComponentParameter(73, "id", "fadj-eff");
        builder.AddComponentParameter(74, "class", "inp");
        // The date field gets Effective, so a run credit's own day shows until the office picks
        // another.
        builder.AddComponentParameter(75, "Value", Effective.ToString("yyyy-MM-dd"));
        builder.AddComponentParameter(76, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEffectiveChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddContent(77, RenderReason("Why the adjustment is made", " Kept with the entry and never shown to a client."));
    };

    /// <summary>
    /// Both radios share the name "fadj-wo", so the browser checks only one; each change sets
    /// _writeOffIsCredit, which decides which leg is the subject.
    /// </summary>
    private RenderFragment RenderWriteOffChoice(bool isCredit, string markup) => builder =>
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "fadj-choice");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "radio");
        builder.AddAttribute(4, "name", "fadj-wo");
        builder.AddAttribute(5, "checked", _writeOffIsCredit == isCredit);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _writeOffIsCredit = isCredit));
        builder.CloseElement();
        builder.AddMarkupContent(7, markup);
        builder.CloseElement();
    };

    private RenderFragment RenderReason(string label, string keptNote) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fld");
        // The visible label is always "Why"; the label argument reaches only DsGrammar, and
        // keptNote follows the hint with the reason's minimum length.
        builder.AddMarkupContent(2, "<label class=\"lbl\" for=\"fadj-why\">Why</label>");
        builder.OpenElement(3, "textarea");
        builder.AddAttribute(4, "id", "fadj-why");
        builder.AddAttribute(5, "class", "ta");
        builder.AddAttribute(6, "rows", "3");
        builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnReasonChanged));
        builder.AddContent(8, _reason);
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(9);
        builder.AddComponentParameter(10, "Value", _reason);
        builder.AddComponentParameter(11, "Label", label);
        builder.CloseComponent();
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "hint");
        builder.AddContent(14, AdjustmentRules.ReasonFloorHint);
        builder.AddContent(15, keptNote);
        builder.CloseElement();
        builder.CloseElement();
    };

    private RenderFragment RenderFooter() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fadj-foot");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "fadj-status");
        builder.AddContent(4, FooterStatus);
        builder.CloseElement();
        // Cancel appears only when the parent bound OnCancel.
        if (OnCancel.HasDelegate)
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "pctl");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.AddContent(9, "Cancel");
            builder.CloseElement();
        }
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "pctl pctl-go");
        builder.AddAttribute(12, "type", "button");
        // Disabled by CanPost; PostAsync checks CanPost again before sending anything.
        builder.AddAttribute(13, "disabled", !CanPost);
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PostAsync));
        builder.AddContent(15, PostLabel);
        builder.CloseElement();
        builder.CloseElement();
    };

    private RenderFragment RenderPicker(string label, int chosen, IEnumerable<FundedAuthorisationDto> options,
        EventCallback<ChangeEventArgs> changed) => builder =>
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "inp");
        builder.AddAttribute(2, "aria-label", label);
        // The chosen id selects its option; 0 is used when nothing is chosen.
        builder.AddAttribute(3, "value", chosen);
        builder.AddAttribute(4, "onchange", changed);
        foreach (var option in options)
        {
            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value", option.ServiceDocumentId);
            builder.AddContent(7, OptionText(option));
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private RenderFragment RenderSide(bool outgoing) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fadj-leg");
        builder.AddAttribute(2, "data-way", outgoing ? "out" : "in");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fadj-leg-top");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "fadj-leg-head");
        builder.AddContent(7, outgoing ? "Money comes out of" : "Money goes into");
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "fadj-leg-amt");
        // The outgoing leg shows the amount negated and the incoming leg shows it as is, both
        // signed through LedgerRules.Signed.
        builder.AddContent(10, LedgerRules.Signed(outgoing ? -_amount : _amount, FundingText.Cents));
        builder.CloseElement();
        builder.CloseElement();

        string periodLabel = outgoing ? "The period money comes out of" : "The period money goes into";
        switch (SideOf(outgoing))
        {
            case Side.Anchor:
                // A handed-in claim fixes the subject's period, so it is shown as text rather than
                // a picker.
                if (Claim is not null && _subject is { } pinned)
                {
                    builder.OpenElement(11, "span");
                    builder.AddAttribute(12, "class", "fadj-leg-acct");
                    builder.AddContent(13, OptionText(pinned));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(14, RenderPicker(periodLabel, _subject?.ServiceDocumentId ?? 0, AnchorOptions,
                        EventCallback.Factory.Create<ChangeEventArgs>(this, OnAnchorChanged)));
                }
                // When correcting a claim without one handed in, the office picks the paid claim
                // here; picking it also sets the amount.
                if (ClaimPickerShown)
                {
                    if (_anchorClaimsLoading)
                    {
                        builder.AddMarkupContent(15, "<span class=\"fadj-hint\">Reading the claims on this period…</span>");
                    }
                    else if (_anchorClaims.Count == 0)
                    {
                        builder.AddMarkupContent(16, "<span class=\"fadj-hint\">No paid claim on this period to correct. An unpaid one is moved from its row on the client's ledger.</span>");
                    }
                    else
                    {
                        builder.OpenElement(17, "select");
                        builder.AddAttribute(18, "class", "inp");
                        builder.AddAttribute(19, "aria-label", "The claim made against the wrong place");
                        // No claim picked selects the "Choose the claim…" placeholder whose value
                        // is 0.
                        builder.AddAttribute(20, "value", _claim?.Id ?? 0);
                        builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnClaimChanged));
                        builder.OpenElement(22, "option");
                        builder.AddAttribute(23, "value", "0");
                        builder.AddContent(24, "Choose the claim…");
                        builder.CloseElement();
                        foreach (var ac in _anchorClaims)
                        {
                            builder.OpenElement(25, "option");
                            builder.AddAttribute(26, "value", ac.Id);
                            builder.AddContent(27, ClaimText(ac));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                builder.AddContent(28, RenderFigures(_subject, outgoing));
                break;
            case Side.Counterparty:
                // When the rules offer no period, the leg says so and shows no figures.
                if (_counterparties.Count == 0)
                {
                    builder.AddMarkupContent(29, "<span class=\"fadj-leg-acct fadj-leg-empty\">No period to choose</span>");
                }
                else
                {
                    builder.AddContent(30, RenderPicker(periodLabel, _counterparty?.ServiceDocumentId ?? 0, _counterparties,
                        EventCallback.Factory.Create<ChangeEventArgs>(this, OnCounterpartyChanged)));
                    builder.AddContent(31, RenderFigures(_counterparty, outgoing));
                }
                break;
            case Side.OtherClient:
                if (_counterparty is { } other)
                {
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "fadj-leg-who");
                    builder.OpenElement(34, "span");
                    builder.AddContent(35, other.ClientName);
                    builder.CloseElement();
                    builder.OpenElement(36, "button");
                    builder.AddAttribute(37, "class", "pctl");
                    builder.AddAttribute(38, "type", "button");
                    // Change clears the other client, which brings the search box and results back
                    // on the next render.
                    builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _counterparty = null));
                    builder.AddContent(40, "Change");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddContent(41, RenderPicker(
                        outgoing ? "The other client's period money comes out of" : "The other client's period money goes into",
                        other.ServiceDocumentId, OtherClientOptions,
                        EventCallback.Factory.Create<ChangeEventArgs>(this, OnCounterpartyChanged)));
                    builder.AddContent(42, RenderFigures(other, outgoing));
                }
                else
                {
                    builder.OpenElement(43, "input");
                    builder.AddAttribute(44, "class", "inp");
                    builder.AddAttribute(45, "type", "search");
                    builder.AddAttribute(46, "placeholder", "Search the client it should have been claimed against");
                    builder.AddAttribute(47, "aria-label", "The client it should have been claimed against");
                    builder.AddAttribute(48, "value", _otherQuery);
                    builder.AddAttribute(49, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOtherQuery));
                    builder.AddAttribute(50, "autocomplete", "off");
                    builder.CloseElement();
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "fadj-results");
                    builder.AddAttribute(53, "role", "listbox");
                    builder.AddAttribute(54, "aria-label", "Other clients' funded service authorisations");
                    // OtherResults filters the full read on each render; nothing is fetched while
                    // typing here.
                    foreach (var row in OtherResults)
                    {
                        builder.AddContent(55, RenderRow(row, EventCallback.Factory.Create(this, () => ChooseOther(row))));
                    }
                    builder.CloseElement();
                }
                break;
            case Side.Administration:
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "fadj-leg-acct");
                builder.AddContent(58, "Administration · ");
                // The administration leg names the subject's date range and shows no balance
                // figures.
                builder.AddContent(59, _subject is { } a ? FundingText.Range(a.StartDate, a.EndDate) : "");
                builder.CloseElement();
                builder.AddMarkupContent(60, "<span class=\"fadj-leg-bal\">Drawn before the allocation to spend.</span>");
                break;
            case Side.Accrual:
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "fadj-leg-acct");
                builder.AddContent(63, _subject?.ClientName);
                builder.AddContent(64, " · accrual");
                builder.CloseElement();
                // A failed read offers a retry, a null figure means a read is still in flight, and
                // only a held figure shows before and after.
                if (_accrualFailure is { } accrualFailure)
                {
                    builder.AddContent(65, RenderRetry(accrualFailure, LoadAccrualAsync));
                }
                else if (_accrualHeld is not { } held)
                {
                    builder.AddMarkupContent(66, "<span class=\"fadj-hint\">Reading the accrual…</span>");
                }
                else
                {
                    builder.AddMarkupContent(67, "<span class=\"fadj-leg-bal\">One pot across every line and period.</span>");
                    builder.AddContent(68, RenderHeld(held, outgoing));
                }
                break;
            case Side.Deposit:
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "fadj-leg-acct");
                builder.AddContent(71, _subject?.ClientName);
                builder.AddContent(72, " · deposit");
                builder.CloseElement();
                builder.AddMarkupContent(73, "<span class=\"fadj-leg-bal\">The client's own money, held against their name.</span>");
                // Same three states as the accrual leg, with the deposit read behind them.
                if (_depositFailure is { } depositFailure)
                {
                    builder.AddContent(74, RenderRetry(depositFailure, LoadDepositAsync));
                }
                else if (_depositHeld is not { } depositHeld)
                {
                    builder.AddMarkupContent(75, "<span class=\"fadj-hint\">Reading the deposit…</span>");
                }
                else
                {
                    builder.AddContent(76, RenderHeld(depositHeld, outgoing));
                }
                break;
            // WrittenOff is the only Side left for the default branch, as every other value has a
            // case above.
            default:
                builder.AddMarkupContent(77, "<span class=\"fadj-leg-acct\">Written off</span>");
                builder.AddMarkupContent(78, "<span class=\"fadj-leg-bal\">Not an account. The amount leaves the books here, and the entry is kept with its reason.</span>");
                break;
        }
        builder.CloseElement();
    };

    private RenderFragment RenderRetry(string failure, Func<Task> retry) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "fadj-hint");
        builder.AddContent(2, failure);
        builder.CloseElement();
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "pctl");
        builder.AddAttribute(5, "type", "button");
        // The retry is whichever loader failed; it runs the same early-return and cache checks as
        // any other load.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, retry));
        builder.AddContent(7, "Try again");
        builder.CloseElement();
    };

    private RenderFragment RenderHeld(decimal held, bool outgoing) => builder =>
    {
        // For example, held 300 with 120 going out leaves 180; 350 going out leaves -50, and the
        // after row is toned "bad".
        decimal after = held + (outgoing ? -_amount : _amount);
        builder.AddContent(0, RenderLegRow("Held now", FundingText.Cents(held)));
        builder.AddContent(1, RenderLegRow("Held after", FundingText.Cents(after), after: true, tone: after < 0 ? "bad" : null));
    };

    private static RenderFragment RenderLegRow(string label, string value, bool after = false, string? tone = null) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", after ? "fadj-leg-row fadj-leg-after" : "fadj-leg-row");
        // Only the after row carries data-tone.
        if (after) builder.AddAttribute(2, "data-tone", tone);
        builder.OpenElement(3, "span");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddContent(6, value);
        builder.CloseElement();
        builder.CloseElement();
    };

    private RenderFragment RenderFigures(FundedAuthorisationDto? account, bool outgoing) => builder =>
    {
        // A null account renders nothing, which covers a counterparty not yet chosen.
        if (account is not { } a) return;
        decimal after = a.Remaining + (outgoing ? -_amount : _amount);
        // Only the outgoing leg of a settlement that carries the run credit counts the amount as
        // carried on, and only when it is not too much. AdjustmentRules.CarriedOnBelowZero then
        // decides how much of a negative result is carried on rather than owed, and
        // FundingText.Owed tones the after row from that.
        bool carry = outgoing && CarriesRunCredit;
        decimal carried = AdjustmentRules.CarriedOnBelowZero(
            after, a.CarriedOnBelowZero + (carry && !TooMuch ? _amount : 0m));
        builder.AddContent(0, RenderLegRow("Allocation", FundingText.Cents(a.Allocation)));
        builder.AddContent(1, RenderLegRow("Available now", FundingText.Cents(a.Remaining)));
        if (carry)
        {
            builder.AddContent(2, RenderLegRow("Credit the invoice run found", FundingText.Cents(RunCredit)));
        }
        builder.AddContent(3, RenderLegRow("Available after", FundingText.Cents(after),
            after: true, tone: FundingText.Owed(after, carried) ? "bad" : null));
        // The note shows whenever a carried-on amount exists, either after this entry or already
        // on the period.
        decimal notOwed = Math.Max(carried, a.CarriedOnBelowZero);
        if (notOwed > 0)
        {
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "fadj-leg-note");
            builder.AddContent(6, FundingText.NotOwed(notOwed));
            builder.AddContent(7, ". ");
            builder.AddContent(8, "An invoice run's credit was carried on. The funder has paid it.");
            builder.CloseElement();
        }
    };

    private void OnAmountChanged(ChangeEventArgs e)
    {
        _amountText = e.Value?.ToString() ?? string.Empty;
        // Text that does not parse counts as 0, which the footer answers with "Say how much" and
        // CanPost refuses.
        _amount = decimal.TryParse(_amountText, out var v) ? v : 0m;
    }

    private void OnEffectiveChanged(ChangeEventArgs e)
    {
        // Only a parseable date is taken, and it marks the date as chosen so Effective stops
        // following a run credit's date.
        if (DateTime.TryParse(e.Value?.ToString(), out var d)) { _effective = d; _effectiveChosen = true; }
    }

    private void OnReasonChanged(ChangeEventArgs e) => _reason = e.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// The first matching condition wins, in the same order CanPost checks: post failure, move,
    /// reversal, read failures, refusal, missing counterparty or claim, amount, held balances,
    /// limits and finally the reason. For example, an amount of 0 with no reason shows "Say how
    /// much".
    /// </summary>
    private string FooterStatus
    {
        get
        {
            if (_postFailure is { } failure) return failure;
            if (IsMove) return MoveStatus;
            if (IsReverse)
            {
                // A reversal needs only a reason, so its status is the reason's or a line naming
                // the reversed reference.
                return AdjustmentRules.ReasonStatus(_reason)
                       ?? $"Puts back what {ReverseOf!.Reference} moved. Both entries stay on the record.";
            }
            if (_counterpartyFailure is not null) return "Waiting for the other service authorisations";
            if (_refusal is { } refusal) return refusal.State;
            if (AdjustmentRules.NeedsCounterparty(_movement) && _counterparty is null)
                return AdjustmentRules.CrossesClients(_movement) ? "Choose the other client" : "Choose the other service authorisation";
            if (ClaimPickerShown && _claim is null) return "Choose the claim";
            if (_amount <= 0) return "Say how much";
            if (IsAccrualMovement && _accrualFailure is not null) return "Waiting for the accrual";
            if (IsAccrualMovement && _accrualHeld is null) return "Reading the accrual";
            if (IsDepositMovement && _depositFailure is not null) return "Waiting for the deposit";
            if (IsDepositMovement && _depositHeld is null) return "Reading the deposit";
            // When the limit comes from the run's credit, the message names that credit rather
            // than the period's remaining.
            if (TooMuch && CarriesRunCredit && Paying is not null)
            {
                decimal run = RunCredit;
                return $"More than the credit the invoice run found: {FundingText.Cents(run)}";
            }
            if (TooMuch && Paying is { } over) return $"More than {over.ServiceName} {FundingText.Range(over.StartDate, over.EndDate)} has left: {FundingText.Cents(over.Remaining)}";
            if (AccrualTooMuch) return "More than the accrual holds: " + FundingText.Cents(_accrualHeld!.Value);
            if (DepositTooMuch) return "More than the deposit holds: " + FundingText.Cents(_depositHeld!.Value);
            return AdjustmentRules.ReasonStatus(_reason)
                   ?? (IsAccrualMovement ? "Posted as an accrual claim on the period. Never a payment." : "Balances to zero across both legs. Never a payment.");
        }
    }

    /// <summary>
    /// The form posts only once nothing FooterStatus names blocks it: a subject, a long enough
    /// reason, and figures that pass.
    /// </summary>
    private bool CanPost =>
        _posted is null && _subject is not null && AdjustmentRules.ReasonStatus(_reason) is null
        && (IsMove
            ? MoveTarget is not null && !MoveTooMuch
            : IsReverse
              || (_counterpartyFailure is null && _refusal is null
                  && !(AdjustmentRules.NeedsCounterparty(_movement) && _counterparty is null)
                  && !(ClaimPickerShown && _claim is null)
                  && _amount > 0
                  && !(IsAccrualMovement && (_accrualFailure is not null || _accrualHeld is null))
                  && !(IsDepositMovement && (_depositFailure is not null || _depositHeld is null))
                  && !TooMuch && !AccrualTooMuch && !DepositTooMuch));

    /// <summary>
    /// CanPost, above, refuses once posted, without a subject or with a reason AdjustmentRules does
    /// not accept; then a move needs a target within its remaining, a reversal needs nothing more,
    /// and an ordinary adjustment needs every condition FooterStatus lists.
    /// </summary>
    private string PostLabel =>
        IsMove ? "Move the claim" : IsReverse ? "Reverse the adjustment" : "Post the adjustment";

    /// <summary>
    /// A move's _posted is already a whole sentence; the other two wrap the returned reference.
    /// </summary>
    private string PostedLine => IsMove
        ? _posted ?? string.Empty
        : IsReverse ? "Reversed as " + _posted + "." : "Posted as " + _posted + ".";

    // A claim's own period, with the funded line as the fallback for one that
    // was never given one, so the periods on offer are the periods the claim
    // could belong to rather than every period of the child.
    private static DateTime ClaimDay(ServiceClaimListDto c) =>
        (c.ClaimStartDate.Year > 1900 ? c.ClaimStartDate : c.Date).Date;

    // Every other funded service authorisation of the claim's child that
    // covers the day the claim is for.
    private List<FundedAuthorisationDto> MoveOptions => Claim is { } claim && _subject is { } at
        ? AdjustmentRules.PickerOrder(
                _scope.Where(r => r.ClientId == at.ClientId && r.ServiceDocumentId != claim.ServiceDocumentId
                                   && r.StartDate.Date <= ClaimDay(claim) && r.EndDate.Date >= ClaimDay(claim)).Select(ToCore),
                DateTime.Today)
            .Select(a => _scope.First(r => r.ServiceDocumentId == a.ServiceDocumentId))
            .ToList()
        : new();

    /// <summary>
    /// ClaimDay uses the claim's start date unless its year is 1900 or earlier, such as an unset
    /// 0001-01-01, and then falls back to Date. MoveOptions lists the same client's other periods
    /// that cover that day. The target is the office's pick, else the first option with enough
    /// left, else the first option. For example, with A holding 30, B holding 80 and an amount of
    /// 50, B is used.
    /// </summary>
    private FundedAuthorisationDto? MoveTarget =>
        MoveOptions.FirstOrDefault(o => o.ServiceDocumentId == _moveTargetId)
        ?? MoveOptions.FirstOrDefault(o => o.Remaining >= _amount)
        ?? MoveOptions.FirstOrDefault();

    /// <summary>
    /// A target with less left than the claim's amount blocks the move.
    /// </summary>
    private bool MoveTooMuch => MoveTarget is { } to && _amount > to.Remaining;

    /// <summary>
    /// With no target, the status explains whether no other period covers the claim's day or
    /// whether the authorisations are still loading.
    /// </summary>
    private string MoveStatus => MoveTarget is { } to
        ? (MoveTooMuch
            ? $"More than {to.ServiceName} {FundingText.Range(to.StartDate, to.EndDate)} has left: {FundingText.Cents(to.Remaining)}"
            : AdjustmentRules.ReasonStatus(_reason)
                ?? "Moves the claim, with its IRD part and accrual where it has them. Never a payment.")
        : Claim is { } c
            ? $"No other service authorisation of {_subject?.ClientName} covers {FundingText.Day(ClaimDay(c))}"
            : "Waiting for the service authorisations";

    private void OnMoveTargetChanged(ChangeEventArgs e) =>
        _moveTargetId = int.TryParse(e.Value?.ToString(), out var v) ? v : null;

    /// <summary>
    /// The claim's current period is shown as receiving the amount back and the target as paying it
    /// out.
    /// </summary>
    private RenderFragment RenderMoveSide(bool fromSide) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fadj-leg");
        builder.AddAttribute(2, "data-way", fromSide ? "in" : "out");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fadj-leg-top");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "fadj-leg-head");
        builder.AddContent(7, fromSide ? "This claim is on" : "Move it to");
        builder.CloseElement();
        builder.CloseElement();
        if (fromSide)
        {
            if (_subject is { } from)
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "fadj-leg-acct");
                builder.AddContent(10, OptionText(from));
                builder.CloseElement();
                builder.AddContent(11, RenderFigures(from, outgoing: false));
            }
        }
        else if (MoveOptions.Count == 0)
        {
            builder.AddMarkupContent(12, "<span class=\"fadj-leg-acct fadj-leg-empty\">No other period of this client covers the claim</span>");
        }
        else
        {
            builder.AddContent(13, RenderPicker("The period the claim moves to", MoveTarget?.ServiceDocumentId ?? 0, MoveOptions,
                EventCallback.Factory.Create<ChangeEventArgs>(this, OnMoveTargetChanged)));
            builder.AddContent(14, RenderFigures(MoveTarget, outgoing: true));
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Which leg the service expects as the chosen one, for this movement and write-off choice, as
    /// AdjustmentRules.ChosenLegIsOutgoing reports it.
    /// </summary>
    private bool ServerChosenIsOut =>
        AdjustmentRules.ChosenLegIsOutgoing(_movement, _writeOffIsCredit);

    private async Task PostAsync()
    {
        // Repeats the button's check, since a click can land after state changed since the last
        // render.
        if (!CanPost || _subject is not { } anchor) return;
        _postFailure = null;

        if (IsMove && Claim is { } claim && MoveTarget is { } to)
        {
            string? failure;
            try
            {
                // The move call returns a refusal message or null; a thrown error and a refusal
                // both end in the footer status and leave the form open.
                failure = await Api.MoveClaimAsync(claim.Id, new MoveClaimRequest
                {
                    ToServiceDocumentId = to.ServiceDocumentId,
                    Reason = _reason,
                });
            }
            catch (Exception ex)
            {
                _postFailure = ex.ToUserMessage();
                return;
            }
            if (failure is not null) { _postFailure = failure; return; }
            _posted = $"Moved to {to.ServiceName} {FundingText.Range(to.StartDate, to.EndDate)}.";
            // The parent is told only after _posted is set, so the panel already shows the
            // confirmation.
            if (OnPosted.HasDelegate) await OnPosted.InvokeAsync(_posted);
            return;
        }

        // Reversing is its own entry with its own magnitude and signs, so
        // nothing but the reason is taken from what was typed above.
        if (IsReverse && ReverseOf?.AdjustmentId is { } original)
        {
            string? posted;
            string? failure;
            try
            {
                (posted, failure) = await Api.ReverseAdjustmentAsync(original,
                    new ReverseAdjustmentRequest { Reason = _reason });
            }
            catch (Exception ex)
            {
                _postFailure = ex.ToUserMessage();
                return;
            }
            if (failure is not null) { _postFailure = failure; return; }
            _posted = posted;
            if (OnPosted.HasDelegate) await OnPosted.InvokeAsync(posted);
            return;
        }

        // The entry is posted against the side the service expects to be
        // chosen; where that is the counterparty, the subject is the mate.
        bool manualRole = _counterparty is not null && ServerChosenIsOut != AnchorIsOut;
        var chosen = manualRole ? _counterparty! : anchor;
        var mate = manualRole ? (int?)anchor.ServiceDocumentId : _counterparty?.ServiceDocumentId;

        string? created;
        string? refused;
        try
        {
            (created, refused) = await Api.CreateAdjustmentAsync(new CreateAdjustmentRequest
            {
                ServiceDocumentId = chosen.ServiceDocumentId,
                Movement = _movement,
                CounterpartyServiceDocumentId = mate,
                Amount = _amount,
                EffectiveDate = Effective,
                Reason = _reason,
                ChosenLegIsOutgoing = ServerChosenIsOut,
                // A credit or a charge moved to another client names the
                // paid claim it corrects.
                ServiceClaimId = IsClaimMovement ? EffectiveClaim?.Id : null,
                // Handed on only with the run's credit, so the credit screen
                // does not guess which alert a carried amount came from.
                InvoiceAlertId = CarriesRunCredit ? InvoiceAlertId : null,
            });
        }
        catch (Exception ex)
        {
            _postFailure = ex.ToUserMessage();
            return;
        }
        // A refusal from the service is shown as the footer status, and nothing is marked posted.
        if (refused is not null) { _postFailure = refused; return; }
        _posted = created;
        // The held balance belongs to the client, so the next figure is a new
        // read rather than this one spent down.
        if (IsAccrualMovement)
        {
            _accrualHeld = null;
            _accrualClientId = null;
        }
        if (IsDepositMovement)
        {
            _depositHeld = null;
            _depositClientId = null;
        }
        // The created reference goes to the parent after the local state is settled.
        if (OnPosted.HasDelegate) await OnPosted.InvokeAsync(created);
    }

    // Starts a further adjustment; in the pane that begins from the finder.
    private async Task Reset()
    {
        // Clears the entry but keeps the movement, write-off choice and effective date; in the
        // pane the subject is cleared too, so the next adjustment starts at the finder.
        _posted = null;
        _postFailure = null;
        _amount = 0;
        _amountText = string.Empty;
        _reason = string.Empty;
        _counterparty = null;
        _claim = null;
        _anchorClaims = new();
        if (Chrome == "pane") ClearSubject();
        // The held balance is a new read: the client's own figure moved with
        // the posting.
        _openedAs = Typing();
        // Both loads return early unless the kept movement needs them and a subject remains.
        await LoadAccrualAsync();
        await LoadDepositAsync();
    }
}
