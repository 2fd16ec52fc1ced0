/*
 * Renders the claims section of the settings page: a card head explaining how review shifts are
 * claimed, then a row with a multi-select list of positions. The list's options come from the
 * positions in Draft.Saved, and the ticked values come from Draft.Keys. When the user changes the
 * ticks, Pick writes the new set into Draft and then raises OnChanged. The parent supplies the
 * Draft and reads it back, while the row's change marker and "Unsaved" chip follow
 * Draft.PositionsChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Admin;

public class ClaimSettingsSection : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Each sequence number stays fixed to its place in the markup, so Blazor's diffing can match
    /// elements between renders. This is why the chip keeps 15 to 17 even when it is skipped.
    /// </summary>
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    __builder.OpenComponent<global::EvtaRel.UI.Components.DsCardHead>(0);
    __builder.AddComponentParameter(1, "Title", 
                 "Claims"
    );
    __builder.AddComponentParameter(2, "Class", "stg-sec-head");
    // The About text goes to DsCardHead as a RenderFragment, so the card head decides where the
    // paragraph appears.
    __builder.AddAttribute(3, "About", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
        __builder2.AddMarkupContent(4, "<p>How the claims made from the roster count a client review. A review shift worked by someone in a position ticked here is claimed as direct support. Anyone else\'s review shift is claimed as coordination, which a claim charges only above the coordination hours its funding includes each week.</p>");
    }
    ));
    __builder.CloseComponent();
    __builder.AddMarkupContent(5, "\r\n\r\n");
    __builder.AddMarkupContent(6, "<div class=\"stg-g\">Client reviews</div>\r\n");
    __builder.OpenElement(7, "div");
    __builder.AddAttribute(8, "class", "stg-row");
    // The value is "1" while the draft differs from the saved positions and "0" otherwise.
    __builder.AddAttribute(9, "data-changed", 
                               Draft.PositionsChanged ? "1" : "0"
    );
    __builder.OpenElement(10, "span");
    __builder.AddAttribute(11, "class", "stg-nmw");
    __builder.OpenElement(12, "span");
    __builder.AddAttribute(13, "class", "stg-name");
    __builder.AddMarkupContent(14, "<span class=\"stg-nm\">Reviews claimed as direct support</span>");
    
            if (Draft.PositionsChanged)
        {
    __builder.OpenComponent<global::EvtaRel.UI.Components.DsChip>(15);
    __builder.AddComponentParameter(16, "Label", "Unsaved");
    __builder.AddComponentParameter(17, "Tone", "info");
    __builder.CloseComponent();
    
        }
    __builder.CloseElement();
    __builder.AddMarkupContent(18, "\r\n        ");
    // This id is what DescribedBy points to, so screen readers announce this caption for the
    // segment.
    __builder.AddMarkupContent(19, "<span class=\"stg-cap\" id=\"stg-cap-clrev\">Review shifts worked by staff in the positions ticked. A change applies to every review not claimed yet, by the position its staff member holds when the claim is made.</span>");
    __builder.CloseElement();
    __builder.AddMarkupContent(20, "\r\n    ");
    __builder.OpenComponent<global::EvtaRel.UI.Components.DsSegment>(21);
    __builder.AddComponentParameter(22, "Class", "stg-ctl");
    __builder.AddComponentParameter(23, "Multi", 
                      true
    );
    __builder.AddComponentParameter(24, "Wrap", 
                       true
    );
    __builder.AddComponentParameter(25, "Options", 
                        Draft.Saved.Positions.Select(p => new DsSegment.Option(p.RoleId.ToString(), p.Name)).ToList()
    );
    __builder.AddComponentParameter(26, "Values", 
                      Draft.Keys
    );
    __builder.AddComponentParameter(27, "ValuesChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IReadOnlySet<string>>(this, 
                           Pick
    ));
    __builder.AddComponentParameter(28, "AriaLabel", "Reviews claimed as direct support");
    __builder.AddComponentParameter(29, "DescribedBy", "stg-cap-clrev");
    __builder.CloseComponent();
    __builder.CloseElement();
    }
    [global::Microsoft.AspNetCore.Components.ParameterAttribute, global::Microsoft.AspNetCore.Components.EditorRequiredAttribute]
    public ClaimSettingsDraft Draft { get; set; }
    [global::Microsoft.AspNetCore.Components.ParameterAttribute]
    public EventCallback OnChanged { get; set; }

    /// <summary>
    /// The keys are stored in Draft before OnChanged is raised, so the parent already sees the new
    /// selection when its handler runs.
    /// </summary>
    private async Task Pick(IReadOnlySet<string> keys)
    {
        Draft.SetKeys(keys);
        await OnChanged.InvokeAsync();
    }
}
