using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The form for putting a shift right on the day: either correcting the times
/// it really started and finished, with a required reason, or marking it as not
/// gone ahead, with an optional one. It says plainly what follows from each:
/// corrected times drive the pay and the claim, and a shift that did not go
/// ahead is paid nothing and not claimed against the client.
/// </summary>
public class VisitOnTheDayForm : ComponentBase, IDisposable
{
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The window this sits in; its closing ends the tracked edit.</summary>
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>The heading's id, which the section is labelled by.</summary>
    private readonly string _headId = "otd-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Whichever of the first time box and the reason box the form opens on takes the keyboard
    /// after the first render, so both are captured.
    /// </summary>
    private ElementReference _first;
    private ElementReference _reasonBox;
    private ElementReference _commit;

    /// <summary>True while <see cref="SaveAsync"/> runs. <see cref="Busy"/> hands
    /// it to <c>aria-disabled</c> as <c>"true"</c>, or leaves the attribute out.</summary>
    private bool _busy;
    private string? Busy => _busy ? "true" : null;

    /// <summary>Puts the keyboard back on the commit button after a save that
    /// did not land.</summary>
    private readonly DetailRefocus _keys = new();

    /// <summary>
    /// The registration of the reason as an unsaved edit, released on dispose.
    /// </summary>
    private IDisposable? _tracked;

    // The reason.
    private string? _reason;

    // What went wrong with the last save.
    private string? _problem;

