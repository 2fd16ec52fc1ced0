/*
 * Shows a form's option list as tap buttons with radio or checkbox roles, plus a search box above
 * it when PfRules.Filtered approves the option count. Selection belongs to the parent: Selected
 * says what is chosen and OnToggle reports each tapped key, and the component never changes
 * Selected itself. The only state kept here is the filter text, which narrows the shown options
 * but keeps chosen ones visible.
 */
using EvtaRel.UI.Components;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static System.StringComparison;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// Choices are taps over the form's own option lists, not inputs a keyboard opens.
///
/// A filter is shown above the list when <c>PfRules.Filtered</c> asks for one.
/// A free-text choice is impossible here: the list is the only way in.
/// </summary>
public class PfChoices : ComponentBase
{
    [Parameter, EditorRequired] public IReadOnlyList<FormOptionDef> Options { get; set; } = [];
    /// <summary>
    /// Read only here; a tap shows as chosen only after the parent passes an updated collection
    /// back.
    /// </summary>
    [Parameter] public IReadOnlyCollection<string> Selected { get; set; } = [];
    /// <summary>
    /// Switches roles to radiogroup and radio and leaves out the box mark and tick.
    /// </summary>
    [Parameter] public bool Single { get; set; }
    [Parameter] public string Label { get; set; } = string.Empty;

    /// <summary>The heading and any help text, so a reader who cannot see the list still learns for what.</summary>
    [Parameter] public string? LabelledBy { get; set; }
    [Parameter] public string? DescribedBy { get; set; }
    [Parameter] public bool Invalid { get; set; }

    /// <summary>Options that are shown but cannot be chosen.</summary>
    [Parameter] public IReadOnlyCollection<string> DisabledKeys { get; set; } = [];

    /// <summary>A note shown under each choice, which turns the list into cards.</summary>
    [Parameter] public IReadOnlyDictionary<string, string>? Notes { get; set; }

    /// <summary>Not editable.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Receives the tapped key whether it is being chosen or unchosen; the parent decides which.
    /// </summary>
    [Parameter] public EventCallback<string> OnToggle { get; set; }

    /// <summary>
    /// Kept across re-renders and not cleared when Options change.
    /// </summary>
    private string _filter = string.Empty;

    /// <summary>
    /// Blank or whitespace shows everything; otherwise the trimmed text is matched
    /// case-insensitively inside labels, and chosen options always stay, so a filter of " ank "
    /// shows "Bank" and still shows a chosen "Cash".
    /// </summary>
    private IEnumerable<FormOptionDef> Shown => _filter.Trim().Length == 0
        ? Options
        : Options.Where(o => Selected.Contains(o.Key) || o.Label.Contains(_filter.Trim(), CurrentCultureIgnoreCase));

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (PfRules.Filtered(Options.Count))
        {
            __builder.OpenElement(0, "input");
            __builder.AddAttribute(1, "class", "pf-in pf-filter");
            __builder.AddAttribute(2, "type", "search");
            __builder.AddAttribute(3, "placeholder", $"Filter the {Options.Count} choices");
            __builder.AddAttribute(4, "aria-label", "Filter the choices for " + Label);
            __builder.AddAttribute(5, "value", _filter);
            // Each keystroke stores the text and the event triggers a re-render, which recomputes
            // Shown.
            __builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _filter = e.Value?.ToString() ?? string.Empty));
            __builder.CloseElement();
        }
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "pf-choices");
        __builder.AddAttribute(9, "role", Single ? "radiogroup" : "group");
        // Null values leave these attributes out, so the group is labelled or described only when
        // ids are given.
        __builder.AddAttribute(10, "aria-labelledby", LabelledBy);
        __builder.AddAttribute(11, "aria-describedby", DescribedBy);
        __builder.AddAttribute(12, "aria-invalid", Invalid ? "true" : null);
        __builder.AddAttribute(13, "data-cards", Notes != null ? "1" : null);
        foreach (var option in Shown)
        {
            var chosen = Selected.Contains(option.Key);
            var locked = DisabledKeys.Contains(option.Key);
            // An empty note counts as no note.
            var note = Notes != null && Notes.TryGetValue(option.Key, out var text) && text.Length > 0 ? text : null;
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "button");
            __builder.AddAttribute(16, "class", "pf-choice");
            __builder.AddAttribute(17, "role", Single ? "radio" : "checkbox");
            __builder.AddAttribute(18, "aria-checked", chosen ? "true" : "false");
            // Locked per option through DisabledKeys, or all together through Disabled.
            __builder.AddAttribute(19, "disabled", locked || Disabled);
            // The foreach variable is fresh on each pass, so each button reports its own key.
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggle.InvokeAsync(option.Key)));
            __builder.OpenElement(21, "span");
            __builder.AddAttribute(22, "class", "pf-mark");
            __builder.AddAttribute(23, "data-box", Single ? null : "1");
            __builder.AddAttribute(24, "aria-hidden", "true");
            if (chosen && !Single)
            {
                __builder.OpenComponent<DsStrokeIcon>(25);
                __builder.AddComponentParameter(26, "Kind", "tick");
                __builder.AddComponentParameter(27, "Size", "16px");
                __builder.AddComponentParameter(28, "StrokeWidth", 2.4);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(29, "\r\n            ");
            __builder.OpenElement(30, "span");
            __builder.AddAttribute(31, "class", "pf-choice-words");
            __builder.OpenElement(32, "span");
            __builder.AddAttribute(33, "class", "pf-choice-label");
            __builder.AddContent(34, option.Label);
            __builder.CloseElement();
            if (note != null)
            {
                __builder.OpenElement(35, "span");
                __builder.AddAttribute(36, "class", "pf-choice-note");
                __builder.AddContent(37, note);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // Shown is empty only when no chosen option exists in Options and no label matches, since
        // chosen ones always pass the filter.
        if (PfRules.Filtered(Options.Count) && !Shown.Any())
        {
            __builder.OpenElement(38, "span");
            __builder.AddAttribute(39, "class", "pf-meta");
            __builder.AddAttribute(40, "role", "status");
            // Quotes the filter as typed, untrimmed.
            __builder.AddContent(41, "No choice matches “" + _filter + "”.");
            __builder.CloseElement();
        }
    }
}
