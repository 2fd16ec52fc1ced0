namespace Raldalio.Application.DTOs.Notifications;

public sealed class PcAlertCheckResponse
{
    /// <summary>
    ///  <see cref="Known"/> = false means the credentials resolve to no listener, so the
    ///  bell must unpair and re-register — exactly once, and only on that (a gone server
    ///  behaves like the empty queue: retry later).
    /// </summary>
    public bool Known { get; set; } = true;

    /// <summary>The pending alerts.</summary>
    public List<PcAlertItem> Alerts { get; set; } = [];
}
