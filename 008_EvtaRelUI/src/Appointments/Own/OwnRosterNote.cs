using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>
/// A short note on the client's own roster. Its tone and words come from the roster. When the client
/// books, it also offers a New shift action.
/// </summary>
public class OwnRosterNote : ComponentBase {
    /// <summary>
    /// The tone attribute and both spans always render, whatever the roster; only the New shift
    /// action depends on it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "own-note");
        __builder.AddAttribute(2, "role", "note");
        __builder.AddAttribute(3, "data-tone", OwnRosterWords.NoteTone(Own));
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "own-note-t");
        __builder.AddContent(6, Words.Item1);
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\r\n    ");
        __builder.OpenElement(8, "span");
        __builder.AddAttribute(9, "class", "own-note-l");
        __builder.AddContent(10, Words.Item2);
        __builder.CloseElement();
        // The action needs both a booking client and a bound delegate; either missing hides the
        // whole span instead of showing a disabled button.
        if (Own.Books) {
            if (OnNewShift.HasDelegate) {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "own-note-a");
                __builder.OpenComponent<DsButtonPrimary>(13);
                __builder.AddComponentParameter(14, "Label", "New shift");
                __builder.AddComponentParameter(15, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => OnNewShift.InvokeAsync()));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }

    [Parameter, EditorRequired]
    public ApptOwnRosterDto Own { get; set; } = null!;

    /// <summary>
    /// Opens the New shift form. Without a delegate the action is hidden rather than shown disabled.
    /// </summary>
    [Parameter]
    public EventCallback OnNewShift { get; set; }

    /// <summary>
    /// Read again on each render, so the note follows the current Own without caching a stale pair.
    /// </summary>
    private (string Title, string Lede) Words => OwnRosterWords.Note(Own);
}
