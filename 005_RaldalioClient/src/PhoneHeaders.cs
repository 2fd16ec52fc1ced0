namespace Raldalio.Client;

using Raldalio.Client.Offline;

/// <summary>
/// What came back when the phone was asked something.
/// </summary>
public sealed record PhoneCall<T>(
    PhoneCallEnding Ending,
    int? Status,
    T? Value,
    string? Code,
    string? Message,
    int? TriesLeft = null,
    string? Reason = null)
    where T : class
{
    /// <summary>
    /// A Done ending without a value still counts as not succeeded.
    /// </summary>
    public bool Succeeded => Ending == PhoneCallEnding.Done && Value is not null;

    /// <summary>
    /// Both no phone and a withdrawn answer mean the paired phone should be dropped.
    /// </summary>
    public bool ForgetsThisPhone => Ending is PhoneCallEnding.NoPhone or PhoneCallEnding.Withdrawn;

    public bool WasNotChecked => Ending == PhoneCallEnding.NotChecked;

    /// <summary>
    /// Only a withdrawal whose reason is exactly "PinTries" asks for the password.
    /// </summary>
    public bool NeedsPasswordForTries => Ending == PhoneCallEnding.Withdrawn && Reason == "PinTries";

    /// <summary>
    /// No value or message is carried; status and code are optional.
    /// </summary>
    public static PhoneCall<T> NotChecked(int? status = null, string? code = null) =>
        new(PhoneCallEnding.NotChecked, status, null, code, null);
}

/// <summary>
/// A raw body together with its device request signature.
/// </summary>
public sealed record PhoneSignedBody(ReadOnlyMemory<byte> Body, DeviceRequestSignature Signature);
