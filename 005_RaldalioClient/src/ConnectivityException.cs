using System.Net;

namespace Raldalio.Client;

/// <summary>
/// The connection to Raldalio itself failed - there is nothing in Raldalio's own hand.
/// </summary>
/// <remarks>
/// A distinct type rather than an http-layer error string, so anything that catches this can
/// say the one true thing - Raldalio could not be reached - and nothing ever builds its answer
/// by matching words in an exception's message.
/// </remarks>
public sealed class ConnectivityException : ApiException
{
    /// The caller's own sentence, set through <see cref="InWords"/>.
    private readonly string? _sentence;

    /// The sentence shown when Raldalio is down for planned maintenance.
    public const string MaintenanceMessage =
        "Raldalio is down for planned maintenance, so nothing was changed.";

    /// What kind of connection failure this is.
    public ConnectivityKind Kind { get; }

    /// A read that never answered, versus a write that may have gone - which is why a
    /// write's message tells the user to check before trying again.
    public bool IsRead { get; }

    /// The attempt ran out of time rather than failing at once.
    public bool TimedOut { get; }

    /// The call ran out of time rather than failing at once, and it was a write - so a request
    /// that had already left may still land. A read that times out changes nothing either way,
    /// so only a write carries the warning.
    public bool MayStillLand => TimedOut && !IsRead;

    /// True when nothing reached Raldalio: the request was not sent, is not in the offline copy,
    /// or needs a connection.
    public bool NothingSent => Kind is ConnectivityKind.NotSent or ConnectivityKind.NotInCopy or ConnectivityKind.NeedsConnection;

    public ConnectivityException(
        ConnectivityKind kind,
        bool isRead = false,
        Exception? innerException = null,
        bool timedOut = false)
        : base(MessageFor(kind, isRead, timedOut), null, HttpStatusCode.ServiceUnavailable, false, null, innerException)
    {
        // A copy's answer never runs out of time.
        if (timedOut && kind is ConnectivityKind.NotInCopy or ConnectivityKind.NeedsConnection)
        {
            throw new ArgumentException("A copy's answer never runs out of time.", nameof(timedOut));
        }

        Kind = kind;
        IsRead = isRead;
        TimedOut = timedOut;
    }

    /// Same conditions, another sentence. Nothing else moves: <see cref="MayStillLand"/> reads
    /// the flags themselves, never the words.
    private ConnectivityException(ConnectivityException said, string sentence)
        : base(sentence, null, HttpStatusCode.ServiceUnavailable, false, null, said)
    {
        // Every flag is copied from the original, which also becomes the inner exception, so only
        // the wording changes.
        Kind = said.Kind;
        IsRead = said.IsRead;
        TimedOut = said.TimedOut;
        Maintenance = said.Maintenance;
        MaintenanceEndsUtc = said.MaintenanceEndsUtc;
        _sentence = sentence;
    }

    /// <summary>
    /// Refuses a blank sentence; otherwise Clause would be empty and the user would see no reason
    /// at all.
    /// </summary>
    public ConnectivityException InWords(string sentence)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sentence);
        return new ConnectivityException(this, sentence);
    }

    /// <summary>Raldalio refused this request up front for planned maintenance.
    /// <paramref name="maintenanceEndsUtc"/> is the moment the window closes, when known.
    /// Nothing was changed.</summary>
    private ConnectivityException(bool isRead, DateTime? maintenanceEndsUtc)
        : base(MaintenanceMessage, null, HttpStatusCode.ServiceUnavailable)
    {
        // Maintenance counts as NotSent, so NothingSent is true and TimedOut stays false.
        // MayStillLand is therefore never true for a maintenance refusal.
        Kind = ConnectivityKind.NotSent;
        IsRead = isRead;
        Maintenance = true;
        MaintenanceEndsUtc = maintenanceEndsUtc;
    }

    /// <summary>
    /// The only way to reach the maintenance constructor; keeping it named stops it from being
    /// mixed up with the public one.
    /// </summary>
    public static ConnectivityException ForMaintenance(bool isRead, DateTime? maintenanceEndsUtc)
        => new(isRead, maintenanceEndsUtc);

    /// True when Raldalio refused this up front for planned maintenance. Nothing was changed.
    public bool Maintenance { get; }

    /// When <see cref="Maintenance"/> says the window closes, in UTC. Null for an ordinary
    /// connection failure.
    public DateTime? MaintenanceEndsUtc { get; }

    /// <summary>
    /// The user sees exactly Message, so any sentence passed to InWords is shown as given.
    /// </summary>
    public override string UserMessage => Message;

    /// <summary>
    /// What is true of the connection that failed, without a trailing full stop.
    /// </summary>
    public string Clause => _sentence?.TrimEnd('.') ?? (Maintenance
            ? "Raldalio is down for planned maintenance"
            : Kind switch
            {
                ConnectivityKind.NotInCopy => "This is not in the offline copy",
                ConnectivityKind.NeedsConnection => "This needs a connection to Raldalio",
                // Checked after the copy cases - no copy's answer ever runs out of time.
                _ when TimedOut => "Raldalio did not answer in time",
                ConnectivityKind.OutcomeUnknown => "Raldalio stopped answering part way through",
                _ => "Raldalio could not be reached"
            });

    /// The one sentence about a connection that failed, shared by everything that builds one
    /// of these, so the wordings can never drift apart.
    public static string MessageFor(ConnectivityKind kind, bool isRead, bool timedOut = false) => kind switch
    {
        ConnectivityKind.NotInCopy => "This is not in the offline copy.",
        ConnectivityKind.NeedsConnection => "This needs a connection to Raldalio.",
        _ => isRead
            ? (timedOut ? "Raldalio did not answer in time." : "Raldalio could not be reached.")
            : timedOut
                ? "Raldalio did not answer in time. It may still go through, so look again in a few minutes before you do it again."
                : kind == ConnectivityKind.OutcomeUnknown
                    ? "Raldalio stopped answering part way through, so check whether it went through before you do it again."
                    : "Raldalio could not be reached, so nothing was sent."
    };
}
