namespace Raldalio.Client.Offline;

/// <summary>How a device call ended, as <see cref="OfflineDeviceClient"/> tells it.</summary>
public enum DeviceCallEnding
{
    /// <summary>The service answered, with or without the data asked for.</summary>
    Answered,

    /// <summary>An undressed 404: the service never registered the route.</summary>
    NoSuchRoute,

    /// <summary>No answer yet: the budget was spent, or the connection or the body dropped.</summary>
    NoResponse,

    /// <summary>The name the enrolment reads for <see cref="NoResponse"/>: ask again once connected.</summary>
    NeedsReconnect = NoResponse,

    /// <summary>Offline access is off at the service.</summary>
    Off,
}

/// <summary>
/// One device call's verdict: how it ended, the status, the data of a successful envelope, or
/// the code and message of a refusal.
/// </summary>
public sealed record DeviceCall<T>(DeviceCallEnding Ending, int Status, T? Value, string? Code, string? Message)
    where T : class
{
    /// <summary>No answer yet.</summary>
    public static DeviceCall<T> NotComplete { get; } = new(DeviceCallEnding.NoResponse, 0, null, null, null);

    /// <summary>The route is not on the service.</summary>
    public static DeviceCall<T> NoSuchRoute { get; } = new(DeviceCallEnding.NoSuchRoute, 404, null, null, null);

    /// <summary>Answered with the data asked for.</summary>
    public bool Succeeded => Ending == DeviceCallEnding.Answered && Value is not null;
}
