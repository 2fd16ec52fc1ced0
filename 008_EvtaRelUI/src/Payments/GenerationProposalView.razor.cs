using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>
/// The confirm surface for a draft claim run after Suggest.
/// The same screen proposes a weekly claim run and the quarterly support payment, because
/// both are the same act over two lines: this is the proposed slate, and asks nothing of
/// the person but <b>Create these claims</b>.
///
/// <para>
/// <b>Everything is a decision, and every decision has a written reason.</b> Each claim
/// line opens into a detail page that either <i>leaves the claim out</i> or files it as
/// <i>already claimed</i>. A not-due setup fee waives the charge on the service line
/// straight away, and a refusal from the server is shown on the page.
/// </para>
///
/// <para>
/// Nothing about a line is re-rated here. The server resolved the fees and rates and
/// decided the lines; this surface displays what came back and renders the money through
/// <see cref="FundingText"/>.
/// </para>
/// </summary>
public class GenerationProposalView : ComponentBase, IDisposable
{
    // Where each claim line leaves a trace:
    //   claims          — the claim lines the run proposed and nobody has set aside.
    //   skipped         — why the run found no claim, plus every line set aside here.
    //   _marks          — already claimed, with the reason given by this person.
    //   _leftOut        — left out of this run by this person.
    //   _notDue         — setup fee marked as not due, with the reason given.
    private readonly Dictionary<int, (GenerationLineDto Source, string Reason)> _marks = [];
    private readonly Dictionary<int, GenerationLineDto> _leftOut = [];
    private readonly Dictionary<int, (GenerationLineDto Source, string Reason)> _notDue = [];
    private List<GenerationLineRow> _claims = [];
    private List<GenerationSkipRow> _skips = [];
    private View _view = View.Claims;
    private bool _confirming;
    private bool _busy;
    private string? _error;
    private GenerationProposalDto? _shown;
    private bool _markBusy;
    private string? _markError;
    private IDisposable? _tracked;
    private bool _committed;

    private const string MarkerName = "you";

