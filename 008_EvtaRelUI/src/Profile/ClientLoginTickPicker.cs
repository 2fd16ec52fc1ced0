/*
 * Renders the client login ticks allowed by Givable as checkboxes, one fieldset per group. Each
 * change is reported as a new Ticks mask through TicksChanged, and the component keeps no copy of
 * it.
 */
using Raldalio.Core.People;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A client's login sections as checkboxes, grouped.
/// </summary>
public class ClientLoginTickPicker : ComponentBase
{
    [Parameter, EditorRequired] public string ClientFirst { get; set; } = "";

    /// <summary>Every tick that is shown.</summary>
    [Parameter] public uint Givable { get; set; }
    [Parameter] public uint Ticks { get; set; }
    [Parameter] public EventCallback<uint> TicksChanged { get; set; }

    /// <summary>
    /// The new mask is whatever ClientLoginRules.Toggle returns for the current Ticks; the parent
    /// must pass it back as Ticks for the box to show the change.
    /// </summary>
    private Task Toggle(ClientLoginTicks tick, bool on) =>
        TicksChanged.InvokeAsync((uint)ClientLoginRules.Toggle((ClientLoginTicks)Ticks, tick, on));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-cl-ticks");
        // Which ticks appear comes from ClientLoginRules.Shown for Givable, and GroupBy keeps
        // groups in the order each group first appears.
        foreach (IGrouping<string, ClientLoginTick> group in ClientLoginRules.Shown((ClientLoginTicks)Givable).GroupBy(t => t.Group))
        {
            builder.OpenElement(2, "fieldset");
            builder.AddAttribute(3, "class", "adm-cl-tickgroup");
            builder.OpenElement(4, "legend");
            builder.AddAttribute(5, "class", "tm-k");
            builder.AddContent(6, group.Key);
            builder.CloseElement();
            foreach (ClientLoginTick tick in group)
            {
                ClientLoginTick t = tick;
                builder.OpenComponent<DsInputCheckbox>(7);
                builder.AddComponentParameter(8, "Label", t.Label);
                // HasFlag ticks the box only when every bit of the tick's value is set in Ticks.
                builder.AddComponentParameter(9, "Checked", ((ClientLoginTicks)Ticks).HasFlag(t.Tick));
                builder.AddComponentParameter(10, "CheckedChanged", EventCallback.Factory.Create<bool>(this, on => Toggle(t.Tick, on)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
