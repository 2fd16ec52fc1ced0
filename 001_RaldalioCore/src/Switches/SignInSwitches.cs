namespace Raldalio.Core.Switches;

/// <summary>
/// Things a sign-in does when it is answered.
/// </summary>
public static class SignInSwitches
{
    /// <summary>Sign-in is paused after too many wrong answers from one name or place.</summary>
    public static readonly SwitchKey Throttle = new(
        "signin.throttle",
        "Pause sign-in for five minutes after too many wrong passwords for one name or " +
        "from one place, and for longer each time it happens again within a day: fifteen " +
        "minutes, then an hour.");

    /// <summary>A sign-in opens one organisation once.</summary>
    public static readonly SwitchKey TicketUsedOnce = new(
        "signin.ticket-used-once",
        "A sign-in opens one organisation once; choosing another needs the session it opened, " +
        "or a new sign-in.");

    /// <summary>PIN checks are paused after too many wrong ones in a row.</summary>
    public static readonly SwitchKey PinAttemptLimit = new(
        "signin.pin-attempt-limit",
        "Pause PIN checks for fifteen minutes after five wrong PINs in a row.");

    /// <summary>A password sign-in on a device not remembered for its person asks for a code.</summary>
    public static readonly SwitchKey CodeOnNewDevice = new(
        "signin.code-on-new-device",
        "Ask for a code sent by email or text when a password sign-in opens an organisation " +
        "on a device not remembered for the person, for positions that hold Confirm new " +
        "devices with a code.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static readonly IReadOnlyList<SwitchKey> All =
        [Throttle, TicketUsedOnce, PinAttemptLimit, CodeOnNewDevice];
}
