/*
 * Draws a shift's check-ins as one toggle bar, and the component draws nothing at all when
 * ShiftRoutines.Line returns null. Every text it shows comes from the ShiftRoutines helpers, so
 * this class only decides the layout and what is open. Two flags drive it. _open is seeded once
 * from Open and then flipped by the bar button. _doneOpen is flipped by a fold button that appears
 * only when missed and done rows both exist. Each row is drawn by the static Row fragment.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The shift's required check-ins, as one expandable bar. Opened, the missed
/// checks come first, and the done ones fold behind a line of their own.
/// </summary>
public class ShiftRoutineList : ComponentBase
{
    [Parameter, EditorRequired]
    public IReadOnlyCollection<ApptShiftRoutineDto> Checks { get; set; } = [];

    /// <summary>
    /// Current expanded state of the bar. After the first parameter set, only the bar's click
    /// handler changes it.
    /// </summary>
    private bool _open;

    /// <summary>Whether the bar starts expanded. Only the first value is taken in.</summary>
    [Parameter]
    public bool Open { get; set; }

    /// <summary>
    /// Starts false, so done rows stay folded until the fold button is clicked. It has no effect
    /// when nothing was missed, because then the done rows always show.
    /// </summary>
    private bool _doneOpen;

    /// <summary>
    /// Whether Open has been taken in. After that the bar is the worker's to
    /// open and close, and later parameter sets leave it alone.
    /// </summary>
    private bool _seeded;

    /// <summary>
    /// Gives each instance its own id, so two lists on one page never share the target of
    /// aria-controls. It takes 8 hex characters of a fresh Guid.
    /// </summary>
    private readonly string _id = "srl-" + Guid.NewGuid().ToString("N")[..8];

    protected override void OnParametersSet()
    {
        if (!_seeded)
        {
            _open = Open;
            _seeded = true;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Without a summary line the whole component renders empty, not just a closed bar.
        if (ShiftRoutines.Line(Checks) is not { } line) return;

        var rows = ShiftRoutines.Rows(Checks);
        // The rows are split once per render: missed rows lead, and done rows follow or fold.
        var missed = rows.Where(r => r.Missed).ToList();
        var done = rows.Where(r => !r.Missed).ToList();

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "srl");
        __builder.AddAttribute(2, "data-t", ShiftRoutines.Tone(Checks));

        __builder.OpenElement(3, "button");
        __builder.AddAttribute(4, "type", "button");
        __builder.AddAttribute(5, "class", "srl-line");
        __builder.AddAttribute(6, "aria-expanded", Ar(_open));
        // Points at the rows div, which exists only while _open is true.
        __builder.AddAttribute(7, "aria-controls", _id);
        __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = !_open; }));
        // Stops the click here so that an enclosing element's own onclick does not also fire.
        __builder.AddEventStopPropagationAttribute(9, "onclick", true);
        __builder.AddMarkupContent(10, "<span class=\"srl-car\" aria-hidden=\"true\">▸</span> ");
        __builder.OpenElement(11, "span");
        __builder.AddAttribute(12, "class", "srl-g");
        __builder.AddAttribute(13, "aria-hidden", "true");
        __builder.AddContent(14, ShiftRoutines.Glyph(Checks));
        __builder.CloseElement();
        __builder.AddMarkupContent(15, " ");
        __builder.OpenElement(16, "span");
        __builder.AddContent(17, line);
        __builder.CloseElement();
        __builder.CloseElement();

        if (_open)
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "srl-rows");
            __builder.AddAttribute(20, "id", _id);

            // A null Reasons draws no note above the rows.
            if (ShiftRoutines.Reasons(Checks) is { } reasons)
            {
                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "srl-k");
                __builder.AddContent(23, reasons);
                __builder.CloseElement();
            }

            foreach (var row in missed)
                __builder.AddContent(24, Row(row));

            // The fold appears only when there is both something to hide and something ahead of
            // it. With 2 missed and 3 done, the 2 missed rows show, then the fold. With 0 missed
            // and 3 done, the done rows show directly and there is no fold. With 2 missed and 0
            // done, there is no fold either.
            if (done.Count > 0 && missed.Count > 0)
            {
                var (head, names) = ShiftRoutines.DoneFold(rows);
                __builder.OpenElement(25, "button");
                __builder.AddAttribute(26, "type", "button");
                __builder.AddAttribute(27, "class", "srl-fold");
                __builder.AddAttribute(28, "aria-expanded", Ar(_doneOpen));
                __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _doneOpen = !_doneOpen; }));
                __builder.AddEventStopPropagationAttribute(30, "onclick", true);
                __builder.AddMarkupContent(31, "<span class=\"srl-car\" aria-hidden=\"true\">▸</span> ");
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "srl-fh");
                __builder.AddContent(34, head);
                __builder.CloseElement();
                // The names summarise the hidden rows. They are dropped once those rows are listed
                // below.
                if (!_doneOpen)
                {
                    __builder.OpenElement(35, "span");
                    __builder.AddAttribute(36, "class", "srl-names");
                    __builder.AddContent(37, names);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            // Done rows show either because nothing was missed, so no fold exists to open, or
            // because the fold was opened.
            if (missed.Count == 0 || _doneOpen)
            {
                foreach (var row in done)
                    __builder.AddContent(38, Row(row));
            }

            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Blazor renders a bool attribute as bare or absent, but aria-expanded needs the explicit
    /// string "true" or "false".
    /// </summary>
    private static string Ar(bool on) { return on ? "true" : "false"; }

    /// <summary>
    /// This is a separate fragment with its own sequence numbers starting at 0, so it cannot clash
    /// with the outer builder. State goes on both the row and its mark, so styles can target either
    /// one.
    /// </summary>
    private static RenderFragment Row(ShiftRoutineRow r) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "srl-row");
        __builder.AddAttribute(2, "data-st", r.State);
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "srl-mk");
        __builder.AddAttribute(5, "data-st", r.State);
        __builder.OpenElement(6, "span");
        __builder.AddAttribute(7, "aria-hidden", "true");
        __builder.AddContent(8, r.Mark);
        __builder.CloseElement();
        __builder.AddContent(9, r.StateWords);
        __builder.CloseElement();
        __builder.AddMarkupContent(10, " ");
        __builder.OpenElement(11, "span");
        __builder.AddAttribute(12, "class", "rtp");
        // A null value leaves the attribute out, so data-must appears only on rows that must be
        // done. The same holds for data-w, which appears only on missed rows.
        __builder.AddAttribute(13, "data-must", r.Must ? "1" : null);
        __builder.AddContent(14, r.Priority);
        __builder.CloseElement();
        __builder.AddMarkupContent(15, " ");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "srl-n");
        __builder.AddContent(18, r.Name);
        __builder.CloseElement();
        __builder.AddMarkupContent(19, " ");
        __builder.OpenElement(20, "span");
        __builder.AddAttribute(21, "class", "srl-t");
        __builder.AddContent(22, r.Window);
        __builder.CloseElement();
        if (r.Why is { } why)
        {
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "srl-why");
            __builder.AddAttribute(25, "data-w", r.Missed ? "1" : null);
            __builder.AddContent(26, why);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };
}
