/*
 * Gives the training drawer component a private three-state mode and releases its _own field on
 * disposal.
 */
using EvtaRel.UI.State;
using EvtaRel.UI.Staff;
using Raldalio.Application.DTOs.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer : ComponentBase, IDisposable
{
    private enum Mode { Add, Drop, Review }

    /// <summary>
    /// Blazor calls this when the component leaves the render tree, because the class implements
    /// IDisposable.
    /// </summary>
    public void Dispose() => _own.Dispose();
}
