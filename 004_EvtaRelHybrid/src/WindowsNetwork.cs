using System.Net.NetworkInformation;

namespace EvtaRel.Hybrid;

/// <summary>Whether this device is on a network, reported by Windows rather than measured.
/// The answer is asked for in the moment, and <see cref="Changed"/> is raised whenever Windows
/// reports a change of availability or of address.</summary>
public sealed class WindowsNetwork : EvtaRel.UI.Services.Connectivity.IWindowsNetwork, IDisposable
{
    /// <summary>
    /// Subscribing to the static NetworkChange events keeps this instance reachable until Dispose
    /// removes both handlers.
    /// </summary>
    public WindowsNetwork()
    {
        NetworkChange.NetworkAvailabilityChanged += OnAvailabilityChanged;
        NetworkChange.NetworkAddressChanged += OnAddressChanged;
    }

    public bool? IsAvailable
    {
        get
        {
            try
            {
                // Asked afresh on every read; null means Windows could not answer, which is not
                // the same as false.
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch
            {
                return null;
            }
        }
    }


    public event Action? Changed;

    private void OnAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) => Raise();
    private void OnAddressChanged(object sender, EventArgs e) => Raise();

    private void Raise()
    {
        try
        {
            // Windows raises these on its own threads, so a listener is called off the UI thread.
            Changed?.Invoke();
        }
        catch
        {
            // Whatever is listening is not this service's to break.
        }
    }

    public void Dispose()
    {
        NetworkChange.NetworkAvailabilityChanged -= OnAvailabilityChanged;
        NetworkChange.NetworkAddressChanged -= OnAddressChanged;
    }
}
