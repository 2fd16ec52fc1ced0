using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components
{
    /// <summary>
    /// A generic dropdown menu scope — pick exactly one value from a list of
    /// options, each shown with its count where the consumer supplies one.
    /// <para>
    /// One button reading <c>&lt;Noun&gt; &lt;Value&gt;</c>, opening a menu
    /// with a filled dot on the current row, the row's name, and a
    /// right-aligned count. Nothing here knows what is being scoped: the
    /// consumer supplies the keys and the labels.
    /// </para>
    /// </summary>
    public partial class DsMenuScope<TKey> : ComponentBase
    {
        /// <summary>One selectable row.</summary>
        public sealed record ScopeItem(TKey Key, string Label, int? Count = null);

        /// <summary>The rows, in the order the consumer wants them read.</summary>
        [Parameter, EditorRequired] public IReadOnlyList<ScopeItem> Items { get; set; } = Array.Empty<ScopeItem>();

        /// <summary>The currently selected key — an <c>EqualityComparer</c> compare, so enums, strings and ids all work.</summary>
        [Parameter, EditorRequired] public TKey Value { get; set; } = default!;

        /// <summary>Fires with the picked key when it differs from the current value.</summary>
        [Parameter] public EventCallback<TKey> ValueChanged { get; set; }

        /// <summary>The dimension's name, read as the button's subject — "Status", "Serial", "Owner".</summary>
        [Parameter] public string? Noun { get; set; }

        /// <summary>
        /// The noun's leading glyph — a <see cref="DsStrokeIcon"/> kind,
        /// rendered at 14px. Optional; nothing is drawn when it is not set.
        /// </summary>
        [Parameter] public string? Glyph { get; set; }

        /// <summary>Popover alignment to the button: "start" or "end".</summary>
        [Parameter] public string Align { get; set; } = "end";

        /// <summary>Screen-reader name for the menu.</summary>
        [Parameter] public string Title { get; set; } = "Scope";

        /// <summary>What the button says when no row matches the value.</summary>
        [Parameter] public string UnknownLabel { get; set; } = "—";

        private bool _open;

        /// <summary>
        /// The first row whose key equals Value names the button, so a duplicate key shows the
        /// earlier row's label. With no match, or with no rows at all, the button reads
        /// UnknownLabel.
        /// </summary>
        private string SelectedLabel =>
            Items.FirstOrDefault(i => EqualityComparer<TKey>.Default.Equals(i.Key, Value))?.Label ?? UnknownLabel;

        private async Task PickAsync(TKey key)
        {
            // The menu closes on every pick, even when the picked row is already current.
            _open = false;
            // Re-picking the current key raises no ValueChanged.
            if (EqualityComparer<TKey>.Default.Equals(key, Value)) return;
            // Value is set here so the button and dot follow the pick before the parent
            // re-renders. The parent's next render overwrites this with whatever it passes in.
            Value = key;
            // Without a bound handler, the pick lives only in this local Value.
            if (ValueChanged.HasDelegate) await ValueChanged.InvokeAsync(key);
        }
    }
}
