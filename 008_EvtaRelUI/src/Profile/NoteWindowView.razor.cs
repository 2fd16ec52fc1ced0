/*
 * Renders a note record inside a separate window host, building the markup by hand with fixed
 * sequence numbers. The top band shows the person with a muted 30px avatar, a name and a line. The
 * body shows the note's kind, category, title, record id, a row of label and value facts, and the
 * body text. The foot always offers a dock button, and offers an edit button only when the note
 * can be changed. Both buttons go through Send, which passes a route built by the record to the
 * injected popout hub and then closes the window.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Profile;

/// <summary>The body of a note popped out into its own window: a person flag, then the note spread over
/// the whole window, and a foot that docks it back or opens it for editing in the main window.</summary>
public class NoteWindowView : ComponentBase
{
    /// <summary>
    /// Supplies everything painted here (person name and line, the note, its facts) and the Route
    /// method that Send uses; it is read without null checks, so it must be set before the first
    /// render.
    /// </summary>
    [Parameter, EditorRequired] public NoteWindowRecord Record { get; set; } = default!;
    /// <summary>
    /// The host that Send closes once the route has been handed to the hub.
    /// </summary>
    [Parameter, EditorRequired] public IWindowHost Window { get; set; } = default!;

    /// <summary>
    /// The channel by which this window asks the main window to navigate.
    /// </summary>
    [Inject] private RecordPopoutHub Hub { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal and fixed so Blazor's diff can match frames between
        // renders; a new element needs its own unused numbers, not a renumbering of the existing
        // ones.
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "nwin");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "nwin-person");
        builder.OpenComponent<DsAvatar>(4);
        builder.AddComponentParameter(5, "Name", Record.PersonName);
        builder.AddComponentParameter(6, "Size", 30);
        builder.AddComponentParameter(7, "Muted", true);
        builder.CloseComponent();
        // These whitespace runs sit between inline elements and reproduce the template's spacing;
        // removing them can close the visible gaps between spans.
        builder.AddMarkupContent(8, "\n        ");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "nwin-who");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "nwin-name");
        builder.AddContent(13, Record.PersonName);
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n            ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "nwin-line");
        builder.AddContent(17, Record.PersonLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n\n    ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "nwin-body");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "nwin-col");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "nwin-head");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "nwin-kind");
        builder.AddMarkupContent(27, "<span class=\"nwin-kind-l\">Note</span>\n                    ");
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "nfeed-cat");
        builder.AddContent(30, Record.Note.CategoryName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n                ");
        builder.OpenElement(32, "h1");
        builder.AddAttribute(33, "class", "nwin-title");
        builder.AddContent(34, Record.Note.Title);
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n                ");
        builder.OpenComponent<DsRecordId>(36);
        builder.AddComponentParameter(37, "Kind", "Note");
        builder.AddComponentParameter(38, "Id", (object)Record.Note.Id);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n            ");
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "nwin-facts");
        // Each fact is a (label, value) pair, and every pass reuses sequences 42 to 49, as Blazor
        // expects inside a loop; with no facts, the facts div still renders but empty.
        foreach (var (label, value) in Record.Facts)
        {
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "nwin-fact");
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "nwin-fact-k");
            builder.AddContent(46, label);
            builder.CloseElement();
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "nwin-fact-v");
            builder.AddContent(49, value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(50, "\n            ");
        builder.OpenElement(51, "p");
        builder.AddAttribute(52, "class", "nwin-text");
        builder.AddContent(53, Record.Note.Body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n\n    ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "nwin-foot");
        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "type", "button");
        builder.AddAttribute(59, "class", "nwin-dock");
        builder.AddAttribute(60, "title", "Put this record back in the main window");
        // Docking sends the non-edit route, so the main window shows the record rather than
        // opening its editor.
        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Send(false)));
        builder.AddContent(62, "Dock back");
        builder.CloseElement();
        builder.AddMarkupContent(63, "\n        <span class=\"nwin-gap\"></span>");
        // The edit button is added only when the note reports it can change; otherwise the foot
        // holds just the dock button and the gap span.
        if (Record.Note.CanChange)
        {
            builder.OpenElement(64, "button");
            builder.AddAttribute(65, "type", "button");
            builder.AddAttribute(66, "class", "nwin-edit");
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Send(true)));
            builder.AddContent(68, "Edit note");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>Asks the main window to take over, then closes this one.</summary>
    private void Send(bool edit)
    {
        // The route goes to the hub before Close, so the hand-off is made while this component
        // still holds its record and hub.
        Hub.RequestNavigate(Record.Route(edit));
        Window.Close();
    }
}
