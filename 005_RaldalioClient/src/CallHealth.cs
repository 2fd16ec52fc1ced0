using System;

namespace Raldalio.Client;

/// <summary>
/// How one call ended, as far as the connection is concerned. A timeout is told
/// apart from an error the server answered with, and from a network failure.
/// </summary>
public enum CallEnd
{
    /// <summary>Answered within the call's own deadline. Counts towards nothing.</summary>
    Answered,

    /// <summary>The server answered with an error, or a response the client could not read.</summary>
    ServerError,

    /// <summary>Connection refused, reset, DNS failure, socket closed.</summary>
    NetworkError,

    /// <summary>The connection was up and the call ran past its deadline.</summary>
    TimedOut
}

/// <summary>
/// Tracks the calls in flight.
/// </summary>
public interface ICallFlight
{
    /// <summary>How many calls are outstanding right now.</summary>
    long Left(string Method, string Route);

    /// <summary>One call finished. Balance what was taken.</summary>
    void Landed(long token);
}

/// <summary>Receives failures of API calls.</summary>
public interface IApiDiagnosticsSink
{
    /// <summary>
    /// The context names the call that failed, so several failures of one exception type can be
    /// told apart.
    /// </summary>
    void ReportApiFailure(Exception exception, string context);
}

/// <summary>Keeps answers out of the cache while isolation is on.</summary>
public interface ICacheIsolation
{
    /// <summary>
    /// While this is true, answers that arrive are not written to the cache.
    /// </summary>
    bool NoStore { get; }

    /// <summary>
    /// Turns isolation on, so NoStore reads true until Release is called.
    /// </summary>
    void Isolate();

    /// <summary>
    /// Turns isolation off, so answers may be cached again.
    /// </summary>
    void Release();
}

/// <summary>Told of each call the server answered.</summary>
public interface ICallAnswers
{
    /// <summary>
    /// Status is the HTTP status the server sent; createdId carries the id of anything the call
    /// made, where there is one.
    /// </summary>
    void Answered(string method, string route, string path, int status, string createdId);
}

/// <summary>Told how each call ended, how long its round trip took, and how many tries it needed.</summary>
public interface ICallHealth
{
    /// <summary>
    /// Tries counts every attempt, the first included, so one try means the call was never retried.
    /// </summary>
    void Ended(CallEnd end, int roundTripMs, int tries);
}

/// <summary>
/// The connectivity-relevant outcome of one call — the narrow signal the shell
/// watches to decide whether the client still has a server to talk to.
/// </summary>
public enum ConnectivityKind
{
    /// <summary>No usable HTTP response came back. The shell serves the disk copy.</summary>
    NotSent,

    /// <summary>
    /// The request may have gone through, and the answer cannot be read — so there
    /// is nothing to render from.
    /// </summary>
    OutcomeUnknown,

    /// <summary>One item is missing from the cached copy. The shell serves the copy all the same.</summary>
    NotInCopy,

    /// <summary>
    /// There is no cached copy either, so nothing can be shown until the server answers.
    /// </summary>
    NeedsConnection,

    /// <summary>The outcome is not known: the other name of <see cref="OutcomeUnknown"/>.</summary>
    Unknown = OutcomeUnknown,

    /// <summary>The request may have landed: the other name of <see cref="OutcomeUnknown"/>.</summary>
    MayHaveLanded = OutcomeUnknown,
    UncertainOutcome = OutcomeUnknown,

    /// <summary>The write may already have been committed: the other name of <see cref="OutcomeUnknown"/>.</summary>
    MightAlreadyHaveCommitted = OutcomeUnknown,

    /// <summary>The connection failed before an answer: the other name of <see cref="NotSent"/>.</summary>
    Connection = NotSent,

    /// <summary>The server's answer could not be read: the other name of <see cref="OutcomeUnknown"/>.</summary>
    Server = OutcomeUnknown,
}
