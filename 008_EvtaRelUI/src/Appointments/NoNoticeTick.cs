using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments
{
    /// <summary>
    /// The "no notice is sent" tick a changed shift carries. Nothing renders unless it is shown.
    /// </summary>
    public class NoNoticeTick : ComponentBase
    {
        /// <summary>True when the tick shows.</summary>
        [Parameter]
        public bool Show { get; set; }

        /// <summary>The choice: whether the change goes out silent.</summary>
        [Parameter]
        public bool Value { get; set; }

        /// <inheritdoc cref="Value" />
        [Parameter]
        public EventCallback<bool> ValueChanged { get; set; }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // When Show is false nothing renders, so the checkbox and its bound Value leave the
            // page and the parent keeps whatever Value it last had.
            if (Show)
            {
                __builder.OpenComponent<DsInputCheckbox>(0);
                __builder.AddComponentParameter(1, "Label", "Do not send a notice");
                __builder.AddComponentParameter(2, "Checked", Value);
                // The callback is created against this component so a tick re-renders it and
                // passes the new bool straight to the parent's ValueChanged.
                __builder.AddComponentParameter(3, "CheckedChanged", EventCallback.Factory.Create<bool>(this, ValueChanged));
                __builder.CloseComponent();
            }
        }
    }
}
#pragma warning restore 1591
