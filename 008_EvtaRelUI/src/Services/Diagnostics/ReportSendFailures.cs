using System.Net;
using System.Net.Http;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>What the send needs from a failure — the type of it,
/// never the text, so the same failure is remembered the same whatever
/// language or PC it was seen with.</summary>
public enum ReportSendFailure
{
    /// <summary>What was refused by the service — it was not
    /// filed.</summary>
    Refused,

    /// <summary>The service could not be reached — the report may be
    /// on hand to send again.</summary>
    NotConnected,

    /// <summary>Lost at the end of the timeout — whether it reached
    /// the service is not known.</summary>
    TimedOut,

    /// <summary>The connection was cut while listening — unknown
    /// whether it reached the service.</summary>
    CutOff,

    /// <summary>There is no session.</summary>
    NoSession,

    /// <summary>An administrator is viewing as someone — the report
    /// is not theirs to send.</summary>
    ViewingAs,

    /// <summary>Too many attempts, this account.</summary>
    Busy,

    /// <summary>The service fell over — the report is likely on
    /// hand.</summary>
    ServerFault,

    /// <summary>Nothing to send with — the reference is all there is,
    /// and it is worth sending once the client can connect.</summary>
    NoClient,

    /// <summary>The app ended while a send was in process.</summary>
    AppEnded,

    /// <summary>Something else.</summary>
    Other,

    /// <summary>The service stopped responding partway through, after
    /// the connection had been made — unknown whether the report
    /// arrived.</summary>
    EndedWhileSending,
}

/// <summary>How a failed send is told apart, and what follows from
/// it.</summary>
public static class ReportSendFailures
{
    // The error code the service gives when an administrator is
    // viewing as someone else.
    private const string ReadOnlyView = "read_only_impersonation";

    /// <summary>What <paramref name="exception"/> came of.</summary>
    public static ReportSendFailure KindOf(Exception exception) => exception switch
    {
        ConnectivityException { TimedOut: true } => ReportSendFailure.TimedOut,
        ConnectivityException { Kind: ConnectivityKind.OutcomeUnknown } => ReportSendFailure.CutOff,
        ConnectivityException { Kind: ConnectivityKind.NotSent or ConnectivityKind.NeedsConnection } =>
            ReportSendFailure.NotConnected,
        ConnectivityException => ReportSendFailure.NotConnected,

        ApiException { StatusCode: HttpStatusCode.Unauthorized } => ReportSendFailure.NoSession,
        ApiException { StatusCode: HttpStatusCode.Forbidden, ErrorCode: ReadOnlyView } =>
            ReportSendFailure.ViewingAs,
        ApiException { StatusCode: HttpStatusCode.TooManyRequests } => ReportSendFailure.Busy,
        ApiException { StatusCode: >= HttpStatusCode.InternalServerError } =>
            ReportSendFailure.ServerFault,
        ApiException => ReportSendFailure.Refused,

        HttpRequestException h => SendRules.NeverSent(h) ? ReportSendFailure.NotConnected : ReportSendFailure.CutOff,

        OperationCanceledException => ReportSendFailure.TimedOut,

        _ => ReportSendFailure.Other,
    };

    /// <summary>Whether the report may go again after this
    /// failure.</summary>
    public static bool SendsAgain(ReportSendFailure kind) => kind switch
    {
        ReportSendFailure.NotConnected or ReportSendFailure.NoSession
            or ReportSendFailure.ViewingAs or ReportSendFailure.Busy
            or ReportSendFailure.ServerFault or ReportSendFailure.NoClient
            or ReportSendFailure.AppEnded or ReportSendFailure.Other => true,

        _ => false,
    };

    /// <summary>Whether the failure says the report may be stored —
    /// it may have reached the service before the send was
    /// lost.</summary>
    public static bool MayBeStored(ReportSendFailure kind) => kind is
        ReportSendFailure.TimedOut or ReportSendFailure.CutOff
            or ReportSendFailure.EndedWhileSending;

    /// <summary>Whether the failure counts towards giving up — a
    /// fault of the service or a failure the app cannot name.</summary>
    public static bool CountsTowardsGivingUp(ReportSendFailure kind) =>
        kind is ReportSendFailure.ServerFault or ReportSendFailure.Other;
}
