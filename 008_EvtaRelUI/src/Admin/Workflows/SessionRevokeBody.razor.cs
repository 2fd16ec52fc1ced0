using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The body of the Revoke session flow, in two steps. The first shows the session and asks why it is
/// being ended, with optional notes. The second sums up the sign-out and what it will do before it is
/// confirmed.
/// </summary>
public partial class SessionRevokeBody : ComponentBase
{
    /// <summary>
    /// The sign-out in hand: the step, the session shown, the reason and the notes.
    /// </summary>
    [Parameter, EditorRequired]
    public SessionRevokeWorkflow Flow { get; set; } = default!;
}
