using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Manager;

public partial class JournalThread : ComponentBase
{
    /// <summary>The entry's read picture, whose thread this renders.</summary>
    [Parameter, EditorRequired] public JournalReviewDetailDto Detail { get; set; } = new();

    /// <summary>Today's local day, for the stamps.</summary>
    private static DateTime Today => NzClock.Today;
}
