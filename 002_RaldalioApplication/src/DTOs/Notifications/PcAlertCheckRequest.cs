namespace Raldalio.Application.DTOs.Notifications;

/// <summary>
///  The PC's listener id together with its <see cref="Secret"/>.
/// </summary>
public sealed class PcAlertCheckRequest
{
    /// <summary>
    /// ListenerId and Secret together identify one paired PC.
    /// </summary>
    public Guid ListenerId { get; set; }
    public string? Secret { get; set; }
}
