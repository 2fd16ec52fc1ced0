using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The answer to "why open this": the registered reasons as buttons and a
/// free-text field for Other. It holds nothing; <see cref="Choice"/> does.
/// </summary>
public partial class ReasonOptions : ComponentBase
{
    //  Defaults to the registered reasons, so a caller need not hand them over.
    [Parameter]
    public IReadOnlyList<AccessReason> Reasons { get; set; } = AccessReason.Defaults;

    /// <summary>
    /// The caller owns this object, and this component writes the pick and the Other text into it.
    /// </summary>
    [Parameter, EditorRequired]
    public ReasonChoice Choice { get; set; } = default!;

    [Parameter]
    public EventCallback OnChanged { get; set; }

    /// <summary>
    /// The Other field's id, which its label points at.
    /// </summary>
    [Parameter, EditorRequired]
    public string TextId { get; set; } = string.Empty;

    /// <summary>
    /// The choice is updated before OnChanged fires, so the parent re-renders with the new pick.
    /// </summary>
    private Task Pick(AccessReason reason) { Choice.Pick(reason); return OnChanged.InvokeAsync(); }
    /// <summary>
    /// Runs after each keystroke in the Other field, so its error state refreshes as the user
    /// types.
    /// </summary>
    private Task Changed() => OnChanged.InvokeAsync();
}
