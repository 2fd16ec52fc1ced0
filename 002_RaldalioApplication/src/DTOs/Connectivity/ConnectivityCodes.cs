namespace Raldalio.Application.DTOs.Connectivity;

/// <summary>
/// The codes the API writes in the X-Raldalio-Code header, read wherever those
/// responses are handled and logged. Named once so the writer and the readers
/// cannot drift: a retry decision, an alert classification and the harness that
/// asserts exact responses all agree on a string, and a mistyped copy fails
/// silently rather than loudly.
/// </summary>
public static class ConnectivityCodes
{
    /// <summary>The response header the server writes the code in.</summary>
    public const string Header = "X-Raldalio-Code";

    /// The request never reached the database.
    public const string DatabaseNotAnswering = "DATABASE_NOT_ANSWERING";

    /// Signing in never got an answer from the database — the request was
    /// rejected, so the caller knows nothing happened.
    public const string SignInDatabaseNotAnswering = "SIGN_IN_DATABASE_NOT_ANSWERING";

    /// A question failed for another reason.
    public const string CheckFailed = "CONNECTIVITY_CHECK_FAILED";

    /// More questions than the client may ask in a minute.
    public const string TooManyChecks = "TOO_MANY_CHECKS";

    /// The session's absolute lifetime ran out.
    public const string SessionOver = "SESSION_OVER";

    /// Asleep — the application pool is starting up.
    public const string WarmingUp = "WARMING_UP";

    /// Longest any of them runs.
    public const int MaxLength = 64;

    /// Whether a code names a problem with the database — the retry worth
    /// having, and the event worth alerting on.
    public static bool NamesADatabase(string code) =>
        code == DatabaseNotAnswering || code == SignInDatabaseNotAnswering;

    /// Whether a value is the right shape to be a code at all: short, and
    /// upper-case with underscores. The server and the client both check,
    /// because a value from a proxy or a future server is not trusted.
    public static bool IsCode(string? value) =>
        value is { Length: > 0 and <= MaxLength } &&
        value.All(c => c is >= 'A' and <= 'Z' or '_' or >= '0' and <= '9');
}
