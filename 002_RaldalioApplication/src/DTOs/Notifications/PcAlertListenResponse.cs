/*
 * Returns the listener id and secret that a PC later sends back in PcAlertCheckRequest.
 */
namespace Raldalio.Application.DTOs.Notifications;

public sealed class PcAlertListenResponse
{
    public Guid ListenerId { get; set; }
    public string Secret { get; set; } = string.Empty;
}
