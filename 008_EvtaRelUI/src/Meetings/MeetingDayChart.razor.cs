/*
 * Draws one meeting's day as a Blazor component with bars laid on a shared clock. Every piece
 * comes from the DayChart that MeetingRosterRules.Day builds from the three parameters: shift
 * bars, the meeting bar, optional drive bars, overlaps and hour marks. BuildRenderTree turns each
 * bar's Left and Width into inline CSS percentages, so the placement maths stays in the rules
 * class. The same Words text is used as the picture's accessible name and as the visible caption
 * below it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client.Meetings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Meetings
{
    /// <summary>
    /// The picture of one meeting's Day. One bar per shift and one for the meeting, on
    /// the same clock, in the workplace's own time.
    /// <para/>
    /// The rules are in <see cref="MeetingRosterRules"/>. The words the picture carries
    /// are there too, so that the screen reader's reading and these bars are the same
    /// statement of the same line.
    /// </summary>
    public class MeetingDayChart : ComponentBase
    {
        /// <summary>Everyone this meeting leaves the line short of, and by how long.</summary>
        [Parameter, EditorRequired]
        public IReadOnlyList<MeetingAffectedRowDto> Rows { get; set; } = Array.Empty<MeetingAffectedRowDto>();

        /// <summary>When the meeting begins, in the workplace's own time.</summary>
        [Parameter, EditorRequired]
        public DateTime MeetingStart { get; set; }

        /// <summary>When it ends.</summary>
        [Parameter, EditorRequired]
        public DateTime MeetingEnd { get; set; }

        /// <summary>
        /// Each read calls MeetingRosterRules.Day again with the current parameters, so one render
        /// builds the chart once per use of Chart.
        /// </summary>
        private MeetingRosterRules.DayChart Chart =>
            MeetingRosterRules.Day(Rows, MeetingStart, MeetingEnd);

        /// <summary>
        /// The invariant culture keeps the decimal point a dot, as CSS needs, whatever the user's
        /// locale. "0.##" drops trailing zeros: 50 gives "50%" and 33.3333 gives "33.33%".
        /// </summary>
        private static string Pct(double v) => v.ToString("0.##", CultureInfo.InvariantCulture) + "%";

        /// <summary>
        /// Left and Width are percentages of the track. A bar with Left 25 and Width 12.5 gets
        /// "left:25%;width:12.5%".
        /// </summary>
        private static string Place(MeetingRosterRules.OverlapBar b) =>
            "left:" + Pct(b.Left) + ";width:" + Pct(b.Width);

        /// <summary>
        /// Formats a time as a 12-hour clock with a lowercased marker, so 14:30 becomes "2:30pm"
        /// and 9:05 becomes "9:05am".
        /// </summary>
        private static string Time(DateTime t) => t.ToString("h:mmtt", CultureInfo.InvariantCulture).ToLowerInvariant();

        /// <summary>
        /// Hover text for a bar, such as "9:00am to 10:30am", taken from the bar's own Start and
        /// End.
        /// </summary>
        private static string Span(MeetingRosterRules.OverlapBar b) => Time(b.Start) + " to " + Time(b.End);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position for Blazor's diff. Inside a loop,
            // each pass reuses the same numbers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-ov");
            builder.AddAttribute(2, "role", "img");
            // Chart.Words is the name a screen reader announces for the whole picture.
            builder.AddAttribute(3, "aria-label", Chart.Words);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "mt-ovrows");
            // The bars are hidden from assistive technology, so the description is read only from
            // the label and is not repeated bar by bar.
            builder.AddAttribute(6, "aria-hidden", "true");

            // One labelled track per shift.
            foreach (var shift in Chart.Shifts)
            {
                // Each row is a label span followed by a track span. The meeting, overlap and
                // clock rows keep that same pairing below.
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "mt-ovl");
                builder.AddContent(9, MeetingRosterRules.CallGroup(shift.Row));
                builder.CloseElement();
                builder.AddMarkupContent(10, "\r\n            ");

                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "mt-ovt");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "mt-ovb");
                builder.AddAttribute(15, "data-k", "shift");
                builder.AddAttribute(16, "style", Place(shift.Bar));
                builder.AddAttribute(17, "title", Span(shift.Bar));
                builder.AddContent(18, "Shift");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The meeting's own track, with the drives either side of it.
            builder.AddMarkupContent(19, "<span class=\"mt-ovl\">The meeting</span>\r\n        ");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "mt-ovt");

            // A missing drive leaves no bar, so the meeting bar starts the track.
            var driveTo = Chart.DriveTo;
            if (driveTo is not null)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "mt-ovb");
                builder.AddAttribute(24, "data-k", "drive");
                builder.AddAttribute(25, "style", Place(driveTo));
                builder.AddAttribute(26, "title", "The drive to the meeting, " + Span(driveTo));
                builder.CloseElement();
            }

            // The meeting bar is always drawn, between the two optional drives.
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "mt-ovb");
            builder.AddAttribute(29, "data-k", "meet");
            builder.AddAttribute(30, "style", Place(Chart.Meeting));
            builder.AddAttribute(31, "title", Span(Chart.Meeting));
            builder.AddContent(32, "Meeting");
            builder.CloseElement();

            var driveFrom = Chart.DriveFrom;
            if (driveFrom is not null)
            {
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "mt-ovb");
                builder.AddAttribute(35, "data-k", "drive");
                builder.AddAttribute(36, "style", Place(driveFrom));
                builder.AddAttribute(37, "title", "The drive back, " + Span(driveFrom));
                builder.CloseElement();
            }

            builder.CloseElement();

            // Where the shifts and the meeting collide.
            if (Chart.Shifts.Any(s => s.Over is not null))
            {
                // This row appears only when at least one shift overlaps the meeting. It gets one
                // mark per overlapping shift.
                builder.AddMarkupContent(38, "<span class=\"mt-ovl\">In the way</span>\r\n            ");
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "mt-ovt");

                foreach (var shift in Chart.Shifts)
                {
                    var over = shift.Over;
                    // Shifts that do not overlap the meeting leave no mark, but the other marks
                    // keep their own positions.
                    if (over is null)
                    {
                        continue;
                    }

                    // The duration comes from the overlap's End minus its Start, formatted by
                    // MeetingRosterRules.Length.
                    var length = MeetingRosterRules.Length(over.End - over.Start);
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "mt-ovx");
                    builder.AddAttribute(43, "style", Place(over));
                    builder.AddAttribute(44, "title", $"{MeetingRosterRules.CallGroup(shift.Row)}, {Span(over)}, {length}");
                    // The length is printed inside the mark only when the mark spans at least 22
                    // percent of the track. A mark with Width 15 shows no text, but its title
                    // still carries the length.
                    builder.AddContent(45, over.Width >= 22d ? length : null);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // The clock along the bottom.
            builder.AddMarkupContent(46, "<span></span>\r\n        ");
            // The empty span before this stands in the label position, so the hour marks sit under
            // the tracks.
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "mt-ovh");

            foreach (var hour in Chart.Hours)
            {
                builder.OpenElement(49, "span");
                // Each hour label is placed only by its left offset, in percent of the same track
                // width as the bars.
                builder.AddAttribute(50, "style", "left:" + Pct(hour.Left));
                builder.AddContent(51, hour.Label);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(52, "\r\n    ");
            // A visible caption carrying the same Words as the aria-label, so the spoken and
            // printed descriptions match.
            builder.OpenElement(53, "p");
            builder.AddAttribute(54, "class", "mt-ovw");
            builder.AddContent(55, Chart.Words);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
