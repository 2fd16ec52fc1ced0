using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments
{
    /// <summary>
    /// The note shown when the centre does not send notices yet: nobody is told of a change until
    /// the new roster goes live.
    /// </summary>
    public class NotifyNote : ComponentBase
    {
        /// <summary>The centre read, whose flag decides whether the note shows.</summary>
        [Parameter]
        public ApptCentreDto? Centre { get; set; }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The property pattern is false for a null Centre, so the note stays hidden while the
            // centre is still being read and shows only when Notify is known to be false.
            if (Centre is { Notify: false })
            {
                __builder.OpenElement(0, "p");
                __builder.AddAttribute(1, "class", "rsh-notify");
                __builder.AddAttribute(2, "role", "note");
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", "rsh-notify-i");
                __builder.AddAttribute(5, "aria-hidden", "true");
                __builder.OpenComponent<DsStrokeIcon>(6);
                __builder.AddComponentParameter(7, "Kind", "info");
                __builder.AddComponentParameter(8, "Size", "14px");
                __builder.CloseComponent();
                __builder.CloseElement();
                // Whitespace between the icon and the text keeps the rendered gap the markup had.
                __builder.AddMarkupContent(9, "\r\n        ");
                // Static text, so it goes in as one markup block instead of a tree of elements.
                __builder.AddMarkupContent(10, "<span>Nobody is told of this yet: notices to clients and staff start when the new roster goes live.</span>");
                __builder.CloseElement();
            }
        }
    }
}
#pragma warning restore 1591
