namespace EvtaRel.UI.Manager;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
/// <summary>
/// One number with its reading on the dashboard's account strip or footer (the reporting
/// day's lessons, the next few days, who is behind): a button when it leads somewhere (its
/// card's route, or <see cref="OnOpen"/>), plain when its look is quiet or it leads nowhere,
/// and, while there is no card, its label over a wait (<see cref="Loading"/>) or a note that
/// it is not available. Always in the row, so the summaries keep their place while they
/// arrive; their look and layout sit in the page's stylesheet, shared with the window.
/// </summary>
/// <remarks>
/// <code>
/// &lt;DashFigureCard Card="@lessonsCard" /&gt;
/// &lt;DashFigureCard Card="@nextCard" Wide="true" /&gt;
/// &lt;DashFigureCard Loading="true" /&gt;
/// </code>
/// </remarks>
public class DashFigureCard : ComponentBase
{
    /// <summary>The words shown in the cell while there is no card, so the cell keeps its place.</summary>
    [Parameter]
    public string Label { get; set; } = "";

    /// <summary>The card (where a tap goes, and what the title carries), when there is one.</summary>
    [Parameter]
    public DashCard? Card { get; set; }

    /// <summary>
    /// Shows the card's reading under its number, for the strip's leading card (which has
    /// the room for it: a day and what is planned for it, beside the next figures); the
    /// footer's figures leave it off, the measure's what keeps the whole row on one line.
    /// </summary>
    [Parameter]
    public bool Wide { get; set; }

    /// <summary>Shows the label over a wait while the summary arrives, for a figure that waits on the practice's agreements too.</summary>
    [Parameter]
    public bool Loading { get; set; }

    /// <summary>
    /// Runs where the card's <c>Href</c> would navigate, for the window, which opens the
    /// journal here rather than going there and away from itself. Left out in the main window.
    /// </summary>
    [Parameter]
    public EventCallback OnOpen { get; set; }

    /// <summary>
    /// How the card draws, as the ambient card strip (its card style) sets it: quiet is
    /// plain text with no frame and nothing aria-current (the window: a reading out of the
    /// way of its own surfaces), and on means it is this story's open window (the warm
    /// rest). Unset is the dashboard's framed button; every other rule is shared.
    /// </summary>
    [CascadingParameter(Name = "DashFigureLook")]
    public Looks? Look { get; set; }

    /// <summary>Presses the card: its action, else its route in the browser.</summary>
    private Task Press()
    {
        // A supplied OnOpen wins over the route: with both set, the press runs the callback and
        // never navigates.
        if (OnOpen.HasDelegate)
            return OnOpen.InvokeAsync();
        // With no callback and no Href, a press does nothing; the render step only draws a button
        // when one of the two exists.
        if (Card?.Href is { } href)
            Nav.NavigateTo(href);
        return Task.CompletedTask;
    }

    /// <summary>The card's face: its label, its number and, when wide, its reading.</summary>
    private RenderFragment Body(DashCard card) => __builder =>
    {
        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "dsb-fig-l");
        __builder.AddContent(24, card.Label);
        __builder.CloseElement();
        __builder.AddMarkupContent(25, "\r\n        ");
        __builder.OpenElement(26, "span");
        __builder.AddAttribute(27, "class", "dsb-fig-n");
        __builder.AddContent(28, card.Number);
        __builder.CloseElement();
        // The reading shows only when Wide and non-empty; a null or empty Sub leaves just label
        // and number, so narrow cells keep the row on one line.
        if (Wide && card.Sub is { Length: > 0 } sub)
        {
            __builder.OpenElement(29, "span");
            __builder.AddAttribute(30, "class", "dsb-fig-s");
            // The reading carries a drop mark, so the stylesheet can hide it first when room runs
            // short.
            __builder.AddAttribute(31, "data-drop", "1");
            __builder.AddContent(32, sub);
            __builder.CloseElement();
        }
    };

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (this.Card != null)
        {
            var card = this.Card;

            // A button needs somewhere to go and a look that is not quiet; a quiet look draws
            // plain even with a route or callback, so nothing in the window is pressable here.
            if (!(this.Look?.Quiet ?? false) && (card.Href != null || this.OnOpen.HasDelegate))
            {
                __builder.OpenElement(0, "button");
                __builder.AddAttribute(1, "type", "button");
                __builder.AddAttribute(2, "class", "dsb-fig");
                // A null value leaves the attribute out entirely, so a card without a warning
                // carries no data-warn.
                __builder.AddAttribute(3, "data-warn", card.Warn ? "1" : null);
                // The hover title falls back to the label when the card has none.
                __builder.AddAttribute(4, "title", card.Title ?? card.Label);
                __builder.AddAttribute(5, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, this.Press));
                // aria-current appears only when the look says On; an unset look or On false
                // leaves it off.
                __builder.AddAttribute(6, "aria-current", this.Look?.On == true ? "true" : null);
                __builder.AddContent(7, this.Body(card));
                __builder.CloseElement();
            }
            else
            {
                // The plain cell keeps the same class and warn mark as the button, so both draw
                // alike apart from the frame and the press.
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "dsb-fig");
                __builder.AddAttribute(10, "data-warn", card.Warn ? "1" : null);
                __builder.AddContent(11, this.Body(card));
                __builder.CloseElement();
            }
        }
        else
        {
            // With no card the cell still draws, marked quiet, so the row keeps its shape while
            // figures arrive or when they are withheld.
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "dsb-fig");
            __builder.AddAttribute(14, "data-quiet", "1");
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "dsb-fig-l");
            __builder.AddContent(17, Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n        ");
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "dsb-fig-s");
            // Loading picks the wait note; otherwise a missing card reads as not available, not as
            // a wait.
            __builder.AddContent(21, Loading ? "Reading the figures" : "Not available to you now");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
#pragma warning disable 1591
    [Inject]
    private NavigationManager Nav { get; set; } = null!;
#pragma warning restore 1591

    /// <summary>
    /// How a figure card's button draws (<see cref="Look"/>): <c>Quiet</c> is plain text
    /// with no frame and nothing aria-current (the window: a reading out of the way of
    /// its own surfaces), <c>On</c> is this story's open window (the warm rest).
    /// </summary>
    public sealed record Looks(bool Quiet = false, bool On = false);
}
