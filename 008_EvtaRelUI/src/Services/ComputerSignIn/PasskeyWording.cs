using System;
using Raldalio.Application.DTOs.Auth;

namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>
/// The words around a pass, kept together so every place that shows them says
/// the same thing.
/// </summary>
public static class PasskeyWording
{
    public const string SignInWithPasskey = "Sign in with a passkey";
    public const string UnlockWithPasskey = "Unlock with a passkey";

    public const string RowName    = "Passkeys";
    public const string OffNote    = "Sign in with the PIN, fingerprint or face that unlocks this device, instead of your password.";
    public const string Kept       = "Your passkeys sign you in instead of your password. Add one on each device you use.";
    public const string AddHere    = "Add a passkey on this device";
    public const string SetUpDone  = "A passkey now signs you in on this device. Next time, choose Sign in with a passkey.";

    public const string OfferTitle = "Sign in faster on this device";
    public const string OfferLead  = "Add a passkey and next time you sign in with the PIN, fingerprint or face that unlocks this device, instead of your password.";
    public const string DoNotAsk   = "Do not ask me again on this device";
    public const string OfferLine  = "It takes a moment, and it only works on this device. Your password still works too.";

    public const string AlreadyHere = "This device already has a passkey for you in Raldalio.";
    public const string Failed      = "The passkey did not answer. Sign in with your password.";
    public const string Removed     = "That passkey no longer signs you in.";

    public const string SetUpNeedsPassword
        = "To add a passkey, sign out and sign in with your password, then come back here within ten minutes.";

    public const string NotRead = "Your passkeys could not be read just now.";

    /// <summary>
    /// Dates are shown in device local time as, for example, "3 Mar 2025"; a passkey never used
    /// reads "Not used yet."
    /// </summary>
    public static string Line(PasskeyDto passkey)
        => passkey.LastSignInAt is { } lastUsed
            ? $"Added {passkey.SetUpAt.ToLocalTime():d MMM yyyy}. Last used {lastUsed.ToLocalTime():d MMM yyyy}."
            : $"Added {passkey.SetUpAt.ToLocalTime():d MMM yyyy}. Not used yet.";
}

/// <summary>
/// Whether the sign-in page puts the passkey on, and later whether it asks for
/// one.
/// </summary>
public static class PasskeyOffers
{
    /// <summary>
    /// The passkey is offered up front only where this computer can answer and
    /// has used one before.
    /// </summary>
    public static bool OffersSignIn(bool available, bool remembered) => available && remembered;

    /// <summary>
    /// A pass is asked for only where this computer can answer, has none
    /// remembered, and the clerk has not said no here.
    /// </summary>
    public static bool AsksAfterPassword(bool available, bool remembered, bool declined)
        => available && !remembered && !declined;

    /// <summary>
    /// The "N" format writes the id as 32 hex digits with no hyphens, so each account gets its own
    /// declined key under the shared prefix.
    /// </summary>
    public static string DeclinedKey(Guid accountId) => $"raldalio.passkey.declined.{accountId:N}";
}
