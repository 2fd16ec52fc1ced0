/*
 * Shows a clickable card summarising one client's routines for the centre's current date, or
 * renders nothing at all. Loads are keyed by client, centre day and Version: a parameter change
 * reloads only when that triple differs, and the cascading freshness tracker can force a reload. A
 * sequence number drops late responses from older requests. A not-found reply hides the card and
 * raises OnAbsent; any other error just hides it.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Raldalio.Client;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The routines card on your day.
///
/// <p>
/// Each row shows the glyph the server supplies rather than a copy kept on this side.
/// </p>
///
/// <p>
/// The card asks for the centre's day rather than the browser's.
/// </p>
///
/// <p>
/// A client with nothing homed shows no card rather than an empty one.
/// </p>
/// </summary>
public class RoutinesTodayCard : ComponentBase, IDisposable
{
    /// <summary>
    /// Centre.Now.Date is the day asked for, so the day follows the centre's clock; LoadAsync reads
    /// it directly, hence the required parameter.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;
    [Parameter] public int ClientId { get; set; }
    [Parameter] public int Version { get; set; }
    [Parameter] public EventCallback OnOpen { get; set; }

    /// <summary>
    /// Raised when the selected client has no scheduled homed care.
    /// </summary>
    [Parameter] public EventCallback OnAbsent { get; set; }

    [CascadingParameter] public Services.FreshnessTracker? Freshness { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    private Services.FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null until a load succeeds, and again after not-found, any other error or a client switch,
    /// each of which hides the card.
    /// </summary>
    private PanelTodayCard? _card;
    private int _seq;
    /// <summary>
    /// Key of the last request, set before the call, so even a failed load counts as asked for that
    /// client, day and version.
    /// </summary>
    private (int Society, DateTime Day, int Version)? _asked;

    public void Dispose() => _freshnessSource?.Dispose();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no card nothing is rendered, not even a wrapper element.
        if (_card is not { } card) return;
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "hp-card hp-rtc");
        builder.AddAttribute(3, "data-t", card.Tone);
        builder.AddAttribute(4, "title", "Open today's routines");
        builder.AddAttribute(5, "aria-label", "Routines today: " + card.Figure + ". Open today's routines");
        // A click only forwards to the parent's OnOpen.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
        builder.AddMarkupContent(7, "<span class=\"hp-ct\"><b>Routines today</b></span> ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "hp-big");
        builder.OpenElement(10, "b");
        builder.AddContent(11, card.Figure);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, " ");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "hp-rtg");
        // The strip is hidden from screen readers; the figure in the aria-label carries the
        // reading.
        builder.AddAttribute(15, "aria-hidden", "true");
        foreach (var state in card.Strip)
        {
            builder.OpenElement(16, "i");
            builder.AddAttribute(17, "data-s", state);
            builder.CloseElement();
        }
        builder.CloseElement();
        foreach (var item in card.Items)
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "hp-ri");
            builder.AddAttribute(20, "data-s", item.State);
            builder.OpenElement(21, "i");
            builder.AddAttribute(22, "aria-hidden", "true");
            builder.AddContent(23, item.Glyph);
            builder.CloseElement();
            builder.OpenElement(24, "span");
            builder.AddContent(25, item.Name);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (card.More is { } more)
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "hp-k");
            builder.AddContent(28, more);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        if (_freshnessSource == null)
        {
            // The callback reloads and requests a render itself because it fires outside parameter
            // setting.
            _freshnessSource = Freshness?.Register(async () =>
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            });
        }

        // Switching client drops the old card at once, so the previous client's routines are not
        // shown while the new ones load.
        if (_asked is { } prev && prev.Society != ClientId) _card = null;
        // Example: last asked (5, today, 3); a new Version 4, or the centre's date moving past
        // midnight, differs and reloads; identical values return early.
        if (_asked is not null && _asked == (ClientId, Centre.Now.Date, Version)) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Each call takes a new number; a response whose number is no longer current is discarded
        // in all three branches.
        var issued = ++_seq;
        var from = Centre.Now.Date;
        _asked = (ClientId, from, Version);
        try
        {
            var records = await Api.GetApptRoutinesAsync(ClientId, from);
            if (issued != _seq) return;
            // PanelRoutines.Today turns the records into the card's figure, tone, strip, rows and
            // overflow text.
            _card = PanelRoutines.Today(records, 6);
            if (_freshnessSource != null) _freshnessSource.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            if (issued != _seq) return;
            _card = null;
            // Not found means the client has nothing homed, so the card hides and the parent is
            // told through OnAbsent.
            await OnAbsent.InvokeAsync();
        }
        catch (Exception)
        {
            if (issued != _seq) return;
            // Other errors hide the card without a message or callback.
            _card = null;
        }
    }
}
