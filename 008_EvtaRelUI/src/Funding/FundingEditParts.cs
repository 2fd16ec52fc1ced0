/*
 * Renders funding panel fields as label-and-value rows, once read-only and once with an edit mode
 * for the correctable fields. FundingFieldList draws each PanelField as a row holding a key span,
 * a value span with data flags and an optional "When" span. FundingCorrectableList draws the same
 * row for each field that is not being edited. When Editing is set, each correctable field becomes
 * a select or a text box. Every change goes through Set, which writes straight into the Edits
 * dictionary the parent passed in, so the parent reads the gathered changes from that same
 * instance.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Renders a funding panel's fields one per row.
/// </summary>
public class FundingFieldList : ComponentBase
{
    /// <summary>
    /// Each entry supplies the Label, Value, Mono, IsAnswer, Copyable and When that one row shows.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<PanelField> Fields { get; set; } = [];

    /// <summary>
    /// Sequence numbers are fixed per source position rather than per field, so Blazor's diff
    /// matches the frames of each loop pass by their order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fp-fl");
        foreach (var field in Fields)
        {
            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "fp-fr");
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "fp-k");
            __builder.AddContent(6, field.Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n            ");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "fp-v");
            // A null attribute value on an element makes Blazor omit the attribute, so the flag
            // appears as "1" only when true.
            __builder.AddAttribute(10, "data-mono", field.Mono ? "1" : null);
            __builder.AddAttribute(11, "data-answer", field.IsAnswer ? "1" : null);
            __builder.AddAttribute(11, "data-copy", field.Copyable);
            __builder.AddContent(12, field.Value);
            __builder.CloseElement();
            var when = field.When;
            // The length pattern skips both a null and an empty When, so no empty trailing span is
            // drawn.
            if (when is { Length: > 0 })
            {
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "fp-k");
                __builder.AddContent(15, when);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}

/// <summary>
/// The read view and the edit view of the correctable fields.
///
/// In edit mode the correctable fields become inputs and the rest
/// stay as text. The purpose and the frequency are offered lists.
///
/// Values are gathered only where they were changed: a field edited
/// back to its original value is dropped from the edits.
/// </summary>
public class FundingCorrectableList : ComponentBase
{
    /// <summary>
    /// Built once for the type, with every purpose except JointNegotiation. Option values are the
    /// label text, so the select shows a purpose only when the Raw or edited value equals one of
    /// these labels.
    /// </summary>
    private static readonly IReadOnlyList<string> Purposes =
        Enum.GetValues<FundingPurpose>()
            .Where(p => p != FundingPurpose.JointNegotiation)
            .Select(FundingPurposeText.Label).ToList();

    /// <summary>
    /// Each entry pairs a display Field with the Key, Raw value and Correctable flag that edit mode
    /// needs.
    /// </summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<CorrectableField> Fields { get; set; } = [];

    /// <summary>Whether the correctable fields are shown as inputs.</summary>
    [Parameter]
    public bool Editing { get; set; }

    /// <summary>
    /// The working values, keyed by field. A field with no entry here
    /// shows its own Raw value.
    /// </summary>
    [Parameter, EditorRequired]
    public Dictionary<string, string> Edits { get; set; } = [];

    /// <summary>
    /// Edit mode replaces a correctable row with a label element wrapping the key and a control;
    /// every other row keeps the read-only markup below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fp-fl");
        foreach (var cf in Fields)
        {
            var field = cf.Field;
            // Fields that are not correctable fall through to the read row even while Editing is
            // true, so they can never enter Edits.
            if (Editing && cf.Correctable)
            {
                var key = cf.Key;
                // The working value wins over the stored one; with no entry for "rate", the box
                // shows cf.Raw.
                var shown = Edits.TryGetValue(key, out var v) ? v : cf.Raw;
                __builder.OpenElement(2, "label");
                __builder.AddAttribute(3, "class", "fp-fr fp-fr-edit");
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "fp-k");
                __builder.AddContent(6, field.Label);
                __builder.CloseElement();
                // The key alone picks the control: "purpose" and "frequency" get fixed lists, and
                // any other key gets a free text box.
                switch (key)
                {
                    case "purpose":
                        __builder.OpenElement(7, "select");
                        __builder.AddAttribute(8, "class", "fp-input");
                        __builder.AddAttribute(9, "value", shown);
                        // The lambda captures this iteration's key and Raw, so each control
                        // reports its change against its own field's original value.
                        __builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(key, cf.Raw, e.Value?.ToString())));
                        foreach (var p in Purposes)
                        {
                            __builder.OpenElement(11, "option");
                            __builder.AddAttribute(12, "value", p);
                            __builder.AddContent(13, p);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        break;

                    // The three frequencies are written out here; a Raw outside them matches no
                    // option.
                    case "frequency":
                        __builder.OpenElement(14, "select");
                        __builder.AddAttribute(15, "class", "fp-input");
                        __builder.AddAttribute(16, "value", shown);
                        __builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(key, cf.Raw, e.Value?.ToString())));
                        __builder.OpenElement(18, "option");
                        __builder.AddAttribute(19, "value", "Hourly");
                        __builder.AddContent(20, "Hourly");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(21, "\r\n                            ");
                        __builder.OpenElement(22, "option");
                        __builder.AddAttribute(23, "value", "Weekly");
                        __builder.AddContent(24, "Weekly");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(25, "\r\n                            ");
                        __builder.OpenElement(26, "option");
                        __builder.AddAttribute(27, "value", "Fortnightly");
                        __builder.AddContent(28, "Fortnightly");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;

                    default:
                        __builder.OpenElement(29, "input");
                        __builder.AddAttribute(30, "class", "fp-input");
                        __builder.AddAttribute(31, "type", "text");
                        __builder.AddAttribute(32, "value", shown);
                        // Only "rate" and "account" ask for a decimal keypad; null leaves the
                        // attribute off for other keys.
                        __builder.AddAttribute(33, "inputmode", key is "rate" or "account" ? "decimal" : null);
                        // Unlike the selects, which use onchange, this fires on every keystroke,
                        // so Edits follows the text as it is typed.
                        __builder.AddAttribute(34, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(key, cf.Raw, e.Value?.ToString())));
                        __builder.CloseElement();
                        break;
                }
                __builder.CloseElement();
                // Skips the read-only row so an edited field is drawn once.
                continue;
            }

            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "fp-fr");
            __builder.OpenElement(37, "span");
            __builder.AddAttribute(38, "class", "fp-k");
            __builder.AddContent(39, field.Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n                ");
            __builder.OpenElement(41, "span");
            __builder.AddAttribute(42, "class", "fp-v");
            __builder.AddAttribute(43, "data-mono", field.Mono ? "1" : null);
            __builder.AddAttribute(44, "data-answer", field.IsAnswer ? "1" : null);
            __builder.AddContent(45, field.Value);
            __builder.CloseElement();
            var when = field.When;
            if (when is { Length: > 0 })
            {
                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "fp-k");
                __builder.AddContent(48, when);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>Record a change, dropping it when it is back to the
    /// original value - a reverted field is not a change.</summary>
    private void Set(string key, string raw, string? value)
    {
        // A cleared control counts as the empty string, so a field whose Raw is "" and that is
        // cleared again is treated as unchanged.
        value ??= "";
        // Raw "Weekly" changed to "Hourly" stores "Hourly"; changing it back to "Weekly" removes
        // the key instead of storing it. The dictionary is changed in place and no callback tells
        // the parent.
        if (value == raw)
        {
            Edits.Remove(key);
            return;
        }
        Edits[key] = value;
    }
}
