using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace EvtaRel.UI.Forms;
/// <summary>
/// A question rated on a shared scale. Read, it shows the rating in words and any comment.
/// Write, the scale is offered as a single choice, with the meaning of the chosen rating and
/// a comment box alongside. The standard, the evidence to consider and any self assessment are
/// shown above, and a critical rating is flagged.
/// </summary>
public class FormRatingField : ComponentBase
{
    /// <summary>The field being rated.</summary>
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
    /// <summary>The form definition, for the field's scale and ratings.</summary>
    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();
    /// <summary>What has been entered.</summary>
    [Parameter] public FormValue Value { get; set; }
    /// <summary>The self assessment shown beside the rating, if any.</summary>
    [Parameter] public FormValue Self { get; set; }
    /// <summary>
    /// True shows the chips and comment box; false shows the rating in words.
    /// </summary>
    [Parameter] public bool Writing { get; set; }
    /// <summary>
    /// The required mark is drawn only while writing.
    /// </summary>
    [Parameter] public bool Required { get; set; }
    /// <summary>The validation message shown under the field; none while the field is valid.</summary>
    [Parameter] public string Problem { get; set; }
    /// <summary>
    /// Receives the new value, or null when the field is left empty.
    /// </summary>
    [Parameter] public EventCallback<FormValue> Changed { get; set; }

    /// <summary>
    /// The group is labelled by the title span through this id, so it relies on field keys being
    /// unique within the page.
    /// </summary>
    private string TitleId => "fmr-" + Field.Key;

    /// <summary>A field with evidence to consider asks for comments and examples; anything else keeps a neutral prompt.</summary>
    private string CommentLabel => Field.Evidence != null ? "Comments and examples" : "Example or comment";

    /// <summary>The ratings of the field's scale; empty where the field names none or the scale is not found.</summary>
    private IReadOnlyList<FormRatingDef> Scale => Field.Scale != null && Body.Scales.TryGetValue(Field.Scale, out var s)
        ? s
        : new List<FormRatingDef>();
    /// <summary>
    /// Each rating becomes a chip option keyed as the rating and labelled with its word; an empty
    /// scale gives no chips.
    /// </summary>
    private IReadOnlyList<FormOptionDef> Marks => Scale.Select(m => new FormOptionDef(m.Key, m.Word)).ToList();
    /// <summary>
    /// Null value means nothing picked, so the chips start with no selection.
    /// </summary>
    private IReadOnlyCollection<string> Picked => Value?.Keys ?? new List<string>();
    private FormRatingDef Mark => FormRatings.MarkOf(Body, Field, Value);
    private FormRatingDef SelfMark => FormRatings.MarkOf(Body, Field, Self);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-rt");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-labelledby", TitleId);

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "fm-rtt");
        builder.AddAttribute(6, "id", TitleId);
        builder.AddContent(7, Field.Label);
        if (Writing && Required)
        {
            builder.AddMarkupContent(8, "<span class=\"fm-req\" title=\"Required\">*</span>");
        }
        if (Field.Critical)
        {
            builder.AddMarkupContent(9, "<span class=\"fm-tag\">Critical practice</span>");
        }
        builder.CloseElement();

        if (Field.Standard is { Length: > 0 } standard)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "fm-rs fm-rt-std");
            builder.AddContent(12, standard);
            builder.CloseElement();
        }

        if (Field.Evidence is { Length: > 0 } evidence)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "fm-rtev");
            builder.AddMarkupContent(15, "<b>Evidence to consider</b> · ");
            builder.AddContent(16, evidence);
            builder.CloseElement();
        }

        // The self assessment block appears whenever a self value is passed, even one with no
        // rating, which then reads "Not rated".
        var self = Self;
        if (self is not null)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "fm-rself");
            builder.OpenElement(19, "span");
            builder.AddMarkupContent(20, "<b>Their self assessment</b> · ");
            builder.AddContent(21, SelfMark?.Word ?? "Not rated");
            builder.CloseElement();
            if (self.Text is { Length: > 0 } selfText)
            {
                builder.OpenElement(22, "span");
                builder.AddContent(23, selfText);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (Writing)
        {
            builder.OpenComponent<FormChips>(24);
            builder.AddComponentParameter(25, "Options", Marks);
            builder.AddComponentParameter(26, "Selected", Picked);
            builder.AddComponentParameter(27, "Single", true);
            builder.AddComponentParameter(28, "Label", Field.Label);
            builder.AddComponentParameter(29, "OnToggle", EventCallback.Factory.Create<string>(this, Toggle));
            builder.CloseComponent();

            // The meaning is shown only once the current value maps to a rating on the scale.
            var mark = Mark;
            if (mark is not null)
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "fm-rs");
                builder.AddContent(32, mark.Meaning);
                builder.CloseElement();
            }

            builder.OpenElement(33, "textarea");
            builder.AddAttribute(34, "class", "fm-ta");
            builder.AddAttribute(35, "data-size", "short");
            builder.AddAttribute(36, "aria-label", CommentLabel + " for " + Field.Label);
            builder.AddAttribute(37, "placeholder", CommentLabel);
            builder.AddAttribute(38, "value", Value?.Text);
            // The comment is sent on change, not on every keystroke, so the value updates when the
            // box loses focus.
            builder.AddAttribute(39, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Comment(e.Value?.ToString())));
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n        ");

            builder.OpenComponent<DsGrammar>(41);
            builder.AddComponentParameter(42, "Value", Value?.Text);
            builder.AddComponentParameter(43, "Label", CommentLabel + " for " + Field.Label);
            builder.CloseComponent();
        }
        else
        {
            // Reading shows "Not rated" and marks the span empty whenever the value maps to no
            // rating on the scale, including a null value or a key the scale lacks.
            var rated = Mark is not null;
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "fm-rv");
            builder.AddAttribute(46, "data-empty", rated ? "0" : "1");
            builder.AddContent(47, rated ? FormRatings.ReadWords(Body, Field, Value) : "Not rated");
            builder.CloseElement();

            if (Value?.Text is { Length: > 0 } text)
            {
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "fm-rv");
                builder.AddContent(50, text);
                builder.CloseElement();
            }
        }

        // The critical warning is shown whether writing or reading, so it follows the current
        // value in both modes.
        if (FormRatings.CriticalNow(Body, Field, Value))
        {
            builder.AddMarkupContent(51, "<span class=\"fm-crit\">Critical action required</span>");
        }

        var problem = Problem;
        // Only null hides the message; an empty string still draws the bad-state span.
        if (problem != null)
        {
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "fm-fh");
            builder.AddAttribute(54, "data-bad", "1");
            builder.AddContent(55, problem);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>The scale is a single choice: picking the chosen rating again clears it.</summary>
    private Task Toggle(string key) =>
        Send(new FormValue { Keys = Picked.Contains(key) ? new List<string>() : new List<string> { key }, Text = Value?.Text });
    /// <summary>
    /// A blank or whitespace-only comment is stored as null; the current rating keys are kept, or
    /// an empty list when nothing is entered.
    /// </summary>
    private Task Comment(string text) => Send(new FormValue { Keys = Value?.Keys ?? new List<string>(), Text = string.IsNullOrWhiteSpace(text) ? null : text });
    /// <summary>
    /// A value with no keys and no text is sent as null, so clearing both the rating and the
    /// comment leaves the field unanswered rather than holding an empty value.
    /// </summary>
    private Task Send(FormValue v) => Changed.InvokeAsync(v.IsEmpty ? null : v);
}
