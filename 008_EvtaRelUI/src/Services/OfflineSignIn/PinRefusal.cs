/*
 * Reasons a PIN can be refused; None is zero, the default, and IsUnsafe shares NotDigits' value.
 */
namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Why a PIN was refused.</summary>
public enum PinRefusal
{
    None,
    TooShort,
    TooLong,
    NotDigits,
    OneDigitRepeated,
    Run,
    RepeatedGroup,
    ReadsAsDate,
    Common,
    HolderBirthDate,
    HolderPhoneNumber,
    HolderStaffNumber,
    IsUnsafe = NotDigits,
}