    // The times, for "times corrected": HH:mm, read against the day the shift is
    // on.
    private string? _start;
    private string? _end;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        _keys.Drawn(_busy);
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "avd-sec avd-form");
        __builder.AddAttribute(2, "aria-labelledby", _headId);
        // Escape anywhere in the section goes back, and the event stops here so it does not also
        // reach whatever holds the detail.
        __builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, new Func<KeyboardEventArgs, Task>(KeyAsync)));
        __builder.AddEventStopPropagationAttribute(4, "onkeydown", true);
        __builder.OpenElement(5, "h3");
        __builder.AddAttribute(6, "class", "avd-sh");
        __builder.AddAttribute(7, "id", _headId);
        __builder.AddContent(8, Times ? "Correct the times" : "Did not go ahead");
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n    ");
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "avd-fm");
        if (Times)
        {
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "avd-k");
            __builder.AddContent(14, "Booked ");
            // The booked span is shown as the bounds the corrected times are meant to sit inside.
            __builder.AddContent(15, RosterView.Span(Detail.Card.Start, Detail.Card.End));
            __builder.AddContent(16, ". Enter when it really started and finished, inside those times.");
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n            ");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "avd-inl");
            __builder.OpenElement(20, "label");
            __builder.AddAttribute(21, "class", "avd-inl");
            __builder.AddMarkupContent(22, "<span class=\"avd-k\">Started</span>\r\n                    ");
            __builder.OpenElement(23, "input");
            __builder.AddAttribute(24, "type", "time");
            __builder.AddAttribute(25, "class", "avd-fin");
            __builder.AddAttribute(26, "value", _start);
            __builder.AddAttribute(27, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _start = e.Value?.ToString()));
            __builder.AddElementReferenceCapture(28, (__value) => { _first = __value; });
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(29, "\r\n                ");
            __builder.OpenElement(30, "label");
            __builder.AddAttribute(31, "class", "avd-inl");
            __builder.AddMarkupContent(32, "<span class=\"avd-k\">Finished</span>\r\n                    ");
            __builder.OpenElement(33, "input");
            __builder.AddAttribute(34, "type", "time");
            __builder.AddAttribute(35, "class", "avd-fin");
            __builder.AddAttribute(36, "value", _end);
            __builder.AddAttribute(37, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _end = e.Value?.ToString()));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(38, "label");
        __builder.AddAttribute(39, "class", "avd-inl");
        __builder.AddMarkupContent(40, "<span class=\"avd-k\">Reason</span>\r\n            ");
        __builder.OpenElement(41, "input");
        __builder.AddAttribute(42, "class", "avd-fin avd-grow");
        __builder.AddAttribute(43, "placeholder", Times ? "Why the times change" : "What happened (optional)");
        __builder.AddAttribute(44, "maxlength", "300");
        __builder.AddAttribute(45, "value", BindConverter.FormatValue(_reason));
        __builder.AddAttribute(46, "oninput", EventCallback.Factory.CreateBinder(this, __value => _reason = __value, _reason));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddElementReferenceCapture(47, (__value) => { _reasonBox = __value; });
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(48, "\r\n        ");
        __builder.OpenElement(49, "span");
        __builder.AddAttribute(50, "class", "avd-k");
        __builder.AddContent(51, Line);
        __builder.CloseElement();
        if (_problem is not null)
        {
            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "avd-problem");
            __builder.AddAttribute(54, "role", "alert");
            __builder.AddContent(55, _problem);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(56, "\r\n    ");
        __builder.OpenElement(57, "div");
        __builder.AddAttribute(58, "class", "avd-facts");
        __builder.OpenElement(59, "button");
        __builder.AddAttribute(60, "type", "button");
        __builder.AddAttribute(61, "class", "dcancel");
        __builder.AddAttribute(62, "aria-disabled", Busy);
        __builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        __builder.AddContent(64, "Back");
        __builder.CloseElement();
        __builder.AddMarkupContent(65, "\r\n        ");
        __builder.OpenElement(66, "button");
        __builder.AddAttribute(67, "type", "button");
        __builder.AddAttribute(68, "class", "dsave");
        // With times to correct, the button stays disabled until a reason has more than
        // whitespace; a shift that did not go ahead needs none.
        __builder.AddAttribute(69, "disabled", Times && string.IsNullOrWhiteSpace(_reason));
        __builder.AddAttribute(70, "aria-disabled", Busy);
        __builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        __builder.AddElementReferenceCapture(72, (__value) => { _commit = __value; });
        __builder.AddContent(73, Times ? "Correct the times" : "Mark as did not go ahead");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;

    /// <summary>True for correcting the times, false for not going ahead.</summary>
    [Parameter] public bool Times { get; set; }

    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnStale { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }

    private string Line => Times
        ? "Pay and the claim follow the corrected times. After today, times are put right by changing the decision or Query my pay."
        : "It stays on the roster as scheduled, marked as did not go ahead. Nobody is paid for it and it is not claimed against the client.";

    protected override void OnInitialized()
    {
        // A reason typed and not yet saved counts as an unsaved edit; an empty
        // one lets the detail close under it.
        _tracked = Editors.Track(() => string.IsNullOrWhiteSpace(_reason) ? null : "Shift put right (reason)", Lifetime?.Closed ?? default);
        // The boxes start at the booked times, in invariant HH:mm, so "09:05" for a start at five
        // past nine whatever the culture.
        _start = Detail.Card.Start.ToString("HH:mm", CultureInfo.InvariantCulture);
        _end = Detail.Card.End.ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    public void Dispose() => _tracked?.Dispose();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Focus can fail if the element is gone; that is ignored, and the first render never
            // also claims the commit refocus.
            try { await (Times ? _first : _reasonBox).FocusAsync(); } catch { }
            return;
        }

        // Take decides whether a refocus is owed on this render, given whether a save is running.
        if (_keys.Take(_busy))
            try { await _commit.FocusAsync(); } catch { }
    }

    /// <summary>The time the coordinator typed, on the day the shift is on.</summary>
    private static DateTime? At(string? typed, DateTime day)
    {
        // Anything unparsable, negative or of a day or more gives null; seconds are dropped, so
        // "09:05:40" lands on 09:05.
        if (!TimeSpan.TryParse(typed, CultureInfo.InvariantCulture, out var t) || t < TimeSpan.Zero || t >= TimeSpan.FromDays(1)) return null;
        return day.Date + new TimeSpan(t.Hours, t.Minutes, 0);
    }

    // ── Saving ──────────────────────────────────────────────────────────────

    private async Task SaveAsync()
    {
        // Repeats the button's rule, since a click or Escape can arrive while a save runs or
        // before the disabled state is redrawn.
        if (_busy || Times && string.IsNullOrWhiteSpace(_reason)) return;

        DateTime? started = null, ended = null;
        if (Times)
        {
            // Both times are read against the shift's start day.
            started = At(_start, Detail.Card.Start);
            ended = At(_end, Detail.Card.Start);
            if (started is null || ended is null) { _problem = "Enter when it started and when it finished."; return; }
            // Only a booked shift that crosses midnight lets the finish roll to the next day:
            // booked 22:00 to 07:00, finished 06:30, gives 06:30 the following day. On a
            // single-day shift a finish at or before the start stays as typed.
            if (ended <= started && Detail.Card.End.Date > Detail.Card.Start.Date) ended = ended.Value.AddDays(1);
        }

        // The problem is cleared only once the inputs have passed, so a typing error above is
        // shown without calling the server.
        _busy = true; _problem = null;
        var landed = false;
        try
        {
            // The card's version goes with the request, so a change made elsewhere since the card
            // was loaded is refused rather than overwritten.
            var result = Times
                ? await Api.CorrectShiftTimesAsync(new ApptCorrectTimesRequest { Key = Detail.Card.Key, Version = Detail.Card.Version, Start = started!.Value, End = ended!.Value, Reason = _reason?.Trim() })
                : await Api.SayShiftNotGoneAheadAsync(new ApptNotGoneAheadRequest { Key = Detail.Card.Key, Version = Detail.Card.Version, Reason = _reason?.Trim() });
            if (result.Problem is { } fail)
            {
                _problem = fail;
                // A refusal for being out of date is also handed up, so the detail can reload; the
                // message stays shown either way.
                if (DetailWrites.IsStale(fail)) await OnStale.InvokeAsync();
                return;
            }
            landed = true;
            // Clearing the reason first lifts the unsaved-edit tracking before the detail is
            // handed the new shift.
            _reason = null;
            if (result.Shift is { } shift) await OnChanged.InvokeAsync(shift);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally
        {
            _busy = false;
            // Keeps the keyboard on the commit button when the save did not land.
            if (!landed) _keys.Want();
        }
    }

    /// <summary>
    /// Back is ignored while a save is running; otherwise it drops the reason
    /// typed and hands back to the detail.
    /// </summary>
    private Task BackAsync()
    {
        if (_busy) return Task.CompletedTask;
        _reason = null;
        return OnBack.InvokeAsync();
    }

    private Task KeyAsync(KeyboardEventArgs e) => e.Key == "Escape" ? BackAsync() : Task.CompletedTask;
}
