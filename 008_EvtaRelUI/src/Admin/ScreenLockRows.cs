using Raldalio.Application.DTOs.TenantSettings;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The two screen-lock timeouts Administration names.
///
/// They are over different things and each lives on its own platform. The computer screen covers
/// the browser; the phone locks its own app.
/// </summary>
public static class ScreenLockRows
{
    public const string ComputerName = "On computers, lock after";
    public const string PhoneName = "On phones and tablets, lock after";

    /// <summary>What a setting's caption says it does for this platform, saying what Never does.</summary>
    public static string ComputerCaption(int minutes) => minutes == 0
        ? "Never: the screen is only covered when someone locks it from their account menu, so a record left open stays readable."
        : "A warning shows two minutes before. " +
          "If nobody opens it again, they are signed out four hours after it locks. " +
          "Applies the next time each person signs in.";

    /// <summary>
    /// The phone caption adds that the PIN is still asked on start, which the computer caption has
    /// no counterpart for.
    /// </summary>
    public static string PhoneCaption(int minutes) => minutes == 0
        ? "Never: the phone app is only locked when someone locks it themselves, so a record left open stays readable. " +
          "It still asks for the PIN every time it starts."
        : "The phone app also locks when it is put away for this long. " +
          "A warning shows two minutes before, and the person's PIN opens it again. " +
          "If nobody opens it, they are signed out four hours after it locks. " +
          "Applies the next time each person signs in on their phone.";

    /// <summary>
    /// A save that changes only these. Null leaves a value as the server has it.
    /// </summary>
    public static UpdateTenantSettingsRequest Request(int? computerMinutes, int? phoneMinutes) => new()
    {
        ScreenLockMinutes = computerMinutes,
        PhoneLockMinutes = phoneMinutes,
    };
}
