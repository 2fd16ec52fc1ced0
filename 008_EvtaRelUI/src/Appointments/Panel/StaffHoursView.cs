using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The hours of one contractor for a period: the Paid card, then a card per entry. Nothing is drawn
/// once the API has said it has no hours for the contractor.
/// </summary>
/// <remarks>
/// <para>
/// <b>Two sizes, not two pages.</b> Size is a parameter: <see cref="HoursSize.Rail"/> is the narrow
/// column, with shorter range labels. The words and the cards still come from
/// <see cref="PanelHours"/> whatever the size.
/// </para>
/// <para>
/// The component owns its own API call, its own state and its own retry, and it refreshes when the
/// <see cref="FreshnessTracker"/> it is registered with asks it to.
/// </para>
/// </remarks>
public class StaffHoursView : ComponentBase, IDisposable
{
    /// <summary>The scheduler's centre.</summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;

    /// <summary>The contractor.</summary>
    [Parameter] public int PersonId { get; set; }

    /// <summary>The date the range anchors on. A change of week or of a contractor asks again.</summary>
    [Parameter] public DateTime Anchor { get; set; }

    /// <summary>The panel or the rail.</summary>
    [Parameter] public HoursSize Size { get; set; }

    /// <summary>Bumped by the host to ask again for the same contractor and period.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>The host's fold action, offered on the head.</summary>
    [Parameter] public EventCallback OnFold { get; set; }

    /// <summary>What the fold is called: Back to plan for the panel, Collapse on the rail.</summary>
    [Parameter] public string? FoldTip { get; set; }

    /// <summary>
    /// The contractor's name, used for the title until an answer that names them has loaded.
    /// </summary>
    [Parameter] public string? Name { get; set; }

    /// <summary>
    /// Raised when the API has no hours for this contractor (not found). The component then draws
    /// nothing, and the host decides what to show instead.
    /// </summary>
    [Parameter] public EventCallback OnAbsent { get; set; }

    /// <summary>
    /// The tracker this view is registered with, so a refresh it signals reloads this answer.
    /// Self-registers in <see cref="OnParametersSetAsync"/>.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private FreshnessSource? _freshnessSource;
    private HoursHead? _head;

    private ApptStaffHoursDto? _dto;
    private string? _failure;
    private bool _absent;
    private int _seq;

    /// <summary>Who and what was last asked, so a host that redraws the same contractor does not
    /// call the API again.</summary>
    private (int PersonId, ApptStaffHoursRange Range, int Version)? _asked;

    /// <summary>The day the held answer was asked on, for <see cref="DayLeftThePeriod"/>.</summary>
    private DateTime _askedDay;

    /// <summary>The periods offered in the panel and, with shorter labels, on the rail.</summary>
    private static readonly IReadOnlyList<(int Key, string Label)> PanelRanges =
    [
        (1, "Fortnight"),
        (2, "Week")
    ];

    private static readonly IReadOnlyList<(int Key, string Label)> RailRanges =
    [
        (1, "2 wk"),
        (2, "Week")
    ];

    /// <summary>
    /// The choice between the two lists follows Size on every render, so switching size relabels
    /// the ranges without reloading.
    /// </summary>
    private IReadOnlyList<(int Key, string Label)> Ranges => Rail ? RailRanges : PanelRanges;

    private ApptStaffHoursRange _range = ApptStaffHoursRange.RosterFortnight;

    private bool Rail => Size == HoursSize.Rail;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Once absent, not even the head is drawn. A change of contractor clears the flag before
        // the next load.
        if (_absent) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hp-v");
        builder.AddAttribute(2, "data-sz", Rail ? "rail" : "panel");

