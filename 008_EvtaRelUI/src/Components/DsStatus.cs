using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components
{
    /// <summary>
    ///     Status dot plus label, its colour chosen by <see cref="Tone" />. Drop in from anywhere.
    /// </summary>
    public class DsStatusDot : ComponentBase
    {
        /// <summary>
        /// Rendered as plain text content; a null label yields an empty word span.
        /// </summary>
        [Parameter] public string? Label { get; set; }

        /// <summary>
        ///     ok | rose | amber | violet | accent | neutral (default), rendered as the <c>data-tone</c> attribute.
        /// </summary>
        [Parameter]
        public string Tone { get; set; } = "neutral";

        /// <summary>
        ///     Allow the label to wrap to a second line (container-constrained entity chips).
        ///     Default keeps it one line.
        /// </summary>
        [Parameter]
        public bool Wrap { get; set; }

        /// <summary>
        /// Tone is passed through verbatim with no validation, so an unknown value simply matches
        /// no tone style.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ds-status");
            builder.AddAttribute(2, "data-tone", Tone);
            // A null value drops the attribute entirely, so data-wrap exists only when wrapping is
            // requested.
            builder.AddAttribute(3, "data-wrap", Wrap ? "1" : null);

            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "ds-status-word");
            builder.AddContent(6, Label);
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    ///     Step / mode strip tab - the shared segmented-control button for "one label of N steps" and
    ///     mode switches, used inside a <c>&lt;div role="tablist"&gt;</c> container. Consumers hand it a
    ///     label, count, flag, and an On/Pressed flag.
    /// </summary>
    /// <remarks>
    ///     Three roles:
    ///     <list type="bullet">
    ///         <item>
    ///             <description>
    ///                 <b>Tab</b> (default): a <c>role="tab"</c> in a tablist; pass <c>On</c> for
    ///                 the active tab (roving tabindex + <c>aria-selected</c> are wired for you).
    ///             </description>
    ///         </item>
    ///         <item>
    ///             <description>
    ///                 <b>Toggled filter</b>: pass <c>Pressed</c> for an always-focusable
    ///                 <c>aria-pressed</c> toggle (reflecting <c>On</c>) with no tab semantics.
    ///             </description>
    ///         </item>
    ///         <item>
    ///             <description>
    ///                 <b>Plain segment</b>: pass <c>Plain</c> for a strip segment with no role
    ///                 at all (no tabindex, no aria-selected) - e.g. the consult tile-selector buttons.
    ///             </description>
    ///         </item>
    ///     </list>
    ///     <para>
    ///         <b>Behaviour is caller-owned, not built in.</b> Callers pass <c>OnClick</c> (and, where the
    ///         site's <c>data-tour</c> anchor is wanted, <c>Tour</c>).
    ///     </para>
    /// </remarks>
    public class DsStripTab : ComponentBase
    {
        /// <summary>Leading count - omit for a pure toggle/picker with no count.</summary>
        [Parameter]
        public string? Count { get; set; }

        /// <summary>Count colour accent, rendered as the count's <c>data-tone</c>. Omit for the default colour.</summary>
        [Parameter]
        public string? CountTone { get; set; }

        /// <summary>
        /// Trailing flag word after the label - omit for none.
        /// </summary>
        [Parameter]
        public string? Flag { get; set; }

        /// <summary>The tab-shape's active flag. See the role recipes in this type's remarks.</summary>
        [Parameter]
        public bool On { get; set; }

        /// <summary>The toggled-filter flag (a pressed/unpressed button instead of a tab).</summary>
        [Parameter]
        public bool Pressed { get; set; }

        /// <summary>
        /// Plain segment recipe (no role at all).
        /// </summary>
        [Parameter]
        public bool Plain { get; set; }

        /// <summary>Native tooltip ({title} attribute).</summary>
        [Parameter]
        public string? Title { get; set; }

        /// <summary>
        /// {aria-label} override - omit to derive the label from the button's text content.
        /// </summary>
        [Parameter]
        public string? AriaLabel { get; set; }

        /// <summary>The tab label.</summary>
        [Parameter]
        [EditorRequired]
        public string Label { get; set; } = string.Empty;

        /// <summary>Caller-supplied behaviour: <c>SwitchConsultSection(Index)</c>, a filter toggle, etc.</summary>
        [Parameter]
        public EventCallback OnClick { get; set; }

        /// <summary>The site's <c>data-tour</c> anchor - omit for none.</summary>
        [Parameter]
        public string? Tour { get; set; }

        /// <summary>The segment's disabled flag (e.g. the consult tabs before their first confirmed fetch).</summary>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>Extra classes merged onto the tab's base {dks-tab} class.</summary>
        [Parameter]
        public string? Class { get; set; }

        /// <summary>Extra HTML attributes spread onto the tab element (preserved verbatim).</summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object>? Extra { get; set; }

        /// <summary>
        /// Pressed wins over Plain for aria-pressed, but either one removes the tab role; On still
        /// drives data-on in every role.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var isTab = !(Pressed || Plain);

            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            // A null Class leaves a trailing space after "dks-tab", which is harmless in a class
            // list.
            builder.AddAttribute(2, "class", "dks-tab " + Class);
            builder.AddAttribute(3, "role", isTab ? "tab" : null);
            // aria-selected is emitted as an explicit "false" for inactive tabs rather than
            // omitted, so every tab in the list states its selection.
            builder.AddAttribute(4, "aria-selected", isTab ? (On ? "true" : "false") : null);
            builder.AddAttribute(5, "aria-pressed", Pressed ? (On ? "true" : "false") : null);
            // Roving tabindex: only the active tab is in the tab order, the rest take -1 and are
            // reached with arrow keys handled by the container. Toggles and plain segments keep
            // default button focusability.
            builder.AddAttribute(6, "tabindex", isTab ? (On ? "0" : "-1") : null);
            builder.AddAttribute(7, "data-on", On ? "1" : "0");
            builder.AddAttribute(8, "title", Title);
            builder.AddAttribute(9, "aria-label", AriaLabel);
            // Blazor renders a boolean false as no attribute, so the button is only disabled when
            // Disabled is true.
            builder.AddAttribute(10, "disabled", Disabled);
            builder.AddAttribute(11, "data-tour", Tour);
            // Wraps the parameterless callback so the click triggers a re-render of this
            // component's owner as well.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
            // Spread last so caller-supplied attributes override any earlier attribute of the same
            // name, role and class included.
            builder.AddMultipleAttributes(13, Extra);

            // An empty count is treated like none, so no count span is rendered.
            if (!string.IsNullOrEmpty(Count))
            {
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "dks-n");
                builder.AddAttribute(16, "data-tone", CountTone);
                builder.AddContent(17, Count);
                builder.CloseElement();
            }

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "dks-l");
            // The label is duplicated in data-l, so styles can reserve the label's width from the
            // attribute without re-rendering the text.
            builder.AddAttribute(20, "data-l", Label);
            builder.OpenElement(21, "span");
            builder.AddContent(22, Label);
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrEmpty(Flag))
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "dks-f");
                builder.AddContent(25, Flag);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
