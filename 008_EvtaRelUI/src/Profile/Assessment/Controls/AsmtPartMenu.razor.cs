/*
 * Renders a button labelled with the current part that toggles a menu listing every part from
 * AssessmentParts.Of(Session), with an optional note under each label. The _open flag drives
 * everything. The toggle button flips it; picking an item, clicking the empty as-pms div, or
 * pressing Escape anywhere inside the wrapping span clears it. Picking a part other than the
 * current one sends the session to that part's Start through Session.GoTo. The current part is
 * found by comparing each part's Key with AssessmentParts.KeyOf(Session.Place).
 */
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

// The button that names the part you are in and carries the menu onto every
// part of the assessment.
public class AsmtPartMenu : ComponentBase
{
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;

    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    [Parameter] public string? Note { get; set; }

    bool _open;

    /// <summary>
    /// Closing always happens first. here is true for the part already shown, so choosing it only
    /// closes the menu and leaves the session where it is rather than jumping back to that part's
    /// start.
    /// </summary>
    void Go(AssessmentParts.Part part, bool here)
    {
        _open = false;
        if (!here) Session.GoTo(part.Start);
    }

    // Closes rather than navigates.
    void Key(KeyboardEventArgs e)
    {
        // Any other key is ignored.
        if (e.Key == "Escape") _open = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "as-pm");
        // The handler sits on the outer span, so key presses on the toggle and on any menu item
        // bubble up to it.
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Key));

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "as-pmb");
        builder.AddAttribute(6, "data-tour", "assessment-parts");
        builder.AddAttribute(7, "data-on", _open ? "1" : "0");
        builder.AddAttribute(8, "aria-haspopup", "menu");
        builder.AddAttribute(9, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(10, "title", "Go to another part of the assessment");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = !_open; }));
        builder.OpenElement(12, "b");
        builder.AddContent(13, Label);
        builder.OpenComponent<DomainGlyph>(14);
        builder.AddComponentParameter(15, "Kind", "chev");
        builder.AddComponentParameter(16, "Size", "11px");
        builder.AddComponentParameter(17, "Stroke", "1.8");
        builder.CloseComponent();
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Note))
        {
            builder.OpenElement(18, "i");
            builder.AddContent(19, Note);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (_open)
        {
            // Worked out once per render, and only while the menu is open.
            var current = AssessmentParts.KeyOf(Session.Place);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "as-pms");
            // This empty div only closes the menu; it never navigates.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = false; }));
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n        ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "as-pmm");
            builder.AddAttribute(26, "role", "menu");
            builder.AddAttribute(27, "aria-label", "Parts of the assessment");
            foreach (var part in AssessmentParts.Of(Session))
            {
                var on = part.Key == current;
                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "role", "menuitem");
                builder.AddAttribute(31, "data-on", on ? "1" : "0");
                // A null value makes Blazor leave the attribute out, so only the current part
                // carries aria-current="step".
                builder.AddAttribute(32, "aria-current", on ? "step" : null);
                // part and on are captured fresh on each iteration, so each item passes its own
                // part and whether that part was current when the menu was drawn.
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Go(part, on); }));
                builder.OpenElement(34, "b");
                builder.AddContent(35, part.Label);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(part.Note))
                {
                    builder.OpenElement(36, "i");
                    builder.AddContent(37, part.Note);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
