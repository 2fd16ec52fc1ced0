using System.Net;

namespace Raldalio.Client;

/// <summary>
/// One rung as it was asked and answered: which rung, how it ended, what status it
/// answered with, and whether the thing that answered was an actual answer.
/// </summary>
public sealed record ProbeStep(
    ProbeRung Rung,
    ProbeStepEnding Ending,
    int? StatusCode = null,
    bool GatewayPage = false,
    string? Code = null)
{
    /// <summary>Why the session is over, as the rung that answered told it.</summary>
    public SessionOverReason Over { get; init; }

    /// <summary>The rung timed out.</summary>
    public bool TimedOut => Ending == ProbeStepEnding.TimedOut;

    /// <summary>The rung answered 2xx.</summary>
    public bool Succeeded => Ending == ProbeStepEnding.Answered
        && StatusCode is >= 200 and < (int)HttpStatusCode.MultipleChoices;

    /// <summary>The server answered with this status — and what answered was the server, not a gateway in front of it.</summary>
    public bool AnsweredWith(int status) =>
        Ending == ProbeStepEnding.Answered && StatusCode == status && !GatewayPage;

    /// <summary>A 503 from the connectivity rung whose code names a database.</summary>
    public bool DatabaseNotAnswering => Rung == ProbeRung.Connectivity
        && AnsweredWith((int)HttpStatusCode.ServiceUnavailable)
        && Application.DTOs.Connectivity.ConnectivityCodes.NamesADatabase(Code);

    /// <summary>An announced planned shutdown, answered on the connectivity rung.</summary>
    public bool Maintenance => Rung == ProbeRung.Connectivity && Succeeded
        && Code == "MAINTENANCE";

    /// <summary>When the server says the planned shutdown is expected to end; <c>null</c> when it did not say.</summary>
    public DateTime? MaintenanceEndsUtc { get; init; }

    /// <summary>A 503 the server flags as it starting back up, rather than an outage.</summary>
    public bool WarmingUp => Rung == ProbeRung.Health && AnsweredWith((int)HttpStatusCode.ServiceUnavailable)
        && Code == "WARMING_UP";
}
