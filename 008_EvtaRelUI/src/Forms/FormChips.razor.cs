/*
 * Renders a group of toggle buttons, one per option, marking those whose key is in Selected and
 * disabling those listed in DisabledKeys. Clicking a button does not change the selection here; it
 * only passes the option's key to OnToggle, so the highlight changes once the parent supplies a
 * new Selected. When there are more than ten options, a text box narrows the list by label, and
 * that filter text is the only state the component keeps. Single switches the ARIA markup to radio
 * semantics, and Cards shows each key's note under its label.
 */
using System.Linq;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

public class FormChips : ComponentBase
{
    /* <summary>The chip/card toggle grid — option chips, single-choice chips (`Single`), and the card grid (`Cards` + `Notes`).
      Long lists get a filter box; selected options stay visible while filtering.</summary> */
    
     [Parameter, EditorRequired] 
    public IReadOnlyList<FormOptionDef> Options { get; set; } = Array.Empty<FormOptionDef>();
    
     [Parameter] 
    public IReadOnlyCollection<string> Selected { get; set; } = Array.Empty<string>();
    
     [Parameter] 
    public EventCallback<string> OnToggle { get; set; } 
    
     [Parameter] 
    public string Label { get; set; } = "Choices"; 
    
     [Parameter] 
    public bool Single { get; set; } 
    
     [Parameter] 
    public bool Cards { get; set; } 
    
     [Parameter] 
    public IReadOnlyDictionary<string, string>? Notes { get; set; }
    
     [Parameter] 
    public IReadOnlyCollection<string>? DisabledKeys { get; set; }
    
     [Parameter] 
    public string? ListName { get; set; }

    /// <summary>
    /// Builds the filter box placeholder from the option count and the lowercased ListName, e.g. 12
    /// options with ListName "Colors" gives "Filter 12 colors".
    /// </summary>
    private string FilterWords => $"Filter {Options.Count} {(!string.IsNullOrEmpty(ListName) ? ListName.ToLowerInvariant() : "options")}";
    private string _filter = "";
    /// <summary>
    /// A blank or whitespace-only filter shows every option. Otherwise an option shows if its label
    /// contains the trimmed filter, ignoring case, or if its key is selected, so " red " matches
    /// "Dark Red" and chosen options never disappear.
    /// </summary>
    private IEnumerable<FormOptionDef> Visible => string.IsNullOrWhiteSpace(_filter)
        ? Options
        : Options.Where(o => o.Label.Contains(_filter.Trim(), StringComparison.CurrentCultureIgnoreCase) || Selected.Contains(o.Key));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-cp");
        builder.AddAttribute(2, "data-cards", Cards ? "1" : "0");

        // The filter box appears only when there are 11 or more options.
        if (Options.Count > 10)
        {
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "fm-in fm-cp-filter");
            builder.AddAttribute(5, "type", "text");
            builder.AddAttribute(6, "placeholder", FilterWords);
            builder.AddAttribute(7, "aria-label", "Filter the options for " + Label);
            builder.AddAttribute(8, "value", _filter);
            // Because the callback is bound to this component, the component re-renders after each
            // keystroke, which recomputes Visible.
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                _filter = e.Value?.ToString() ?? string.Empty;
            }));
            builder.CloseElement();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "fm-cp-grid");
        builder.AddAttribute(12, "role", Single ? "radiogroup" : "group");
        builder.AddAttribute(13, "aria-label", Label);

        foreach (var option in Visible)
        {
            var key = option.Key;
            var on = Selected.Contains(key);
            var off = DisabledKeys?.Contains(key) ?? false;
            // Without a Notes dictionary, or without an entry for this key, the note is null and
            // nothing extra is rendered.
            string? note = Notes != null && Notes.TryGetValue(key, out var text) ? text : null;

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "fm-cp-opt");
            builder.AddAttribute(17, "data-on", on ? "1" : "0");
            builder.AddAttribute(18, "disabled", off);
            // The renderer omits attributes whose value is null, and omits disabled when it is
            // false. This way only one of role/aria-checked (Single) or aria-pressed
            // (multi-choice) reaches the markup.
            builder.AddAttribute(19, "role", Single ? "radio" : null);
            builder.AddAttribute(20, "aria-checked", Single ? (on ? "true" : "false") : null);
            builder.AddAttribute(21, "aria-pressed", Single ? null : (on ? "true" : "false"));
            // Captures this iteration's key, so each button reports its own option.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggle.InvokeAsync(key)));

            builder.OpenElement(23, "i");
            builder.AddAttribute(24, "class", "fm-cp-mark");
            builder.AddAttribute(25, "data-one", Single ? "1" : "0");
            builder.AddAttribute(26, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddMarkupContent(27, " ");

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "fm-cp-t");
            builder.OpenElement(30, "b");
            builder.AddContent(31, option.Label);
            builder.CloseElement();
            // Notes are shown only in card mode, and empty notes are skipped.
            if (Cards && !string.IsNullOrEmpty(note))
            {
                builder.OpenElement(32, "span");
                builder.AddContent(33, note);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
