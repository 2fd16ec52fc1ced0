using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms.Designs.Tabs;

// The forms this form links to: each carries answers over and is offered when its condition holds,
// or always.
public partial class FeLinksTab
{
    /// The shared design context.
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    /// <summary>
    /// Read fresh on each render, so the list follows edits made in the link editor.
    /// </summary>
    private FormDefinitionBody Body => Ctx.Ed.Body;
}
