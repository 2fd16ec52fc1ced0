using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Edit the login's fields, then check the changes before they are saved.
/// </summary>
public partial class LoginEditBody
{
    /// <summary>
    /// The page reads and changes all of its state through this flow and holds none of its own.
    /// </summary>
    [Parameter, EditorRequired] public LoginEditWorkflow Flow { get; set; } = default!;
}
