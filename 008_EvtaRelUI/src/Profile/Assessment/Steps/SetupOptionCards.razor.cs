using System.Linq;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Steps;

/// <summary>
/// The option cards for a questionnaire question: one card per option, each with a glyph,
/// a bold name and a small note, plus a tick mark when the option is chosen.
///
/// Whether the question is single or multiple choice is the caller's business, passed in
/// as <c>Single</c>. A single choice is a group of radio buttons, so <c>role</c> and
/// <c>aria-checked</c> say so to assistive technology; a multiple choice uses
/// <c>aria-pressed</c> instead.
///
/// Dumb on purpose: chosen or not-chosen, and <c>Selected</c> is fed the answer the question
/// carries — never a field of this component's own, so it cannot fall out of sync with it
/// across a re-render.
///
/// <c>data-*</c> attributes carry the state rather than classes: <c>[data-on="1"]</c> marks a
/// chosen card and <c>[data-one="1"]</c> a single-choice group.
/// </summary>
public class SetupOptionCards : ComponentBase
{
    [Parameter]
    public bool Single { get; set; }

    [Parameter, EditorRequired]
    public IReadOnlyList<Option> Options { get; set; } = [];

    [Parameter]
    public IReadOnlyCollection<string> Selected { get; set; } = [];

    [Parameter]
    public string Label { get; set; }

    [Parameter]
    public bool ReadOnly { get; set; }

    [Parameter]
    public EventCallback<string> OnToggle { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ocs");
        // Styles key off these data attributes rather than classes.
        builder.AddAttribute(2, "data-one", Single ? "1" : "0");
        builder.AddAttribute(3, "role", Single ? "radiogroup" : "group");
        // A null Label leaves the group without an aria-label.
        builder.AddAttribute(4, "aria-label", Label);

        // Every card reuses sequence numbers 5 to 31, and the diff pairs cards by position. An
        // empty Options list renders an empty group.
        foreach (var option in Options)
        {
            // Keys are matched with the default string comparer, so the match is case-sensitive.
            var chosen = Selected.Contains(option.Key);
            var state = chosen ? "true" : "false";

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "oc");
            builder.AddAttribute(8, "data-on", chosen ? "1" : "0");
            // A bool attribute is written only when true, so a false ReadOnly leaves the button
            // clickable.
            builder.AddAttribute(9, "disabled", ReadOnly);
            // Blazor leaves out an attribute whose value is null, so a single-choice card carries
            // role and aria-checked, and a multiple-choice card carries only aria-pressed.
            builder.AddAttribute(10, "role", Single ? "radio" : null);
            builder.AddAttribute(11, "aria-checked", Single ? state : null);
            builder.AddAttribute(12, "aria-pressed", Single ? null : state);
            builder.AddAttribute(13, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggle.InvokeAsync(option.Key)));

            builder.OpenElement(14, "i");
            builder.AddAttribute(15, "class", "oi");
            builder.OpenComponent<AsmtGlyph>(16);
            builder.AddComponentParameter(17, "Kind", option.Icon);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n            ");

            // The span is always rendered, even when empty, so the tick only fills it and each
            // card keeps the same children whether chosen or not.
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "om");
            if (chosen)
            {
                builder.OpenComponent<AsmtGlyph>(21);
                builder.AddComponentParameter(22, "Kind", "tick");
                builder.AddComponentParameter(23, "Size", "12px");
                builder.AddComponentParameter(24, "Stroke", 2.4);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n            ");

            builder.OpenElement(26, "b");
            builder.AddContent(27, option.Name);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n            ");

            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "ocn");
            builder.AddContent(31, option.Note);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    public sealed record Option(string Key, string Name, string Note, string Icon);
}
