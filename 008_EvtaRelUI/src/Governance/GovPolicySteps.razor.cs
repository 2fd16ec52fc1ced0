using Raldalio.Client.Governance;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Governance;

// The steps of a policy as a numbered list: those passed are ticked, the one it
// is at is marked as the current step, and each says its state to a screen reader.
//
// A step with a key can be gone to, unless it is the current one or no one
// listens; the rest are only shown.
public class GovPolicySteps : ComponentBase {

    [Parameter, EditorRequired] public IReadOnlyList<Step> Steps { get; set; } = [];
    [Parameter] public int Now { get; set; }
    [Parameter] public EventCallback<string> OnPick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b) {
        b.OpenElement(0, "ol"); b.AddAttribute(1, "class", "gvp-steps"); b.AddAttribute(2, "aria-label", "Where this policy is");
        for (var i = 0; i < Steps.Count; i++) {
            var s = Steps[i];
            // Now counts from 0: with Now = 2, steps 0 and 1 are done, 2 is now and the rest are
            // next. A Now past the end marks every step done.
            var state = i < Now ? "done" : i == Now ? "now" : "next";
            var said = state == "done" ? "Done" : state == "now" ? "Now" : "To come";
            b.OpenElement(3, "li"); b.AddAttribute(4, "class", "gvp-step"); b.AddAttribute(5, "data-state", state);
            // A null value leaves the attribute out, so only the current step carries
            // aria-current.
            b.AddAttribute(6, "aria-current", i == Now ? "step" : null);
            var key = s.Key;
            // The current step is never a button; a step is only shown when it has no key or when
            // no handler is set.
            if (key is not null && OnPick.HasDelegate && i != Now) {
                b.OpenElement(7, "button"); b.AddAttribute(8, "type", "button"); b.AddAttribute(9, "class", "gvp-step-b");
                b.AddAttribute(10, "title", "Go to " + s.Label);
                // The key is copied to a local first, so each button's lambda keeps its own step's
                // key rather than one shared across the loop.
                b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPick.InvokeAsync(key)));
                b.AddContent(12, Body(s, i, state, said));
                b.CloseElement();
            }
            else {
                b.OpenElement(13, "span"); b.AddAttribute(14, "class", "gvp-step-b");
                b.AddContent(15, Body(s, i, state, said));
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Sequence numbers restart at 0 because this is its own fragment; the visible mark is hidden
    /// from screen readers, and the state is said in the ds-sr span.
    /// </summary>
    private static RenderFragment Body(Step s, int i, string state, string said) => b => {
        b.OpenElement(0, "span"); b.AddAttribute(1, "class", "gvp-step-n"); b.AddAttribute(2, "aria-hidden", "true");
        // The shown number counts from 1, so index 0 shows "1"; a done step shows a tick in its
        // place.
        b.AddContent(3, state == "done" ? "✓" : (i + 1).ToString(GovIndex.Nz));
        b.CloseElement();
        b.AddMarkupContent(4, "\r\n            ");
        b.OpenElement(5, "span"); b.AddAttribute(6, "class", "gvp-step-t");
        b.OpenElement(7, "b"); b.AddContent(8, s.Label); b.CloseElement();
        b.OpenElement(9, "span"); b.AddAttribute(10, "class", "gv-k"); b.AddContent(11, s.Line); b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(12, "\r\n            ");
        b.OpenElement(13, "span"); b.AddAttribute(14, "class", "ds-sr"); b.AddContent(15, said); b.CloseElement();
    };

    // Key names the section to go to; null where there is none.
    public sealed record Step(string Label, string Line, string? Key = null);
}
