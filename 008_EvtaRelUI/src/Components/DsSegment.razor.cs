using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// The suite's segmented control — a run of joined buttons that either picks one of several
/// exclusive choices (find "status" or "id") or flips one thing on or off (show "working tasks",
/// "completed tasks").
///
/// Two modes, which are really two different controls wearing one class:
/// <list type="bullet">
///   <item><b>Single select</b> (the default) — a <c>radiogroup</c>. One choice is checked at a
///   time. Give it <see cref="Options"/>; or, shorthand, give it a <see cref="On"/> and there are
///   exactly two fixed choices, On and Off.</item>
///   <item><b>Multi select</b> (<see cref="Multi"/>) — a toggle <b>set</b>. A <c>group</c> of
///   independently pressed buttons, each with <c>aria-pressed</c>. There is no single checked
///   choice, so the arrow keys do nothing in it.</item>
/// </list>
/// </summary>
public class DsSegment : ComponentBase
{
    /// <summary>One stored value (<paramref name="Key"/>), the button's text (<paramref name="Label"/>),
    /// and — where the caller has one — a record count drawn inside its own small pill.
    /// <paramref name="Count"/> is omitted at call sites with no index behind them, which draw no
    /// pill at all, rather than a <c>0</c> that would read as "there are none" rather than "we don't
    /// know". <paramref name="Title"/> is the button's tooltip.
    /// <paramref name="Disabled"/> renders the button with its own <c>disabled</c> attribute; the
    /// arrow-key roving (<see cref="OnKeyDown"/>) walks past it.</summary>
    public sealed record Option(string Key, string Label, int? Count = null, string? Title = null, bool Disabled = false);

    /// <summary>The choices, in the order they should read. Ignored when <see cref="On"/> is given and there are none.</summary>
    [Parameter] public IReadOnlyList<Option> Options { get; set; } = Array.Empty<Option>();

    /// <summary>Single select: the stored value of the checked button. Use with <c>@bind-Value</c>.</summary>
    [Parameter] public string? Value { get; set; }
    /// <summary>
    /// A click on the checked choice in Options mode never raises this.
    /// </summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>Binary mode: when set and no <see cref="Options"/> are given, the control is On/Off
    /// instead of picking from <see cref="Options"/>. On and off are keyed <c>&quot;on&quot;</c>/<c>&quot;off&quot;</c>
    /// for <see cref="IsPressed"/> and reported back through <see cref="OnChanged"/>.</summary>
    [Parameter] public bool? On { get; set; }
    /// <summary>Shown label for "on". Ignored when <see cref="Options"/> is given.</summary>
    [Parameter] public string OnLabel { get; set; } = "On";
    /// <summary>Shown label for "off". Ignored when <see cref="Options"/> is given.</summary>
    [Parameter] public string OffLabel { get; set; } = "Off";
    /// <summary>Use with <c>@bind-On</c> in the on/off shorthand.</summary>
    [Parameter] public EventCallback<bool> OnChanged { get; set; }

    /// <summary>Multi select: several buttons can be pressed at once, and each one's state is its own
    /// (<see cref="Values"/>). Off for the common pick-one case.</summary>
    [Parameter] public bool Multi { get; set; }
    /// <summary>Multi select: the stored values currently pressed. Use with <c>@bind-Values</c>.</summary>
    [Parameter] public IReadOnlySet<string> Values { get; set; } = new HashSet<string>();
    /// <summary>Multi select: fires with the new set on every press or release.</summary>
    [Parameter] public EventCallback<IReadOnlySet<string>> ValuesChanged { get; set; }

