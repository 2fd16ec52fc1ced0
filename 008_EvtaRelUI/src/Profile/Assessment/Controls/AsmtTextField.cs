/*
 * A labelled textarea that keeps no text of its own: every edit, adjusted version and undo goes
 * out through ValueChanged, and the parent's new Value comes back in. Beside it, DsGrammar gets
 * the same Value and a check delegate that calls AsmtGrammarCheck with the API. _mode opens the
 * AsmtAdjust panel in place. When the panel's text is used, the previous Value is kept in _undo so
 * one Undo can restore it, and any typing drops that undo.
 */
using Raldalio.Application.DTOs;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// A longer piece of writing on the assessment — spelling and grammar are
/// checked as the worker writes — with an Adjust action that opens in place once
/// there is text, and an Undo once an adjusted version has replaced it.
/// </summary>
public class AsmtTextField : ComponentBase
{
    /// <summary>The label above the area.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Meant for two-way binding with ValueChanged; the area shows only what the parent passes
    /// back.
    /// </summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// Whether the area grows to fill its place while no panel is open. On by default.
    /// </summary>
    [Parameter] public bool Fill { get; set; } = true;

    /// <summary>The client's first name, handed to the adjust panel.</summary>
    [Parameter] public string? ClientFirstName { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null while no panel is open, "adj" while the adjust panel is open; no other mode is set
    /// here.
    /// </summary>
    private string? _mode;
    /// <summary>
    /// The text from before the last adjusted version went in; null when there is nothing to undo.
    /// </summary>
    private string? _undo;
    /// <summary>
    /// Eight hex characters of a fresh GUID tie the label's for to this textarea, keeping the ids
    /// of several fields on one page apart.
    /// </summary>
    private readonly string _id = "atf-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// A null separator array splits on any whitespace, and empty entries are dropped, so "  two
    /// words " counts 2, while null or blank text counts 0.
    /// </summary>
    private int Words => string.IsNullOrWhiteSpace(Value) ? 0 : Value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var adjusting = _mode == "adj";
        var hasText = !string.IsNullOrWhiteSpace(Value);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "as-abfld");
        // The area fills its place only when Fill is on and no panel is open.
        builder.AddAttribute(2, "data-fill", Fill && _mode is null ? "1" : "0");

        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "as-abl");
        builder.AddAttribute(5, "for", _id);
        builder.AddContent(6, Label);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");

        builder.OpenElement(8, "textarea");
        builder.AddAttribute(9, "id", _id);
        builder.AddAttribute(10, "class", "as-abta");
        builder.AddAttribute(11, "data-aid", _mode is null ? "0" : "1");
        builder.AddAttribute(12, "placeholder", Placeholder);
        // The shown text is the parent's Value; OnInput does not change it locally.
        builder.AddAttribute(13, "value", Value);
        builder.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n    ");

        builder.OpenComponent<DsGrammar>(16);
        builder.AddComponentParameter(17, "Value", Value);
        builder.AddComponentParameter(18, "Label", Label);
        builder.AddComponentParameter(19, "Check", new Func<string, string, Task<DsGrammarProposal?>>(GrammarCheck));
        builder.CloseComponent();

        // The footer row shows while there is text or an undo waiting, so Undo stays reachable
        // even if the adjusted version is blank.
        if (hasText || _undo is not null)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "as-abfb");

            if (hasText)
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "type", "button");
                builder.AddAttribute(24, "class", "ob");
                builder.AddAttribute(25, "data-on", adjusting ? "1" : "0");
                builder.AddAttribute(26, "aria-expanded", adjusting ? "true" : "false");
                builder.AddAttribute(27, "title", "Say what should change and read the version it proposes before it goes in.");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle("adj")));
                builder.OpenComponent<AsmtGlyph>(29);
                builder.AddComponentParameter(30, "Kind", "spark");
                builder.AddComponentParameter(31, "Size", "12px");
                builder.AddComponentParameter(32, "Stroke", 1.6);
                builder.CloseComponent();
                builder.AddContent(33, "Adjust");
                builder.CloseElement();
            }

            if (_undo is not null)
            {
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "type", "button");
                builder.AddAttribute(36, "class", "as-abt");
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
                builder.OpenComponent<AsmtGlyph>(38);
                builder.AddComponentParameter(39, "Kind", "undo");
                builder.AddComponentParameter(40, "Size", "12px");
                builder.AddComponentParameter(41, "Stroke", 1.7);
                builder.CloseComponent();
                builder.AddContent(42, "Undo");
                builder.CloseElement();
            }

            builder.AddMarkupContent(43, "<span class=\"asmt-flex\"></span>\r\n            ");
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "as-abw");
            // Recounted on every render from the current Value.
            builder.AddContent(46, Words);
            builder.AddContent(47, " words");
            builder.CloseElement();

            builder.CloseElement();
        }

        if (adjusting)
        {
            builder.OpenComponent<AsmtAdjust>(48);
            builder.AddComponentParameter(49, "Text", Value);
            builder.AddComponentParameter(50, "FieldLabel", Label);
            builder.AddComponentParameter(51, "ClientFirstName", ClientFirstName);
            builder.AddComponentParameter(52, "OnUse", EventCallback.Factory.Create<string>(this, UseAsync));
            // Closing the panel only clears the mode; the text and any pending undo stay as they
            // are.
            builder.AddComponentParameter(53, "OnClose", EventCallback.Factory.Create(this, () => { _mode = null; }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Pressing the open mode again closes it; a different mode would replace it.
    /// </summary>
    private void Toggle(string mode) => _mode = _mode == mode ? null : mode;

    private Task<DsGrammarProposal?> GrammarCheck(string text, string label) =>
        AsmtGrammarCheck.RunAsync(Api, text, label);

    private Task OnInput(ChangeEventArgs e)
    {
        // Any typing clears the pending undo, so Undo can restore only straight after an adjusted
        // version went in and before further edits.
        _undo = null;
        return ValueChanged.InvokeAsync(e.Value?.ToString());
    }

    private async Task UseAsync(string text)
    {
        // Null is saved as an empty string, so _undo is non-null and Undo shows; undoing then
        // hands back an empty string, not null.
        _undo = Value ?? string.Empty;
        // The panel is closed before the parent is told, so the render after the callback shows
        // the field without it.
        _mode = null;
        await ValueChanged.InvokeAsync(text);
    }

    private async Task UndoAsync()
    {
        // The saved text is taken and cleared before the callback, so Undo is single-step and its
        // button is gone on the next render.
        var previous = _undo;
        _undo = null;
        await ValueChanged.InvokeAsync(previous);
    }
}
