using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The per-panel edit affordance: hairline pencil for ruled
/// panels or the small-square chip. Hidden when the panel's rule
/// denies, so surfaces that never render it are untouched.
/// </summary>
public partial class ProfilePencil : ComponentBase
{
    /// <summary>
    /// Passed back to the context's Edit callback when the pencil is clicked, so it names which
    /// panel is being edited.
    /// </summary>
    [Parameter, EditorRequired] public string Scope { get; set; } = string.Empty;
    [Parameter] public string Title { get; set; } = "Edit";
    [Parameter] public bool Square { get; set; }
    /// <summary>
    /// At most one of these flags is meant to be set; if several are, the first in Hr, Teams,
    /// Alerts, Payroll, Bank, Rates, Purchases order picks the rule, and none means the general
    /// CanEdit.
    /// </summary>
    [Parameter] public bool Hr { get; set; }
    [Parameter] public bool Teams { get; set; }
    [Parameter] public bool Alerts { get; set; }
    [Parameter] public bool Payroll { get; set; }
    [Parameter] public bool Bank { get; set; }
    [Parameter] public bool Rates { get; set; }
    [Parameter] public bool Purchases { get; set; }

    [CascadingParameter] public ProfileContext? Ctx { get; set; }
}
