using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components
{
    /// <summary>
    /// Label-insertion chips render DS-styled buttons that insert their text at the caret of the
    /// <see cref="Target"/> field. The chips prevent the mousedown default so the tap never
    /// drops the field's focus.<br/>
    /// Disposes the caret module on teardown.</summary>
    public class DsInsertChips : ComponentBase, IAsyncDisposable
    {
        [Inject] private IJSRuntime Js { get; set; } = null!;

        /// <summary>One chip: what it shows and what it inserts into the editor's body.</summary>
        public sealed record Item(string Text, string Insert);

        /// <summary>The line label at the chips' left.</summary>
        [Parameter] public string Label { get; set; } = "Insert";
        /// <summary>The editable value (expression field, code editor) that receives the
        /// inserted text at its caret.</summary>
        [Parameter, EditorRequired] public Func<ElementReference> Target { get; set; } = null!;
        /// <summary>The chips, in display order.</summary>
        [Parameter, EditorRequired] public IReadOnlyList<Item> Items { get; set; } = Array.Empty<Item>();
        /// <summary>Disables every chip while the chips still show.</summary>
        [Parameter] public bool Disabled { get; set; }
        /// <summary>The column count rendered as data-cols; left null when no count is set.</summary>
        [Parameter] public int? Columns { get; set; }

        /// <summary>The shared chips for a name-keyed surface — each inserts the `{Name}` spelling.</summary>
        public static IReadOnlyList<Item> Braced(params string[] names) =>
            names.Select(n => new Item(n, "{" + n + "}")).ToList();

        private IJSObjectReference? _caret;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "ds-ins");
            __builder.AddAttribute(2, "role", "group");
            __builder.AddAttribute(3, "aria-label", Label);
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "ds-ins-l");
            __builder.AddContent(6, Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n    ");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "ds-chips");
            // A null Columns omits data-cols, leaving the layout to default styling.
            __builder.AddAttribute(10, "data-cols", Columns);
            foreach (var item in Items)
            {
                __builder.OpenElement(11, "button");
                __builder.AddAttribute(12, "type", "button");
                __builder.AddAttribute(13, "class", "ds-chip");
                // The tooltip shows the inserted token, not the chip's display text; with Braced,
                // "Name" shows "Put {Name} in at the cursor".
                __builder.AddAttribute(14, "title", "Put " + item.Insert + " in at the cursor");
                __builder.AddAttribute(15, "disabled", Disabled);
                // Cancelling mousedown keeps focus and the caret in the target field; without it
                // the click would blur the editor before insertion and the caret position would be
                // lost.
                __builder.AddEventPreventDefaultAttribute(16, "onmousedown", true);
                __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsertAsync(item.Insert)));
                __builder.AddContent(18, item.Text);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        private async Task InsertAsync(string text)
        {
            // Rechecked because a click can arrive after Disabled flips but before the re-rendered
            // disabled attribute reaches the browser.
            if (Disabled) return;
            // The module is imported once on first insert and reused; components whose chips are
            // never clicked never load it.
            _caret ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/caret.js");
            // Target is invoked at click time, so the element reference is the current one rather
            // than one captured at first render.
            await _caret.InvokeVoidAsync("insertAtCaret", Target(), text);
        }

        public async ValueTask DisposeAsync()
        {
            // circuit gone or module already released — both benign
            if (_caret is null) return;
            // Disposal may run after the circuit has dropped, so interop failures here are
            // swallowed rather than surfaced during teardown.
            try { await _caret.DisposeAsync(); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
        }
    }
}
