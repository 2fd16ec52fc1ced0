using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The body of the successor flow's two steps. The first picks the live service type a line transfers
/// to, or none. The second shows what declaring it does and that it can be declared only once.
/// </summary>
public partial class ReferenceSuccessorBody : ComponentBase
{
    /// <summary>
    /// The successor in hand: the step, the pick and the lines read back.
    /// </summary>
    [Parameter, EditorRequired]
    public ReferenceSuccessorWorkflow Flow { get; set; } = default!;
}
