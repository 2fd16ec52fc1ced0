/*
 * Loads one worker's hours rollup through the API client and draws one of four states: an inline
 * error with a retry button, the strip built from the PanelHours helpers, a loading placeholder,
 * or nothing after a not-found answer. Parameter sets and freshness callbacks both go through
 * LoadAsync, which writes the shared private fields that BuildRenderTree reads. A sequence counter
 * makes sure only the newest load's answer is applied. The component registers with the cascading
 * freshness tracker once and releases that registration on dispose.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The hours owner: fetches one worker's rollup for the period around <see cref="Date"/> and lays it out as the hours strip,
/// with a loading state, an inline error with a retry, and nothing at all for a worker without hours.
/// </summary>
public class HoursStrip : ComponentBase, IDisposable
{
    /// <summary>
    /// Created on the first parameter set that has a tracker, and released in Dispose; it is told
    /// Loaded after each successful fetch.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// The last rollup loaded; its From and To decide whether a date change needs a refetch.
    /// </summary>
    private ApptStaffHoursDto? _dto;
    /// <summary>
    /// The message from the last failed load; it is cleared when a load starts and wins over _dto
    /// in the render.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Set after a not-found answer; together with a null _dto it makes the render draw nothing
    /// instead of the loader.
    /// </summary>
    private bool _absent;
    /// <summary>
    /// Bumped by every load; an answer is applied only if no later load has started since.
    /// </summary>
    private int _seq;
    /// <summary>
    /// The worker and version of the last load started; it is null before the first one.
    /// </summary>
    private (int WorkerId, int Version)? _asked;
    /// <summary>
    /// The day of the last load started; it is only used for the moved test when nothing is loaded.
    /// </summary>
    private DateTime _askedDay;

    /// <summary>The centre the strip is drawn for.</summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;

    /// <summary>The worker whose rollup is fetched.</summary>
    [Parameter] public int WorkerId { get; set; }

    /// <summary>The date the period is fetched around.</summary>
    [Parameter] public DateTime Date { get; set; }

    /// <summary>The host's change counter; a bump refetches.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>Cascading from the shell.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The failure is checked first, and a failed load keeps _dto, so a failed refetch shows the
    /// error instead of the older hours.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The hours did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(4, "button");
                retry.AddAttribute(5, "class", "pctl");
                retry.AddAttribute(6, "type", "button");
                // Retry calls LoadAsync directly; because the callback targets this component, it
                // re-renders when the task finishes.
                retry.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(8, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        if (_dto is { } dto)
        {
            var paid = PanelHours.Paid(dto, false);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "hp-strip");
            builder.AddAttribute(11, "role", "group");
            builder.AddAttribute(12, "aria-label", "Hours for " + dto.Name);

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "hp-k");
            builder.AddContent(15, PanelHours.PeriodLine(dto, false));
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n        ");

            builder.OpenComponent<HoursBar>(17);
            builder.AddComponentParameter(18, "Bar", paid.Bar);
            builder.AddComponentParameter(19, "Hidden", true);
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\r\n        ");

            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "hp-sp");
            builder.OpenElement(23, "b");
            builder.AddContent(24, paid.Headline);
            builder.CloseElement();
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "hp-k");
            builder.AddContent(27, paid.Measure);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n        ");

            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "hp-k");
            builder.AddContent(31, PanelHours.StripRostered(dto));
            builder.CloseElement();

            if (paid.Chip is { } chip)
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "hp-st");
                builder.AddAttribute(34, "data-t", chip.Tone);
                builder.AddContent(35, chip.Word);
                builder.CloseElement();
            }
            else if (paid.NoTarget is { } noTarget)
            {
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "hp-k");
                builder.AddContent(38, noTarget);
                builder.CloseElement();
            }

            if (paid.Persistence is { } persistence)
            {
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "hp-k");
                builder.AddAttribute(41, "data-t", "warn");
                builder.AddContent(42, persistence);
                builder.CloseElement();
            }

            builder.AddMarkupContent(43, "<span class=\"hp-dv\" aria-hidden=\"true\"></span>");

            var clashes = PanelHours.StripClashes(dto);
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "hp-st");
            // A null value leaves the attribute out, so only warning clashes carry data-t.
            builder.AddAttribute(46, "data-t", clashes.Warn ? "warn" : null);
            builder.AddAttribute(47, "title", clashes.Sub);
            builder.AddContent(48, clashes.Label);
            builder.CloseElement();

            foreach (var fact in PanelHours.StripFacts(dto))
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "hp-st");
                builder.AddAttribute(51, "data-t", fact.Warn ? "warn" : null);
                builder.AddAttribute(52, "title", fact.Sub);
                builder.AddContent(53, fact.Label);
                builder.CloseElement();
            }

            builder.CloseElement();
            return;
        }

        // With no data and no not-found answer, the loader shows; this covers the first load and
        // the load after a worker switch.
        if (!_absent)
        {
            builder.OpenComponent<DsStateLoading>(54);
            builder.AddComponentParameter(55, "Variant", "block");
            builder.AddComponentParameter(56, "Height", (int?)38);
            builder.AddComponentParameter(57, "Label", "Loading the hours");
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Fetches when the worker or version changed since the last ask, or when the date left the loaded period
    /// (or, with nothing loaded, changed day). A different worker drops the loaded hours first.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // With ??=, registration happens once, and is tried again on later sets while no tracker
        // has cascaded. The callback reloads and then re-renders through InvokeAsync, on the
        // component's dispatcher.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // A new worker drops the old hours, so the loader shows instead of the previous worker's
        // figures.
        if (_asked is { } previous && previous.WorkerId != WorkerId)
        {
            _dto = null;
            _absent = false;
        }

        // Example: with 1 Mar to 31 Mar loaded, a Date of 15 Mar is not moved and 2 Apr is moved;
        // with nothing loaded, any change of day counts as moved.
        var moved = _dto is { } d
            ? Date.Date < d.From.Date || Date.Date > d.To.Date
            : Date.Date != _askedDay;
        // Parent re-renders that change neither worker, version nor period do not fetch again.
        if (_asked == (WorkerId, Version) && !moved) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // The worker, version and day are recorded before the await, so a parameter set that
        // arrives during the fetch sees them as already asked and does not start a duplicate.
        var seq = ++_seq;
        _asked = (WorkerId, Version);
        _askedDay = Date.Date;
        _failure = null;
        try
        {
            var next = await Api.GetApptStaffHoursAsync(WorkerId, Date.Date, ApptStaffHoursRange.Period);
            // A later load has started, so this answer is stale and dropped.
            if (seq != _seq) return;
            _dto = next;
            _absent = false;
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // A worker without hours draws nothing rather than an error.
            if (seq != _seq) return;
            // Clearing _dto sends the render to the absent branch.
            _dto = null;
            _absent = true;
        }
        catch (Exception ex)
        {
            if (seq != _seq) return;
            // The loaded _dto stays, but the error is drawn in its place until a later load
            // succeeds.
            _failure = ex.ToUserMessage();
        }
    }
}
