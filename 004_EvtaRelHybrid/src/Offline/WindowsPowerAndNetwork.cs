using System.Net.NetworkInformation;
using Microsoft.Win32;
using Raldalio.Client.Offline;
using Windows.Networking.Connectivity;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// The power and network changes Windows reports, for the background refresh and the device
/// check: a move onto battery, the network going up or down, and whether the network in use is
/// metered. Windows raises these on its own threads.
/// </summary>
public sealed class WindowsPowerAndNetwork : IPowerAndNetwork, IDisposable
{
    public WindowsPowerAndNetwork()
    {
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
        NetworkChange.NetworkAvailabilityChanged += OnAvailabilityChanged;
    }

    public event Action<PowerSource>? PowerChanged;

    public event Action<bool>? NetworkChanged;

    /// <summary>A fixed or variable cost, roaming, or a plan near or over its limit counts as
    /// metered; a network Windows cannot describe does not.</summary>
    public bool Metered
    {
        get
        {
            try
            {
                var cost = NetworkInformation.GetInternetConnectionProfile()?.GetConnectionCost();
                return cost is not null
                    && (cost.NetworkCostType is NetworkCostType.Fixed or NetworkCostType.Variable
                        || cost.Roaming || cost.ApproachingDataLimit || cost.OverDataLimit);
            }
            catch
            {
                return false;
            }
        }
    }

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        // Only the move onto battery is a source its users name; a move to mains is not raised.
        if (e.Mode == PowerModes.StatusChange
            && System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == System.Windows.Forms.PowerLineStatus.Offline)
            Raise(() => PowerChanged?.Invoke(PowerSource.Battery));
    }

    private void OnAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) =>
        Raise(() => NetworkChanged?.Invoke(e.IsAvailable));

    private static void Raise(Action raise)
    {
        try
        {
            raise();
        }
        catch
        {
            // Whatever is listening is not this service's to break.
        }
    }

    public void Dispose()
    {
        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        NetworkChange.NetworkAvailabilityChanged -= OnAvailabilityChanged;
    }
}
