#pragma warning disable 1591
#nullable enable

namespace EvtaRel.UI.Appointments
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Raldalio.Application.DTOs.AppointmentCentre;
    using EvtaRel.UI.Components;
    using EvtaRel.UI.Appointments.Timeline;
    using Range = Raldalio.Client.Appointments.RosterView.Range;

    public class RosterViewStrip : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        RosterKeyMenu? _key;

        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "dks");
            __builder.AddAttribute(2, "data-compact", "1");
            __builder.AddAttribute(3, "data-mid", Stats != null ? "1" : null);
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "dks-row");
            __builder.AddAttribute(6, "role", "tablist");
            __builder.AddAttribute(7, "aria-label", "Views");
            __builder.AddAttribute(8, "data-tour", "roster-views");
            foreach (var v in Views)
            {
                var view = v;
                var active = view.Key == (Tab ?? View);
                __builder.OpenComponent<global::EvtaRel.UI.Components.DsStripTab>(9);
                __builder.AddComponentParameter(10, "Label", view.Label);
                __builder.AddComponentParameter(11, "Count", view.Count);
                __builder.AddComponentParameter(12, "On", active);
                __builder.AddComponentParameter(13, "Title", view.Tip);
                __builder.AddComponentParameter(14, "AriaLabel", AriaOf(view));
                __builder.AddComponentParameter(15, "data-view", view.Key);
                __builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, () => OnView.InvokeAsync(view.Key)));
                __builder.CloseComponent();
            }
            __builder.CloseElement();

            if (Stats != null)
            {
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "dks-mid");
                __builder.AddContent(19, Stats);
                __builder.CloseElement();
            }

            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "dks-end");
            if (View == "roster")
            {
                if (Zoomed)
                {
                    __builder.OpenElement(22, "button");
                    __builder.AddAttribute(23, "type", "button");
                    __builder.AddAttribute(24, "class", "tlink");
                    __builder.AddAttribute(25, "title", "Ctrl + scroll zooms");
                    __builder.AddAttribute(26, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ResetZoomAsync));
                    __builder.AddContent(27, "Reset zoom");
                    __builder.CloseElement();
                }
                if (LeaveShown)
                {
                    __builder.OpenComponent<global::EvtaRel.UI.Components.DsStripTab>(28);
                    __builder.AddComponentParameter(29, "Label", "Show leave");
                    __builder.AddComponentParameter(30, "Pressed", true);
                    __builder.AddComponentParameter(31, "On", LeaveOn);
                    __builder.AddComponentParameter(32, "Title", "Show leave and public holidays");
                    __builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create(this, () => LeaveOnChanged.InvokeAsync(!LeaveOn)));
                    __builder.CloseComponent();
                }
                if (AvailabilityShown)
                {
                    __builder.OpenComponent<global::EvtaRel.UI.Components.DsStripTab>(34);
                    __builder.AddComponentParameter(35, "Label", "Availability");
                    __builder.AddComponentParameter(36, "Plain", true);
                    __builder.AddComponentParameter(37, "Tour", "roster-availability");
                    __builder.AddComponentParameter(38, "Title", "Blocks, time away and leave for this person");
                    __builder.AddComponentParameter(39, "OnClick", OnAvailability);
                    __builder.CloseComponent();
                }
                if (SpareShown)
                {
                    /* Spare time, on the roster. A slot of spare time is the gap a
                       roster already carries between two shifts, as long as the
                       travel plus five to thirty minutes. */
                    __builder.AddContent(40, SpareButton);
                }
                __builder.OpenComponent<global::EvtaRel.UI.Appointments.RosterKeyMenu>(41);
                __builder.AddComponentParameter(42, "Open", KeyOpen);
                __builder.AddComponentParameter(43, "OpenChanged", KeyOpenChanged);
                __builder.AddComponentReferenceCapture(44, __value => _key = (RosterKeyMenu)__value);
                __builder.CloseComponent();
                __builder.AddMarkupContent(45, "\r\n            <span class=\"dks-sep\" aria-hidden=\"true\"></span>");
                if (CarsShown)
                {
                    __builder.OpenComponent<global::EvtaRel.UI.Appointments.PoolCarsMenu>(46);
                    __builder.AddComponentParameter(47, "Open", CarsOpen);
                    __builder.AddComponentParameter(48, "OpenChanged", CarsOpenChanged);
                    __builder.AddComponentParameter(49, "Cars", Cars);
                    __builder.AddComponentParameter(50, "Picked", PickedCars);
                    __builder.AddComponentParameter(51, "PickedChanged", PickedCarsChanged);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(52, "\r\n                <span class=\"dks-sep\" aria-hidden=\"true\"></span>");
                }
                __builder.OpenElement(53, "div");
                __builder.AddAttribute(54, "class", "dks-row");
                __builder.AddAttribute(55, "role", "tablist");
                __builder.AddAttribute(56, "aria-label", "Range");
                __builder.AddAttribute(57, "data-tour", "roster-range");
                foreach (var (r, label) in Ranges)
                {
                    /* Roster wants Month, Timesheet doesn't. */
                    if (r == Range.Month && !HasMonth) continue;
                    __builder.OpenComponent<global::EvtaRel.UI.Components.DsStripTab>(58);
                    __builder.AddComponentParameter(59, "Label", label);
                    __builder.AddComponentParameter(60, "On", r == Range);
                    __builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create(this, () => OnRange.InvokeAsync(r)));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
                __builder.AddContent(62, RosterTools);
            }
            else if (View == "variance" && HasLayout)
            {
                if (Layout == "timeline")
                {
                    if (SpareChartShown)
                    {
                        __builder.AddContent(63, SpareButton);
                    }
                    __builder.OpenComponent<global::EvtaRel.UI.Appointments.RosterKeyMenu>(64);
                    __builder.AddComponentParameter(65, "Chart", true);
                    __builder.AddComponentParameter(66, "Open", KeyOpen);
                    __builder.AddComponentParameter(67, "OpenChanged", KeyOpenChanged);
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(68, "\r\n                <span class=\"dks-sep\" aria-hidden=\"true\"></span>");
                }
                __builder.OpenElement(69, "div");
                __builder.AddAttribute(70, "class", "dks-row");
                __builder.AddAttribute(71, "role", "tablist");
                __builder.AddAttribute(72, "aria-label", "Layout");
                foreach (var (l, label) in Layouts)
                {
                    __builder.OpenComponent<global::EvtaRel.UI.Components.DsStripTab>(73);
                    __builder.AddComponentParameter(74, "Label", label);
                    __builder.AddComponentParameter(75, "On", l == Layout);
                    __builder.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create(this, () => OnLayout.InvokeAsync(l)));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
            else if (View == "timesheet")
            {
                __builder.OpenComponent<global::EvtaRel.UI.Appointments.RosterStepBy>(77);
                __builder.AddComponentParameter(78, "Unit", Unit);
                __builder.AddComponentParameter(79, "OnUnit", OnUnit);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998

        [Parameter] public EventCallback<string> OnView { get; set; }
        [Parameter] public string? Tab { get; set; }
        [Parameter] public RenderFragment? Stats { get; set; }
        [Parameter] public bool Zoomed { get; set; }
        [Parameter] public EventCallback OnResetZoom { get; set; }
        [Parameter] public bool KeyOpen { get; set; }
        [Parameter] public EventCallback<bool> KeyOpenChanged { get; set; }

        [Parameter] public bool CarsShown { get; set; }
        [Parameter] public ApptPoolCarsDto? Cars { get; set; }
        [Parameter] public IReadOnlySet<int> PickedCars { get; set; } = new HashSet<int>();
        [Parameter] public EventCallback<IReadOnlySet<int>> PickedCarsChanged { get; set; }
        [Parameter] public bool CarsOpen { get; set; }
        [Parameter] public EventCallback<bool> CarsOpenChanged { get; set; }

        [Parameter] public IReadOnlyList<ViewTab> Views { get; set; } = Array.Empty<ViewTab>();
        [Parameter] public string View { get; set; } = "roster";

        [Parameter] public Range Range { get; set; }
        [Parameter] public EventCallback<Range> OnRange { get; set; }
        [Parameter] public bool HasMonth { get; set; } = true;   /* roster uses Month */

        [Parameter] public bool LeaveOn { get; set; } = true;
        [Parameter] public bool LeaveShown { get; set; } = true;
        [Parameter] public bool AvailabilityShown { get; set; }
        [Parameter] public EventCallback OnAvailability { get; set; }
        [Parameter] public EventCallback<bool> LeaveOnChanged { get; set; }

        [Parameter] public bool SpareOn { get; set; }
        [Parameter] public EventCallback<bool> SpareOnChanged { get; set; }
        [Parameter] public bool SpareShown { get; set; }
        [Parameter] public bool SpareChartShown { get; set; }

        RenderFragment SpareButton => __builder2 =>
        {
            __builder2.OpenComponent<DsStripTab>(80);
            __builder2.AddComponentParameter(81, "Label", "Show spare time");
            __builder2.AddComponentParameter(82, "Pressed", true);
            __builder2.AddComponentParameter(83, "On", SpareOn);
            __builder2.AddComponentParameter(84, "Title", "Show spare time between shifts: a gap 5 to 30 minutes longer than the travel");
            __builder2.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create(this, () => SpareOnChanged.InvokeAsync(!SpareOn)));
            __builder2.CloseComponent();
        };
        [Parameter] public RenderFragment? RosterTools { get; set; }

        [Parameter] public string Layout { get; set; } = "timeline";
        [Parameter] public bool HasLayout { get; set; } = true;
        [Parameter] public EventCallback<string> OnLayout { get; set; }

        [Parameter] public TimesheetUnit Unit { get; set; } = TimesheetUnit.PayRun;
        [Parameter] public EventCallback<TimesheetUnit> OnUnit { get; set; }

        async Task ResetZoomAsync()
        {
            if (_key != null) await _key.FocusAsync();
            await OnResetZoom.InvokeAsync();
        }

        static readonly (Range Range, string Label)[] Ranges =
        {
            (Range.Day, "Day"), (Range.Week, "Week"), (Range.Month, "Month"),
        };

        static readonly (string Layout, string Label)[] Layouts =
        {
            ("timeline", "Chart"), ("list", "List"),
        };

        static string AriaOf(ViewTab v) =>
            v.Count is { } c && v.Tip is { } tip ? $"{v.Label} · {c} {char.ToLowerInvariant(tip[0])}{tip.Substring(1)}" : v.Label;

        public sealed record ViewTab(string Key, string Label, string? Count, string? Tip);
    }
}
#pragma warning restore 1591
