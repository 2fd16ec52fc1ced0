/*
 * Renders the visit's routines section from Detail.Routines: a header with a summary, then each
 * routine window with its item rows, then a fixed note. For a leader, it adds a button that opens
 * the client's whole day. Each row's display values come from DetailRoutines.Row, so this
 * component only places them into markup. On click, WholeDay first asks the cascading RosterDayAsk
 * whether it can show that day in place, and otherwise navigates to the roster page.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The visit's routines, grouped by the routine window each belongs to.
/// Only the routines whose window this shift overlaps are listed. A
/// leader also gets a link to the client's whole day on their roster.
/// </summary>
#pragma warning disable CS0618
public partial class VisitRoutines : ComponentBase
{
    /// <summary>The shift's visit or group.</summary>
    [Parameter, EditorRequired]
    public ApptShiftDetailDto Detail { get; set; } = default!;

    /// <summary>
    /// The centre's answers about the viewer. Only a leader is offered
    /// the link to the client's whole day.
    /// </summary>
    [Parameter]
    public ApptCentreDto? Centre { get; set; }

    /// <summary>
    /// The roster board's answer whether it can show a client's day in
    /// place. Absent, the link goes to the roster page.
    /// </summary>
    [CascadingParameter]
    public RosterDayAsk? DayAsk { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals, one per source position, so Blazor's diff can match
    /// elements between renders; renumbering them changes how updates are matched.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // When the visit carries no routines object, the component renders nothing at all, not
        // even the heading.
        if (Detail.Routines is { } routines)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "avd-sec");
            __builder.OpenElement(2, "h3");
            __builder.AddAttribute(3, "class", "avd-sh");
            __builder.AddContent(4, "Routines");
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "avd-shr");
            // Blazor leaves out an attribute whose value is null, so data-w exists only while Warn
            // is true, and CSS can select on its presence.
            __builder.AddAttribute(7, "data-w", routines.Warn ? "1" : null);
            __builder.AddContent(8, routines.Summary);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n        ");
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "avd-rts");

            foreach (var window in routines.Windows)
            {
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "avd-rtw");
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "class", "avd-wn");
                // The window's label comes from DetailRoutines.Window; this component does no
                // formatting of its own.
                __builder.AddContent(16, DetailRoutines.Window(window));
                __builder.CloseElement();

                foreach (var item in window.Items)
                {
                    // Row is computed once per item, and its fields feed every cell below, so all
                    // the cells of one row agree.
                    var row = DetailRoutines.Row(item);

                    __builder.OpenElement(17, "div");
                    __builder.AddAttribute(18, "class", "avd-rr");
                    // State goes out unchanged as data-st, so the row's styling depends on
                    // whatever values Row produces.
                    __builder.AddAttribute(19, "data-st", row.State);
                    __builder.OpenElement(20, "span");
                    __builder.AddAttribute(21, "class", "avd-rg");
                    __builder.OpenElement(22, "span");
                    // The mark is hidden from screen readers; only the optional Words span below
                    // gives them the state in text.
                    __builder.AddAttribute(23, "aria-hidden", "true");
                    __builder.AddContent(24, row.Mark);
                    __builder.CloseElement();

                    // When Words is null, the row has only the visual mark, and no screen-reader
                    // prefix or ": " separator is emitted.
                    if (row.Words is { } words)
                    {
                        __builder.OpenElement(25, "span");
                        __builder.AddAttribute(26, "class", "avd-sr");
                        __builder.AddContent(27, words);
                        __builder.AddContent(28, ": ");
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                    __builder.AddMarkupContent(29, "\r\n                            ");
                    __builder.OpenElement(30, "span");
                    __builder.AddAttribute(31, "class", "rtp");
                    // data-must appears only for required routines, in the same way as data-w
                    // above.
                    __builder.AddAttribute(32, "data-must", row.Must ? "1" : null);
                    __builder.AddContent(33, row.Priority);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(34, "\r\n                            ");
                    __builder.OpenElement(35, "span");
                    __builder.AddAttribute(36, "class", "avd-rn");
                    __builder.AddContent(37, row.Name);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n                            ");
                    __builder.OpenElement(39, "span");
                    __builder.AddAttribute(40, "class", "avd-rt");
                    __builder.AddContent(41, row.Time);
                    __builder.CloseElement();

                    // The "by" cell is left out completely when null, so rows can have different
                    // numbers of cells.
                    if (row.By is { } by)
                    {
                        __builder.OpenElement(42, "span");
                        __builder.AddAttribute(43, "class", "avd-rb");
                        __builder.AddContent(44, by);
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(45, "\r\n        ");
            // This caption is static markup and is emitted whenever the section renders, even when
            // there are no windows.
            __builder.AddMarkupContent(46, "<span class=\"avd-k\">Only the routines whose window this shift overlaps.</span>");

            // The link needs all three conditions: the routines name a client, Centre is present
            // and its viewer is a leader (a null Centre counts as not a leader), and that client
            // appears on the card. If any one fails, there is no button.
            if (routines.ClientId is { } clientId && (Centre?.Viewer.IsLeader ?? false)
                && Detail.Card.Clients.FirstOrDefault(c => c.ClientId == clientId) is { } client)
            {
                __builder.OpenElement(47, "button");
                __builder.AddAttribute(48, "type", "button");
                __builder.AddAttribute(49, "class", "avd-link");
                // clientId is captured at render time, but Detail.Card.Start is read only when the
                // click happens, so it uses the Detail parameter current at that moment.
                __builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WholeDay(clientId, Detail.Card.Start)));
                // The button text is DetailWords.First of the matched client's name, followed by
                // the fixed suffix.
                __builder.AddContent(51, DetailWords.First(client.ClientName));
                __builder.AddMarkupContent(52, "'s whole day on their roster →");
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }

    /// <summary>
    /// In-place display is preferred. Navigation happens only when there is no cascading
    /// RosterDayAsk or it declines this client and day.
    /// </summary>
    private void WholeDay(int clientId, DateTime day)
    {
        // Answers gets the full start value, but Show gets only its date part, so the time of day
        // is dropped. The return keeps navigation from also running.
        if (DayAsk is { } ask && ask.Answers(clientId, day))
        { ask.Show(day.Date); return; }
        Nav.NavigateTo(RosterLinks.Profile(clientId, day));
    }

    [Inject] private NavigationManager Nav { get; set; } = default!;
}
