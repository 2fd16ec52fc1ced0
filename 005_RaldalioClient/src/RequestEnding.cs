namespace Raldalio.Client;

/// <summary>
/// How a request through the pipeline ended. The connection monitor names some endings in its
/// own words; those names stand for the same endings.
/// </summary>
public enum RequestEnding
{
    /// <summary>The server answered, whatever the status.</summary>
    Answered,

    /// <summary>Not sent: the connection was known to be down.</summary>
    FailedFast,

    /// <summary>Not sent: the circuit breaker was open.</summary>
    CircuitOpen,

    /// <summary>The connection failed, or could not be opened.</summary>
    TransportFailed,

    /// <summary>No answer came in time.</summary>
    TimedOut,

    /// <summary>A gateway's page came back instead of the service's answer.</summary>
    GatewayPage,

    /// <summary>The service is down for planned maintenance.</summary>
    Maintenance,

    TransportFailure = TransportFailed,
    Watchdog = TimedOut,
    GatewayResponse = GatewayPage,
    MaintenanceResponse = Maintenance,
}
