using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components
{
    /// <summary>Renders one &lt;input&gt; with the DS text field's look: state attribute + ARIA invalid,
    /// and an optional embedded reveal button that toggles the value's visibility. The PARENT owns
    /// binding through <see cref="Value"/> / <see cref="ValueChanged"/> and reacts to Enter
    /// through <see cref="OnEnter"/>.</summary>
    public class DsInputText : ComponentBase
    {
        [Parameter] public string? Id { get; set; }
        [Parameter] public string? Type { get; set; } = "text";
        [Parameter] public string? State { get; set; } = "rest";
        [Parameter] public string? Value { get; set; }
        [Parameter] public EventCallback<string?> ValueChanged { get; set; }
        [Parameter] public string? Placeholder { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        /// <summary>When reveal is on (password), a toggle button embeds on the right and the
        /// input re-types to "text" while shown.</summary>
        [Parameter] public bool Reveal { get; set; }
        /// <summary>The input's autocomplete attribute.</summary>
        [Parameter] public string? AutoComplete { get; set; }
        /// <summary>Raised when Enter is pressed in the field.</summary>
        [Parameter] public EventCallback OnEnter { get; set; }
        /// <summary>
        /// Visibility is local to this instance and starts hidden; the parent cannot set or read
        /// it.
        /// </summary>
        private bool _shown;

        private RenderFragment Field => __builder2 =>
        {
            __builder2.OpenElement(12, "input");
            __builder2.AddAttribute(13, "id", Id);
            __builder2.AddAttribute(14, "class", "ds-input");
            // While Reveal is on and the value is shown, the input is forced to "text" whatever
            // Type says; hiding again restores Type, so a password field only exposes its value
            // between toggles.
            __builder2.AddAttribute(15, "type", Reveal && _shown ? "text" : Type);
            __builder2.AddAttribute(16, "data-state", State);
            // Null drops the attribute entirely, so aria-invalid appears only in the "error" state
            // rather than rendering as "false".
            __builder2.AddAttribute(17, "aria-invalid", State == "error" ? "true" : null);
            // Disabling follows State alone; any State value other than "disabled" leaves the
            // field editable, and the reveal button reads the same condition.
            __builder2.AddAttribute(18, "disabled", State == "disabled");
            __builder2.AddAttribute(19, "readonly", ReadOnly);
            __builder2.AddAttribute(20, "placeholder", Placeholder);
            __builder2.AddAttribute(21, "autocomplete", AutoComplete);
            __builder2.AddAttribute(22, "value", Value);
            __builder2.AddAttribute(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => ValueChanged.InvokeAsync(e.Value?.ToString() ?? string.Empty)));
            __builder2.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            __builder2.CloseElement();
        };

        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            // Enter only raises OnEnter; the value is not committed here, so the parent relies on
            // the earlier oninput having already updated Value.
            if (e.Key == "Enter") await OnEnter.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Without Reveal the input renders bare, with no wrapper span, so layout styles on
            // ds-input-wrap apply only to revealable fields.
            if (Reveal)
            {
                __builder.OpenElement(0, "span");
                __builder.AddAttribute(1, "class", "ds-input-wrap");
                __builder.AddContent(2, Field);
                __builder.AddMarkupContent(3, "\r\n        ");
                __builder.OpenElement(4, "button");
                __builder.AddAttribute(5, "class", "ds-input-reveal");
                __builder.AddAttribute(6, "type", "button");
                __builder.AddAttribute(7, "disabled", State == "disabled");
                __builder.AddAttribute(8, "aria-pressed", _shown.ToString().ToLowerInvariant());
                // Toggling re-renders through the event callback, which swaps the input's type and
                // the button's label together.
                __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _shown = !_shown));
                __builder.AddContent(10, _shown ? "Hide" : "Show");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.AddContent(11, Field);
            }
        }
    }
}
