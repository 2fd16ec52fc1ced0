/*
 * Draws a read-only weekly timetable of recurring blocks, with one header label and one column per
 * day in MondayFirst order and a time gutter whose labels are positioned by percentage.
 * AvailabilityWeekGrid turns Weekly into positioned bars per day, using ZoneOf to classify each
 * block against Reasons. Clicking a bar re-finds its block by series id and raises OnSelect, and a
 * legend follows the grid only when ApartLegend returns text.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Availability;

public class AvailabilityWeek : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public IReadOnlyList<ApptWeeklyBlockDto> Weekly { get; set; } = Array.Empty<ApptWeeklyBlockDto>();

    [Parameter]
    public IReadOnlyList<ApptBlockReasonDto> Reasons { get; set; } = Array.Empty<ApptBlockReasonDto>();

    [Parameter]
    public int? SelectedSeriesId { get; set; }

    [Parameter]
    public EventCallback<ApptWeeklyBlockDto> OnSelect { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abl-wg");
        // The grid is hidden from assistive technology, and the bars below also use tabindex -1,
        // keeping them out of the tab order.
        builder.AddAttribute(2, "aria-hidden", "true");
        // An empty leading cell precedes the day labels, just as the gutter precedes the day
        // columns.
        builder.AddMarkupContent(3, "<span></span>");

        foreach (var day in AvailabilityTime.MondayFirst)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "abl-wd0");
            builder.AddContent(6, AvailabilityTime.Short(day));
            builder.CloseElement();
        }

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "abl-wgut");
        foreach (var (label, top) in AvailabilityWeekGrid.Gutter)
        {
            builder.OpenElement(9, "span");
            // Pct turns a top of 12.5 into "top:12.5%".
            builder.AddAttribute(10, "style", "top:" + Pct(top));
            builder.AddContent(11, label);
            builder.CloseElement();
        }
        builder.CloseElement();

        foreach (var day in AvailabilityTime.MondayFirst)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "abl-wc");
            foreach (var bar in AvailabilityWeekGrid.On(day, Weekly, ZoneOf))
            {
                // The click lambda captures only this id; SelectAsync looks the block up again in
                // Weekly when the click happens.
                var seriesId = bar.SeriesId;
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", "abl-wb");
                builder.AddAttribute(17, "tabindex", "-1");
                builder.AddAttribute(18, "data-zk", bar.ZoneKey);
                // Compares by series id, so every bar of the selected series is marked on every
                // day it appears; a null SelectedSeriesId marks none.
                builder.AddAttribute(19, "data-on", SelectedSeriesId == seriesId ? "1" : "0");
                // A null value makes Blazor omit the attribute, so it appears only for blocks more
                // than one week apart.
                builder.AddAttribute(20, "data-apart", bar.WeeksApart > 1 ? "1" : null);
                builder.AddAttribute(21, "style", "top:" + Pct(bar.TopPercent) + ";height:" + Pct(bar.HeightPercent));
                builder.AddAttribute(22, "title", bar.Tip);
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the handler completes.
                builder.AddAttribute(23, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(seriesId)));
                builder.AddContent(24, bar.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();

        // The legend sits after the grid element, outside it.
        var legend = AvailabilityWeekGrid.ApartLegend(Weekly);
        if (legend != null)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "abl-k abl-wgl");
            builder.AddAttribute(27, "aria-hidden", "true");
            builder.AddMarkupContent(28, "<span class=\"abl-wgk\"></span>");
            builder.AddContent(29, legend);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Classification is delegated to AvailabilityWords.WeeklyZone with the current Reasons and a
    /// fixed false flag.
    /// </summary>
    private AbsenceZone ZoneOf(ApptWeeklyBlockDto b) => AvailabilityWords.WeeklyZone(b, Reasons, false);

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator for CSS, and "0.###" keeps at most
    /// three decimals, dropping trailing zeros, so 33.33333 becomes "33.333%" and 50.0 becomes
    /// "50%".
    /// </summary>
    private static string Pct(double value) =>
        value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + "%";

    private Task SelectAsync(int seriesId)
    {
        var block = Weekly.FirstOrDefault(w => w.SeriesId == seriesId);
        // If no block in Weekly has that series id, the click completes without raising OnSelect.
        return block == null ? Task.CompletedTask : OnSelect.InvokeAsync(block);
    }
}