        builder.OpenComponent<HoursHead>(3);
        // The loaded name comes first, then the host's name, then an empty string while neither is
        // known.
        builder.AddComponentParameter(4, "Title", PanelHours.StaffTitle(_dto?.Name ?? Name ?? "", Rail));
        builder.AddComponentParameter(5, "Rail", Rail);
        builder.AddComponentParameter(6, "OnFold", EventCallback.Factory.Create(this, OnFold));
        builder.AddComponentParameter(7, "FoldTip", FoldTip);
        builder.AddComponentParameter(8, "Ranges", Ranges);
        builder.AddComponentParameter(9, "Range", (int)_range);
        builder.AddComponentParameter(10, "OnRange", EventCallback.Factory.Create<int>(this, SetRangeAsync));
        builder.AddComponentParameter(11, "Period", _dto is { } dto ? PanelHours.PeriodLine(dto, Rail) : null);
        // Kept only so FocusFoldAsync can reach the head. It stays null until the first render.
        builder.AddComponentReferenceCapture(12, head => _head = (HoursHead)head);
        builder.CloseComponent();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "hp-bd");

        // The order of the branches matters: an error wins over a held answer, and the loading
        // state shows only when there is neither.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(16);
            builder.AddComponentParameter(17, "Title", "The hours did not load");
            builder.AddComponentParameter(18, "Message", failure);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(20, "button");
                content.AddAttribute(21, "class", "pctl");
                content.AddAttribute(22, "type", "button");
                content.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(LoadAsync)));
                content.AddContent(24, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_dto is null)
        {
            builder.OpenComponent<DsStateLoading>(25);
            builder.AddComponentParameter(26, "Label", "Loading the hours");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<HoursPaidCard>(27);
            builder.AddComponentParameter(28, "Paid", PanelHours.Paid(_dto, Rail));
            builder.AddComponentParameter(29, "Rail", Rail);
            builder.CloseComponent();

            foreach (var card in PanelHours.StaffCards(_dto, Rail))
            {
                builder.OpenComponent<HoursCard>(30);
                builder.AddComponentParameter(31, "Card", card);
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once, on the first parameter set, because the cascading tracker is not yet
        // available in the constructor. A refresh runs outside the component's own event, so the
        // redraw is marshalled back with InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });

        // A different contractor is a different answer. Clear it before asking, so the panel never
        // shows one contractor's hours under another's name while the new ones load.
        if (_asked is { } held && held.PersonId != PersonId)
        {
            _dto = null;
            _absent = false;
        }

        // Asked for this contractor, period and version already, so a host redrawing it makes no
        // call and empties no panel.
        if (_asked is { } a && a.PersonId == PersonId && a.Range == _range && a.Version == Version && !DayLeftThePeriod())
            return;

        await LoadAsync();
    }

    /// <summary>
    /// True once the anchor has moved off the period the held answer covers, or, with no answer
    /// held, off the day last asked, so it is asked again.
    /// </summary>
    private bool DayLeftThePeriod()
    {
        var dto = _dto;
        // With an answer held, moving the anchor within From..To asks nothing again. For example,
        // a fortnight from 3 to 16 March still covers an anchor of 10 March.
        return dto is null ? Anchor.Date != _askedDay : Anchor.Date < dto.From.Date || Anchor.Date > dto.To.Date;
    }

    private async Task SetRangeAsync(int key)
    {
        // The keys offered by Ranges are cast straight onto the enum, so the keys in PanelRanges
        // and RailRanges must match the values of ApptStaffHoursRange.
        _range = (ApptStaffHoursRange)(byte)key;
        await LoadAsync();
    }

    /// <summary>Asks for the contractor's hours. Only the latest ask is applied.</summary>
    private async Task LoadAsync()
    {
        // Each ask takes a new number, and every branch below drops its result when a later ask
        // has started meanwhile. Switching range twice quickly therefore never leaves the slower,
        // older answer on screen.
        var seq = ++_seq;
        // Recorded before the await, so an OnParametersSetAsync that runs while this call is in
        // flight sees the ask as made and does not start a duplicate.
        _asked = (PersonId, _range, Version);
        _askedDay = Anchor.Date;
        // The held answer is kept while the new one loads, so a refresh of the same contractor
        // redraws in place instead of flashing the loading state. Only a change of contractor
        // clears it.
        _failure = null;

        try
        {
            var dto = await Api.GetApptStaffHoursAsync(PersonId, Anchor.Date, _range);
            if (seq != _seq) return;
            _dto = dto;
            _absent = false;
            _freshnessSource?.Loaded();
        }
        catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Not found means the contractor has no hours, not a failure: the component draws
            // nothing and leaves the fallback to the host.
            if (seq != _seq) return;
            _dto = null;
            _absent = true;
            await OnAbsent.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Any other error keeps the last answer in _dto, but the body shows the error with a
            // retry in its place, because _failure is tested first when drawing.
            if (seq != _seq) return;
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>Focus goes to the fold, when there is one.</summary>
    public async Task FocusFoldAsync()
    {
        if (_head is not null) await _head.FocusFoldAsync();
    }

    /// <summary>
    /// Unregisters from the tracker, so a refresh after the view is gone does not reload a disposed
    /// component.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
