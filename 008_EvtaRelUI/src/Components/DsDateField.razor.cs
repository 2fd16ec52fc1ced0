/*
 * Renders a Blazor date input as a text field beside a calendar button that opens a
 * `DsDatePicker`. The bound `TValue` is read into a single committed day (`_day`) and the text
 * shown (`_text`). Typed text is parsed against today and checked against the Min/Max range. A
 * good day is committed: it is written back as `TValue`, then `ValueChanged` and `OnChange` are
 * raised. A bad one only marks the field as invalid, and `OnValidityChanged` is raised only when
 * that state flips. After each render, a script module is loaded once for the input, the popover
 * dismissal is kept in step with the open state, and focus returns to the input after the picker
 * closes.
 */
using Raldalio.Core.Time;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Components;

// A date you can type, not only pick. The field takes a yyyy-MM-dd string,
// a DateTime or a DateOnly. A birth day opens the calendar on the year
// thirty years ago.
public partial class DsDateField<TValue> : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Counter behind `_id`. `Interlocked` keeps two instances created at once from drawing the
    /// same number.
    /// </summary>
    private static int _next;

    private readonly string _id = "dsdf" + Interlocked.Increment(ref _next);
    /// <summary>
    /// True for string and `Nullable&lt;T&gt;`. An emptied field then commits no day instead of
    /// being refused, and the picker may offer Clear.
    /// </summary>
    private static readonly bool Nullable = typeof(TValue) == typeof(string) || System.Nullable.GetUnderlyingType(typeof(TValue)) != null;
    /// <summary>
    /// Sentinel that no bound value can equal, so the first `OnParametersSetAsync` always reads
    /// `Value`, even when it is null.
    /// </summary>
    private static readonly object Unseen = new();

    /// <summary>
    /// The committed day, date part only. While the field is bad, `_text` shows what was typed and
    /// `_day` keeps the last good day.
    /// </summary>
    private DateTime? _day;
    /// <summary>
    /// Last value read from or written to the parent. A parent echoing our own write back as
    /// `Value` then leaves the text and state alone.
    /// </summary>
    private object _seen = Unseen;
    private bool _bad;
    private bool _open;
    private string _text = string.Empty;
    private string _why = string.Empty;
    /// <summary>
    /// Set when the picker closes. The next `OnAfterRenderAsync` moves focus back to the input once
    /// and clears it.
    /// </summary>
    private bool _focusBack;

    private ElementReference _root;
    private ElementReference _field;
    private ElementReference _menu;
    private PopoverDismiss? _dismiss;
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue?> ValueChanged { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs> OnChange { get; set; }

    [Parameter] public string? Min { get; set; }
    [Parameter] public string? Max { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool Birth { get; set; }
    [Parameter] public string Placeholder { get; set; } = "Day";
    [Parameter] public string? Style { get; set; }
    [Parameter] public EventCallback OnBlur { get; set; }

    [Parameter] public bool ReadOnly { get; set; }

    // What the calendar is called for assistive tools; "Choose a date" when unset.
    [Parameter] public string? PickerLabel { get; set; }

    [Parameter] public DateTime? Today { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "dsdf " + Class);
        // Marks that the caller gave its own class.
        builder.AddAttribute(2, "data-own", string.IsNullOrWhiteSpace(Class) ? null : "1");
        builder.AddAttribute(3, "data-bad", _bad ? "1" : null);
        builder.AddAttribute(4, "data-off", Disabled ? "1" : null);
        builder.AddAttribute(5, "style", Style);
        builder.AddAttribute(6, "data-dsdp-anchor");
        builder.AddElementReferenceCapture(7, r => _root = r);

        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "type", "text");
        builder.AddAttribute(10, "data-seg");
        builder.AddAttribute(11, "data-mask");
        builder.AddAttribute(12, "data-today", DatePickRules.Iso(TodayOf));
        // Empty when no day is committed.
        builder.AddAttribute(13, "data-saved", _day is { } saved ? DatePickRules.FieldText(saved) : "");
        builder.AddAttribute(14, "inputmode", "numeric");
        builder.AddAttribute(15, "autocomplete", "off");
        builder.AddAttribute(16, "spellcheck", "false");
        builder.AddAttribute(17, "value", _text);
        builder.AddAttribute(18, "placeholder", Placeholder);
        builder.AddAttribute(19, "disabled", Disabled);
        builder.AddAttribute(20, "readonly", ReadOnly);
        builder.AddAttribute(21, "aria-invalid", _bad ? "true" : null);
        builder.AddAttribute(22, "title", _bad ? _why : null);
        // Caller attributes come before `aria-describedby`, so the merged value from `DescribedBy`
        // replaces any the caller passed; later attributes win in Blazor.
        builder.AddMultipleAttributes(23, Attributes);
        builder.AddAttribute(24, "aria-describedby", DescribedBy);
        // `onchange` fires when the input's text is committed, not on each key, so parsing happens
        // once per edit.
        builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TypedAsync));
        builder.AddAttribute(26, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.AddAttribute(27, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, BlurAsync));
        builder.AddElementReferenceCapture(28, r => _field = r);
        builder.CloseElement();

        builder.AddMarkupContent(29, "\r\n    ");
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "id", _id + "-how");
        builder.AddAttribute(32, "class", "ds-sr");
        builder.AddContent(33, _bad ? _why + " " : null);
        builder.AddContent(34, "Type the date as day, month and year in numbers, for example 16 11 2026. Alt and Down arrow opens the calendar.");
        builder.CloseElement();

        builder.AddMarkupContent(35, "\r\n    ");
        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "type", "button");
        builder.AddAttribute(38, "class", "dsdf-btn");
        // Kept out of the tab order. From the keyboard, Alt+Down or F4 on the input opens the
        // picker.
        builder.AddAttribute(39, "tabindex", "-1");
        builder.AddAttribute(40, "aria-label", "Choose a date");
        builder.AddAttribute(41, "aria-haspopup", "dialog");
        builder.AddAttribute(42, "aria-expanded", _open ? "true" : "false");
        // `ToggleAsync` also refuses when disabled or read-only, so the state cannot be flipped
        // another way.
        builder.AddAttribute(43, "disabled", Disabled || ReadOnly);
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
        builder.AddMarkupContent(45, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" aria-hidden=\"true\"><rect x=\"2.5\" y=\"3.5\" width=\"11\" height=\"10\" rx=\"1.5\"></rect><path d=\"M2.5 6.5h11M5.5 2v3M10.5 2v3\" stroke-linecap=\"round\"></path></svg>");
        builder.CloseElement();

        // The picker exists only while open. Its wrapper span is captured as `_menu` for the
        // dismissal logic.
        if (_open)
        {
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "style", "display:contents");
            builder.AddElementReferenceCapture(48, r => _menu = r);
            builder.OpenComponent<DsDatePicker>(49);
            builder.AddComponentParameter(50, "Range", false);
            builder.AddComponentParameter(51, "PickOnClick", true);
            builder.AddComponentParameter(52, "Place", "float");
            builder.AddComponentParameter(53, "Value", _day);
            builder.AddComponentParameter(54, "Today", TodayOf);
            builder.AddComponentParameter(55, "Min", MinDay);
            builder.AddComponentParameter(56, "Max", MaxDay);
            builder.AddComponentParameter(57, "OpenOn", OpenOn);
            // With `Birth` set and no day, the picker starts on the year view at the day from
            // `OpenOn`.
            builder.AddComponentParameter(58, "StartView", Birth && _day is null ? "years" : null);
            builder.AddComponentParameter(59, "Label", PickerLabel ?? "Choose a date");
            builder.AddComponentParameter(60, "IdPrefix", _id);
            builder.AddComponentParameter(61, "Clearable", CanClear);
            builder.AddComponentParameter(62, "ClearWords", "Clear");
            builder.AddComponentParameter(63, "OnPick", EventCallback.Factory.Create<DateTime>(this, PickedAsync));
            builder.AddComponentParameter(64, "OnClear", EventCallback.Factory.Create(this, ClearAsync));
            builder.AddComponentParameter(65, "OnCancel", EventCallback.Factory.Create(this, CloseAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    // The author's own description comes first, then this field's help text.
    private string DescribedBy =>
        Attributes?.TryGetValue("aria-describedby", out var d) == true && d is string s && s.Length > 0
            ? $"{s} {_id}-how"
            : $"{_id}-how";

    /// <summary>
    /// The `Today` parameter overrides the clock. Time of day is dropped either way.
    /// </summary>
    private DateTime TodayOf => (Today ?? NzClock.Today).Date;
    /// <summary>
    /// `Min` parsed, but never earlier than `DatePickRules.FieldFirstDay`. A missing or unparseable
    /// `Min` falls back to that first day.
    /// </summary>
    private DateTime MinDay => DatePickRules.FromIso(Min, TodayOf) is { } d && d >= DatePickRules.FieldFirstDay ? d : DatePickRules.FieldFirstDay;

    /// <summary>
    /// For a birth day with nothing set, 1 January thirty years before today's year. Otherwise the
    /// picker chooses where to open.
    /// </summary>
    private DateTime? OpenOn => Birth && _day is null
        ? new DateTime(TodayOf.Year - 30, 1, 1)
        : null;
    /// <summary>
    /// Same as `MinDay` at the other end: never later than `DatePickRules.LastDay`.
    /// </summary>
    private DateTime MaxDay => DatePickRules.FromIso(Max, TodayOf) is { } d && d <= DatePickRules.LastDay ? d : DatePickRules.LastDay;

    // A clear button only where the value may be empty and nothing asks for a day.
    private bool CanClear =>
        Nullable && !Required &&
        (!(Attributes?.TryGetValue("required", out var q) == true) || q is false);

    /// <summary>
    /// When `Value` is unchanged since last seen, a half-typed or bad entry stays as it is. A new
    /// value replaces the text and clears the bad state.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Equals(_seen, Value)) return;

        _seen = Value;
        _day = Read(Value);
        _text = _day is { } d ? DatePickRules.FieldText(d) : string.Empty;
        _bad = false;
        await TellAsync();
    }

    /// <summary>
    /// Last validity sent to the parent. It starts as valid, so nothing is sent until the field
    /// first turns bad.
    /// </summary>
    private bool _toldBad;

    // The client can see whether a date is still being typed badly.
    public bool IsValid => !_bad;

    [Parameter] public EventCallback<bool> OnValidityChanged { get; set; }

    /// <summary>
    /// Raises `OnValidityChanged` only on a change, with true meaning valid.
    /// </summary>
    private async Task TellAsync()
    {
        if (_bad == _toldBad) return;
        _toldBad = _bad;
        await OnValidityChanged.InvokeAsync(!_bad);
    }

    // The day a bound value holds: an ISO (or typed) string, a DateTime or a DateOnly.
    private DateTime? Read(TValue? value) => value switch
    {
        string text => DatePickRules.FromIso(text, TodayOf),
        DateTime day => day.Date,
        DateOnly day => day.ToDateTime(TimeOnly.MinValue),
        _ => null,
    };

    /// <summary>
    /// String values get ISO text, or an empty string for no day, never null. A missing day gives
    /// `default`: null for nullable types, `DateTime.MinValue` for a plain `DateTime`. Other types
    /// throw only when a day is written.
    /// </summary>
    private static TValue? Write(DateTime? day)
    {
        var type = System.Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);

        if (type == typeof(string)) return (TValue)(object)(day is { } d ? DatePickRules.Iso(d) : string.Empty);
        if (day is not { } x) return default;
        if (type == typeof(DateTime)) return (TValue)(object)x.Date;
        if (type == typeof(DateOnly)) return (TValue)(object)DateOnly.FromDateTime(x);

        throw new InvalidOperationException($"{nameof(DsDateField<TValue>)} takes a string, DateTime or DateOnly, not {typeof(TValue).Name}.");
    }

    /// <summary>
    /// Resets the bad state and text even for the same day, so retyping it in another form shows
    /// the standard text without notifying anyone.
    /// </summary>
    private async Task CommitAsync(DateTime? day)
    {
        _bad = false;

        _text = day is { } d ? DatePickRules.FieldText(d) : string.Empty;

        if (day == _day) return;
        _day = day;

        var to = Write(day);
        // Recorded before the callbacks, so the parent's echo is recognised in
        // `OnParametersSetAsync`.
        _seen = to;

        await ValueChanged.InvokeAsync(to);
        // `OnChange` always gets ISO text or an empty string, whatever `TValue` is.
        await OnChange.InvokeAsync(new ChangeEventArgs { Value = day is { } iso ? DatePickRules.Iso(iso) : string.Empty });
    }

    // A day typed in full, or pasted.
    private async Task TypedAsync(ChangeEventArgs e)
    {
        // Validity is reported after every parse, good or bad.
        await ReadTypedAsync(e);
        await TellAsync();
    }

    private async Task ReadTypedAsync(ChangeEventArgs e)
    {
        var shown = (e.Value?.ToString() ?? string.Empty).Trim();
        _text = shown;

        // An emptied non-nullable field is refused and keeps its last day.
        if (shown.Length == 0)
        {
            if (Nullable) { await CommitAsync(null); return; }
            Refuse(Required ? NeedADay : "A day is needed here. Type the date as dd/mm/yyyy, like 16/11/2026, or pick one.");
            return;
        }

        // A field holding only its mask counts as empty.
        if (DatePickRules.UnMask(shown).Length == 0)
        {
            // The leftover mask is not kept as the shown text.
            _text = string.Empty;
            if (Nullable) { await CommitAsync(null); return; }
            Refuse(Required ? NeedADay : "A day is needed here. Type the date as dd/mm/yyyy, like 16/11/2026, or pick one.");
            return;
        }

        var day = DatePickRules.ParseTyped(shown, TodayOf);

        // Only a parsed day inside `MinDay`..`MaxDay` is committed.
        if (day is { } typed && DatePickRules.Takes(typed, MinDay, MaxDay))
        {
            await CommitAsync(typed);
            return;
        }

        // A parsed day out of range names the nearer bound: below `MinDay` gets the earliest day,
        // anything else the latest. Unparsed text gets the format hint. `_day` is left unchanged.
        Refuse(day is { } bad
            ? bad < MinDay ? $"The earliest day here is {DatePickRules.FieldText(MinDay)}."
            : "The latest day here is " + DatePickRules.FieldText(MaxDay) + "."
            : "Type the date as dd/mm/yyyy, like 16/11/2026, or pick one.");
    }

    public ValueTask FocusAsync() => _field.FocusAsync();

    /// <summary>
    /// While the picker is open, leaving the input does not raise `OnBlur`.
    /// </summary>
    private Task BlurAsync() => _open ? Task.CompletedTask : OnBlur.InvokeAsync();

    /// <summary>
    /// Only marks the field bad. Callers report the change through `TellAsync`.
    /// </summary>
    private void Refuse(string why)
    {
        _bad = true;
        _why = why;
    }

    private const string NeedADay = "A day is needed here. Type the date as dd/mm/yyyy, like 16/11/2026, or pick one.";

    private async Task KeyAsync(KeyboardEventArgs e)
    {
        // Read as (Alt+ArrowDown) or F4. It opens a closed picker and never closes an open one.
        if (e.Key == "ArrowDown" && e.AltKey || e.Key == "F4")
        {
            if (!_open)
                await ToggleAsync();
            return;
        }

        // Escape puts a bad field back to the day it held.
        if (e.Key == "Escape" && _bad && !_open)
        {
            // Validity is reported because the field is valid again.
            _bad = false;
            _text = _day is { } d ? DatePickRules.FieldText(d) : string.Empty;
            await TellAsync();
        }
    }

    private Task ToggleAsync()
    {
        if (Disabled || ReadOnly) return Task.CompletedTask;

        _open = !_open;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Picking and clearing both close the picker and commit, and focus returns to the input after
    /// the next render.
    /// </summary>
    private async Task PickedAsync(DateTime day)
    {
        _open = false;
        _focusBack = true;
        await CommitAsync(day);
        await TellAsync();
    }

    private async Task ClearAsync()
    {
        _open = false;
        _focusBack = true;
        await CommitAsync(null);
        await TellAsync();
    }

    /// <summary>
    /// Used for the picker's cancel and for outside dismissal. It keeps the day and only returns
    /// focus.
    /// </summary>
    private Task CloseAsync()
    {
        _open = false;
        _focusBack = true;
        return Task.CompletedTask;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                // The module and its watcher on the root are made once and kept until
                // `DisposeAsync` releases them.
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/datepick.js");
                _watch = await _module.InvokeAsync<IJSObjectReference>("segments", _root);
            }

            // Created once. Its callback runs through `InvokeAsync` on the renderer's context and
            // does nothing if the picker already closed.
            _dismiss ??= new PopoverDismiss(Js, () => InvokeAsync(async () =>
            {
                if (!_open) return;
                await CloseAsync();
                StateHasChanged();
            }));

            // Runs after every render, so dismissal follows each change of `_open` and the current
            // `_menu` reference.
            await _dismiss.SyncAsync(_open, _menu, _root);

            if (_focusBack)
            {
                _focusBack = false;
                // Only after the picker closes, so ordinary renders do not pull focus.
                await _field.FocusAsync(true);
            }
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (InvalidOperationException) { }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Releases the dismissal first, then tells the watcher to dispose before releasing it, and the
    /// module last. Errors from a gone connection are swallowed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_dismiss is not null) await _dismiss.DisposeAsync();
            if (_watch is not null) { await _watch.InvokeVoidAsync("dispose"); await _watch.DisposeAsync(); }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }
}
