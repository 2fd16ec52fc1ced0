using System;
using System.Threading.Tasks;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// Writes what the bandage says into a live region. What those words
/// decide, announcing only from a settled reading and only to the tab that
/// holds focus, is <see cref="ConnectionAnnouncements"/>.
/// </summary>
public partial class ConnectionAnnouncer : ComponentBase, IDisposable
{
    /// <summary>
    /// Whether this copy also speaks of a planned service break.
    /// </summary>
    [Parameter] public bool SaysOutageBand { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private OutageBanner Outage { get; set; } = null!;
    [Inject] private HeldWorkWatch Held { get; set; } = null!;
    [Inject] private ConnectionScreens Screens { get; set; } = null!;
    [Inject] private IConnectionState Connection { get; set; } = null!;
    private ConnectionAnnouncements? _announcements;

    private bool _listensToOutage;
    private string _say = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Screens.On)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cx-live");
            builder.AddAttribute(2, "role", "status");
            builder.AddAttribute(3, "aria-live", "polite");
            builder.AddAttribute(4, "aria-atomic", "true");
            builder.AddContent(5, _say);
            builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        // With connection screens off nothing is subscribed and the announcements object stays
        // null, so SayAsync returns at once.
        if (!Screens.On) return;
        _announcements = new ConnectionAnnouncements(Connection.Status);
        Connection.Changed += OnChanged;
        Held.Changed += OnChanged;
        if (SaysOutageBand && Outage.On)
        {
            _listensToOutage = true;
            Outage.Changed += OnChanged;
        }
    }

    /// <summary>
    /// Change events can come from any thread; InvokeAsync moves the work onto the renderer's
    /// context.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(SayAsync);

    /// <summary>
    /// A notice never interrupts what a person is reading, so while the tab
    /// is in the background it keeps its turn.
    /// </summary>
    private async Task SayAsync()
    {
        if (_announcements is null) return;
        var said = _announcements.On(Connection.Status, Connection.Side,
            Held.SavingItself);
        var bandDue = said is null && _listensToOutage && Outage.AnnouncementDue;
        // The script is asked about focus only when the rules say the outcome depends on it.
        var focused = !OutageAnnouncerRules.NeedsFocus(said, bandDue) || await HasFocusAsync();
        var step = OutageAnnouncerRules.Decide(said, bandDue, focused);
        // Taking the band consumes the outage announcement, so it is spoken once.
        said = step.TakeBand ? Outage.TakeAnnouncement() : step.Say;
        // Repeating the same words is skipped, since rewriting an identical live region may not be
        // announced anyway.
        if (said is null || said == _say) return;
        _say = said;
        StateHasChanged();
    }

    // A script error counts as focused; a torn-down circuit or a cancelled
    // call does not.
    private async Task<bool> HasFocusAsync()
    {
        // A script error counts as focused so a notice is not held back forever; a gone circuit or
        // cancelled call counts as unfocused.
        try { return await Js.InvokeAsync<bool>("document.hasFocus"); }
        catch (JSException) { return true; }
        catch (JSDisconnectedException) { return false; }
        catch (TaskCanceledException) { return false; }
    }

    public void Dispose()
    {
        Connection.Changed -= OnChanged;
        Held.Changed -= OnChanged;
        // Outage is unsubscribed only if it was subscribed in OnInitialized.
        if (_listensToOutage) Outage.Changed -= OnChanged;
    }
}
