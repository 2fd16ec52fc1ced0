using System.Collections.Generic;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms;

// The score and the note a Score field, a Rating field and a Likert group each carry, laid under the
// control once something has been chosen: the score as the service totals it, then the word and - where the
// designer wrote them - the nearest adjective, what the band advises and what a written answer shows.
public class FormScoreBox : ComponentBase
{
    /// <summary>The field whose score reads out.</summary>
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();

    /// <summary>The definition the field belongs to, which holds the bands the advice reads from.</summary>
    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();

    /// <summary>What has been answered, so far, by field name.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyDictionary<string, FormValue> Answers { get; set; } = new Dictionary<string, FormValue>();

    /// <summary>
    /// This property is recomputed on every read, so FormRatings.Of runs once for Facts, once for
    /// Tone, once for Word and once for Sub on each render.
    /// </summary>
    private FormRatings.Summary Summary => FormRatings.Of(Body, Field, Answers);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-scb");
        // The polite live region lets screen readers announce the new score after an answer
        // changes, without cutting into other speech.
        builder.AddAttribute(2, "aria-live", "polite");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "fm-scf");
        foreach (var fact in Summary.Facts)
        {
            builder.OpenElement(5, "span");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "fm-k");
            builder.AddContent(8, fact.Label);
            builder.CloseElement();
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "fm-scv");
            builder.AddContent(11, fact.Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "fm-scw");
        // The tone only goes into data-tone, so styling picks the colour and this component sets
        // none itself.
        builder.AddAttribute(14, "data-tone", Summary.Tone);
        builder.AddContent(15, Summary.Word);
        builder.CloseElement();
        var sub = Summary.Sub;
        // A null or empty Sub adds no span at all, so no empty line sits under the word.
        if ((sub ?? "").Length > 0)
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "fm-rs");
            builder.AddContent(18, sub);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
