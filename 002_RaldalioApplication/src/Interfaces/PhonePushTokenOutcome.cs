namespace Raldalio.Application.Interfaces;

/// <summary>
/// How keeping a phone's push token went.
/// </summary>
public enum PhonePushTokenOutcome
{
    /// <summary>
    /// The phone's push token was stored.
    /// </summary>
    Kept = 1,

    /// <summary>
    /// The caller is not a phone.
    /// </summary>
    NotAPhone = 2,

    /// <summary>
    /// What was sent is not a usable push address.
    /// </summary>
    NotAnAddress = 3,

    /// <summary>
    /// The token could not be kept just now.
    /// </summary>
    NotReady = 4,
}
