using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// One section of a candidate Assessment wizard step – the shared <c>.fo</c> chrome every step page uses. One element covers every state, so a
/// step's answer fold can open and collapse in place:
/// <list type="bullet">
///   <item><b>Now</b> – the head (icon tile, title, optional header actions), the open body slot, and (optionally) a foot carrying the
///     complete button and a custom footer area.</item>
///   <item><b>Todo</b> and <b>Done</b> – collapsed into one button: icon, title, an answered / not answered indicator with its action label, and
///     the compact answer summary; activating it calls <see cref="OnOpen"/>. Done shows a tick and a <b>Change</b> action.</item>
/// </list>
/// </summary>
public class AsmtFold : ComponentBase
{
    // Identity + action chrome.
    [Parameter, EditorRequired] public string Key { get; set; } = string.Empty;
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;
    [Parameter] public AsmtFoldState State { get; set; } = AsmtFoldState.Todo;
    [Parameter] public string TodoLabel { get; set; } = "Open";          // the collapsed row's action label; Done shows "Change" instead
    [Parameter] public string CompleteLabel { get; set; } = "Answered";  // the foot's complete button; Now only
    [Parameter] public bool CanComplete { get; set; } = true;            // false → the complete button is disabled
    /// <summary>Show the open fold's footer with its note, custom footer area and complete button. Now only.</summary>
    [Parameter] public bool ShowFooter { get; set; } = true;
    /// <summary>The collapsed row's result strip, after the state indicator in <c>.fa</c>. Optional, because not every fold has a result to summarise. Takes precedence over <see cref="Answers"/>.</summary>
    [Parameter] public RenderFragment? Compact { get; set; }
    /// <summary>Structured answers for the collapsed row's standard answer strip: headings, and answers with an optional sub-text. Ignored when <see cref="Compact"/> supplies an explicit component.</summary>
    [Parameter] public IReadOnlyList<AsmtFoldAnswer>? Answers { get; set; }
    /// <summary>Plain text shown in the collapsed row when neither <see cref="Compact"/> nor <see cref="Answers"/> has anything to show.</summary>
    [Parameter] public string? Ask { get; set; }
    /// <summary>Glyph kind for the icon tile; used when <see cref="Icon"/> is not set.</summary>
    [Parameter] public string? IconKind { get; set; }
    [Parameter] public RenderFragment? Icon { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? HeaderActions { get; set; }
    [Parameter] public RenderFragment? Footer { get; set; }
    [Parameter] public EventCallback OnOpen { get; set; }
    [Parameter] public EventCallback OnComplete { get; set; }
    [Parameter] public string? CompleteTitle { get; set; }
    [Parameter] public string? FooterNote { get; set; }
    /// <summary>Marks the open (Now) fold as filled.</summary>
    [Parameter] public bool Fill { get; set; }
    /// <summary>Show the accent bar on the open (Now) fold; <c>false</c> keeps it quiet.</summary>
    [Parameter] public bool Accent { get; set; } = true;

    private string StateAttr => State switch { AsmtFoldState.Now => "now", AsmtFoldState.Done => "done", _ => "todo" };
    /// <summary>
    /// Icon wins over IconKind, and an empty or null IconKind falls back to an empty span, so the
    /// .fi tile always has a child and keeps its layout in every state.
    /// </summary>
    private RenderFragment IconFragment => Icon ?? (IconKind is { Length: > 0 } kind
        ? (RenderFragment)(b => { b.OpenComponent<AsmtGlyph>(0); b.AddComponentParameter(1, nameof(AsmtGlyph.Kind), kind); b.AddComponentParameter(2, nameof(AsmtGlyph.Size), "18px"); b.AddComponentParameter(3, nameof(AsmtGlyph.Stroke), 1.45); b.CloseComponent(); b.AddMarkupContent(4, "\r\n"); })
        : (b => b.AddMarkupContent(5, "<span></span>")));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var isOpen = State == AsmtFoldState.Now;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fo");
        builder.AddAttribute(2, "data-k", Key);
        builder.AddAttribute(3, "data-s", StateAttr);
        // Accent and Fill are forced to "0" while collapsed, so a fold that closes with Fill set
        // does not keep the filled or accent look in its row.
        builder.AddAttribute(4, "data-acc", isOpen && Accent ? "1" : "0");
        builder.AddAttribute(5, "data-fill", isOpen && Fill ? "1" : "0");

        if (isOpen)
        {
            // Head: icon tile, title, optional actions.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "fh");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "fi");
            builder.AddContent(10, IconFragment);
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "ft");
            builder.AddAttribute(14, "role", "heading");
            builder.AddAttribute(15, "aria-level", "3");
            builder.AddContent(16, Label);
            builder.CloseElement();
            if (HeaderActions is not null)
            {
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "fha");
                builder.AddContent(19, HeaderActions);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(20, " ");

            // Body.
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "fb");
            builder.AddContent(23, ChildContent);
            builder.CloseElement();

