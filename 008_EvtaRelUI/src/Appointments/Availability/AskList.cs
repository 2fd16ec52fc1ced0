/*
 * Lists the availability asks still pending and gives each row the actions its flags allow:
 * approve and decline for someone who can decide, take back for the one who asked. The parent owns
 * the data and the outcome: it passes the asks and the keys of the selected, busy and failed rows,
 * and receives approvals, declines and withdrawals through the callbacks. The only state kept here
 * is which ask has its decline reason open and the text typed into it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Entities.Tenant.Roster;

namespace EvtaRel.UI.Appointments.Availability
{
    /// <summary>
    /// The asks to change availability: each with who asked and what, approved or declined by a
    /// leader who may decide it, or taken back by the one who asked while it waits.
    /// </summary>
    public class AskList : ComponentBase
    {
        [Parameter, EditorRequired] public IReadOnlyList<ApptAvailabilityRequestDto> Requests { get; set; } = Array.Empty<ApptAvailabilityRequestDto>();
        [Parameter] public bool CanAsk { get; set; }
        /// <summary>
        /// SelectKey, ProblemKey and BusyKey are compared with the row keys that AskKey builds, so
        /// the parent must form them the same way; AskKey(42) gives "q42".
        /// </summary>
        [Parameter] public string? SelectKey { get; set; }
        [Parameter] public string? ProblemKey { get; set; }
        [Parameter] public string? Problem { get; set; }
        [Parameter] public string? BusyKey { get; set; }
        [Parameter] public EventCallback<ApptAvailabilityRequestDto> OnApprove { get; set; }
        /// <summary>The ask's id and the reason typed for declining it, null when none was.</summary>
        [Parameter] public EventCallback<(int Id, string? WhyKey)> OnDecline { get; set; }
        [Parameter] public EventCallback<int> OnWithdraw { get; set; }

        // The ask whose decline reason is open, and what has been typed there.
        private int? _declining;
        /// <summary>
        /// Only one id is held, so opening the decline reason on one ask closes any reason open on
        /// another.
        /// </summary>
        private string? _why;

        /// <summary>The key an ask's row goes by: 'q' and its id, apart from the block and away keys.</summary>
        public static string AskKey(int id) => "q" + id.ToString(CultureInfo.InvariantCulture);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only asks still waiting are listed; a decided one lives on in the row it changed.
            var waiting = Requests.Where(r => r.State == AvailabilityAskState.Pending).ToList();
            // With nothing waiting the component renders nothing at all, not even the heading.
            if (waiting.Count == 0) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "abl-sec");
            builder.AddMarkupContent(2, "<div class=\"abl-sh\"><h3 class=\"abl-st\">Asks waiting</h3></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "abl-bl");
            builder.AddAttribute(5, "role", "list");
            foreach (var r in waiting)
            {
                var key = AskKey(r.Id);
                // busy is "true" for the row the parent marks busy and null elsewhere; null drops
                // aria-disabled and lets that row's buttons act.
                var busy = BusyKey == key ? "true" : null;
                builder.OpenElement(6, "div");
                // Keying by the ask key makes Blazor match rows by ask rather than by position
                // when the waiting list changes.
                builder.SetKey(key);
                builder.AddAttribute(7, "class", "abl-row");
                builder.AddAttribute(8, "role", "listitem");
                builder.AddAttribute(9, "data-on", SelectKey == key ? "1" : "0");
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "abl-bt");
                builder.OpenElement(12, "b");
                builder.AddContent(13, r.Summary);
                builder.CloseElement();
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "abl-k");
                // The line is Asked by, the name and the time in RosterView.En's format; the note
                // follows after another separator only when it is not blank.
                builder.AddContent(16, "Asked by " + r.RequestedByName + " · " + r.RequestedAt.ToString("ddd d MMM, HH:mm", RosterView.En)
                    + (string.IsNullOrWhiteSpace(r.Note) ? "" : " · " + r.Note));
                builder.CloseElement();
                builder.CloseElement();
                if (r.CanDecide)
                {
                    Button(builder, 17, "Approve", busy, () => OnApprove.InvokeAsync(r));
                    if (_declining == r.Id)
                    {
                        builder.OpenElement(18, "input");
                        builder.AddAttribute(19, "class", "avd-fin");
                        builder.AddAttribute(20, "aria-label", "Why it is declined");
                        builder.AddAttribute(21, "value", _why);
                        // Each keystroke stores the text in _why; the callback is bound to this
                        // component, so it re-renders and the input's value stays in step.
                        builder.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _why = e.Value?.ToString()));
                        builder.CloseElement();
                        Button(builder, 23, "Send decline", busy, () =>
                        {
                            // Blank text is sent as null and anything else trimmed; the reason is
                            // cleared and closed before the callback runs, so the input is gone on
                            // the next render whatever the parent does.
                            var why = string.IsNullOrWhiteSpace(_why) ? null : _why.Trim();
                            _declining = null;
                            _why = null;
                            return OnDecline.InvokeAsync((r.Id, why));
                        });
                    }
                    else
                    {
                        // Decline only opens the reason input and clears any earlier text; nothing
                        // reaches the parent until Send decline.
                        Button(builder, 24, "Decline", busy, () => { _declining = r.Id; _why = null; return System.Threading.Tasks.Task.CompletedTask; });
                    }
                }
                if (r.CanWithdraw)
                    Button(builder, 25, "Take back", busy, () => OnWithdraw.InvokeAsync(r.Id));
                // A problem shows only under the row whose key matches ProblemKey, and only while
                // Problem is not null.
                if (ProblemKey == key && Problem is { } problem)
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "avd-problem");
                    builder.AddAttribute(28, "role", "alert");
                    builder.AddContent(29, problem);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void Button(RenderTreeBuilder builder, int seq, string label, string? busy, Func<System.Threading.Tasks.Task> act)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "dlink");
            builder.AddAttribute(3, "aria-disabled", busy);
            // The button stays clickable and only reports aria-disabled, so the handler drops the
            // click itself while busy holds a value; busy is the value captured when the row was
            // rendered.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => busy is null ? act() : System.Threading.Tasks.Task.CompletedTask));
            builder.AddContent(5, label);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
