using Raldalio.Application.DTOs.Notifications;

namespace Raldalio.Client.Alerts;

/// <summary>Starting, stopping and checking alert monitoring on this one PC.</summary>
public static class PcAlertApi
{
    /// <summary>Starts this PC listening for alerts.</summary>
    public static Task<PcAlertListenResponse> ListenForPcAlertsAsync(this IRaldalioApiClient api, PcAlertListenRequest request) =>
        api.SendJsonAsync<PcAlertListenResponse>(HttpMethod.Post, "api/pc-alerts/listen", request, "This computer could not be set up");

    /// <summary>Stops this PC listening.</summary>
    public static Task<bool> StopPcAlertsAsync(this IRaldalioApiClient api, Guid listenerId) =>
        api.SendJsonAsync<bool>(HttpMethod.Delete, $"api/pc-alerts/listen/{listenerId}", null, "This computer could not be changed");

    /// <summary>One look at this PC's alerts since its last look.</summary>
    public static Task<PcAlertCheckResponse> CheckPcAlertsAsync(this IRaldalioApiClient api, PcAlertCheckRequest request) =>
        api.SendJsonAsync<PcAlertCheckResponse>(HttpMethod.Post, "api/pc-alerts/check", request, "Raldalio could not be reached");
}
