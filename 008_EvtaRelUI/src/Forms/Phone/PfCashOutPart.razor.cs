using Microsoft.AspNetCore.Components;

using Raldalio.Application.DTOs.Leave;

namespace EvtaRel.UI.Forms.Phone;

public partial class PfCashOutPart : ComponentBase
{
    /// <summary>
    /// The cash-out state this part shows: what it is waiting for, the preview read, whether it
    /// is loading and any failure.
    /// </summary>
    [Parameter, EditorRequired] public PfCashOut CashOut { get; set; } = new (null, false, null, null);
}
