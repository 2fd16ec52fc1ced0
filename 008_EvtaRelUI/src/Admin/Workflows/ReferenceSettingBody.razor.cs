using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The body of the Set reference data flow. It shows the value set now and where it came from. Then it
/// offers the field to set it: a palette for a colour, a text box otherwise. While the pick is valid, it
/// also shows what changing it does.
/// </summary>
public partial class ReferenceSettingBody : ComponentBase
{
    /// <summary>
    /// The setting in hand: the value now, the pick and the lines read back.
    /// </summary>
    [Parameter, EditorRequired]
    public ReferenceSettingWorkflow Flow { get; set; } = default!;
}
