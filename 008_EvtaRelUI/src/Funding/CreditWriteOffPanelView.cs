/*
 * Shows one funding review row's leftover credit (service week, run reference, credits, debits,
 * what is left over and any claims) and lets the user write it off in two clicks: a first button
 * asks, a second confirms. The fields _confirming, _busy, _done and _error hold the panel's whole
 * state. OnParametersSet clears that state only when a different credit line arrives.
 * WriteOffAsync sends the write-off, marks the panel done and raises OnDecided. BuildRenderTree
 * draws the header, tiles, claims, done line, error and footer from that state.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The single-step credit write-off panel — one destructive act, one owner, so no
/// wizard: a cwo-reason line, the owner's read (service week / the run's reference /
/// the credits, debits and what is left over), the claims against it, then the
/// confirmation, naming the amount and the member. The factual lead is human prose
/// folded in <c>CreditWriteOffText</c>. Back returns to Review.
/// </summary>
public class CreditWriteOffPanelView : ComponentBase
{
    /// <summary>The chosen review-table row — the owner's read, folded in-browser with
    /// no second round (<see cref="FundingReviewRowDto.Credit"/>).</summary>
    [Parameter, EditorRequired] public FundingReviewRowDto Row { get; set; } = default!;

    /// <summary>Whether the credit can be moved on the Adjustments tab — when false the
    /// secondary action is simply absent.</summary>
    [Parameter] public bool CanAdjust { get; set; }

    /// <summary>
    /// Raised by the header's back button; the panel keeps no state of its own for going back and
    /// only forwards the click.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Opens the Adjustments tab on a move to another fund.</summary>
    [Parameter] public EventCallback OnAdjust { get; set; }

    /// <summary>A decision resolved the row.</summary>
    [Parameter] public EventCallback OnDecided { get; set; }

    /// <summary>
    /// _confirming switches the footer between the first button and the Cancel/confirm pair. _busy
    /// disables that pair while the request is in flight. _done hides the footer and shows the done
    /// line.
    /// </summary>
    private bool _confirming, _busy, _done;
    /// <summary>
    /// Message shown in the alert strip. It is cleared at the start of each attempt and whenever a
    /// different credit line arrives.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Starts at -1 so the first OnParametersSet stores the credit's line id. The reset it does
    /// then only repeats the field defaults.
    /// </summary>
    private int _shownLine = -1;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Row.Credit must be non-null here. OnParametersSet reads this first, so a row without a
    /// credit fails there, before any render.
    /// </summary>
    private FundingCreditWriteOffDto Credit => Row.Credit!;

    /// <summary>
    /// Name passed into the confirm and done sentences.
    /// </summary>
    private string First => CreditWriteOffText.FirstName(Row);

    /// <summary>A new load may bring a *different* credit — so a slot change resets the
    /// panel rather than carrying the previous credit's confirmation forward.</summary>
    protected override void OnParametersSet()
    {
        var line = Credit.LineId;
        if (_shownLine == line)
            return;
        _shownLine = line;
        _confirming = false;
        _done = false;
        _error = null;
    }

    /// <summary>
    /// Runs from the confirm button only, so _confirming is already true. On success the order is
    /// done, then leave confirming, then notify the parent, so the parent sees a panel that has
    /// already switched to its done view.
    /// </summary>
    private async Task WriteOffAsync()
    {
        // The handler is an EventCallback, so Blazor re-renders at the first await with _busy set.
        // That disables both footer buttons and blocks a second request.
        _busy = true;
        _error = null;
        try
        {
            // Only the failure half of the returned tuple is used. A non-null failure is shown as
            // the error while _confirming stays true, so the user can press confirm again to
            // retry.
            var (_, failure) = await Api.WriteOffInvoiceLineAsync(Credit.LineId);
            // The return still passes through finally, so _busy is cleared on a reported failure
            // too.
            if (failure != null) { _error = failure; return; }
            _done = true;
            _confirming = false;
            // Exceptions thrown by the parent's handler land in the catch below as well. In that
            // case _done is already true, so the done line and the error show together and the
            // footer stays hidden.
            await OnDecided.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Transport or other thrown errors become a user-facing message via ToUserMessage. The
            // state otherwise stays as before the attempt.
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Hand-written render tree. Each sequence number is a fixed constant tied to one spot in the
    /// markup, and Blazor diffs successive renders by these numbers. Adding an element means
    /// picking numbers that do not collide with the existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var credit = Credit;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fp");

        // Links the page's record context to the service client through RecordOpen, with Kind
        // "Client" and the row's ServiceClientId.
        __builder.OpenComponent<RecordOpen>(2);
        __builder.AddComponentParameter(3, "Kind", "Client");
        __builder.AddComponentParameter(4, "Id", (object?)Row.ServiceClientId);
        __builder.CloseComponent();

        __builder.AddMarkupContent(5, "\r\n    ");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "fp-card");

        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "fp-head");
        __builder.OpenElement(10, "button");
        __builder.AddAttribute(11, "type", "button");
        __builder.AddAttribute(12, "class", "fp-back");
        __builder.AddAttribute(13, "title", "Back to Review (Alt+←)");
        __builder.AddAttribute(14, "aria-label", "Back to Review");
        // The back button forwards straight to OnBack with no local change.
        __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        __builder.AddMarkupContent(16, "‹");
        __builder.CloseElement();
        __builder.AddMarkupContent(17, "\r\n            ");
        __builder.OpenElement(18, "span");
        __builder.AddAttribute(19, "class", "fp-titles");
        __builder.OpenElement(20, "span");
        __builder.AddAttribute(21, "class", "fp-title cwo-title");
        __builder.AddMarkupContent(22, "Credit balance · ");
        __builder.AddContent(23, Row.ClientName);
        __builder.CloseElement();
        __builder.AddMarkupContent(24, "\r\n                ");
        __builder.OpenElement(25, "span");
        __builder.AddAttribute(26, "class", "fp-k");
        __builder.AddContent(27, CreditWriteOffText.SubLine(credit));
        __builder.CloseElement();
        __builder.AddMarkupContent(28, "\r\n                ");
        __builder.OpenComponent<DsRecordId>(29);
        __builder.AddComponentParameter(30, "Kind", "Invoice line");
        __builder.AddComponentParameter(31, "Id", (object?)credit.LineId);
        __builder.CloseComponent();
        __builder.CloseElement(); // .fp-titles
        __builder.AddMarkupContent(32, "\r\n            ");
        __builder.OpenElement(33, "span");
        __builder.AddAttribute(34, "class", "cwo-status");
        // Tone and label depend only on _done, so the badge flips as soon as a write-off succeeds,
        // before the parent re-renders.
        __builder.AddAttribute(35, "data-tone", FundingTones.Key(CreditWriteOffText.StatusTone(_done)));
        __builder.AddContent(36, CreditWriteOffText.Status(_done));
        __builder.CloseElement();
        __builder.CloseElement(); // .fp-head

        __builder.AddMarkupContent(37, "\r\n\r\n        ");
        __builder.OpenElement(38, "div");
        __builder.AddAttribute(39, "class", "fp-scroller");

        __builder.OpenElement(40, "div");
        __builder.AddAttribute(41, "class", "fp-sec cwo-body");
        // Fixed reason text as static markup. It is the same for every credit this panel shows.
        __builder.AddMarkupContent(42, "<div class=\"cwo-reason\">Nothing left to allocate this credit to</div>\r\n                ");
        __builder.OpenElement(43, "div");
        __builder.AddAttribute(44, "class", "cwo-tiles");
        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "fp-tile");
        __builder.AddMarkupContent(47, "<span class=\"fp-k\">Service week</span>");
        __builder.OpenElement(48, "span");
        __builder.AddAttribute(49, "class", "fp-v");
        __builder.AddAttribute(50, "data-mono", "1");
        // Service week is formatted from the line's start and end by CreditWriteOffText.Week.
        __builder.AddContent(51, CreditWriteOffText.Week(credit.LineStart, credit.LineEnd));
        __builder.CloseElement();
        __builder.CloseElement(); // .fp-tile
        __builder.AddMarkupContent(52, "\r\n                    ");
        __builder.OpenElement(53, "div");
        __builder.AddAttribute(54, "class", "fp-tile");
        __builder.AddMarkupContent(55, "<span class=\"fp-k\">Invoice run</span>");
        __builder.OpenElement(56, "span");
        __builder.AddAttribute(57, "class", "fp-v");
        // The literal " · draft" is appended after the run reference for every credit.
        __builder.AddContent(58, credit.RunReference);
        __builder.AddMarkupContent(59, " · draft");
        __builder.CloseElement();
        __builder.CloseElement(); // .fp-tile
        __builder.AddMarkupContent(60, "\r\n                    ");
        __builder.OpenElement(61, "div");
        __builder.AddAttribute(62, "class", "fp-tile");
        __builder.AddMarkupContent(63, "<span class=\"fp-k\">Credits</span>");
        __builder.OpenElement(64, "span");
        __builder.AddAttribute(65, "class", "fp-v");
        __builder.AddAttribute(66, "data-mono", "1");
        // Credits, Debits and Left over all go through FundingText.Cents. Credit.Surplus feeds the
        // Left over tile here and also the confirm sentence, confirm button label and done line
        // below.
        __builder.AddContent(67, Raldalio.Client.Funding.FundingText.Cents(credit.Credits));
        __builder.CloseElement();
        __builder.CloseElement(); // .fp-tile
        __builder.AddMarkupContent(68, "\r\n                    ");
        __builder.OpenElement(69, "div");
        __builder.AddAttribute(70, "class", "fp-tile");
        __builder.AddMarkupContent(71, "<span class=\"fp-k\">Debits</span>");
        __builder.OpenElement(72, "span");
        __builder.AddAttribute(73, "class", "fp-v");
        __builder.AddAttribute(74, "data-mono", "1");
        __builder.AddContent(75, Raldalio.Client.Funding.FundingText.Cents(credit.Debits));
        __builder.CloseElement();
        __builder.CloseElement(); // .fp-tile
        __builder.AddMarkupContent(76, "\r\n                    ");
        __builder.OpenElement(77, "div");
        __builder.AddAttribute(78, "class", "fp-tile cwo-tile-left");
        __builder.AddMarkupContent(79, "<span class=\"fp-k\">Left over</span>");
        __builder.OpenElement(80, "span");
        __builder.AddAttribute(81, "class", "cwo-left");
        __builder.AddContent(82, Raldalio.Client.Funding.FundingText.Cents(credit.Surplus));
        __builder.CloseElement();
        __builder.CloseElement(); // .fp-tile
        __builder.CloseElement(); // .cwo-tiles
        __builder.CloseElement(); // .fp-sec cwo-body

        // The claims section, heading included, is emitted only when the credit has at least one
        // claim. An empty list renders nothing.
        if (credit.Claims.Count > 0)
        {
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "fp-sec");
            __builder.AddMarkupContent(85, "<h3 class=\"cwo-sh\">Claims in this group</h3>\r\n                    ");
            __builder.OpenElement(86, "ul");
            __builder.AddAttribute(87, "class", "cwo-claims");
            // Each claim reuses sequence numbers 88–107 with no key, so Blazor matches list items
            // by position between renders.
            foreach (var claim in credit.Claims)
            {
                __builder.OpenElement(88, "li");
                __builder.AddAttribute(89, "class", "cwo-claim");
                __builder.OpenElement(90, "span");
                __builder.AddAttribute(91, "class", "cwo-claim-main");
                __builder.OpenElement(92, "span");
                __builder.AddAttribute(93, "class", "cwo-ref");
                __builder.AddContent(94, claim.Reference);
                __builder.CloseElement();
                __builder.AddMarkupContent(95, "\r\n                                    ");
                __builder.OpenElement(96, "span");
                __builder.AddAttribute(97, "class", "cwo-detail");
                // The detail text is also set as the title, so a cut-off detail can be read in
                // full on hover.
                __builder.AddAttribute(98, "title", claim.Detail);
                __builder.AddContent(99, claim.Detail);
                __builder.CloseElement();
                __builder.CloseElement(); // .cwo-claim-main
                __builder.AddMarkupContent(100, "\r\n                                ");
                __builder.OpenElement(101, "span");
                __builder.AddAttribute(102, "class", "cwo-kind");
                __builder.AddContent(103, claim.Kind);
                __builder.CloseElement();
                __builder.AddMarkupContent(104, "\r\n                                ");
                __builder.OpenElement(105, "span");
                __builder.AddAttribute(106, "class", "cwo-amt");
                __builder.AddContent(107, CreditWriteOffText.ClaimAmount(claim));
                __builder.CloseElement();
                __builder.CloseElement(); // .cwo-claim
            }
            __builder.CloseElement(); // .cwo-claims
            __builder.CloseElement();
        }

        // Shown after a successful write-off until a different credit line resets the panel.
        if (_done)
        {
            __builder.OpenElement(108, "div");
            __builder.AddAttribute(109, "class", "fp-sec");
            __builder.OpenElement(110, "div");
            __builder.AddAttribute(111, "class", "cwo-done");
            __builder.AddAttribute(112, "role", "status");
            __builder.AddMarkupContent(113, "<span class=\"cwo-tick\" aria-hidden=\"true\">✓</span>\r\n                        ");
            __builder.OpenElement(114, "span");
            __builder.AddContent(115, CreditWriteOffText.DoneLine(credit.Surplus, First));
            __builder.CloseElement();
            __builder.CloseElement(); // .cwo-done
            __builder.CloseElement();
        }

        __builder.CloseElement(); // .fp-scroller

        // The error strip sits outside the scroller and shows whether or not the panel is done,
        // since a handler exception can set both.
        if (!string.IsNullOrEmpty(_error))
        {
            __builder.OpenElement(116, "div");
            __builder.AddAttribute(117, "class", "cwo-error");
            __builder.AddAttribute(118, "role", "alert");
            __builder.AddMarkupContent(119, "<span aria-hidden=\"true\">▲</span>");
            __builder.OpenElement(120, "span");
            __builder.AddContent(121, _error);
            __builder.CloseElement();
            __builder.CloseElement(); // .cwo-error
        }

        // After success the footer disappears entirely, so a second write-off of the same line
        // cannot be started from this panel.
        if (!_done)
        {
            __builder.OpenElement(122, "div");
            __builder.AddAttribute(123, "class", "cwo-foot");
            if (_confirming)
            {
                __builder.OpenElement(124, "span");
                __builder.AddAttribute(125, "class", "cwo-confirm");
                __builder.AddAttribute(126, "role", "status");
                // The confirm sentence names the left-over amount, the number of debits from
                // CreditWriteOffText.DebitCount and the member's first name.
                __builder.AddContent(127, CreditWriteOffText.ConfirmLine(
                    credit.Surplus, CreditWriteOffText.DebitCount(credit), First));
                __builder.CloseElement();
                __builder.AddMarkupContent(128, "\r\n                    ");
                __builder.OpenElement(129, "button");
                __builder.AddAttribute(130, "type", "button");
                __builder.AddAttribute(131, "class", "fp-btn");
                // A bool attribute value: Blazor writes disabled when _busy is true and omits it
                // when false.
                __builder.AddAttribute(132, "disabled", _busy);
                // Cancel only leaves confirming; an error from a failed attempt stays on screen.
                __builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirming = false));
                __builder.AddContent(134, "Cancel");
                __builder.CloseElement();
                __builder.AddMarkupContent(135, "\r\n                    ");
                __builder.OpenElement(136, "button");
                __builder.AddAttribute(137, "type", "button");
                __builder.AddAttribute(138, "class", "fp-btn");
                __builder.AddAttribute(139, "data-primary", "1");
                __builder.AddAttribute(140, "disabled", _busy);
                // The only path that calls the API. Its label also carries the amount via
                // ConfirmLabel.
                __builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WriteOffAsync));
                __builder.AddContent(142, CreditWriteOffText.ConfirmLabel(credit.Surplus));
                __builder.CloseElement();
            }
            else
            {
                // The adjustment link is omitted, not disabled, when CanAdjust is false.
                if (CanAdjust)
                {
                    __builder.OpenElement(143, "button");
                    __builder.AddAttribute(144, "type", "button");
                    __builder.AddAttribute(145, "class", "fp-slink");
                    __builder.AddAttribute(146, "title", "Move the credit to another fund on the Adjustments tab");
                    __builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdjust));
                    __builder.AddContent(148, "Move it with an adjustment");
                    __builder.CloseElement();
                }
                // Empty spacer span between the optional link and the main button.
                __builder.AddMarkupContent(149, "<span class=\"fp-sp\"></span>\r\n                    ");
                __builder.OpenElement(150, "button");
                __builder.AddAttribute(151, "type", "button");
                __builder.AddAttribute(152, "class", "fp-btn");
                __builder.AddAttribute(153, "data-primary", "1");
                // The first click only switches to the confirm step; nothing is sent to the server
                // until the confirm button is pressed.
                __builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirming = true));
                __builder.AddContent(155, "Write off the credit");
                __builder.CloseElement();
            }
            __builder.CloseElement(); // .cwo-foot
        }

        __builder.CloseElement(); // .fp-card
        __builder.CloseElement(); // root
    }
}
