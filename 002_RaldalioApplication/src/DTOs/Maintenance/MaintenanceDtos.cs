using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Maintenance;

/// <summary>
/// Reason is required, while notes and forced disconnect are optional and off by default.
/// </summary>
public record CreateMaintenanceWindowRequest(
    MaintenanceMode Mode,
    MaintenanceUrgency UrgencyLevel,
    DateTime ScheduledStartUtc,
    DateTime ScheduledEndUtc,
    string Reason,
    string? InternalNotes = null,
    bool ForceDisconnect = false);

/// <summary>
/// What a refused write earns the caller.
///
/// The envelope codes live here so the desktop client can match them without
/// a hard-coded string (see Raldalio.Client.Data.AppCode).
/// </summary>
public static class MaintenanceRefusal
{
    /// <summary>
    /// Compared ordinally after trimming, so the header value must match this exact case.
    /// </summary>
    public const string Code = "MAINTENANCE";

    /// <summary>
    /// When the window ends, for a caller that cannot reach an API the guard answers
    /// for — because Raldalio is down, which is rather the point.
    ///
    /// Without this the desktop falls back to its own default and tells the operator
    /// to come back in 10 minutes while the work routes around the problem already.
    ///
    /// ISO-8601 round trip, because the client's own timestamps round trip (fresh
    /// proof on every keystroke depends on it) and a locale-shaped alternative is a
    /// bug waiting for a non-English install.
    /// </summary>
    public const string UntilHeader = "X-Raldalio-Maintenance-Until";

    /// <summary>The text shown to the user whose change was refused.</summary>
    public const string Message = "Raldalio is down for planned maintenance, so this change was not made. Try again once it is back.";

    /// <summary>The item key that marks a request as being refused for maintenance.</summary>
    public const string RefusingItem = "Raldalio.MaintenanceRefusing";

    /// <summary>
    /// Why the value is clamped before the caller waits on it.
    ///
    /// <c>HttpResponseMessage.Headers</c> says it without a natural language: "Values
    /// that violate the maximum allowed value will result in an ArgumentException being
    /// thrown when accessing this property." So a producer computing "the end of today"
    /// from a timezone that disagrees with the client's turns a correct 503 into a
    /// crash, and an overnight window — midnight into 05:00 is routine for a
    /// manufacturer — parks the operator for eighteen hours.
    ///
    /// 60 seconds is the same figure the M365 document endpoint already quotes;
    /// the floor means "retry now, and again in a moment".
    /// </summary>
    public static readonly TimeSpan DefaultRetryAfter = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The floor stops a window ending in a few seconds from producing a near-zero wait; the
    /// ceiling bounds the wait at one hour however long the window runs.
    /// </summary>
    public static readonly TimeSpan MinRetryAfter = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan MaxRetryAfter = TimeSpan.FromHours(1);

    /// <summary>
    /// How long until capacity returns — the window's end while one is scheduled,
    /// otherwise a bounded default. Never throws on a bad end: a nonsense window
    /// degrades to the default rather than turning a clean refusal into a crash.
    /// </summary>
    public static TimeSpan RetryAfter(DateTime? endsUtc, DateTime nowUtc)
    {
        // A missing end or an end at or before now gives the 60-second default, not the 30-second
        // floor.
        if (endsUtc is not { } at || at <= nowUtc) return DefaultRetryAfter;
        var wait = at - nowUtc;
        // Example: an end 10 seconds away waits 30 seconds; one 20 minutes away waits 20 minutes;
        // one 5 hours away waits 1 hour.
        if (wait < MinRetryAfter) return MinRetryAfter;
        return wait > MaxRetryAfter ? MaxRetryAfter : wait;
    }

    /// <summary>The header's wire form: UTC, round-trippable.</summary>
    public static string UntilValue(DateTime endsUtc) =>
        DateTime.SpecifyKind(
                endsUtc.Kind == DateTimeKind.Local ? endsUtc.ToUniversalTime() : endsUtc,
                DateTimeKind.Utc)
            .ToString("O", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Parse the header; null if it is absent, empty, or not a date.</summary>
    public static DateTime? ParseUntil(string? value)
    {
        // The length cap rejects oversized header values before parsing; the round-trip form is
        // about 28 characters.
        if (string.IsNullOrWhiteSpace(value) || value.Length > 64) return null;
        return DateTime.TryParse(value.Trim(), System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
            out var at)
            ? DateTime.SpecifyKind(at, DateTimeKind.Utc)
            : null;
    }

    /// <summary>True when the response carries the maintenance code header.</summary>
    public static bool Says(System.Net.Http.HttpResponseMessage response) =>
        response.Headers.TryGetValues("X-Raldalio-Code", out var values)
        && string.Equals(values.FirstOrDefault()?.Trim(), Code, StringComparison.Ordinal);

    /// <summary>
    /// True when a response is the guard's 503 and nothing else that returns one.
    ///
    /// The header is what makes the client's fallback safe rather than merely kind.
    ///
    /// Without it, the desktop cannot prefer its cached copy — writing it back would
    /// "succeed" by ordering the client to reverse a change — so the refused user
    /// either gets a dead end or, if the screen saves a whole list, a farewell that
    /// discards everything they loaded. The header names the one exception: this
    /// response was written, deliberately, while Raldalio would not save data.
    /// </summary>
    /// <remarks>
    /// Does not test <see cref="HttpRequestException.StatusCode"/>, because the
    /// client's <c>SendAsync</c> begins <c>EnsureSuccessStatusCode()</c> and so
    /// never returns this response to anything that would check it.
    ///
    /// The media type is checked too, so a proxy 503 or a framework one without the
    /// header does not get the benefit of the doubt.
    /// </remarks>
    public static bool IsRefusal(System.Net.Http.HttpResponseMessage response) =>
        response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable
        && response.Content?.Headers.ContentType?.MediaType is { } media
        && media.Contains("json", StringComparison.OrdinalIgnoreCase)
        && Says(response);

    /// <summary>
    /// When the refusing window is scheduled to end, if the response says.
    ///
    /// A malformed header is not an error: the refusal itself is still true, and
    /// the caller falls back to asking the user to retry later.
    /// </summary>
    public static DateTime? UntilOf(System.Net.Http.HttpResponseMessage response) =>
        response.Headers.TryGetValues(UntilHeader, out var values)
            ? ParseUntil(values.FirstOrDefault())
            : null;
}

/// <summary>
/// The deliberate refusal an offline client caches next to the offline tree, so a
/// document already on the device can say the same thing the server already says —
/// without a round trip to learn one it is within its rights to already know.
///
/// One field and no more. Everything else a caller might want comes from
/// asking again (<see cref="MaintenanceRefusal.UntilOf"/>): the cache is of what <em>this server</em>
/// refuses, so the server is the only thing that ever needs to be believed about it,
/// and a second image of the same window is where the two would eventually disagree.
/// </summary>
public sealed record MaintenanceRefusalDto(DateTime? ScheduledEndUtc);
