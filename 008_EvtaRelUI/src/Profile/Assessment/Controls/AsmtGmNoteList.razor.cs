/*
 * Renders the notes that AssessmentGmNotes.List returns for the session as buttons, and clicking
 * one calls Session.GoTo with that note's Place. In compact mode the list sits behind a toggle
 * button, and each note shows only its Short text with Where as a tooltip. Otherwise each row
 * shows Where, the note text and a fixed "Go to it" hint. The only state kept here is whether the
 * compact list is open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

// Every note is a button, setting the assessment down on the spot the note
// speaks of.
public class AsmtGmNoteList : ComponentBase
{
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;

    [Parameter] public bool Compact { get; set; }

    bool _open;

    /// <summary>
    /// The getter calls AssessmentGmNotes.List on every read, so one render asks for the list once
    /// for the empty check and again for the loop.
    /// </summary>
    IReadOnlyList<GmNoteAt> Notes => AssessmentGmNotes.List(Session);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no notes nothing is rendered at all, not even the toggle, so the compact control
        // disappears entirely.
        if (Notes.Count == 0) return;

        if (Compact)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "gml-tog");
            builder.AddAttribute(3, "aria-expanded", _open ? "true" : "false");
            // Creating the callback with this as receiver makes Blazor re-render the component
            // after the flip, which is what shows or hides the list.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = !_open; }));
            builder.AddContent(5, _open ? "Hide where they are" : "Show where they are");
            builder.CloseElement();

            // When closed, only the toggle button is rendered.
            if (!_open) return;

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "gml");
            builder.AddAttribute(8, "data-compact", "1");
            foreach (var n in Notes)
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                builder.AddAttribute(11, "class", "gml-c");
                builder.AddAttribute(12, "title", n.Where);
                // Each loop pass has its own n, so every button navigates to its own note's place.
                // The sequence numbers repeat for each item, which is how Blazor expects loop
                // bodies to be numbered.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Session.GoTo(n.Place); }));
                builder.AddContent(14, n.Short);
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // The full list uses sequence numbers from 15 onward, so its frames never share numbers
        // with the compact branch.
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "gml");
        foreach (var n in Notes)
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "gml-r");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Session.GoTo(n.Place); }));
            builder.OpenElement(21, "b");
            builder.AddAttribute(22, "class", "gml-w");
            builder.AddContent(23, n.Where);
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n                    ");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "gml-t");
            builder.AddContent(27, n.Note.Text);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n                    ");
            builder.AddMarkupContent(29, "<span class=\"gml-g\">Go to it</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
