using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

public partial class JournalRecord : ComponentBase
{
    /// <summary>The entry's read picture.</summary>
    [Parameter, EditorRequired] public JournalReviewDetailDto Detail { get; set; } = new();

    /// <summary>Whether to show the pin toggle on the other entries.</summary>
    [Parameter] public bool CanPin { get; set; }

    /// <summary>Locks the pin toggle during a save.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>Pin or unpin one of the other entries.</summary>
    [Parameter] public EventCallback<JournalOtherEntryDto> OnPinOther { get; set; }

    /// <summary>What the status badge says; no badge is shown when it is null.</summary>
    [Parameter] public string? StatusBadge { get; set; }

    /// <summary>Opens the attached incident report by its route; without a handler, a plain link is shown.</summary>
    [Parameter] public EventCallback<string> OnNavigate { get; set; }

    /// <summary>
    /// Read on every access rather than cached, so day stamps stay right after midnight; the razor
    /// file shares this one value across all stamps, milestones and other entries.
    /// </summary>
    private static DateTime Today => NzClock.Today;
}
