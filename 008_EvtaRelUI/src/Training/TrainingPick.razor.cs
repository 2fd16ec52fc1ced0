/*
 * Renders a text input and, while it is open, a listbox of items filtered by the typed term, and
 * reports the chosen item's value through OnPick. Focus or click opens the list through Open and
 * typing goes through Typed. Arrow keys move the highlighted row, and Enter or a mouse press picks
 * through PickAsync, which closes the list before raising the callback. Every render and every key
 * handler rebuilds the visible rows through Shown from _term, Items and Last, so _active is an
 * index into that rebuilt list. After a render that set _reveal, OnAfterRenderAsync imports a
 * JavaScript module once and asks it to scroll that selector into view.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Threading;

namespace EvtaRel.UI.Training;

// Fleet picker: a typed combobox, not an HTML5 datalist. Matches every typed word against the
// label, the sub line and the searchable alias; labels that start with the term come first.
public class TrainingPick : ComponentBase, IAsyncDisposable
{
    // One fleet row. `Sub` is shown under the label; `Also` is only searched.
    public sealed record Item(string Value, string Label, string? Sub = null, string? Also = null);

    /// <summary>
    /// Caps the matched rows that are shown; the rest are only counted in View.More, so 130 hits
    /// show 50 rows and "80 more".
    /// </summary>
    private const int MaxRows = 50;
    /// <summary>
    /// Shared by all instances, so the interlocked increment gives each picker its own id prefix
    /// (tpk1, tpk2, …) for the input, the list and the option ids.
    /// </summary>
    private static int _next;

    private bool _open;
    private string? _term;                 // the typed filter; null when closed
    /// <summary>
    /// -1 means no row is highlighted, and aria-activedescendant is then left off.
    /// </summary>
    private int _active = -1;              // highlighted visible row, for the arrow keys

    private readonly string _id = $"tpk{Interlocked.Increment(ref _next)}";
    private IJSObjectReference? _shell;
    /// <summary>
    /// Set by Open and by the arrow keys, then read and cleared by the next OnAfterRenderAsync that
    /// runs while the list is open.
    /// </summary>
    private string? _reveal;               // the selector to pull into view, once

    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter, EditorRequired] public IReadOnlyList<Item> Items { get; set; } = [];
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> OnPick { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public Item? Last { get; set; }
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    // Supplies the line shown when the typed term matches nothing. Omitted, or returning null,
    // the line names the term.
    [Parameter] public Func<string, string?>? NoMatch { get; set; }

    // The item for `Value`; falls back to `Last` when `Items` does not offer that value.
    private Item? Current => string.IsNullOrEmpty(Value)
        ? null
        : Items.FirstOrDefault(i => i.Value == Value) ?? (Last?.Value == Value ? Last : null);

    /// <summary>
    /// Rows are the visible rows including Last, More counts hits beyond MaxRows, and None marks a
    /// nonblank term that matched nothing.
    /// </summary>
    private sealed record View(List<Item> Rows, int More, bool None);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tpk");
        builder.AddAttribute(2, "data-open", _open ? "1" : "0");

        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "id", _id);
        builder.AddAttribute(5, "class", "tpk-in");
        builder.AddAttribute(6, "type", "text");
        builder.AddAttribute(7, "role", "combobox");
        builder.AddAttribute(8, "autocomplete", "off");
        builder.AddAttribute(9, "spellcheck", "false");
        builder.AddAttribute(10, "aria-label", Label);
        builder.AddAttribute(11, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(12, "aria-controls", _id + "-list");
        builder.AddAttribute(13, "aria-autocomplete", "list");
        // A null value makes Blazor leave the attribute out.
        builder.AddAttribute(14, "aria-activedescendant", _open && _active >= 0 ? $"{_id}-{_active}" : null);
        // While open, the input's value is the typed term, which starts empty, so the current
        // label moves into the placeholder as a hint.
        builder.AddAttribute(15, "placeholder", _open ? (Current?.Label ?? Placeholder) : Placeholder);
        builder.AddAttribute(16, "value", _term ?? Current?.Label ?? string.Empty);
        builder.AddAttribute(17, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, Open));
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
        builder.AddAttribute(19, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Typed));
        builder.AddAttribute(20, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, Blur));
        builder.AddAttribute(21, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // Key events stop propagating only while the list is open, so arrows, Enter and Escape do
        // not also reach ancestor handlers then.
        builder.AddEventStopPropagationAttribute(22, "onkeydown", _open);
        builder.CloseElement();

        if (_open)
        {
            var view = Shown();
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tpk-list");
            builder.AddAttribute(25, "id", _id + "-list");
            builder.AddAttribute(26, "role", "listbox");
            builder.AddAttribute(27, "aria-label", Label);
            // Cancelling mousedown on the list keeps the input focused, so no blur closes the list
            // before an option's own mousedown picks it.
            builder.AddEventPreventDefaultAttribute(28, "onmousedown", true);

            for (var index = 0; index < view.Rows.Count; index++)
            {
                // Per-iteration copies, so each option's mousedown lambda picks its own item.
                var row = index;
                var item = view.Rows[index];
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "id", $"{_id}-{row}");
                builder.AddAttribute(31, "role", "option");
                builder.AddAttribute(32, "class", "tpk-o");
                builder.AddAttribute(33, "aria-selected", row == _active ? "true" : "false");
                builder.AddAttribute(34, "data-cur", item.Value == Value ? "1" : null);
                // Reference equality marks the Last row that Shown appends after the matches.
                builder.AddAttribute(35, "data-last", ReferenceEquals(item, Last) ? "1" : null);
                builder.AddAttribute(36, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(item)));

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "tpk-n");
                builder.AddContent(39, item.Label);
                builder.CloseElement();

                if (!string.IsNullOrEmpty(item.Sub))
                {
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "tpk-s");
                    builder.AddContent(42, item.Sub);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            if (view.More > 0)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "tpk-more");
                builder.AddContent(45, view.More);
                builder.AddContent(46, " more. Keep typing to narrow them.");
                builder.CloseElement();
            }

            if (view.None)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "tpk-none");
                // NoMatch gets the trimmed term, and a null result falls back to the default text.
                builder.AddContent(49, NoMatch?.Invoke(_term?.Trim() ?? string.Empty)
                    ?? "Nothing matches “" + _term?.Trim() + "”");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private View Shown()
    {
        // Splits on spaces only, so an empty or blank term gives no words and every item matches.
        var words = (_term ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);

        var ranked = Items.OrderBy(i => i.Label, StringComparer.CurrentCultureIgnoreCase);

        // Each word must occur in the haystack, ignoring case. The stable OrderBy then puts labels
        // that start with the whole trimmed term first and keeps the alphabetical order within
        // each group. So for "ba", "Bay" comes before "Abba".
        var hits = words.Length == 0
            ? ranked.ToList()
            : ranked.Where(i => words.All(w => Haystack(i).Contains(w, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(i => i.Label.StartsWith(_term!.Trim(), StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                    .ToList();

        var rows = hits.Take(MaxRows).ToList();
        // Last is added after the cap, so rows can hold MaxRows + 1 entries.
        if (Last is not null) rows.Add(Last);
        return new View(rows, Math.Max(0, hits.Count - MaxRows), None: words.Length > 0 && hits.Count == 0);
    }

    // Search text: the label, the sub line and the alias.
    private static string Haystack(Item i) => $"{i.Label} {i.Sub} {i.Also}";

    private void Open()
    {
        // Repeated focus or clicks while open keep the typed term and the highlight.
        if (_open) return;
        _open = true;                      // FOCUS OPENS IT
        _term = string.Empty;
        // Highlights the row holding the current value, or -1 when that value is not among the
        // rows.
        _active = Shown().Rows.FindIndex(i => i.Value == Value);
        _reveal = "#" + _id + "-list";
    }

    private void Typed(ChangeEventArgs e)
    {
        _term = e.Value?.ToString() ?? string.Empty;
        _open = true;
        // Typing highlights the top row so Enter picks the best match; -1 when nothing is shown.
        _active = Shown().Rows.Count > 0 ? 0 : -1;
    }

    /// <summary>
    /// Drops the typed term, so the input shows the current label again; Value is not changed.
    /// </summary>
    private void Blur()
    {
        _open = false;
        _term = null;
    }

    private async Task KeyAsync(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown" or "ArrowUp":
            {
                // An arrow key on a closed list only opens it.
                if (!_open) { Open(); break; }
                var n = Shown().Rows.Count;
                if (n == 0) return;
                // Wraps around: with 3 rows, down from 2 goes to 0, and up from 0 or -1 goes to 2.
                _active = e.Key == "ArrowDown" ? (_active + 1) % n : (_active <= 0 ? n - 1 : _active - 1);
                _reveal = "#" + _id + "-list [aria-selected=\"true\"]";
                break;
            }
            // Enter on a closed list matches no case and is left alone.
            case "Enter" when _open:
            {
                var rows = Shown().Rows;
                // Bounds check, because the rebuilt rows may be fewer than the highlight expects.
                if (_active >= 0 && _active < rows.Count) await PickAsync(rows[_active]);
                break;
            }
            case "Escape":
                if (_open) Blur();
                break;
        }
    }

    /// <summary>
    /// The state is reset before awaiting the callback, so the list is already closed for any
    /// render the parent triggers.
    /// </summary>
    private async Task PickAsync(Item item)
    {
        _open = false;
        _term = null;
        _active = -1;
        // Only the value string is passed on; the shown label then follows from the Value
        // parameter the parent supplies.
        await OnPick.InvokeAsync(item.Value);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var selector = _reveal;
        // When nothing is pending or the list has closed, _reveal is kept and nothing is called.
        if (selector is null || !_open) return;
        _reveal = null;
        try
        {
            // The module is imported once and cached in _shell for later reveals and for disposal.
            _shell ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            await _shell.InvokeVoidAsync("revealSelected", selector);
        }
        catch
        {
            // cosmetic; a failed scroll is not reported.
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Disposes the module only if it was imported, and any exception is swallowed.
        try { if (_shell is not null) await _shell.DisposeAsync(); } catch { }
    }
}
