using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// A vertical business-section rail. A labelled <c>tablist</c> (<c>role="tablist"</c>,
/// <c>aria-orientation="vertical"</c>). Pick a section and the caller swaps the detail page to it;
/// nothing navigates. It shares <see cref="DsSegment"/>'s key order (<see cref="DsSegment.Step"/>),
/// its roving tab stop, `Refs` and focus-follows-selection, laid out vertically.
///
/// Only one section can be on view.
///
/// Items carry an optional <see cref="Section.Flag"/> — a short text token such as <c>new</c> or
/// <c>stale</c> — which is drawn in place of the <see cref="Section.Count"/>. The count is the
/// fallback, drawn only when there is no flag: one trailing annotation per row, never two.
///
/// Grouped by caller-supplied <see cref="Section.Group"/>, not by a hardcoded taxonomy.
/// </summary>
public class DsSectionRail : ComponentBase
{
    /// <summary>A rail item. <c>Group</c> is the label the rail draws above the run of sections that share
    /// it ("Operations", "Business"); runs are taken as they come, so callers sort upstream of this.
    /// <c>Count</c> is optional and reads where <see cref="DsSegment"/>'s does. <c>Flag</c> replaces the
    /// count when set. <c>Title</c> is the item's tooltip.</summary>
    public sealed record Section(string Key, string Label, int? Count = null, string? Flag = null, string? Group = null, string? Title = null);

    /// <summary>The section on view.</summary>
    [Parameter] public string? Value { get; set; }
    /// <summary>Use with <c>@bind-Value</c>, so the rail can follow <c>?section=</c>.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    /// <summary>The sections, in the caller's own order, which the rail does not reorder.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<Section> Sections { get; set; } = Array.Empty<Section>();
    /// <summary>The tablist's accessible name.</summary>
    [Parameter] public string AriaLabel { get; set; } = "Sections";
    /// <summary>A tour/test hook rendered as <c>data-tour</c>.</summary>
    [Parameter] public string? Tour { get; set; }
    /// <summary>Extra CSS classes.</summary>
    [Parameter] public string? Class { get; set; }
    /// <summary>Everything else — style, id — so none of it has to be split off by hand.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Extra { get; set; }

    /// <summary>
    /// Builds the markup by hand, so every sequence number has to stay fixed per call site.
    /// Sections and buttons repeat numbers 8 to 30 on each pass of the loop, and the diff tells
    /// those repeats apart by SetKey alone.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // Class may be null. Concatenation then leaves a trailing space, which the browser
        // ignores.
        __builder.AddAttribute(1, "class", "ds-srail " + Class);
        __builder.AddAttribute(2, "role", "tablist");
        __builder.AddAttribute(3, "aria-orientation", "vertical");
        __builder.AddAttribute(4, "aria-label", AriaLabel);
        __builder.AddAttribute(5, "data-tour", Tour);
        __builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Added after the fixed attributes, so an Extra entry with the same name takes over, for
        // example a caller's own aria-label.
        __builder.AddMultipleAttributes(7, Extra);

        string? lastGroup = null;
        // The tab stop falls back to the first section when Value matches no key.
        string? stopKey = Sections.Any(s => s.Key == Value) ? Value : Sections.FirstOrDefault()?.Key;
        foreach (var section in Sections)
        {
            // A group heading opens each new run of sections sharing a group.
            string? group = section.Group;
            // Sections with a null or empty Group get no heading and leave lastGroup unchanged.
            // Runs A, none, A therefore draw only one "A" heading.
            if (!string.IsNullOrEmpty(group) && group != lastGroup)
            {
                lastGroup = group;
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "ds-srail-g");
                // The heading is hidden from assistive tech because a tablist should hold only
                // tabs. It is a visual grouping only.
                __builder.AddAttribute(10, "aria-hidden", "true");
                __builder.AddContent(11, group);
                __builder.CloseElement();
            }

            bool selected = section.Key == Value;
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "type", "button");
            __builder.AddAttribute(14, "class", "ds-srail-item");
            __builder.AddAttribute(15, "role", "tab");
            __builder.AddAttribute(16, "aria-selected", selected ? "true" : "false");
            // Roving tab stop: only the selected tab can be reached with Tab. If Value matches no
            // key, the first section takes tabindex 0 instead. The arrow keys still start
            // from the first section.
            __builder.AddAttribute(17, "tabindex", section.Key == stopKey ? "0" : "-1");
            __builder.AddAttribute(18, "data-on", selected ? "1" : "0");
            __builder.AddAttribute(19, "title", section.Title);
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(section.Key)));
            // Keys must be unique within Sections. A duplicate key makes the diff throw, and it
            // also makes two buttons share one Refs slot.
            __builder.SetKey(section.Key);
            // Refs is filled here on every render and never pruned. A section that is removed
            // keeps its stale entry, which is only used if a key press targets it.
            __builder.AddElementReferenceCapture(21, el => Refs[section.Key] = el);

            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "ds-srail-l");
            __builder.AddContent(24, section.Label);
            __builder.CloseElement();

            // The flag beats the count; the count is drawn only when there is no flag.
            if (!string.IsNullOrEmpty(section.Flag))
            {
                __builder.OpenElement(25, "span");
                __builder.AddAttribute(26, "class", "ds-srail-f");
                __builder.AddContent(27, section.Flag);
                __builder.CloseElement();
            }
            else if (section.Count is int count)
            {
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "ds-srail-n");
                // "N0" uses the current culture, so 12345 reads as "12,345" under en-US.
                __builder.AddContent(30, count.ToString("N0"));
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// A click or arrow press on the section already on view raises no ValueChanged, so the caller
    /// never gets a duplicate.
    /// </summary>
    private Task PickAsync(string key) => key == Value ? Task.CompletedTask : ValueChanged.InvokeAsync(key);

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Guards Step from computing x % 0, which would throw DivideByZeroException.
        if (Sections.Count == 0) return;

        int current = -1;
        // If Value matches no key, current stays -1 and stepping starts from index 0. ArrowDown
        // then lands on index 1, not 0.
        for (int i = 0; i < Sections.Count; i++) if (Sections[i].Key == Value) { current = i; break; }

        // The suite's listbox protocol — the same DsSegment.Step the horizontal strip uses, so no
        // layout handles its arrows differently.
        int? next = DsSegment.Step(Sections.Count, current < 0 ? 0 : current, e.Key);
        if (next is null) return;

        var key = Sections[next!.Value].Key;
        // Focus is set after the render, because the newly selected button only receives tabindex
        // 0 once the parent has re-rendered with the new Value.
        _focusKey = key;   // focus follows the move, measured after this renders
        await PickAsync(key);
    }

    // Focus follows the keyboard's pick, as in DsSegment, so a keyboard user never loses their place.
    private string? _focusKey;
    private readonly Dictionary<string, ElementReference> Refs = [];
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        string? key = _focusKey;
        if (key is null) return;
        // Cleared before the await, so a render that happens while focus is still pending does not
        // focus a second time.
        _focusKey = null;   // once — nothing here follows it again
        if (Refs.TryGetValue(key, out var el)) { try { await el.FocusAsync(); } catch (Exception) { /* detached, e.g. under a test renderer */ } }
    }
}
