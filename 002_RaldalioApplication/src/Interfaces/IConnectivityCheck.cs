using Raldalio.Application.DTOs.Connectivity;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Checks whether an address the program depends on can be reached.
/// </summary>
public interface IConnectivityCheck
{
    /// <summary>
    /// Tries the address and reports what came back.
    /// </summary>
    /// <param name="sessionHeader">The caller's session, when there is one.</param>
    /// <param name="address">A web address or a server's name.</param>
    Task<ConnectivityReport> CheckAsync(string? sessionHeader, string address,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The default answers false, so no caller is ever taken as platform staff unless an
    /// implementation says otherwise.
    /// </summary>
    bool HeldAsPlatformStaff(string? sessionHeader) => false;
}
