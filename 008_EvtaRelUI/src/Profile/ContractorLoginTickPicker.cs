/*
 * Renders a contractor's login options as one fieldset of checkboxes. A separate own-hours box
 * comes first, then one box for each entry in ContractorLoginRules.Ticks. Each box reports its
 * change to the parent through its own callback, and the component stores nothing itself.
 */
using Raldalio.Core.People;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A contractor's login sections: whether they may add their own hours, and one tick for each
/// further section.
///
/// There is a client's picker too (<see cref="ClientLoginTickPicker"/>).
/// </summary>
public class ContractorLoginTickPicker : ComponentBase
{
    [Parameter] public uint Ticks { get; set; }
    [Parameter] public EventCallback<uint> TicksChanged { get; set; }

    /// <summary>Whether the contractor may add their own hours.</summary>
    [Parameter] public bool AddsOwnHours { get; set; }
    [Parameter] public EventCallback<bool> AddsOwnHoursChanged { get; set; }

    /// <summary>
    /// Turning a tick on ORs its bits into Ticks, and turning it off clears them: with Ticks
    /// 0b0101, switching off 0b0100 gives 0b0001, and switching on 0b0010 gives 0b0111. The result
    /// only goes to the parent, and Ticks changes when the parent passes it back.
    /// </summary>
    private Task Toggle(ContractorLoginTicks tick, bool on) =>
        TicksChanged.InvokeAsync((uint)(on ? Ticks | (uint)tick : Ticks & ~(uint)tick));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "class", "adm-cl-tickgroup");
        builder.AddMarkupContent(2, "<legend class=\"tm-k\">They always see their own shifts. They may also</legend>\r\n    ");
        builder.OpenComponent<DsInputCheckbox>(3);
        builder.AddComponentParameter(4, "Label", "Add their own hours");
        builder.AddComponentParameter(5, "Checked", AddsOwnHours);
        // The own-hours choice is kept apart from the Ticks mask and is forwarded unchanged.
        builder.AddComponentParameter(6, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => AddsOwnHoursChanged.InvokeAsync(v)));
        builder.CloseComponent();
        foreach (ContractorLoginTick tick in ContractorLoginRules.Ticks)
        {
            // Each checkbox callback captures its own t, so it toggles only that tick.
            ContractorLoginTick t = tick;
            builder.OpenComponent<DsInputCheckbox>(7);
            builder.AddComponentParameter(8, "Label", t.Label);
            builder.AddComponentParameter(9, "Checked", ((ContractorLoginTicks)Ticks).HasFlag(t.Tick));
            builder.AddComponentParameter(10, "CheckedChanged", EventCallback.Factory.Create<bool>(this, on => Toggle(t.Tick, on)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