    // The detail page that has the person's attention, if any.
    private GenerationLineDto? _open;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pr");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "pr-card");

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "pr-head");
        __builder.OpenElement(6, "button");
        __builder.AddAttribute(7, "type", "button");
        __builder.AddAttribute(8, "class", "fp-back");
        __builder.AddAttribute(9, "title", "Back to claim runs (Alt+←)");
        __builder.AddAttribute(10, "aria-label", "Back to claim runs");
        __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        __builder.AddMarkupContent(12, "‹");
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n            ");
        __builder.OpenElement(14, "span");
        __builder.AddAttribute(15, "class", "pr-titles");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "pr-title-row");
        __builder.OpenElement(18, "span");
        __builder.AddAttribute(19, "class", "pr-title");
        __builder.AddContent(20, Proposal.KindLabel);
        __builder.CloseElement();
        __builder.AddMarkupContent(21, "\r\n                    ");
        __builder.OpenComponent<DsChip>(22);
        __builder.AddComponentParameter(23, "Label", "Preview");
        __builder.AddComponentParameter(24, "Tone", "info");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(25, "\r\n                ");
        __builder.AddMarkupContent(26, "<span class=\"fp-k\">Nothing is created yet. Leaving this preview throws it away.</span>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(27, "\r\n\r\n        ");

        __builder.OpenElement(28, "div");
        __builder.AddAttribute(29, "class", "pr-strip");
        __builder.AddMarkupContent(30, "<span class=\"fp-k\">Total</span>\r\n            ");
        __builder.OpenElement(31, "span");
        __builder.AddAttribute(32, "class", "pr-big");
        __builder.AddContent(33, FundingText.Cents(KeptTotal));
        __builder.CloseElement();
        __builder.AddMarkupContent(34, "\r\n            ");
        __builder.OpenComponent<DsChip>(35);
        __builder.AddComponentParameter(36, "Label", ClaimsChip);
        __builder.CloseComponent();
        __builder.AddMarkupContent(37, "\r\n            ");
        __builder.OpenComponent<DsChip>(38);
        __builder.AddComponentParameter(39, "Label", SkippedChip);
        __builder.CloseComponent();
        if (IsSupport)
        {
            __builder.OpenElement(40, "span");
            __builder.AddAttribute(41, "class", "fp-k gcd-mono");
            __builder.AddContent(42, "Last week ");
            __builder.AddContent(43, FundingText.Cents(LastWeekTotal));
            __builder.AddMarkupContent(44, " · earlier weeks ");
            // Earlier weeks is the remainder of the kept total. For example, with a total of
            // 500.00 of which 200.00 is last week, this shows 300.00.
            __builder.AddContent(45, FundingText.Cents(KeptTotal - LastWeekTotal));
            __builder.CloseElement();
        }
        // OverRows and the totals rebuild the kept list each time they are read. All of them
        // reflect the current marks without needing any caching.
        if (OverRows.Count > 0)
        {
            __builder.OpenComponent<DsChip>(46);
            __builder.AddComponentParameter(47, "Label", $"▲ {OverRows.Count} over the service authorisation");
            __builder.AddComponentParameter(48, "Tone", "warn");
            __builder.CloseComponent();
        }
        __builder.AddMarkupContent(49, "<span class=\"pgap\"></span>\r\n            ");
        __builder.OpenElement(50, "span");
        __builder.AddAttribute(51, "class", "fp-k");
        __builder.AddContent(52, PeriodLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(53, "\r\n\r\n        ");

        __builder.OpenElement(54, "div");
        __builder.AddAttribute(55, "class", "pr-rungs");
        __builder.AddMarkupContent(56, "<span class=\"pr-rung\"><span class=\"pr-step\" data-done=\"1\" aria-hidden=\"true\">✓</span>\r\n                <span class=\"pr-rung-body\"><span class=\"pr-rung-l\">Preview</span>\r\n                    <span class=\"pr-rung-m\">Check it before the claims are created</span></span></span>\r\n            ");
        __builder.AddMarkupContent(57, "<span class=\"pr-rung\"><span class=\"pr-step\" data-done=\"0\" aria-hidden=\"true\">2</span>\r\n                <span class=\"pr-rung-body\"><span class=\"pr-rung-l\">Created</span>\r\n                    <span class=\"pr-rung-m\">Nothing is created yet</span></span></span>\r\n            <span class=\"pgap\"></span>");
        if (CanRun && !_confirming)
        {
            // A run with nothing in it offers no button at all.
            if (_claims.Count > 0 || _marks.Count > 0)
            {
                __builder.OpenElement(58, "button");
                __builder.AddAttribute(59, "type", "button");
                __builder.AddAttribute(60, "class", "fp-btn");
                __builder.AddAttribute(61, "data-primary", "1");
                __builder.AddAttribute(62, "disabled", _busy);
                __builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartConfirm));
                __builder.AddContent(64, "Create these claims");
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();

        // The act itself is confirmed before it happens, because once it has
        // happened every change is a credit against a paid claim.
        if (_confirming)
        {
            __builder.OpenElement(65, "div");
            __builder.AddAttribute(66, "class", "pr-confirm");
            __builder.OpenElement(67, "div");
            __builder.AddAttribute(68, "class", "fp-foot");
            __builder.AddAttribute(69, "data-tone", "warn");
            __builder.AddMarkupContent(70, "<span aria-hidden=\"true\">▲</span>\r\n                    ");
            __builder.OpenElement(71, "span");
            __builder.AddContent(72, ConfirmLine);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(73, "\r\n                ");
            __builder.OpenElement(74, "div");
            __builder.AddAttribute(75, "class", "fp-decide");
            __builder.OpenElement(76, "button");
            __builder.AddAttribute(77, "type", "button");
            __builder.AddAttribute(78, "class", "fp-btn");
            __builder.AddAttribute(79, "data-primary", "1");
            __builder.AddAttribute(80, "disabled", _busy);
            __builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CommitAsync));
            __builder.AddContent(82, CommitLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(83, "\r\n                    ");
            __builder.OpenElement(84, "button");
            __builder.AddAttribute(85, "type", "button");
            __builder.AddAttribute(86, "class", "fp-btn");
            __builder.AddAttribute(87, "disabled", _busy);
            __builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirming = false; }));
            __builder.AddContent(89, "Cancel");
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\r\n                    <span class=\"pgap\"></span>\r\n                    ");
            __builder.OpenElement(91, "span");
            __builder.AddAttribute(92, "class", "fp-k");
            __builder.AddContent(93, "This cannot be undone. A mistake is corrected with a credit.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_error))
        {
            __builder.OpenElement(94, "div");
            __builder.AddAttribute(95, "class", "pg-draft");
            __builder.OpenComponent<DsStateInlineError>(96);
            __builder.AddComponentParameter(97, "Title", "That did not go through");
            __builder.AddComponentParameter(98, "Message", _error);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.OpenElement(99, "div");
        __builder.AddAttribute(100, "class", "pr-views");
        __builder.OpenElement(101, "button");
        __builder.AddAttribute(102, "type", "button");
        __builder.AddAttribute(103, "class", "pr-view");
        __builder.AddAttribute(104, "data-on", On(View.Claims));
        __builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetViewAsync(View.Claims)));
        __builder.AddMarkupContent(106, "\r\n                Claims ");
        __builder.OpenElement(107, "span");
        __builder.AddAttribute(108, "class", "pr-view-n");
        __builder.AddContent(109, _claims.Count);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(110, "\r\n            ");
        __builder.OpenElement(111, "button");
        __builder.AddAttribute(112, "type", "button");
        __builder.AddAttribute(113, "class", "pr-view");
        __builder.AddAttribute(114, "data-on", On(View.Skipped));
        __builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetViewAsync(View.Skipped)));
        __builder.AddMarkupContent(116, "\r\n                Skipped ");
        __builder.OpenElement(117, "span");
        __builder.AddAttribute(118, "class", "pr-view-n");
        __builder.AddContent(119, _skips.Count);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        if (_view == View.Claims)
        {
            __builder.OpenElement(120, "div");
            __builder.AddAttribute(121, "class", "pr-mount");
            __builder.OpenComponent<DsDataGrid<GenerationLineRow>>(122);
            __builder.AddComponentParameter(123, "StateKey", IsSupport ? "payments.generation.preview.support" : "payments.generation.preview");
            __builder.AddComponentParameter(124, "Columns", ClaimColumns);
            // The grid takes a read-only list. The list is rebuilt whole by Rebuild and never
            // edited in place.
            __builder.AddComponentParameter(125, "Rows", (IReadOnlyList<GenerationLineRow>)_claims);
            __builder.AddComponentParameter(126, "RowKey", new Func<GenerationLineRow, object>(r => r.Id));
            // This keeps the open line highlighted in the grid. It is null whenever no detail page
            // is open.
            __builder.AddComponentParameter(127, "SelectedKey", _openKey);
            __builder.AddComponentParameter(128, "OnRowClick", EventCallback.Factory.Create<GenerationLineRow>(this, OpenAsync));
            __builder.AddComponentParameter(129, "SearchPlaceholder", "Search a client or a service line");
            __builder.AddComponentParameter(130, "InitialSort", ClaimSort);
            __builder.AddComponentParameter(131, "Note", Proposal.RateProvenance);
            __builder.AddComponentParameter(132, "TotalNote", "claims in this preview");
            __builder.AddComponentParameter(133, "EmptyTitle", "This run found nothing to claim");
            __builder.AddComponentParameter(134, "EmptyNote", "Every client it read is on Skipped, with the reason.");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(135, "div");
            __builder.AddAttribute(136, "class", "pr-mount");
            __builder.OpenComponent<DsDataGrid<GenerationSkipRow>>(137);
            __builder.AddComponentParameter(138, "StateKey", "payments.generation.preview.skipped");
            __builder.AddComponentParameter(139, "Columns", SkipColumns);
            __builder.AddComponentParameter(140, "Rows", (IReadOnlyList<GenerationSkipRow>)_skips);
            __builder.AddComponentParameter(141, "RowKey", new Func<GenerationSkipRow, object>(r => r.Id));
            __builder.AddComponentParameter(142, "SearchPlaceholder", "Search a client or a reason");
            __builder.AddComponentParameter(143, "InitialGroup", "reason");
            __builder.AddComponentParameter(144, "TotalNote", "clients skipped");
            __builder.AddComponentParameter(145, "EmptyTitle", "Nothing was skipped");
            __builder.AddComponentParameter(146, "EmptyNote", "Every client the run read has a claim.");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // One claim line at a time. A setup-fee line has its own decision — the
        // charge becomes a waiver on the service line — so it has its own detail
        // page rather than sharing one with a weekly shortfall.
        if (_open is { } open && IsSetupFee)
        {
            __builder.OpenComponent<GenerationSetupFeeDetail>(147);
            __builder.AddComponentParameter(148, "Line", open);
            __builder.AddComponentParameter(149, "CanLeaveOut", CanRun);
            __builder.AddComponentParameter(150, "CanMarkNotDue", CanMarkNoFeeDue);
            __builder.AddComponentParameter(151, "IsLeftOut", open.ServiceLineId is { } id && _leftOut.ContainsKey(id));
            // The waiver reason is looked up by service-line id. It is null when the fee has not
            // been marked as not due.
            __builder.AddComponentParameter(152, "NotDueNote",
                open.ServiceLineId is { } sid && _notDue.TryGetValue(sid, out var m) ? m.Reason : null);
            __builder.AddComponentParameter(153, "ChosenBy", MarkerName);
            __builder.AddComponentParameter(154, "Busy", _markBusy);
            __builder.AddComponentParameter(155, "Refusal", _markError);
            __builder.AddComponentParameter(156, "OnClose", EventCallback.Factory.Create(this, CloseDetail));
            __builder.AddComponentParameter(157, "OnLeaveOut", EventCallback.Factory.Create<GenerationLineDto>(this, LeaveOut));
            __builder.AddComponentParameter(158, "OnNotDue", EventCallback.Factory.Create<(GenerationLineDto, string)>(this, MarkNotDue));
            __builder.AddComponentParameter(159, "OnPutBack", EventCallback.Factory.Create<GenerationLineDto>(this, Unmark));
            __builder.CloseComponent();
        }
        else if (_open is { } line)
        {
            __builder.OpenComponent<GenerationClaimDetail>(160);
            __builder.AddComponentParameter(161, "Line", line);
            __builder.AddComponentParameter(162, "CanMark", CanMark);
            __builder.AddComponentParameter(163, "MarkedNote",
                line.ServiceLineId is { } sid && _marks.TryGetValue(sid, out var m) ? m.Reason : null);
            __builder.AddComponentParameter(164, "MarkedBy", MarkerName);
            __builder.AddComponentParameter(165, "OnClose", EventCallback.Factory.Create(this, CloseDetail));
            __builder.AddComponentParameter(166, "OnMark", EventCallback.Factory.Create<(GenerationLineDto, string)>(this, MarkAsync));
            __builder.AddComponentParameter(167, "OnUnmark", EventCallback.Factory.Create<GenerationLineDto>(this, Unmark));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;
    [Inject] private EditorRegistry Editors { get; set; } = default!;

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>The proposal being confirmed — already built by the calls that opened this.</summary>
    [Parameter, EditorRequired] public GenerationProposalDto Proposal { get; set; } = default!;

    /// <summary>True when nothing about the card rules out running it, by the signed-in person (carried down).</summary>
    [Parameter] public bool CanRun { get; set; }

    /// <summary>True to offer marking a claim line as already claimed (carried down). Its reason
    /// is mandatory.</summary>
    [Parameter] public bool CanMark { get; set; }

    /// <summary>True to offer telling a setup fee it is not due. Still mandatory with a
    /// written reason, still checked server-side.</summary>
    [Parameter] public bool CanMarkNoFeeDue { get; set; }

    /// <summary>Leaves the proposal without creating anything.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Fires with the posted pass once the claims have been created.</summary>
    [Parameter] public EventCallback<GenerationPassDto> OnCommitted { get; set; }

    /// <summary>Opens on Skipped rather than Claims.</summary>
    [Parameter] public bool StartOnSkipped { get; set; }

    [Parameter] public EventCallback<bool> SkippedChanged { get; set; }

    /// <summary>Registers the unsaved decisions, so closing the window with marks or lines
    /// left out is noticed until the claims are created.</summary>
    protected override void OnInitialized()
    {
        // The tracker reports nothing once the claims are created, or while no mark or left-out
        // line is held. Waivers are not counted, because they have already been sent to the
        // service line when they were made.
        _tracked = Editors.Track(
            () => _committed || (_marks.Count == 0 && _leftOut.Count == 0) ? null : HeldAs,
            Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// When marks and left-out lines are both held, the label names the marks.
    /// </summary>
    private string HeldAs => _marks.Count > 0
            ? "Claim run (claims marked as already claimed)"
            : "Claim run (setup fees left out)";

    /// <summary>
    /// Releasing the tracker stops a closed view from being reported as holding unsaved work.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    private bool IsSupport => Proposal.Kind == GenerationKind.FormerFamilySupport;
    private bool IsSetupFee => Proposal.Kind == GenerationKind.SetupFee;

    private string On(View view) => _view == view ? "1" : "0";

    private async Task SetViewAsync(View view)
    {
        // Selecting the view already shown does nothing and does not notify the parent.
        if (_view == view) return;
        _view = view;
        await SkippedChanged.InvokeAsync(view == View.Skipped);
    }

    /// <summary>
    /// A different proposal starts clean: the decisions made against the previous one
    /// are dropped, and the view is chosen once, on the first proposal.
    /// </summary>
    protected override void OnParametersSet()
    {
        // A new proposal is recognised by reference, not by content. A re-render that passes the
        // same instance keeps every decision, while a fresh instance with identical lines still
        // wipes them.
        if (ReferenceEquals(_shown, Proposal)) return;

        // The starting view is taken from StartOnSkipped only for the first proposal. Later
        // proposals keep whatever view the person switched to.
        if (_shown is null) _view = StartOnSkipped ? View.Skipped : View.Claims;

        // Decisions are keyed by service-line id, so a mark or waiver made against the previous
        // proposal could land on an unrelated line in this one. That is why all three lists are
        // cleared together before the rows are rebuilt.
        _shown = Proposal;
        _marks.Clear();
        _leftOut.Clear();
        _notDue.Clear();
        _markError = null;
        _committed = false;
        _open = null;
        // Clearing the open key along with the open line keeps the grid from showing a selection
        // that has no detail page behind it.
        _openKey = null;

        Rebuild();
    }

    private void Rebuild()
    {
        // A line with no service-line id cannot be marked, left out or waived, because every
        // decision is keyed by that id. Such a line always stays among the claims.
        _claims = Proposal.Lines
            .Where(l => l.ServiceLineId is not { } id
                     || (!_marks.ContainsKey(id) && !_leftOut.ContainsKey(id) && !_notDue.ContainsKey(id)))
            .Select(l => new GenerationLineRow(l))
            .ToList();
        // Set-aside lines come first in this order: marked, waived, left out. The server's own
        // skips follow, so the person's decisions sit at the top before any regrouping.
        _skips =
                 [
                     ..
                     _marks.Values.Select(m => new GenerationSkipRow(m.Source, m.Reason, MarkerName)),
                     ..
                     _notDue.Values.Select(m => new GenerationSkipRow(m.Source, "No setup fee due", m.Reason, "Marked by you")),
                     ..
                     _leftOut.Values.Select(l => new GenerationSkipRow(l, "Left out of this run", null, "Left out by you")),
                     ..
                     Proposal.Skipped.Select(s => new GenerationSkipRow(s))
                 ];
    }

    // === Derived from the proposal and the marks ================================

    /// <summary>The lines still proposed, in the order the server built them.</summary>
    private IReadOnlyList<GenerationLineDto> Kept =>
            _claims.Select(c => c.Source).ToList();

    private decimal KeptTotal => Kept.Sum(l => l.Amount);

    /// <summary>The part of the total that is last week's amount; the rest belongs to
    /// earlier weeks.</summary>
    private decimal LastWeekTotal => Kept.Sum(l => l.LastWeekAmount ?? 0m);

    /// <summary>The claims over the service authorisation — named, so a capped claim
    /// is never silent.</summary>
    private IReadOnlyList<GenerationLineDto> OverRows => Kept.Where(l => l.OverBy != null).ToList();
    /// <summary>
    /// The N0 format adds group separators, so 1234 lines read as "1,234 claims".
    /// </summary>
    private string ClaimsChip => _claims.Count == 1 ? "1 claim" : $"{_claims.Count:N0} claims";
    private string SkippedChip => _skips.Count == 0 ? "none skipped" : $"{_skips.Count:N0} skipped";
    /// <summary>
    /// Only the dates are compared, so a period that starts and ends on the same day shows as one
    /// day even if the times differ.
    /// </summary>
    private string PeriodLine => Proposal.PeriodStart.Date == Proposal.PeriodEnd.Date
            ? FundingText.Day(Proposal.PeriodStart)
            : FundingText.Range(Proposal.PeriodStart, Proposal.PeriodEnd);
    private string CommitLabel => _claims.Count == 1 ? "Create 1 claim" : $"Create {_claims.Count:N0} claims";
    /// <summary>
    /// The period end is passed only for a weekly run. Client names over the authorisation are
    /// de-duplicated, so a client with several capped lines is named once.
    /// </summary>
    private string ConfirmLine => GenerationRules.ConfirmLine(
            Proposal.Kind, _claims.Count, KeptTotal,
            Proposal.Kind == GenerationKind.Weekly ? Proposal.PeriodEnd : null,
            _marks.Count, _marks.Values.Sum(m => m.Source.AppointmentCount ?? 0),
            [.. OverRows.Select(l => l.ClientName).Distinct()],
            0, _leftOut.Count);
    /// <summary>
    /// Support runs sort by the dates each claim covers. Other runs sort by amount.
    /// </summary>
    private GridSort ClaimSort => IsSupport ? new("covers", false) : new("amount", true);

    // === Detail pages (each with its own reason, required) =====================

    // The grid key of the open line, so the grid shows it as selected.
    private object? _openKey;

    /// <summary>
    /// Opening the confirm strip closes any detail page, so no decision can change the slate while
    /// the person is confirming it.
    /// </summary>
    private void StartConfirm() { _confirming = true; _open = null; _openKey = null; }

    // Only a line that can be decided on opens: a support line, or a setup-fee line
    // when the person holds one of its two rights.
    private void OpenAsync(GenerationLineRow row)
    {
        // Lines without a service-line id never open, since there would be nothing to decide.
        // Outside support and setup-fee runs, no line opens at all.
        if (row.ServiceLineId is null) return;
        if (!IsSupport && !(IsSetupFee && (CanRun || CanMarkNoFeeDue)))
            return;
        _open = row.Source;
        _openKey = row.Id;
    }

    /// <summary>
    /// The refusal belongs to the page that showed it, so closing the page clears it.
    /// </summary>
    private void CloseDetail() { _open = null; _openKey = null; _markError = null; }

    private void MarkAsync((GenerationLineDto Source, string Reason) mark)
    {
        if (mark.Source.ServiceLineId is not { } id) return;
        // Marking the same line again overwrites the earlier reason rather than adding a second
        // entry.
        _marks[id] = mark;
        // Any change to the slate closes the confirm strip, so the count and total in ConfirmLine
        // are never confirmed from an older state.
        _confirming = false;
        Rebuild();
    }

    private void LeaveOut(GenerationLineDto line)
    {
        if (line.ServiceLineId is not { } id) return;
        // A line carries at most one decision. Leaving it out drops any waiver held locally,
        // although this step does not send anything to the server.
        _notDue.Remove(id);            // one decision per line: leaving it out replaces a waiver
        _leftOut[id] = line;
        _confirming = false;
        Rebuild();
    }

    private async Task MarkNotDue((GenerationLineDto Source, string Reason) mark)
    {
        if (mark.Source.ServiceLineId is not { } id) return;

        // The waiver reaches the service line now. A refusal stays on the page.
        if (!await SetNotDueAsync(id, new SetRatesRequest { SetupFeeNotDue = true, SetupFeeNotDueNote = mark.Reason })) return;

        // This mirrors LeaveOut: a waiver that went through replaces a local leave-out, so the
        // line appears only once on Skipped.
        _leftOut.Remove(id);           // one decision per line: a waiver replaces leaving it out
        _notDue[id] = mark;
        _confirming = false;
        Rebuild();
    }

    private Task Unmark(GenerationLineDto line) =>
            line.ServiceLineId is { } id ? PutBackAsync(id) : Task.CompletedTask;

    private Task PutBack(GenerationSkipRow row) =>
            row.Source.ServiceLineId is { } id ? PutBackAsync(id) : Task.CompletedTask;

    /// <summary>Gives a line back to the run from whichever list it was in. A waived fee is
    /// restored on the server first; the line only comes back once that has succeeded.</summary>
    private async Task PutBackAsync(int serviceLineId)
    {
        // A waived fee is restored on the server first. If that is refused, the line stays on
        // Skipped and the local waiver is kept.
        if (_notDue.ContainsKey(serviceLineId))
        {
            // Setting the flag false restores the fee, because that is the state it came from.
            if (!await SetNotDueAsync(serviceLineId, new SetRatesRequest { SetupFeeNotDue = false })) return;
            _notDue.Remove(serviceLineId);
        }
        else if (!(_marks.Remove(serviceLineId) | _leftOut.Remove(serviceLineId)))
            return;

        _confirming = false;
        Rebuild();
    }

    /// <summary>Tells the server a setup fee is not due, or that it is again. A refusal is
    /// shown on the open detail page, or on this surface when no page is open.</summary>
    private async Task<bool> SetNotDueAsync(int serviceLineId, SetRatesRequest request)
    {
        // StateHasChanged before the await lets the detail page show Busy while the request is in
        // flight. The finally block repaints it again once the request ends.
        _markBusy = true;
        _markError = null;
        StateHasChanged();
        try
        {
            await Api.SetServiceLineRatesAsync(serviceLineId, request);
            return true;
        }
        catch (Exception ex)
        {
            _markError = ex.ToUserMessage();
            // With no detail page open, as when Put it back is used from the Skipped grid, the
            // refusal would have nowhere to appear. It is copied into the surface error instead.
            if (_open is null) _error = _markError;
            return false;
        }
        finally
        {
            _markBusy = false;
            StateHasChanged();
        }
    }

    private async Task CommitAsync()
    {
        // _busy disables Create these claims, Create and Cancel, so a second click cannot commit
        // twice while the first request is running.
        _busy = true;
        _error = null;
        StateHasChanged();

        // The save-status job is always ended, as failed or completed, on every path below.
        var job = SaveStatus.BeginJob("Claim run", "Creating the claims", null);
        try
        {
            // A small exchange: the marks and what was left out, keyed by service-line id so the
            // client never carries claim amounts.
            var request = new GenerationCommitRequest
            {
                Marks = _marks.Select(m => new GenerationMarkDto { ServiceLineId = m.Key, Note = m.Value.Reason }).ToList(),
                LeftOut = _leftOut.Keys.ToList(),
            };

            // Waivers are not part of this request, because each was applied to its service line
            // when it was made.
            var (pass, error) = await Api.CommitGenerationAsync(Proposal.Kind, request);
            // A refusal from the server closes the confirm strip, so the person reviews the slate
            // again before retrying. A thrown exception leaves the strip open.
            if (error is not null)
            {
                _error = error;
                _confirming = false;
                await job.FailedAsync(error);
                return;
            }

            // The flag is set before OnCommitted runs. The editor tracker then stops reporting
            // unsaved decisions even if the parent closes this view during the callback.
            _committed = true;
            await job.CompletedAsync("Claim run created");
            // pass is treated as present whenever error is null.
            await OnCommitted.InvokeAsync(pass!);
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            await job.FailedAsync(_error);
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    // === Columns ===============================================================

    private static readonly GridColumn<GenerationLineRow> _clientColumn = new()
    {
        Key = "client", FilterSection = "Who",
        Label = "Client", Width = "minmax(150px,1fr)",
        Value = r => r.Client, Sub = r => r.ClientSub,
        FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "client",
        Render = r => b => { // The name is a link; the ID under it is not.
                // A client without an id is shown as plain text, because there is no Funding tab
                // to link to.
                if (r.ClientId is not { } id) { b.OpenElement(0, "span"); b.AddAttribute(1, "class", "gen-stack"); b.OpenElement(2, "span"); b.AddContent(3, r.Client); b.CloseElement(); b.OpenElement(4, "span"); b.AddAttribute(5, "class", "gen-sub"); b.AddContent(6, r.ClientSub); b.CloseElement(); b.CloseElement(); b.AddContent(7, " "); return; } b.OpenElement(8, "span"); b.AddAttribute(9, "class", "gen-stack"); b.OpenElement(10, "a"); b.AddAttribute(11, "class", "gen-client"); b.AddAttribute(12, "href", GenerationRowLinks.FundingRoute(id)); b.AddAttribute(13, "title", "Open this client's Funding tab"); b.AddContent(14, r.Client); b.CloseElement(); b.OpenElement(15, "span"); b.AddAttribute(16, "class", "gen-sub"); b.AddContent(17, r.ClientSub); b.CloseElement(); b.CloseElement();
            }
    };

    private static readonly GridColumn<GenerationLineRow> _lineColumn = new()
    {
        Key = "line", FilterSection = "What",
        Label = "Service line", Width = "minmax(130px,0.8fr)",
        Value = r => r.ServiceLine,
        Filter = true, Groupable = true, Noun = "service line", AllLabel = "Any service line"
    };

    private static readonly GridColumn<GenerationLineRow> _workingsColumn = new()
    {
        Key = "workings", Label = "How it was worked out", Width = "minmax(220px,1.4fr)",
        Value = r => r.Workings, Tone = "muted", Sortable = false, Noun = "workings",
        Render = r => b => { b.OpenElement(18, "span"); b.AddAttribute(19, "class", "gen-stack"); b.OpenElement(20, "span"); b.AddAttribute(21, "class", "gen-workings"); b.AddContent(22, r.Workings); b.CloseElement(); b.CloseElement(); b.AddContent(23, " "); }
    };

    private static readonly GridColumn<GenerationLineRow> _amountColumn = new()
    {
        // The claim's amount, sorted, filtered and summed by its numeric value.
        Key = "amount", FilterSection = "Money",
        Label = "Amount", Width = "160px",
        Value = r => r.Amount, Align = "end", Mono = true, Noun = "amount",
        SortValue = r => r.AmountSort,
        SortLabels = ("smallest first", "largest first"),
        FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number,
        RangeValue = r => r.AmountSort,
        Sum = true, SumLabel = "total", SumValue = r => r.AmountSort,
        SumFormat = n => FundingText.Cents(n),
        Render = r => b => { b.OpenElement(24, "span"); b.AddAttribute(25, "class", "gen-stack"); b.AddAttribute(26, "data-end", "1"); b.OpenElement(27, "span"); b.AddAttribute(28, "class", "gcd-mono"); b.AddContent(29, r.Amount); b.CloseElement(); if (r.IsOver) { b.OpenElement(30, "span"); b.AddAttribute(31, "class", "gen-sub"); b.AddAttribute(32, "data-tone", "warn"); b.AddContent(33, r.OverSub); b.CloseElement(); } b.CloseElement(); }
    };

    /// <summary>What a claim line shows outside a support run.</summary>
    private static readonly IReadOnlyList<GridColumn<GenerationLineRow>> _plainColumns =
            [_clientColumn, _lineColumn, _workingsColumn, _amountColumn];

    /// <summary>What a support claim line shows: the same columns, plus the dates the claim
    /// covers and its shift count.</summary>
    private static readonly IReadOnlyList<GridColumn<GenerationLineRow>> _supportColumns =
            [
                _clientColumn,
                _lineColumn,
                new()
                {
                    Key = "covers", FilterSection = "When",
                    Label = "Covers", Width = "200px",
                    Value = r => r.Reach,
                    Filter = true, Groupable = true, Noun = "dates covered", AllLabel = "Any dates",
                    SortValue = r => r.CoversSort, SortLabels = ("earliest first", "latest first"),
                    Render = r => b => { b.OpenElement(34, "span"); b.AddAttribute(35, "class", "gen-stack"); b.OpenElement(36, "span"); b.AddAttribute(37, "class", "gcd-mono"); b.AddContent(38, r.Covers); b.CloseElement(); b.OpenElement(39, "span"); b.AddAttribute(40, "class", "gen-sub"); b.AddAttribute(41, "data-tone", r.EarlierWeeks > 0 ? "warn" : null); b.AddContent(42, r.CoversSub); b.CloseElement(); b.CloseElement(); }
                },
                new()
                {
                    Key = "appts", Label = "Shifts",
                    Width = "80px", Value = r => r.Appointments.ToString("N0"),
                    Align = "end", Mono = true, Noun = "shift count",
                    SortValue = r => r.Appointments,
                    Sum = true, SumLabel = "shifts", SumValue = r => r.Appointments,
                    SumFormat = n => n.ToString("N0")
                },
                _workingsColumn,
                _amountColumn,
            ];

    private IReadOnlyList<GridColumn<GenerationLineRow>> ClaimColumns => IsSupport ? _supportColumns : _plainColumns;

    /// <summary>
    /// Skip columns are built on each read rather than stored. The Put it back action needs this
    /// instance's rights and handlers, which a static field cannot hold.
    /// </summary>
    private IReadOnlyList<GridColumn<GenerationSkipRow>> SkipColumns =>
            [
                new()
                {
                    Key = "client", FilterSection = "Who",
                    Label = "Client", Width = "minmax(150px,1fr)",
                    Value = r => r.Client,
                    FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "client",
                    Render = r => b => { b.OpenElement(43, "a"); b.AddAttribute(44, "class", "gen-client"); b.AddAttribute(45, "href", GenerationRowLinks.FundingRoute(r.ClientId)); b.AddAttribute(46, "title", "Open this client's Funding tab"); b.AddContent(47, r.Client); b.CloseElement(); b.AddContent(48, " "); }
                },
                new()
                {
                    Key = "line", FilterSection = "What",
                    Label = "Service line", Width = "minmax(140px,0.9fr)",
                    Value = r => r.ServiceLine,
                    Filter = true, Groupable = true, Noun = "service line", AllLabel = "Any service line"
                },
                new()
                {
                    Key = "reason", FilterSection = "Status",
                    Label = "Why no claim", Width = "minmax(280px,2fr)",
                    Value = r => r.Reason,
                    Filter = true, Groupable = true, Noun = "reason", AllLabel = "Any reason",
                    // Where a note was written, it is shown with who wrote it.
                    Render = r => r.Note is { } note
                            ? b => { b.OpenElement(49, "span"); b.AddAttribute(50, "class", "gen-stack"); b.OpenElement(51, "span"); b.AddAttribute(52, "class", "gen-note"); b.AddContent(53, note); b.CloseElement(); b.OpenElement(54, "span"); b.AddAttribute(55, "class", "gen-sub"); b.AddContent(56, r.NoteMeta); b.CloseElement(); b.CloseElement(); b.AddMarkupContent(57, "\r\n"); }
                            : (RenderFragment)(b => { b.OpenElement(58, "span"); b.AddContent(59, r.Reason); b.CloseElement(); })
                },
                new()
                {
                    Key = "fix", FilterSection = "Status",
                    Label = "Fix in", Width = "150px",
                    Value = r => r.FixSurface ?? string.Empty,
                    Filter = true, Groupable = true, Noun = "surface", AllLabel = "Anywhere",
                    // An action where the right is held, plain text where it is not.
                    Render = r => r.IsPendingMark && (CanMark || IsSetupFee)
                            ? b => { b.OpenElement(60, "button"); b.AddAttribute(61, "type", "button"); b.AddAttribute(62, "class", "fp-btn"); b.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PutBack(r))); b.AddEventStopPropagationAttribute(64, "onclick", true); b.AddContent(65, "Put it back"); b.CloseElement(); b.AddMarkupContent(66, "\r\n"); }
                            : (RenderFragment)(b => { b.OpenElement(67, "span"); b.AddContent(68, r.FixSurface); b.CloseElement(); })
                },
            ];

    private enum View
    {
        Claims,
        Skipped,
    }
}
