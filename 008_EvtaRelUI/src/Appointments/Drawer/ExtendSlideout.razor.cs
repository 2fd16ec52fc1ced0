namespace EvtaRel.UI.Appointments.Drawer;

using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// Extends a shift that is already running: the finish is one of the offered picks or a typed
/// time, the extra time is shown against the booking, and a reason is required before saving.
/// </summary>
public partial class ExtendSlideout : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The shift to extend, or null while the slideout is not open.</summary>
    [Parameter] public ExtendSlide? Request { get; set; }

    /// <summary>Raised when the slideout is closed or cancelled.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Staffing changed on the server.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    private ExtendSlide? _for;
    private ElementReference _panel;
    private bool _wasOpen;

    private bool _busy;
    private int _seq;
    private int _readSeq;

    // The server's reading of the shift, its check of the chosen finish, and the saved result.
    private ApptExtendDto? _facts;
    private ApptExtendDto? _check;
    private ApptExtendDto? _done;
    private DateTime? _end;
    private string? _reason;
    private string? _failure;

    private bool IsOpen => Request != null;

    private string DialogName => "Extend · " + (_facts?.WorkerName is { Length: > 0 } n ? n : "shift");

    // A failure first; otherwise the check of the chosen finish, or the shift's own problem while
    // no finish is chosen.
    private string? Problem => _failure ?? (_end is null ? _facts?.Problem : _check?.Problem);

    // Extending needs a clean reading, a finish the server has checked, no failure, no save
    // in flight and a reason.
    private bool CanExtend => _facts is { Problem: null } && _end is not null && _check is { Problem: null }
        && _failure is null && !_busy && !string.IsNullOrWhiteSpace(_reason);

    // The quick finishes, offered as one set of alternatives.
    private IReadOnlyList<(DateTime? End, string Label)> Picks
        => _facts?.Picks.Select(p => ((DateTime?)p.End, p.Label)).ToList()
        ?? new List<(DateTime? End, string Label)>();

    // One of the offers, and the typed time switches off every one of them together.
    private DateTime? PickedQuick
        => _end is { } e && _facts != null && _facts.Picks.Any(p => p.End == e) ? e : null;

    protected override async Task OnParametersSetAsync()
    {
        // Reset runs only when a different request arrives, so re-renders of the parent with the
        // same request keep the chosen finish and reason.
        if (Request == _for) return;
        _for = Request;
        if (Request == null) return;
        _end = null;
        _reason = null;
        // State from the previous shift is cleared before reading, so no earlier check or result
        // shows against the new shift.
        _facts = _check = _done = null;
        _failure = null;
        _busy = false;
        await ReadAsync();
    }

    // The request the server checks and saves.
    private ApptExtendRequest Ask() => new()
    {
        Key = Request!.Key,
        Version = _facts?.Version ?? 0,
        End = _end,
        Reason = string.IsNullOrWhiteSpace(_reason) ? null : _reason.Trim(),
    };

    private async Task ReadAsync()
    {
        // Every read or check takes a new sequence number; a check is kept only if nothing started
        // after it, and a reading only if no later reading started, so a slow answer for an older
        // finish or an earlier shift never overwrites a newer one.
        ++_seq;
        var seq = ++_readSeq;
        try
        {
            var read = await Api.CheckExtendShiftAsync(new ApptExtendRequest { Key = Request!.Key });
            if (seq == _readSeq) _facts = read;
        }
        catch (Exception ex) { if (seq == _readSeq) _failure = ex.ToUserMessage(); }
    }

    private async Task CheckAsync()
    {
        var seq = ++_seq;
        _failure = null;
        // The old check is dropped at once, so CanExtend stays false until the server has checked
        // this finish; clearing the finish returns without asking.
        _check = null;
        if (_end is null) return;
        try
        {
            var read = await Api.CheckExtendShiftAsync(Ask());
            if (seq == _seq) _check = read;
        }
        catch (Exception ex) { if (seq == _seq) _failure = ex.ToUserMessage(); }
    }

    private async Task PickAsync(DateTime? end)
    {
        // Picking the finish already chosen does not start another check.
        if (end == _end) return;
        _end = end;
        await CheckAsync();
    }

    // A typed clock time, turned into a finish relative to the booked end.
    private async Task TypedAsync(ChangeEventArgs e)
    {
        // An unreadable or empty time, or no reading yet, clears the finish; otherwise ExtendRules
        // places the clock time relative to the booked end, so it may land on the following day.
        _end = _facts is { } f && TimeSpan.TryParse(e.Value?.ToString(), CultureInfo.InvariantCulture, out var t)
            ? ExtendRules.EndFromClock(t, f.End) : null;
        await CheckAsync();
    }

    private async Task ExtendAsync()
    {
        if (!CanExtend) return;
        _busy = true;
        try
        {
            var done = await Api.ExtendShiftAsync(Ask());
            // A problem in the saved result is shown as a failure and the slideout stays open on
            // the form.
            if (done.Problem is { } left) { _failure = left; return; }
            _done = done;
            // The change is reported only after a successful save.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    // A day is named where the instant is not the day the shift began.
    private string When(DateTime t)
        => _facts is { } f && t.Date != f.End.Date
            ? t.ToString("ddd", CultureInfo.InvariantCulture) + " " + SeriesRules.Clock(t)
            : SeriesRules.Clock(t);

    // How much longer than booked the finish is.
    private string Longer(DateTime t)
        => _facts is not { } f ? "" : DetailWords.Hm(t - f.End);

    private string DoneWords(ApptExtendDto d)
        => "Extended to " + When(d.End) + "."
            + (d.Reopens ? " Their check-out is set aside, and they are asked to check out again when they leave."
                         : " They are told the new finish.");

    /// <summary>
    /// Closing is ignored while a save is in flight, whether by button, scrim or Escape.
    /// </summary>
    private Task CloseAsync() => _busy ? Task.CompletedTask : OnClose.InvokeAsync();

    private Task KeydownAsync(KeyboardEventArgs e) => e.Key == "Escape" ? CloseAsync() : Task.CompletedTask;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var open = IsOpen;
        // Focus moves to the panel only when it opens; a focus failure is swallowed so opening
        // never fails on it.
        if (open && !_wasOpen) { try { await _panel.FocusAsync(preventScroll: true); } catch { } }
        _wasOpen = open;
    }
}
