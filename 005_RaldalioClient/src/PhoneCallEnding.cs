namespace Raldalio.Client;

/// <summary>
/// How a call about a phone, a computer sign-in or a passkey ended. The sign-in flows name some
/// endings in their own words; those names stand for the same endings.
/// </summary>
public enum PhoneCallEnding
{
    /// <summary>The server answered and the answer carries the value.</summary>
    Done,

    /// <summary>Nothing was checked: no answer, a gateway page, a fault or a throttle. Nothing was used up.</summary>
    NotChecked,

    /// <summary>The PIN or the answer was wrong.</summary>
    WrongPin,

    /// <summary>The phone or the way of signing in was withdrawn.</summary>
    Withdrawn,

    /// <summary>The server does not know the phone or the way of signing in.</summary>
    Unknown,

    /// <summary>The server refused, with its reason.</summary>
    Refused,

    /// <summary>There is no phone paired here.</summary>
    NoPhone,

    Answered = Done,
    Failed = NotChecked,
    ServerNeverAnswered = NotChecked,
    Invalid = WrongPin,
    Expired = Withdrawn,
    NotFound = Unknown,
}
