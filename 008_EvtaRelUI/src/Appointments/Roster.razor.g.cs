#pragma warning disable 1591
#nullable enable

namespace EvtaRel.UI.Appointments
{
    using Microsoft.AspNetCore.Components;
    using EvtaRel.UI.Appointments.Timeline;

    public class RosterStepBy : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "dks-row");
            __builder.AddAttribute(2, "role", "tablist");
            __builder.AddAttribute(3, "aria-label", "Step by");
            foreach (var (u, label) in TimesheetSpans.Units)
            {
                var unit = u;
                __builder.OpenComponent<global::EvtaRel.UI.Components.DsStripTab>(4);
                __builder.AddComponentParameter(5, "Label", label);
                __builder.AddComponentParameter(6, "On", unit == Unit);
                __builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, () => OnUnit.InvokeAsync(unit)));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
        #pragma warning restore 1998

        [Parameter] public EventCallback<TimesheetUnit> OnUnit { get; set; }
        [Parameter] public TimesheetUnit Unit { get; set; } = TimesheetUnit.PayRun;
    }
}
#pragma warning restore 1591