    /// <summary>The group's accessible name — "Search by", "Document types", .... A radiogroup or a
    /// toggle group with no name is a row of unrelated buttons as far as a screen reader is concerned.</summary>
    [Parameter] public string? AriaLabel { get; set; }
    /// <summary>Alternative to <see cref="AriaLabel"/> when the group's name is drawn above it — a form
    /// row's caption, say — so the same words are not given twice.</summary>
    [Parameter] public string? LabelledBy { get; set; }
    /// <summary>Id of the element that describes the group, rendered as <c>aria-describedby</c>.</summary>
    [Parameter] public string? DescribedBy { get; set; }
    /// <summary>Stretches the buttons to fill the row (<c>data-fill</c>) — which also makes an odd
    /// count (three search kinds, say) read as even.</summary>
    [Parameter] public bool Fill { get; set; }
    /// <summary>The compact size (<c>data-size="small"</c>) — a tighter pill and smaller type — for a segment
    /// that reads as a secondary control inside the page rather than one of its toolbar's buttons.</summary>
    [Parameter] public bool Small { get; set; }
    /// <summary>Let the buttons flow over more than one line when they do not all fit (<c>data-wrap</c>).</summary>
    [Parameter] public bool Wrap { get; set; }
    /// <summary>Whole group disabled (detail pages with no selection yet).</summary>
    [Parameter] public bool Disabled { get; set; }
    /// <summary>A tour/test hook rendered as <c>data-tour</c>.</summary>
    [Parameter] public string? Tour { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Extra { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "ds-seg " + Class);
        // Multi swaps the whole ARIA pattern. Radiogroup and radio use aria-checked; group and
        // plain buttons use aria-pressed. Each button sets only the attribute for its mode and
        // passes null for the other, which omits it.
        __builder.AddAttribute(2, "role", Multi ? "group" : "radiogroup");
        __builder.AddAttribute(3, "aria-label", AriaLabel);
        __builder.AddAttribute(4, "aria-labelledby", LabelledBy);
        __builder.AddAttribute(5, "aria-describedby", DescribedBy);
        __builder.AddAttribute(6, "data-fill", Fill ? "1" : null);
        __builder.AddAttribute(7, "data-size", Small ? "small" : null);
        __builder.AddAttribute(8, "data-wrap", Wrap ? "1" : null);
        __builder.AddAttribute(9, "data-tour", Tour);
        __builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.AddMultipleAttributes(11, Extra);

        // Choices builds a new array on every read in the on/off shorthand. It is read once here
        // so that ReferenceEquals against choices[0] below compares objects from the same list.
        var choices = Choices;
        // With nothing checked, the first choice holds the tab stop.
        bool anyPressed = choices.Any(c => IsPressed(c.Key));
        foreach (var option in choices)
        {
            bool pressed = IsPressed(option.Key);
            bool disabled = Disabled || option.Disabled;
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "type", "button");
            __builder.AddAttribute(14, "class", "ds-seg-b");
            __builder.AddAttribute(15, "role", Multi ? null : "radio");
            __builder.AddAttribute(16, "aria-checked", Multi ? null : pressed ? "true" : "false");
            __builder.AddAttribute(17, "aria-pressed", Multi ? (pressed ? "true" : "false") : null);
            __builder.AddAttribute(18, "data-on", pressed ? "1" : "0");
            __builder.AddAttribute(19, "title", option.Title);
            // A bool attribute value of false omits "disabled" entirely. True renders it as
            // present.
            __builder.AddAttribute(20, "disabled", disabled);
            __builder.AddAttribute(21, "tabindex", Multi ? null
                : pressed || (!anyPressed && ReferenceEquals(option, choices[0])) ? "0" : "-1");
            __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(option.Key)));
            // Keys must be unique among the choices, the same rule as DsSectionRail.
            __builder.SetKey(option.Key);
            __builder.AddElementReferenceCapture(23, el => Refs[option.Key] = el);
            __builder.AddContent(24, option.Label);
            if (option.Count is int count)
            {
                __builder.OpenElement(25, "span");
                __builder.AddAttribute(26, "class", "ds-seg-n");
                // "N0" is culture-formatted: 1234 renders as "1,234" under en-US.
                __builder.AddContent(27, count.ToString("N0"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    // The on/off shorthand has no choices of its own, so it has to draw the two buttons itself — and
    // because they are ordinary options then, single- or multi-select afterwards is just Multi, not a
    // second widget.
    private IReadOnlyList<Option> Choices => On is null || Options.Count > 0 ? Options : new[] { new Option(OnKey, OnLabel), new Option(OffKey, OffLabel) };
    private const string OnKey = "on", OffKey = "off";

    // Two readings, one per mode — which is the difference between a segmented control and a bag of
    // toggle buttons.
    private bool IsPressed(string key) => Multi ? Values.Contains(key)
        // The shorthand has no options of its own, so its one choice is not the Value a caller put on
        // the parameter.
        : On is { } on && Options.Count == 0 ? key == (on ? OnKey : OffKey)
        : key == Value;

    private async Task PickAsync(string key)
    {
        if (Multi)
        {
            // The copy always uses ordinal comparison, whatever comparer the caller's Values set
            // used. The caller's set is never mutated; a new set is always passed back.
            var next = new HashSet<string>(Values, StringComparer.Ordinal);
            // Remove returning false means the key was not pressed, so the press adds it. Each
            // click therefore toggles exactly one key.
            if (!next.Remove(key)) next.Add(key);
            await ValuesChanged.InvokeAsync(next);
            return;
        }

        // The shorthand arrives through its own bool, and no Options can have been given alongside it.
        // Otherwise On/Off is just two of this control's ordinary options, so they go through Value
        // like any other choice.
        bool isOn = key == OnKey;
        if (On is { } current && Options.Count == 0)
        {
            // Pressing the side that is already on raises nothing, which matches the Value rule
            // below.
            if (isOn != current) await OnChanged.InvokeAsync(isOn);
            return;
        }

        // Clicking the checked choice is a no-op by design: a <c>radiogroup</c> has exactly one
        // checked radio at any moment.
        if (key != Value) await ValueChanged.InvokeAsync(key);
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // The whole group being Disabled stops the keys here. A single disabled option is filtered
        // out in the next step instead.
        if (Multi || Disabled) return;

        // A disabled choice is not in the run at all, so arrow-roving never lands on it.
        var enabled = Choices.Where(c => !c.Disabled).ToList();
        if (enabled.Count == 0) return;

        // Index within the enabled list only. If the checked choice is itself disabled, current is
        // -1 and stepping restarts from the first enabled choice.
        int current = enabled.FindIndex(c => IsPressed(c.Key));

        // Next and previous both step and wrap; with nothing checked, the first choice is the start.
        int? next = Step(enabled.Count, current < 0 ? 0 : current, e.Key);
        if (next is null) return;

        var key = enabled[next.Value].Key;
        // Keyboard roving both moves focus and selects the choice, the same
        // focus-follows-selection that DsSectionRail uses.
        _focusKey = key;   // focus follows the move, measured after this renders — like a listbox
        await PickAsync(key);
    }

    /// <summary>The radiogroup key protocol: both arrow keys, as the WAI pattern specifies, step
    /// to the next and previous choice and wrap at either end; Home and End jump to an end.
    /// Public and static because this is the suite's listbox keys — <see cref="DsSectionRail"/>
    /// calls it rather than reimplementing it, so the two cannot drift on which key reaches where.</summary>
    public static int? Step(int count, int current, string key) => key switch
    {
        "ArrowRight" or "ArrowDown" => (current + 1) % count,
        "ArrowLeft" or "ArrowUp" => (current - 1 + count) % count,
        "Home" => 0,
        "End" => count - 1,
        _ => null
    };

    // A detached component must not throw (FocusAsync does under the test renderer).
    private string? _focusKey;
    private readonly Dictionary<string, ElementReference> Refs = [];
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        string? key = _focusKey;
        if (key is null) return;
        _focusKey = null;   // once, and then the roving stops following focus again
        // FocusAsync runs through JS interop and can throw when no browser element is attached.
        // The exception is swallowed so that a render never fails because of a focus call.
        if (Refs.TryGetValue(key, out var el)) { try { await el.FocusAsync(); } catch (Exception) { /* detached, e.g. under a test renderer */ } }
    }
}
