using Raldalio.Core;
using Raldalio.Core.Dashboards;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One area of a role's page as a dashboard card: the role's page opened on that area alone.
/// </summary>
public class RoleAreaCard : ComponentBase
{
    [Parameter, EditorRequired] public RoleArea AreaId { get; set; } = null!;

    /// <summary>Set when pressing the card does not open the area, so the card is all there is of it.</summary>
    [Parameter] public bool Popped { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RolePageCard>(0);
        builder.AddComponentParameter(1, "Role", (PersonalDashboard?)AreaId.Page);
        builder.AddComponentParameter(2, "Popped", true);
        builder.AddComponentParameter(3, "Area", AreaId.Name);
        builder.CloseComponent();
    }
}
