using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// The panel under the place search when what is typed reads as an address: first it is looked
/// for (a place already listed at it is picked instead), then it is saved to the client's places
/// or used for this shift only.
/// </summary>
public class AddressTyped : ComponentBase
{
    [Parameter, EditorRequired] public string Address { get; set; } = "";
    [Parameter] public bool Busy { get; set; }
    /// <summary>The address once it has been looked for; null until then.</summary>
    [Parameter] public string? FoundAddress { get; set; }
    [Parameter] public EventCallback<string> FoundAddressChanged { get; set; }
    /// <summary>There is no client to save it to, so it can only be used for this shift.</summary>
    [Parameter] public bool OneOff { get; set; }
    [Parameter] public string? SaveForName { get; set; }
    [Parameter] public EventCallback SaveTo { get; set; }
    [Parameter] public EventCallback UseAddress { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "abk-pkg abk-typed");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "abk-pkt");
        b.OpenElement(4, "b");
        b.AddContent(5, FoundAddress ?? Address);
        b.CloseElement();
        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "abk-k");
        b.AddContent(8, FoundAddress is null ? "A typed address" : OneOff ? "For this shift only" : "Save it, or use it once");
        b.CloseElement();
        b.CloseElement();
        if (FoundAddress is null)
            Button(b, 9, "Look for this address", EventCallback.Factory.Create(this, () => FoundAddressChanged.InvokeAsync(Address)));
        else
        {
            if (!OneOff)
                Button(b, 10, "Save to " + (SaveForName ?? "their") + "'s places", SaveTo);
            Button(b, 11, "Use for this shift only", UseAddress);
        }
        b.CloseElement();
    }

    private void Button(RenderTreeBuilder b, int seq, string label, EventCallback act)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "abk-pko");
        b.AddAttribute(3, "aria-disabled", Busy ? "true" : null);
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Busy ? Task.CompletedTask : act.InvokeAsync()));
        b.AddContent(5, label);
        b.CloseElement();
        b.CloseRegion();
    }
}
