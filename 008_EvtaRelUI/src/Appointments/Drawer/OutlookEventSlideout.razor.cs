using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// A plain Outlook event in full: when, and - mine only - where and who
/// it is from. A planned event may *become* a time out, once.
/// It is never a shift: never paid, claimed or counted in hours, whatever
/// the title says.
/// </summary>
public partial class OutlookEventSlideout : ComponentBase
{
    private OutlookSlide? _for;
    private ApptOutlookEventDto? _event;
    private string? _failure;
    private bool _loading;
    private bool _busy;
    private bool _made;
    private int _seq;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Parameter] public OutlookSlide? Request { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>The list may have changed underneath: a day may have gone
    /// in or out of range.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>The time out just made is worth opening. The parent opens
    /// *that*, not this: Request is taken.</summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// Only my own event with no planned time yet can be blocked out, and only once per opening.
    /// </summary>
    private bool CanMake => _event is { Mine: true, PlannedId: null } && !_made && !_busy;

    protected override async Task OnParametersSetAsync()
    {
        // Runs again on every parent render; comparing with the last request loads each event
        // once, and a cleared request keeps what was shown.
        if (Request == _for) return;
        _for = Request;
        var slide = Request;
        if (slide is null) return;
        _failure = null;
        _event = null;
        _made = _busy = false;
        _loading = true;
        // Each load takes a new sequence number; a reply is kept only while it is still the
        // latest, so a slow answer for an earlier event cannot overwrite a later one.
        var seq = ++_seq;
        try
        {
            var result = await Api.GetOutlookEventAsync(slide.Id);
            if (seq == _seq) _event = result;
        }
        catch (Exception e) { if (seq == _seq) _failure = e.ToUserMessage(); }
        finally { if (seq == _seq) _loading = false; }
    }

    private async Task MakePlannedAsync()
    {
        var e = _event;
        // A second click while saving is ignored.
        if (e is null || _busy) return;
        _busy = true;
        _failure = null;
        try
        {
            var result = await Api.MakePlannedFromOutlookAsync(new OutlookMakePlannedRequest { Id = e.Id });
            // A refusal comes back as a problem to show, not an exception, and leaves the event as
            // it was.
            if (result.Problem is { } problem) { _failure = problem; return; }
            _made = true;
            await OnChanged.InvokeAsync();
            if (result.Planned is { } block)
                await OnSlide.InvokeAsync(new PlannedSlide(block.Id));
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private Task CloseAsync() => OnClose.InvokeAsync();
}
