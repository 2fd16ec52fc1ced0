/*
 * Draws a team's month as a CSS grid: one header row of day heads, then one row per entry that
 * RosterTeamLayout.Month builds from the people, visits and zones, ending in that row's total
 * hours. Every row, header included, gets the same column template, so the day cells line up. Row
 * keys are matched back to People to pick each row's sub line and to decide whether it is inert.
 * An inert row gets plain spans. Any other row gets buttons that raise OnDay with their cell's
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvtaRel.UI.Appointments.TeamRoster;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Team: a month, every person on a row; a cell per day and the row's total hours at the end.
/// Pressing a day cell raises <see cref="OnDay"/> with that day.
/// </summary>
public class TeamMonth : TeamRoster.TeamLaneBase
{
    /// <summary>
    /// Lower bound of each day column's minmax: a day can widen to 1fr of the free space but never
    /// shrinks below this, so a 31-day month overflows rather than crushing its cells.
    /// </summary>
    private const string DayFloor = "calc(var(--font-size-caption) * 2.15 + 1px)";

    [Parameter] public DateTime Anchor { get; set; }
    [Parameter] public DateTime Today { get; set; }

    /// <summary>Who is looking.</summary>
    [Parameter, EditorRequired] public int Me { get; set; }

    /// <summary>Raised with the day a cell stands for.</summary>
    [Parameter] public EventCallback<DateTime> OnDay { get; set; }

    /// <summary>
    /// What the people on this lane are here <i>as</i>. Null falls back to a context whose now is
    /// <see cref="Today"/>.
    /// </summary>
    [Parameter] public RosterContext Context { get; set; }

    /// <summary>
    /// The row selector matches the data-walk attribute, which only the day buttons of non-inert
    /// rows carry.
    /// </summary>
    protected override object LaneOptions => new { axis = "x", rowSelector = "[data-walk]", clientRowsDraggable = false, payCellsDraggable = false };

    [EditorRequired]
    [Parameter] public IReadOnlyList<ApptPersonDto> People { get; set; } = Array.Empty<ApptPersonDto>();
    [Parameter] public IReadOnlyList<LayoutVisit> Visits { get; set; } = Array.Empty<LayoutVisit>();
    [Parameter] public IReadOnlyList<LayoutZone> Zones { get; set; } = Array.Empty<LayoutZone>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no Context, today's header mark comes from Today.
        var context = Context ?? new RosterContext { Now = Today };
        var people = TeamLanes.People(People);
        var heads = RosterTeamLayout.MonthHeads(Anchor, context.Now.Date);
        var rows = RosterTeamLayout.Month(Anchor, people, Visits, Zones, context);
        // One template for the header and every row: a 200px name column, one column per head,
        // then a 76px hours column; 30 heads give repeat(30,minmax(DayFloor,1fr)).
        var columns = "grid-template-columns:200px repeat(" + heads.Count + ",minmax(" + DayFloor + ",1fr)) 76px";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rtm-month");
        builder.AddElementReferenceCapture(2, r => Root = r);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dh mrow mh");
        builder.AddAttribute(5, "style", columns);
        builder.OpenElement(6, "span");
        builder.AddContent(7, RosterTeamLayout.PeopleLabel(people));
        builder.CloseElement();
        foreach (var head in heads)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "data-we", RosterMarks.On(head.Weekend));
            builder.AddAttribute(10, "data-today", RosterMarks.On(head.Today));
            builder.AddContent(11, head.Weekday);
            builder.AddMarkupContent(12, "<br>");
            builder.AddContent(13, head.Day);
            builder.CloseElement();
        }
        builder.AddMarkupContent(14, "<span>Hours</span>");
        builder.CloseElement();

        foreach (var row in rows)
        {
            // Worked out once per row, this decides the row's data-walk-row, its sub line and
            // whether its cells are buttons or spans.
            var inert = IsInert(row.Key);
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mrow");
            builder.AddAttribute(17, "style", columns);
            builder.AddAttribute(18, "data-walk-row", inert ? null : row.Key);
            // Keying on row.Key lets Blazor match rows across renders by person rather than by
            // position.
            builder.SetKey(row.Key);

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "who");
            builder.AddAttribute(21, "data-open", row.OpenSeats ? "1" : null);
            builder.AddAttribute(22, "data-inert", inert ? "1" : null);
            builder.OpenElement(23, "b");
            builder.AddContent(24, row.Name);
            builder.CloseElement();
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "k");
            // An inert row shows its reason, and falls back to the layout's own sub line when
            // InertReason gives null for a missing or empty reason.
            builder.AddContent(27, inert ? InertReason(row.Key) ?? row.Sub : Sub(row));
            builder.CloseElement();
            builder.CloseElement();

            foreach (var cell in row.Cells)
            {
                // Inert cells are bare spans with no data-walk and no click handler, and data-n is
                // forced to "0" whatever the cell holds.
                if (inert)
                {
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "class", "hcl");
                    builder.AddAttribute(30, "data-we", RosterMarks.On(cell.Weekend));
                    builder.AddAttribute(31, "data-n", "0");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(32, "button");
                    builder.AddAttribute(33, "type", "button");
                    builder.AddAttribute(34, "class", "hcl");
                    builder.AddAttribute(35, "data-walk");
                    builder.AddAttribute(36, "data-we", RosterMarks.On(cell.Weekend));
                    // data-n is on only for a cell that isn't zero.
                    builder.AddAttribute(37, "data-n", RosterMarks.On(!cell.Zero));
                    builder.AddAttribute(38, "data-al", cell.MarkKey);
                    builder.AddAttribute(39, "title", cell.Tip);
                    builder.AddAttribute(40, "aria-label", row.Name + " · " + cell.Tip);
                    // The foreach variable is fresh on each pass, so each button's lambda raises
                    // its own cell's Date.
                    builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDay.InvokeAsync(cell.Date)));
                    builder.AddContent(42, cell.Label);
                    builder.CloseElement();
                }
            }

            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "tot");
            builder.AddContent(45, row.Total);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Null for a row that is not one of <see cref="People"/>.</summary>
    ApptPersonDto PersonOf(string rowKey) => People.FirstOrDefault(x => TeamLanes.RowKey(x.Id) == rowKey);

    /// <summary>
    /// A person's row reads its sub line through <see cref="TeamLanes.Sub"/>, which also knows who is
    /// looking; any other row keeps its own.
    /// </summary>
    string Sub(RosterTeamLayout.MonthRow r)
    {
        // Rows whose key matches no person's TeamLanes.RowKey keep the sub line the layout gave
        // them.
        var p = PersonOf(r.Key);
        return p is null ? r.Sub : TeamLanes.Sub(r.Sub, p.Id, p.IsClient, Me);
    }

    bool IsInert(string rowKey)
    {
        var p = PersonOf(rowKey);
        // A row with no matching person is never inert.
        return p is not null && p.Inert;
    }

    /// <summary>
    /// Why a person's row cannot be walked to, where <see cref="ApptPersonDto.InertReason"/> names it.
    /// </summary>
    string InertReason(string rowKey)
    {
        var r = PersonOf(rowKey)?.InertReason;
        // An empty reason is turned into null, so the caller's ?? can fall back to the row's sub
        // line.
        return r is { Length: > 0 } ? r : null;
    }
}
