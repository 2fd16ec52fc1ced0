/*
 * Renders a shared shift as one row per client on the card: time span, name, and either the
 * outcome name or the duration. Each row ends with either a Restore button or the client's km
 * share. A summary row covers unnamed other clients, followed by any error and the day's mileage
 * wording. The section appears only when DetailWords.SharedShift accepts the detail. Restore calls
 * the API and reports back to the parent: OnChanged with the returned shift, or OnStale when the
 * problem counts as stale. _busy and _problem persist between renders, and the render reads them
 * to disable the buttons and show the alert.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The clients of a shared roster shift: each one's time, name, and
/// duration or outcome, with their km share. A cancelled or not-needed
/// row can be restored where the server allows it. Below the rows, the
/// day's km wording: final once the day closes, a promise before that.
/// </summary>
#pragma warning disable CS0618
public partial class VisitSharedShift : ComponentBase
{
    /// <summary>The shift's visit or group.</summary>
    [Parameter, EditorRequired]
    public ApptShiftDetailDto Detail { get; set; } = default!;

    /// <summary>The signed-in person's own client — the row that means them.</summary>
    [Parameter]
    public int? FocusClientId { get; set; }

    [Parameter]
    public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>The shift as the server returned it after a restore.</summary>
    [Parameter]
    public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }

    /// <summary>The shift changed since it was loaded.</summary>
    [Parameter]
    public EventCallback OnStale { get; set; }

    /// <summary>
    /// True while a restore request is in flight. It is set before the await and cleared in
    /// finally, so every exit path resets it. While true, the buttons render as aria-disabled and
    /// RestoreAsync ignores clicks.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Message from the last failed restore, shown in the alert. It is cleared when a new restore
    /// starts and otherwise stays until then.
    /// </summary>
    private string? _problem;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (DetailWords.SharedShift(Detail))
        {
            var card = Detail.Card;

            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "avd-sec");
            __builder.OpenElement(2, "h3");
            __builder.AddAttribute(3, "class", "avd-sh");
            // Null or empty parts are dropped before joining. With no group name and an empty
            // place, the heading is just "Shared shift" and the span, joined by one " · ".
            __builder.AddContent(4, string.Join(" · ", new[]
            {
                "Shared shift",
                card.GroupName ?? DetailWords.Place(card),
                RosterView.Span(card.Start, card.End)
            }.Where(s => !string.IsNullOrEmpty(s))));
            __builder.CloseElement();
            __builder.AddMarkupContent(5, "\r\n        ");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "avd-gl");

            foreach (var line in card.Clients)
            {
                // Computed once per line, because both the row's data-x flag and the km cell
                // depend on it.
                var nobodyNeeded = DetailWords.NobodyNeeded(line.Outcome);

                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "avd-gr");
                // Only the row whose ClientId equals FocusClientId gets data-me; all the others
                // omit the attribute, because its value is null.
                __builder.AddAttribute(10, "data-me", line.ClientId == FocusClientId ? "1" : null);
                __builder.AddAttribute(11, "data-x", nobodyNeeded ? "1" : null);
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "class", "avd-gt");
                __builder.AddContent(14, RosterView.Span(line.Start, line.End));
                __builder.CloseElement();
                __builder.AddMarkupContent(15, "\r\n                    ");
                __builder.OpenElement(16, "span");
                __builder.AddAttribute(17, "class", "avd-gn");
                __builder.OpenElement(18, "b");
                __builder.AddContent(19, line.ClientName);
                __builder.CloseElement();
                __builder.AddMarkupContent(20, "\r\n                        ");
                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "avd-k");
                // A set outcome replaces the duration. The duration uses the line's own start and
                // end, not the card's.
                __builder.AddContent(23, line.Outcome is { } outcome
                    ? OutcomeRules.Name(outcome)
                    : DetailWords.Dur(line.Start, line.End));
                __builder.CloseElement();
                __builder.CloseElement();

                // The last cell holds either the Restore button or the km text, never both, so
                // each row has the same cell count.
                if (DetailCancel.RestoresOne(Detail, line))
                {
                    // The server's reason for refusing. If Actions or ClearOutcome is missing, why
                    // is null and the button counts as enabled.
                    var why = Detail.Actions?.ClearOutcome?.Why;

                    __builder.OpenElement(24, "span");
                    __builder.AddAttribute(25, "class", "avd-gk");
                    __builder.OpenElement(26, "button");
                    __builder.AddAttribute(27, "type", "button");
                    __builder.AddAttribute(28, "class", "avd-link");
                    // aria-disabled does not stop clicks, so RestoreAsync checks _busy and why
                    // again itself.
                    __builder.AddAttribute(29, "aria-disabled", _busy || why is not null ? "true" : null);
                    // The same refusal reason appears as the tooltip. A null title is left out.
                    __builder.AddAttribute(30, "title", why);
                    __builder.AddAttribute(31, "aria-label", "Restore " + line.ClientName);
                    // line and why are captured from this render. A later change to Detail does
                    // not alter what an already-rendered button sends.
                    __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RestoreAsync(line, why)));
                    __builder.AddContent(33, "Restore");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(34, "span");
                    __builder.AddAttribute(35, "class", "avd-gk");
                    // A not-needed row shows a dash instead of a km value. Otherwise the row shows
                    // the formatted share, or an empty cell when there is none.
                    __builder.AddContent(36, nobodyNeeded
                        ? "–"
                        : line.KmShare is { } km ? DetailWords.Km(km) : "");
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            // Clients not listed by name become one extra row, with empty time and km cells, so it
            // keeps a client row's three-cell shape.
            if (card.OtherClients > 0)
            {
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "avd-gr");
                __builder.AddAttribute(39, "data-other", "1");
                __builder.AddMarkupContent(40, "<span class=\"avd-gt\"></span>\r\n                    ");
                __builder.OpenElement(41, "span");
                __builder.AddAttribute(42, "class", "avd-gn");
                __builder.OpenElement(43, "span");
                __builder.AddAttribute(44, "class", "avd-k");
                __builder.AddContent(45, DetailRows.Others(card.OtherClients));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(46, "\r\n                    <span class=\"avd-gk\"></span>");
                __builder.CloseElement();
            }

            __builder.CloseElement();

            // role="alert" makes assistive technology announce the message when it appears after a
            // failed restore.
            if (_problem is { } problem)
            {
                __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "class", "avd-problem");
                __builder.AddAttribute(49, "role", "alert");
                __builder.AddContent(50, problem);
                __builder.CloseElement();
            }

            // Before the day closes only the promise text shows. After it closes, ShareWords (or
            // "Km shared" when null) is followed by the paid km.
            if (Detail.Mileage is { } mileage)
            {
                __builder.OpenElement(51, "span");
                __builder.AddAttribute(52, "class", "avd-k");
                __builder.AddContent(53, mileage.DayClosed
                    ? (mileage.ShareWords ?? "Km shared") + " · " + DetailWords.Km(mileage.KmPaid)
                    : "Km shared when the day closes");
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Puts one person's cancelled or not-needed row back. Refused up
    /// front while the server gives a reason it may not be restored.
    /// </summary>
    private async Task RestoreAsync(ApptVisitLineDto v, string? why)
    {
        // Double clicks and refused restores end here without a request.
        if (_busy || why is not null) return;
        // Because the handler is an EventCallback on this component, Blazor re-renders after this
        // synchronous part. The buttons therefore show as busy and the old error disappears while
        // the request runs.
        _busy = true; _problem = null;
        try
        {
            // The request carries the card's Key and the Version it was loaded with, plus the one
            // client to restore.
            var r = await Api.ClearVisitOutcomeAsync(new ApptClearOutcomeRequest
            {
                Key = Detail.Card.Key, Version = Detail.Card.Version, ClientId = v.ClientId
            });
            if (r.Problem is { } problem)
            {
                _problem = problem;
                // A stale problem is still kept in _problem before OnStale runs. The return still
                // passes through finally, so _busy is cleared.
                if (DetailWrites.IsStale(problem)) { await OnStale.InvokeAsync(); return; }
            }
            else if (r.Shift is { } moved) await OnChanged.InvokeAsync(moved);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Injected client used only by RestoreAsync.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
}
