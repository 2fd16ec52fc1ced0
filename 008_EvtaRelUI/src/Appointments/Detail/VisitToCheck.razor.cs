/*
 * Shows what still needs review on a shift. The section lists routines to check when DetailToCheck
 * reports any, then one panel per group that DetailToCheck.Groups returns. A group with a Jump
 * becomes a button that raises OnJump with that value, and the parent opens the section it names.
 * Groups without a Jump render as plain panels. Both forms of panel share the Lines fragment.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// The part of a shift that is awaiting review: routines still to check, and each group
/// of things someone has to look at, with a way to the section that owns it.
public class VisitToCheck : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    /// Asks the parent to open the section a group names.
    [Parameter] public EventCallback<string> OnJump { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Recomputed on every render using the current NZ clock time, so time-dependent groups can
        // change between renders without any new Detail.
        var groups = DetailToCheck.Groups(Detail, NzClock.Now, true);
        // When there are no groups and no routines to check, the whole section is left out,
        // heading included.
        if (groups.Count == 0 && !DetailToCheck.RoutinesToCheck(Detail)) return;

        b.OpenElement(0, "section"); b.AddAttribute(1, "class", "avd-sec");
        b.AddMarkupContent(2, "<h3 class=\"avd-sh\">Awaiting review</h3>");
        if (DetailToCheck.RoutinesToCheck(Detail))
        {
            b.OpenElement(3, "div"); b.AddAttribute(4, "class", "avd-ex avd-exr");
            b.AddAttribute(5, "data-t", ShiftRoutines.Tone(Detail.RoutineChecks));
            b.AddMarkupContent(6, "<span class=\"avd-xs\">Routines</span> ");
            b.OpenComponent<ShiftRoutineList>(7);
            b.AddComponentParameter(8, "Checks", Detail.RoutineChecks);
            b.AddComponentParameter(9, "Open", true);
            b.CloseComponent();
            b.CloseElement();
        }

        foreach (var group in groups)
        {
            if (group.Jump is { } jump)
            {
                b.OpenElement(10, "button");
                b.AddAttribute(11, "type", "button");
                b.AddAttribute(12, "class", "avd-ex");
                b.AddAttribute(13, "title", "Go to " + group.Section);
                // Each iteration's jump is its own pattern variable, so every button raises OnJump
                // with its own group's value.
                b.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnJump.InvokeAsync(jump)));
                b.AddContent(15, Lines(group));
                b.CloseElement();
            }
            else
            {
                b.OpenElement(16, "div"); b.AddAttribute(17, "class", "avd-ex"); b.AddContent(18, Lines(group)); b.CloseElement();
            }
        }
        b.CloseElement();
    }

    /// Render one group's lines — shared by the button and the plain panel.
    private static RenderFragment Lines(DetailCheckGroup g) => b =>
    {
        b.OpenElement(0, "span"); b.AddAttribute(1, "class", "avd-xs"); b.AddContent(2, g.Section); b.CloseElement();
        foreach (var text in g.Texts)
        {
            b.OpenElement(3, "b"); b.AddContent(4, text); b.CloseElement();
        }

        // A group with null Phones is treated as having none.
        foreach (var phone in g.Phones ?? [])
        {
            b.OpenElement(5, "span"); b.AddContent(6, phone); b.CloseElement();
        }

        if (g.Said is { } said)
        {
            // The staff member's words are added as text content between literal curly quotes.
            b.OpenElement(7, "span"); b.AddMarkupContent(8, "Staff member said: “"); b.AddContent(9, said); b.AddMarkupContent(10, "”"); b.CloseElement();
        }
    };
}
