using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The lock over a record the viewer has not been granted: a reason opens it, and the
/// supervisor can be called when a phone number is known.
/// </summary>
public partial class RestrictedLockPanel : ComponentBase
{
    [Parameter] [EditorRequired] public string PersonFirst { get; set; } = string.Empty;
    [Parameter] public string? SupervisorName { get; set; }
    [Parameter] public string? OwnPeople { get; set; }
    [Parameter] public string? SupervisorPhone { get; set; }

    /// <summary>When set, a refusal line takes the place of the reasons and the
    /// open button.</summary>
    [Parameter] public string? ViewingAs { get; set; }

    [Parameter] [EditorRequired] public string TabLabel { get; set; } = string.Empty;

    /// <summary>The reasons offered, in order.</summary>
    [Parameter] public IReadOnlyList<AccessReason> Reasons { get; set; } = AccessReason.Defaults;
    [Parameter] public Func<DateTime> Now { get; set; } = () => Raldalio.Core.Time.NzClock.Now;
    [Parameter] public ReasonWindow Window { get; set; } = ReasonWindow.Default;
    [Parameter] public EventCallback<AccessBasis> OnOpen { get; set; }

    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;

    /// <summary>
    /// The choice lives as long as the panel and is never cleared here, so a picked reason survives
    /// re-renders.
    /// </summary>
    private readonly ReasonChoice _choice = new();

    private async Task OpenAsync()
    {
        // Now() and Window also feed the footnote. TryGive returns null when no usable basis comes
        // from the pick, and then nothing is raised.
        var basis = _choice.TryGive(Now(), Window);
        if (basis is not null) await OnOpen.InvokeAsync(basis);
    }
}
