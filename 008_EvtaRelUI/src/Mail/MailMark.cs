/*
 * Draws one fixed SVG per Key in a 36 by 36 box. Each case writes its shapes as a single markup
 * string, and the classes on the shapes leave stroke and fill to the stylesheet. An unknown or
 * empty Key draws an empty svg.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The drawn mark beside a message or a thread. It is a line down the margin with a sign on it,
/// and <see cref="Key"/> chooses the sign: day, person, tie, open, new or pending. The mark is
/// hidden from the screen reader.
/// </summary>
public class MailMark : ComponentBase
{
    [Parameter, EditorRequired] public string Key { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // aria-hidden and focusable false keep the mark out of reading and out of the tab order.
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", "ml-mark");
        builder.AddAttribute(2, "viewBox", "0 0 36 36");
        builder.AddAttribute(3, "aria-hidden", "true");
        builder.AddAttribute(4, "focusable", "false");
        // Each case has its own sequence number, so a change of Key replaces the markup whole.
        switch (Key)
        {
            case "day":
                builder.AddMarkupContent(5,
                    "<path class=\"ml-mark-ln\" d=\"M18 2V34\"></path>\n" +
                    "<circle class=\"ml-mark-ring\" cx=\"18\" cy=\"18\" r=\"4.5\"></circle>");
                break;
            case "person":
                builder.AddMarkupContent(6,
                    "<path class=\"ml-mark-ln\" d=\"M18 2V34\"></path>\n" +
                    "<circle class=\"ml-mark-av\" cx=\"18\" cy=\"18\" r=\"5.5\"></circle>");
                break;
            // The line sits at x 24 with circles at y 7, 18 and 29. One path bends from x 18 round
            // to x 8 and back, joining the top and bottom circles, and a straight stroke reaches
            // the middle one.
            case "tie":
                builder.AddMarkupContent(7,
                    "<path class=\"ml-mark-ln\" d=\"M24 2V34\"></path>\n" +
                    "<circle class=\"ml-mark-av\" cx=\"24\" cy=\"7\" r=\"5\"></circle>\n" +
                    "<circle class=\"ml-mark-av\" cx=\"24\" cy=\"18\" r=\"5\"></circle>\n" +
                    "<circle class=\"ml-mark-av\" cx=\"24\" cy=\"29\" r=\"5\"></circle>\n" +
                    "<path class=\"ml-mark-tie\" d=\"M18 7H12a4 4 0 0 0-4 4V25a4 4 0 0 0 4 4H18\"></path>\n" +
                    "<path class=\"ml-mark-tie\" d=\"M8 18H18\"></path>");
                break;
            case "open":
                builder.AddMarkupContent(8,
                    "<path class=\"ml-mark-ln\" d=\"M24 2V34\"></path>\n" +
                    "<circle class=\"ml-mark-av\" cx=\"24\" cy=\"11\" r=\"6\"></circle>\n" +
                    "<path class=\"ml-mark-tie\" d=\"M16 11H12a4 4 0 0 0-4 4V24\"></path>");
                break;
            // The line is plain above the dot at y 16 and takes the hot class below it.
            case "new":
                builder.AddMarkupContent(9,
                    "<path class=\"ml-mark-ln\" d=\"M18 2V16\"></path>\n" +
                    "<path class=\"ml-mark-hot\" d=\"M18 16V34\"></path>\n" +
                    "<circle class=\"ml-mark-dot\" cx=\"18\" cy=\"16\" r=\"6\"></circle>");
                break;
            // A plain stroke down to 10, a dotted one from 11 to 20, and a ring centred at 27.
            case "pending":
                builder.AddMarkupContent(10,
                    "<path class=\"ml-mark-ln\" d=\"M18 2V10\"></path>\n" +
                    "<path class=\"ml-mark-dots\" d=\"M18 11V20\"></path>\n" +
                    "<circle class=\"ml-mark-dring\" cx=\"18\" cy=\"27\" r=\"6.5\"></circle>");
                break;
        }
        // The svg is closed on every path, including an unknown Key.
        builder.CloseElement();
    }
}
