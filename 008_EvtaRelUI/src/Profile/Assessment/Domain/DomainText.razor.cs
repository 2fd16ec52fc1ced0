/*
 * Renders a labelled textarea bound through Value and ValueChanged, with a Required tag, Adjust
 * and Undo buttons, an optional adjust panel, a write-up mark, an over-limit alert and a grammar
 * check. The adjust and undo state lives either here, in _mode and _undo, or with the host when
 * OnAdjust or OnUndo has a delegate. Accepting a proposal through UseIt keeps the old text in
 * _undo, closes the panel and raises ValueChanged. Typing clears _undo again.
 */
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// A flowing text field. When the text has gone past <see cref="MaxLength"/> a warning is drawn
/// under it. It offers an adjust proposal with undo, a write-up mark and a grammar check.
/// </summary>
public class DomainText : ComponentBase
{
    /// <summary>
    /// Holds "adj" while the locally kept adjust panel is open and null otherwise. ToggleAdjust,
    /// the panel's close callback and UseIt are what change it.
    /// </summary>
    private string? _mode;
    /// <summary>
    /// The text as it was before the last accepted proposal. Null means there is nothing to undo.
    /// It is consulted only when OnUndo has no delegate.
    /// </summary>
    private string? _undo;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fld");
        __builder.AddAttribute(2, "data-fill", Fill ? "1" : "0");
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "lbh");
        __builder.OpenElement(5, "label");
        __builder.AddAttribute(6, "class", "lbl");
        // The label's for attribute matches the textarea's id, both taken from _id, so clicking
        // the label focuses the textarea.
        __builder.AddAttribute(7, "for", _id);
        __builder.AddContent(8, Label);
        __builder.CloseElement();
        if (Required)
        {
            __builder.AddMarkupContent(9, "<span class=\"req\">Required</span>");
        }
        __builder.AddMarkupContent(10, "<span class=\"grow\"></span>");
        // A read-only field, or one with CanAdjust off, shows neither Adjust nor Undo, even when
        // an undo is pending.
        if (CanAdjust && !ReadOnly)
        {
            // A null, empty or whitespace-only Value hides Adjust, so a blank field offers nothing
            // to adjust.
            if (!string.IsNullOrWhiteSpace(Value))
            {
                __builder.OpenElement(11, "button");
                __builder.AddAttribute(12, "type", "button");
                __builder.AddAttribute(13, "class", "ob");
                __builder.AddAttribute(14, "data-on", AdjustOn ? "1" : "0");
                __builder.AddAttribute(15, "aria-expanded", AdjustOn ? "true" : "false");
                __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleAdjust));
                __builder.AddAttribute(17, "title", "Say what should change and read the version it proposes before it goes in.");
                __builder.OpenComponent<DomainGlyph>(18);
                __builder.AddComponentParameter(19, "Kind", (object?)("sparkle"));
                __builder.AddComponentParameter(20, "Size", (object?)("12px"));
                __builder.CloseComponent();
                __builder.AddMarkupContent(21, "Adjust\r\n                ");
                __builder.CloseElement();
            }
            // After UseIt with local state, _undo is non-null, so Undo stays visible until the
            // user types or clicks it.
            if (HasUndo)
            {
                __builder.OpenElement(22, "button");
                __builder.AddAttribute(23, "type", "button");
                __builder.AddAttribute(24, "class", "asmt-lk");
                __builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Undo));
                __builder.OpenComponent<DomainGlyph>(26);
                __builder.AddComponentParameter(27, "Kind", (object?)("undo"));
                __builder.AddComponentParameter(28, "Size", (object?)("12px"));
                __builder.CloseComponent();
                __builder.AddContent(29, "Undo");
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        // The adjust panel, drawn here only when the host does not own it through OnAdjust.
        if (_mode == "adj")
        {
            if (!OnAdjust.HasDelegate)
            {
                {
                    __builder.OpenComponent<EvtaRel.UI.Profile.Assessment.Controls.AsmtAdjust>(30);
                    __builder.AddComponentParameter(31, "Text", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Value)));
                    __builder.AddComponentParameter(32, "FieldLabel", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Label)));
                    __builder.AddComponentParameter(33, "ClientFirstName", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.Session.FirstName)));
                    // An accepted proposal reaches UseIt, while closing through OnClose only
                    // clears _mode and leaves the value untouched.
                    __builder.AddComponentParameter(34, "OnUse", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(EventCallback.Factory.Create<string>(this, UseIt))));
                    __builder.AddComponentParameter(35, "OnClose", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(EventCallback.Factory.Create(this, () =>
        {
            _mode = null;
        }))));
                    __builder.CloseComponent();
                }
            }
        }
        // The mark is drawn for any non-null key. The pattern checks only for null, so an empty
        // key still draws it.
        if (WriteUpKey is { } wuKey)
        {
            __builder.OpenComponent<EvtaRel.UI.Profile.Assessment.Controls.AsmtWriteUpMark>(36);
            __builder.AddComponentParameter(37, "Session", (object?)(this.Session));
            __builder.AddComponentParameter(38, "PlaceKey", (object?)(wuKey));
            __builder.AddComponentParameter(39, "Current", (object?)(Value));
            __builder.CloseComponent();
        }
        __builder.OpenElement(40, "textarea");
        __builder.AddAttribute(41, "id", _id);
        __builder.AddAttribute(42, "class", "ta");
        __builder.AddAttribute(43, "data-fill", Fill ? "1" : "0");
        __builder.AddAttribute(44, "placeholder", Placeholder);
        // Blazor leaves out a false boolean attribute and a null value, so readonly and maxlength
        // appear only when set. The browser's maxlength stops typing past the limit but not a
        // longer value set from code, such as an accepted proposal.
        __builder.AddAttribute(45, "readonly", ReadOnly);
        __builder.AddAttribute(46, "maxlength", MaxLength);
        __builder.AddAttribute(47, "value", Value);
        // Each keystroke goes up through OnInput. The shown text changes only when the host passes
        // a new Value back in.
        __builder.AddAttribute(48, "oninput", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnInput));
        __builder.CloseElement();
        var over = Over;
        if (over != null)
        {
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "derr");
            __builder.AddAttribute(51, "role", "alert");
            __builder.AddMarkupContent(52, "<span aria-hidden=\"true\">▲</span>");
            __builder.OpenElement(53, "span");
            __builder.AddContent(54, over);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The grammar and punctuation check on the text; a read-only field has it switched off.
        __builder.OpenComponent<EvtaRel.UI.Components.DsGrammar>(55);
        __builder.AddComponentParameter(56, "Value", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Value)));
        __builder.AddComponentParameter(57, "Label", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Label)));
        __builder.AddComponentParameter(58, "Disabled", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ReadOnly)));
        // Hands DsGrammar a delegate that it calls with the text and the label, routed through
        // GrammarCheck to the injected API client.
        __builder.AddComponentParameter(59, "Check", (object?)(new Func<string, string, Task<DsGrammarProposal?>>(GrammarCheck)));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// The id is "dt-" plus the first 8 of the 32 hex digits that the "N" format gives, for example
    /// "dt-3f2a9c1b". It is set once per instance, so it stays the same across renders and links
    /// the label to the textarea.
    /// </summary>
    private readonly string _id = "dt-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>The assessment being written up.</summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public bool Fill { get; set; } = true;
    [Parameter] public bool Required { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool CanAdjust { get; set; } = true;

    /// <summary>
    /// The key of the place being written up, for the write-up mark. Omit it for a field that is
    /// not reporting on anything.
    /// </summary>
    [Parameter] public string? WriteUpKey { get; set; }

    /// <summary>
    /// For Over, take a MaxLength of 500, a Value of 612 characters and an editable field: the
    /// alert reads "612 characters, over the 500 limit…". A null limit, a null value, text within
    /// the limit, or ReadOnly all give null, and then nothing renders.
    /// </summary>
    [Parameter] public int? MaxLength { get; set; }

    /// <summary>Past the limit, it names what to do. Null while the text is within the limit, so
    /// nothing renders.</summary>
    private string? Over => MaxLength is int max && Value is { } v && v.Length > max && !ReadOnly
        ? $"{v.Length:N0} characters, over the {max:N0} limit. Shorten it: nothing in this assessment saves until it fits."
        : null;

    /// <summary>If the host supplies <see cref="OnAdjust" />, it owns the adjust state and the
    /// panel; otherwise the field keeps that state itself.</summary>
    [Parameter] public EventCallback OnAdjust { get; set; }
    /// <summary>
    /// AdjustOpen and UndoText are read only when OnAdjust or OnUndo respectively has a delegate.
    /// Otherwise the local fields decide.
    /// </summary>
    [Parameter] public bool AdjustOpen { get; set; }
    [Parameter] public string? UndoText { get; set; }
    [Parameter] public EventCallback OnUndo { get; set; }

    /// <summary>
    /// Drives the Adjust button's data-on and aria-expanded, so the pressed state follows whichever
    /// side owns the panel.
    /// </summary>
    private bool AdjustOn => OnAdjust.HasDelegate ? AdjustOpen : _mode == "adj";
    /// <summary>
    /// With a host-owned undo, a non-null UndoText shows the button. The text itself is not used
    /// here.
    /// </summary>
    private bool HasUndo => OnUndo.HasDelegate ? UndoText != null : _undo != null;

    /// <summary>
    /// With a host delegate, the host decides the new state and returns it through AdjustOpen.
    /// Otherwise _mode flips between "adj" and null.
    /// </summary>
    private Task ToggleAdjust()
    {
        if (OnAdjust.HasDelegate)
        {
            return OnAdjust.InvokeAsync();
        }
        _mode = _mode == "adj" ? null : "adj";
        return Task.CompletedTask;
    }

    /// <summary>
    /// Supplied by dependency injection and used only for the grammar check.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The grammar and language check as a seam.
    /// </summary>
    private Task<DsGrammarProposal?> GrammarCheck(string text, string label)
        => Controls.AsmtGrammarCheck.RunAsync(Api, text, label);

    /// <summary>
    /// A null event value is passed on as null.
    /// </summary>
    private Task OnInput(ChangeEventArgs e)
    {
        // Changing the reading outside the suggestion changes what that suggestion was looking at.
        _undo = null;
        // Raising ValueChanged hands the new text to the host, which decides what comes back as
        // Value.
        return ValueChanged.InvokeAsync(e.Value?.ToString());
    }

    /// <summary>Puts the proposal in and keeps the previous text for Undo.</summary>
    private async Task UseIt(string proposal)
    {
        // Null is stored as an empty string so that _undo counts as present. Undoing an edit to a
        // null field therefore restores "" rather than null.
        _undo = Value ?? string.Empty;
        _mode = null;
        // The panel has already been marked closed before the host hears of the new text.
        await ValueChanged.InvokeAsync(proposal);
    }

    private async Task Undo()
    {
        // A host-owned undo leaves _undo as it is, and the host restores the text itself.
        if (OnUndo.HasDelegate)
        {
            await OnUndo.InvokeAsync();
            return;
        }
        // The saved text is read before _undo is cleared, so there is one undo step: after it,
        // HasUndo is false and the button goes away.
        var restore = _undo;
        _undo = null;
        await ValueChanged.InvokeAsync(restore);
    }
}
