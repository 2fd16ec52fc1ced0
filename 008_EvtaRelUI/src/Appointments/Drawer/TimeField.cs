/*
 * A Blazor component that edits one DateTime and reports each change through ValueChanged. When
 * ListFrom is null it shows hour, minute and am/pm spinbuttons plus a trigger. Otherwise it shows
 * a single button that steps the value with the arrow keys. Either form opens a listbox whose
 * options come from DrawerTimes. After each render, OnAfterRenderAsync loads a JS module once and
 * hands it the root element and a reference to this object, through which the module can call
 * Wheel. It then syncs PopoverDismiss with the open state and starts or releases a list walker
 * whenever that state changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;

using EvtaRel.UI.Shell;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// One time of day. Start-shaped picking has no free-text box: a 12-hour clock field (type the number,
/// arrow keys or the wheel) with an am/pm pill, plus a trigger that opens a list of the times on offer.
/// The end of a session is a single button that steps and opens its own list, so it is one field for
/// both and the parent does not need to know which it is.
/// </summary>
/// <remarks>
/// <para>
/// The list is walked by keyboard and closes on an outside click through <see cref="PopoverDismiss"/>,
/// which excludes the list and its trigger.
/// </para>
/// </remarks>
public class TimeField : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// Passed to the module's watchTime on the first render, together with _self.
    /// </summary>
    ElementReference _root;
    ElementReference _trigger;
    ElementReference _list;
    /// <summary>
    /// _js is the module, imported once; it stays null if the import fails, and then no list walker
    /// is ever started.
    /// </summary>
    IJSObjectReference? _js;
    IJSObjectReference? _watch;
    /// <summary>
    /// Exists only while the list is open; ReleaseWalkAsync clears it.
    /// </summary>
    IJSObjectReference? _walk;
    DotNetObjectReference<TimeField>? _self;
    PopoverDismiss? _dismiss;

    bool _open;
    /// <summary>
    /// The open state as of the last after-render, so the walker is created or released once per
    /// change, not on every render.
    /// </summary>
    bool _wasOpen;

    [Parameter] public string Label { get; set; } = "";
    [Parameter] public DateTime Value { get; set; }
    [Parameter] public EventCallback<DateTime> ValueChanged { get; set; }

    /// <summary>The lowest time on the list when picking the end. Null means this field picks the start.</summary>
    [Parameter] public DateTime? ListFrom { get; set; }

    /// <summary>The highest time on the list when picking the end.</summary>
    [Parameter] public DateTime? ListTo { get; set; }

    /// <summary>
    /// The day's own working hours, so the start list offers the hours that exist that day.
    /// </summary>
    [Parameter] public TimeSpan? DayFrom { get; set; }
    [Parameter] public TimeSpan? DayTo { get; set; }

    /// <summary>The end list is built from the session's start, so its options can show the length.</summary>
    [Parameter] public bool ShowDuration { get; set; }

    /// <summary>
    /// The session's start, which the end list and end stepping measure from.
    /// </summary>
    [Parameter] public DateTime? LengthFrom { get; set; }

    [Parameter] public int StepMinutes { get; set; } = 5;

    [Parameter] public int ListStepMinutes { get; set; } = 15;

    bool IsStart => ListFrom is null;

    /// <summary>
    /// The point the end is measured from: LengthFrom if given, else one step before ListFrom (or
    /// Value). For example, with ListFrom 10:00 and StepMinutes 5 it is 9:55; a StepMinutes of 0 or
    /// less counts as 1.
    /// </summary>
    DateTime Start => LengthFrom ?? (ListFrom ?? Value).AddMinutes(-Math.Max(1, StepMinutes));

    /// <summary>
    /// Rebuilt on each access. In start mode it is the day list for Value's date within
    /// DayFrom..DayTo. In end mode the list runs from ListFrom to ListTo, which falls back to
    /// ListFrom, giving a single point. It is measured from Start only when ShowDuration is set.
    /// </summary>
    IReadOnlyList<DrawerTimes.Option> Options => IsStart
        ? DrawerTimes.DayList(Value.Date, DayFrom, DayTo, ListStepMinutes)
        : DrawerTimes.EndList(ShowDuration ? Start : ListFrom!.Value, ListFrom!.Value, ListTo ?? ListFrom.Value, ListStepMinutes);

    /// <summary>
    /// The two branches use separate sequence ranges, 5–63 and 64–82, so the diff never mistakes
    /// one form's elements for the other's.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abk-tp");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, RootKeyAsync));
        // While the list is open, keydown stops at this root, so keys pressed in the list, Escape
        // among them, are not seen by ancestor handlers.
        builder.AddEventStopPropagationAttribute(3, "onkeydown", _open);
        builder.AddElementReferenceCapture(4, r => _root = r);

        if (IsStart)
        {
            var (hour, minute, half) = DrawerTimes.Parts(Value);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "abk-tpb");
            builder.AddAttribute(7, "data-sp", "1");
            builder.AddAttribute(8, "data-open", _open ? "1" : "0");

            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "abk-k");
            builder.AddContent(11, Label);
            builder.AddMarkupContent(12, " · ");
            builder.AddContent(13, StepMinutes);
            builder.AddContent(14, " min steps");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n");

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "abk-tsp");

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "role", "spinbutton");
            builder.AddAttribute(20, "tabindex", "0");
            builder.AddAttribute(21, "data-wh", "sh");
            builder.AddAttribute(22, "aria-label", Label + " hour");
            builder.AddAttribute(23, "aria-valuetext", DrawerTimes.Spoken(Value));
            // The 24-hour clock is mapped to 1–12, with 0 and 12 both shown as 12: 13:00 gives 1
            // and 00:30 gives 12.
            builder.AddAttribute(24, "aria-valuenow", Value.Hour % 12 == 0 ? 12 : Value.Hour % 12);
            builder.AddAttribute(25, "aria-valuemin", "1");
            builder.AddAttribute(26, "aria-valuemax", "12");
            builder.AddAttribute(27, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HourKeyAsync));
            // The hour, minute and half shown are the parts DrawerTimes.Parts splits from Value,
            // not Value.Hour directly.
            builder.AddContent(28, hour);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n");
            builder.AddMarkupContent(30, "<i aria-hidden=\"true\">:</i>\n");

            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "role", "spinbutton");
            builder.AddAttribute(33, "tabindex", "0");
            builder.AddAttribute(34, "data-wh", "sm");
            builder.AddAttribute(35, "aria-label", Label + " minute");
            builder.AddAttribute(36, "aria-valuetext", DrawerTimes.Spoken(Value));
            builder.AddAttribute(37, "aria-valuenow", Value.Minute);
            builder.AddAttribute(38, "aria-valuemin", "0");
            builder.AddAttribute(39, "aria-valuemax", "59");
            builder.AddAttribute(40, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, MinuteKeyAsync));
            builder.AddContent(41, minute);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n");

            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "role", "spinbutton");
            builder.AddAttribute(45, "tabindex", "0");
            builder.AddAttribute(46, "data-wh", "sa");
            builder.AddAttribute(47, "class", "abk-ap");
            builder.AddAttribute(48, "aria-label", "am or pm");
            builder.AddAttribute(49, "aria-valuetext", half);
            builder.AddAttribute(50, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HalfKeyAsync));
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FlipAsync));
            builder.AddContent(52, half);
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(53, "\n");

            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "type", "button");
            builder.AddAttribute(56, "class", "abk-tpo");
            builder.AddAttribute(57, "aria-haspopup", "listbox");
            builder.AddAttribute(58, "aria-expanded", _open ? "true" : "false");
            builder.AddAttribute(59, "aria-label", "Pick a " + Label.ToLowerInvariant() + " time");
            builder.AddAttribute(60, "title", "Pick a " + Label.ToLowerInvariant() + " time");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
            // Captured in both branches, so focus can go back to whichever trigger is rendered
            // after a pick or Escape.
            builder.AddElementReferenceCapture(62, r => _trigger = r);
            builder.AddMarkupContent(63, "▾");
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            // In end mode this one button both toggles the list (click) and steps the value (arrow
            // keys through EndKeyAsync).
            builder.OpenElement(64, "button");
            builder.AddAttribute(65, "type", "button");
            builder.AddAttribute(66, "class", "abk-tpb");
            builder.AddAttribute(67, "data-wh", "e");
            builder.AddAttribute(68, "aria-haspopup", "listbox");
            builder.AddAttribute(69, "aria-expanded", _open ? "true" : "false");
            builder.AddAttribute(70, "aria-label", Label + " time, " + DrawerTimes.Spoken(Value));
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
            builder.AddAttribute(72, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, EndKeyAsync));
            builder.AddElementReferenceCapture(73, r => _trigger = r);

            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "abk-k");
            builder.AddContent(76, Label);
            builder.AddMarkupContent(77, " · ");
            builder.AddContent(78, StepMinutes);
            builder.AddContent(79, " min steps");
            builder.CloseElement();
            builder.AddMarkupContent(80, "\n");

            builder.OpenElement(81, "b");
            builder.AddContent(82, SeriesRules.Clock(Value));
            builder.CloseElement();

            builder.CloseElement();
        }

        // The list and its _list reference exist only while open; the walker and PopoverDismiss
        // read _list after such a render.
        if (_open)
        {
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "abk-tpl");
            builder.AddAttribute(85, "role", "listbox");
            builder.AddAttribute(86, "aria-label", Label + " times");
            builder.AddElementReferenceCapture(87, r => _list = r);

            foreach (var o in Options)
            {
                // An option counts as current only when its At equals Value exactly, date
                // included.
                var on = o.At == Value;
                builder.OpenElement(88, "button");
                builder.AddAttribute(89, "type", "button");
                builder.AddAttribute(90, "role", "option");
                builder.AddAttribute(91, "aria-selected", on ? "true" : "false");
                builder.AddAttribute(92, "data-on", on ? "1" : "0");
                builder.AddAttribute(93, "data-hr", o.OnTheHour ? "1" : "0");
                // The lambda captures this iteration's o, so each button picks its own time.
                builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(o.At)));

                builder.OpenElement(95, "span");
                builder.AddContent(96, o.Label);
                builder.CloseElement();

                // The second line is optional; data-nx flags an option that falls on the next day.
                if (o.Sub is { } sub)
                {
                    builder.OpenElement(97, "span");
                    builder.AddAttribute(98, "class", "abk-tps");
                    builder.AddAttribute(99, "data-nx", o.NextDay ? "1" : "0");
                    builder.AddContent(100, sub);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
        => _dismiss = new PopoverDismiss(Js, CloseAsync);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // JS failures here are swallowed; the field still works by keyboard and list, just
            // without the module's help.
            try
            {
                _js = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");
                _self = DotNetObjectReference.Create(this);
                _watch = await _js.InvokeAsync<IJSObjectReference>("watchTime", _root, _self);
            }
            catch (JSException) { }
            catch (JSDisconnectedException) { }
        }

        // Runs after every render, so the outside-click watch always sees the current open state
        // and the freshly captured list and trigger.
        if (_dismiss is not null)
            await _dismiss.SyncAsync(_open, _list, _trigger);

        if (_open == _wasOpen) return;
        _wasOpen = _open;

        try
        {
            // Opening needs both an open list and a loaded module. When the module is missing and
            // the list is open, neither branch runs.
            if (_open && _js is not null)
            {
                _walk = await _js.InvokeAsync<IJSObjectReference>("walkList", _list, "[role=\"option\"]");
                // Moves focus into the list on the option the walker treats as current.
                await _walk.InvokeVoidAsync("focusCurrent");
            }
            else if (!_open)
                await ReleaseWalkAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// The wheel, over whichever part is under the cursor.
    /// </summary>
    [JSInvokable]
    public Task Wheel(string part, int dir, bool shift) => InvokeAsync(async () =>
    {
        // The part codes match the data-wh values set on each part. Shift makes the minute wheel
        // move in 15-minute steps, and an unknown part does nothing.
        await (part switch
        {
            "sh" => SetAsync(DrawerTimes.StepHour(Value, dir)),
            "sm" => SetAsync(DrawerTimes.StepMinute(Value, dir, shift ? 15 : StepMinutes)),
            "sa" => SetAsync(DrawerTimes.FlipHalf(Value)),
            "e" => SetAsync(StepEnd(dir)),
            _ => Task.CompletedTask
        });
        // A call coming from JS is not a Blazor event handler, so no render follows on its own;
        // InvokeAsync also moves the work onto the renderer's context.
        StateHasChanged();
    });

    DateTime StepEnd(int dir)
        => DrawerTimes.StepEnd(Start, Value, dir, ListFrom ?? Value, ListTo ?? Value, Math.Max(1, StepMinutes));

    async Task SetAsync(DateTime value)
    {
        // An unchanged value raises no ValueChanged. Value is set locally before the callback, so
        // the next render already shows the new time before the parent passes it back.
        if (value == Value) return;
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }

    // Digits typed within the typing pause of each other build one number.
    string _typed = "";
    /// <summary>
    /// _typed, _typedPart and _typedAt are one buffer shared by the hour and minute parts: the
    /// digits typed so far, which part received them, and when the last one came.
    /// </summary>
    string _typedPart = "";
    DateTime _typedAt;

    /// <summary>
    /// Returns the digits typed so far for this part, first clearing them if the part changed or
    /// DrawerTimes.TypingPause has passed. It also stamps the time and part. The caller stores the
    /// new buffer that TypeHour or TypeMinute hands back.
    /// </summary>
    string TypedSoFar(string part)
    {
        // A different part is a new number, or it would read 12 + 5 as 125.
        if (_typedPart != part || DateTime.UtcNow - _typedAt > DrawerTimes.TypingPause)
            _typed = "";
        _typedPart = part;
        _typedAt = DateTime.UtcNow;
        return _typed;
    }

    async Task HourKeyAsync(KeyboardEventArgs e)
    {
        // Only single-character ASCII digit keys are typed; names such as "ArrowUp" are longer
        // than one character and fall through.
        if (e.Key.Length == 1 && char.IsAsciiDigit(e.Key[0]))
        {
            var (value, typed) = DrawerTimes.TypeHour(Value, TypedSoFar("h"), e.Key[0]);
            _typed = typed;
            await SetAsync(value);
        }
        else if (e.Key is "ArrowUp" or "ArrowDown")
            await SetAsync(DrawerTimes.StepHour(Value, e.Key == "ArrowUp" ? 1 : -1));
    }

    async Task MinuteKeyAsync(KeyboardEventArgs e)
    {
        if (e.Key.Length == 1 && char.IsAsciiDigit(e.Key[0]))
        {
            var (value, typed) = DrawerTimes.TypeMinute(Value, TypedSoFar("m"), e.Key[0]);
            _typed = typed;
            await SetAsync(value);
        }
        else if (e.Key is "ArrowUp" or "ArrowDown")
            await SetAsync(DrawerTimes.StepMinute(Value, e.Key == "ArrowUp" ? 1 : -1, e.ShiftKey ? 15 : StepMinutes));
    }

    /// <summary>
    /// A or a sets am, P or p sets pm; up, down, Enter and Space all flip, since there are only two
    /// halves.
    /// </summary>
    Task HalfKeyAsync(KeyboardEventArgs e) => e.Key switch
    {
        "A" or "a" => SetAsync(DrawerTimes.SetHalf(Value, false)),
        "P" or "p" => SetAsync(DrawerTimes.SetHalf(Value, true)),
        "ArrowUp" or "ArrowDown" or "Enter" or " " => SetAsync(DrawerTimes.FlipHalf(Value)),
        _ => Task.CompletedTask
    };

    // A plain click on the half flips too: with only two of them, up and down do the same thing.
    Task FlipAsync() => SetAsync(DrawerTimes.FlipHalf(Value));

    /// <summary>
    /// Down moves the end later and up moves it earlier, as the list reads top to bottom.
    /// </summary>
    Task EndKeyAsync(KeyboardEventArgs e) => e.Key switch
    {
        "ArrowDown" => SetAsync(StepEnd(1)),
        "ArrowUp" => SetAsync(StepEnd(-1)),
        _ => Task.CompletedTask
    };

    async Task RootKeyAsync(KeyboardEventArgs e)
    {
        // Escape matters only while the list is open; otherwise it is left alone. Focus then goes
        // back to the trigger, and a failed focus is ignored.
        if (e.Key != "Escape" || !_open) return;
        await CloseAsync();
        try { await _trigger.FocusAsync(); } catch (InvalidOperationException) { }
    }

    Task ToggleAsync()
    {
        // No explicit render is needed here: a Blazor event handler renders on its own when it
        // completes, and OnAfterRenderAsync then handles the walker.
        _open = !_open;
        return Task.CompletedTask;
    }

    async Task PickAsync(DateTime at)
    {
        _open = false;
        // In start mode only the option's time of day is taken and Value's date is kept: a pick of
        // 14:30 from 9:00 stays on the same day. In end mode the whole DateTime is taken, so it
        // can land on the next day.
        await SetAsync(IsStart ? Value.Date + at.TimeOfDay : at);
        try { await _trigger.FocusAsync(); } catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Reached from PopoverDismiss outside Blazor's event handling, hence the explicit
    /// InvokeAsync(StateHasChanged); it does nothing when already closed.
    /// </summary>
    Task CloseAsync()
    {
        if (!_open) return Task.CompletedTask;
        _open = false;
        return InvokeAsync(StateHasChanged);
    }

    async Task ReleaseWalkAsync()
    {
        // The field is cleared before any await, so a second call made meanwhile finds null and
        // does not dispose the same walker twice.
        var walk = _walk;
        _walk = null;
        if (walk is null) return;
        try
        {
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Releases the walker, the outside-click watch, the module's time watch and the module itself.
    /// The .NET reference goes last, after the JS holding it is disposed; JS errors during teardown
    /// are ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseWalkAsync();
        if (_dismiss is not null) await _dismiss.DisposeAsync();
        try
        {
            if (_watch is not null) { await _watch.InvokeVoidAsync("dispose"); await _watch.DisposeAsync(); }
            if (_js is not null) await _js.DisposeAsync();
        }
        // The runtime may already be gone while the component is torn down; that is not worth an exception.
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        _self?.Dispose();
    }
}