            // Foot: note, custom area, complete button.
            if (ShowFooter)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "asmt-ff");
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "ffn");
                // FooterNote renders into the ffn span even when null, so the span is always
                // present and keeps the footer layout steady.
                builder.AddContent(28, FooterNote);
                builder.CloseElement();
                // The custom Footer sits between the note and the complete button, so anything it
                // adds lands before the button.
                if (Footer is not null)
                    builder.AddContent(29, Footer);
                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "type", "button");
                builder.AddAttribute(32, "class", "cta");
                // A false value makes Blazor drop the attribute entirely, so CanComplete true
                // renders no disabled attribute at all.
                builder.AddAttribute(33, "disabled", !CanComplete);
                builder.AddAttribute(34, "title", CompleteTitle);
                // The onclick is always attached, even when CanComplete is false; the disabled
                // attribute is what keeps the browser from firing the click.
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnComplete));
                builder.OpenComponent<AsmtGlyph>(36);
                builder.AddComponentParameter(37, nameof(AsmtGlyph.Kind), "tick");
                builder.AddComponentParameter(38, nameof(AsmtGlyph.Size), "12px");
                builder.AddComponentParameter(39, nameof(AsmtGlyph.Stroke), 2.4);
                builder.CloseComponent();
                builder.AddContent(40, CompleteLabel);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            // Collapsed row: one button that re-opens the fold.
            var isDone = State == AsmtFoldState.Done;

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "fr");
            // The whole collapsed row is one button, so icon, title, indicator and summary must
            // stay phrasing content such as spans; the summary uses span, b and i for the same
            // reason.
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
            // Always "false" because this branch only runs while collapsed; the open branch has no
            // button and so carries no aria-expanded.
            builder.AddAttribute(45, "aria-expanded", "false");
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "fi");
            builder.AddContent(48, IconFragment);
            builder.CloseElement();
            builder.AddMarkupContent(49, " ");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "ft");
            builder.AddContent(52, Label);
            builder.CloseElement();
            builder.AddMarkupContent(53, " ");

            // State indicator and action label.
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "fa");
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "fm");
            if (isDone)
            {
                builder.OpenComponent<AsmtGlyph>(58);
                builder.AddComponentParameter(59, nameof(AsmtGlyph.Kind), "tick");
                builder.AddComponentParameter(60, nameof(AsmtGlyph.Size), "13px");
                builder.AddComponentParameter(61, nameof(AsmtGlyph.Stroke), 2.3);
                builder.CloseComponent();
                builder.AddMarkupContent(62, " ");
                // The visually hidden text gives screen readers the answered state that the tick
                // glyph alone does not convey.
                builder.AddMarkupContent(63, "<span class=\"asmt-sr\">answered</span>");
            }
            else
            {
                // The empty i is the not answered marker drawn by styling; the hidden span next to
                // it carries the meaning for assistive tech.
                builder.AddMarkupContent(64, "<i></i> ");
                builder.AddMarkupContent(65, "<span class=\"asmt-sr\">not answered</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(66, " ");
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "fe");
            builder.AddContent(69, isDone ? "Change" : TodoLabel);
            builder.CloseElement();
            builder.CloseElement();

            // Answer summary: explicit component, structured answers, or the plain ask text.
            if (Compact is not null)
            {
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "fvs");
                builder.AddContent(72, Compact);
                builder.CloseElement();
            }
            else if (Answers is { Count: > 0 } answers)
            {
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "fvs");
                // Sequence numbers 75 to 84 repeat on every pass with no key, so Blazor diffs the
                // items by position; inserting or removing an answer mid-list re-renders the ones
                // after it.
                foreach (var answer in answers)
                {
                    // A heading renders only its Text; Wide and Sub are ignored for heading
                    // entries.
                    if (answer.IsHeading)
                    {
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "fvh");
                        builder.AddContent(77, answer.Text);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(78, "span");
                        builder.AddAttribute(79, "class", "fv1");
                        // Wide is exposed as "1" or "0" so styling can let that answer span more
                        // width in the strip.
                        builder.AddAttribute(80, "data-w", answer.Wide ? "1" : "0");
                        builder.AddAttribute(80, "data-m", answer.Muted ? "1" : answer.AsSource ? "s" : "0");
                        builder.AddAttribute(80, "data-t", answer.Tilted ? "1" : "0");
                        builder.OpenElement(81, "b");
                        builder.AddContent(82, answer.Text);
                        builder.CloseElement();
                        // A null or empty Sub renders no i element, so styling can rely on i being
                        // present only when there is sub-text.
                        if (answer.Sub is { Length: > 0 } sub)
                        {
                            builder.OpenElement(83, "i");
                            builder.AddContent(84, sub);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            else if (Ask is { Length: > 0 } ask)
            {
                builder.OpenElement(85, "span");
                // Ask uses asmt-fv rather than fvs, so plain text is styled apart from the
                // structured and custom strips.
                builder.AddAttribute(86, "class", "asmt-fv");
                builder.AddContent(87, ask);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
