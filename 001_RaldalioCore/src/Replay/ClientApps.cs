using System;

namespace Raldalio.Core.Replay;

/// <summary>
/// What a client app may call itself in its requests. A request without the header names no app.
/// </summary>
public static class ClientApps
{
    /// <summary>
    /// The header an app names itself in.
    /// </summary>
    public const string Header = "X-Client-App";

    /// <summary>
    /// The worker's phone app.
    /// </summary>
    public const string Phone = "phone";

    /// <summary>
    /// Which app a header value names, compared case-blindly and ignoring surrounding whitespace,
    /// or null when it names none.
    /// </summary>
    public static string? Read(string? value) =>
        string.Equals(value?.Trim(), Phone, StringComparison.OrdinalIgnoreCase) ? Phone : null;

    /// <summary>
    /// Because Read trims and ignores case, " PHONE " counts as the phone. A null value or any
    /// other name does not.
    /// </summary>
    public static bool IsPhone(string? app) => Read(app) == Phone;
}
