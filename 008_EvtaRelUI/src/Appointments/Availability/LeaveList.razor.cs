/*
 * Draws the section from code as a render tree. It renders a heading, then either one row per
 * leave entry or a "none" line, then an always-present note with a button that raises OnForms.
 * Each row is a button that raises OnOpen with that entry's key. The row shows a zone swatch, the
 * label, a start-to-end line and a tag, with wording and tag kind taken from AvailabilityWords.
 * The list only displays and reports clicks, and holds no state of its own.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments.Availability
{
    /// <summary>
    /// The leave coming up, each with its tag. Leave is requested and decided
    /// in Forms, so this list decides nothing and offers no undo.
    /// </summary>
    public class LeaveList : ComponentBase
    {
        [Parameter] public string? SelectKey { get; set; }
        [Parameter] public EventCallback<string> OnOpen { get; set; }
        [Parameter] public EventCallback OnForms { get; set; }
        /// <summary>
        /// Defaults to an empty array, so Count works even before a value is supplied and the empty
        /// branch renders.
        /// </summary>
        [Parameter, EditorRequired] public IReadOnlyList<ApptAbsenceDto> Leave { get; set; } = Array.Empty<ApptAbsenceDto>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "abl-sec");
            builder.AddMarkupContent(2, "<div class=\"abl-sh\"><h3 class=\"abl-st\">Leave</h3></div>");

            // An empty list skips the role="list" container entirely and shows the "none" text
            // instead.
            if (Leave.Count > 0)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "abl-bl");
                builder.AddAttribute(5, "role", "list");

                foreach (var leave in Leave)
                {
                    // Copied into a loop-local so each click handler captures its own row's key
                    // rather than a shared variable.
                    var key = leave.Key;
                    var (tagText, tagKind) = AvailabilityWords.LeaveTag(leave);

                    // Sequence numbers are fixed per source position and repeat on every
                    // iteration, which is how Blazor's diff expects loop bodies to be numbered.
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "abl-row");
                    builder.AddAttribute(8, "role", "listitem");

                    builder.OpenElement(9, "button");
                    builder.AddAttribute(10, "type", "button");
                    builder.AddAttribute(11, "class", "abl-lr");
                    // "1" marks the row whose key equals SelectKey, and "0" marks every other row.
                    builder.AddAttribute(12, "data-on", SelectKey == key ? "1" : "0");
                    builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(key)));

                    builder.OpenElement(14, "span");
                    builder.AddAttribute(15, "class", "abl-bsw");
                    builder.AddAttribute(16, "data-zk", AvailabilityWords.ZoneKey(leave.Zone));
                    builder.AddAttribute(17, "aria-hidden", "true");
                    builder.CloseElement();

                    // Literal whitespace keeps the same spacing between the inline spans as
                    // hand-written markup would.
                    builder.AddMarkupContent(18, "\r\n                        ");

                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "abl-bt");
                    builder.OpenElement(21, "b");
                    builder.AddContent(22, leave.Label);
                    builder.CloseElement();
                    builder.OpenElement(23, "span");
                    builder.AddAttribute(24, "class", "abl-k");
                    builder.AddContent(25, AvailabilityWords.LeaveLine(leave.Start, leave.End));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(26, "\r\n                        ");

                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "abl-tag");
                    builder.AddAttribute(29, "data-t", tagKind);
                    builder.AddContent(30, tagText);
                    builder.CloseElement();

                    // Closes the button first, then the row div, matching the order they were
                    // opened.
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(31, "<span class=\"abl-k abl-none\">No leave coming up.</span>");
            }

            // Rendered whether or not any leave exists, so the route to Forms is always offered.
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "abl-note");
            builder.AddMarkupContent(34, "<span class=\"abl-k\">Leave is requested and decided in Forms. The roster shows it once it is requested.</span>\r\n        ");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "pctl");
            // OnForms is wrapped directly, so the click carries no argument to the parent.
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnForms));
            builder.AddContent(39, "Open Forms");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
