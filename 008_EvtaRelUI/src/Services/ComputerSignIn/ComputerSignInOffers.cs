using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Modules;
using Raldalio.Core;
using Raldalio.Core.Entities.Master;
using Raldalio.Core.Modules;

namespace EvtaRel.UI.Services.ComputerSignIn;

/// <summary>
/// The choices laid in ONE sign-in, according to the save made of them on <b>this
/// computer</b> (see <see cref="ComputerSignInRecord"/>).
/// </summary>
/// <remarks>
/// <para>
/// A computer can hold more than one save. <see cref="Any"/> looks at whether
/// there is a choice at all. A fresh computer holding no choice is exactly how the
/// page stood before this existed.
/// </para>
/// </remarks>
public sealed record ComputerSignInChoices(ComputerSignInRecord? Hello, ComputerSignInRecord? Pin, string? Note)
{
    /// <summary>
    /// The shared empty value; Any is false, so the page shows only the password sign-in.
    /// </summary>
    public static ComputerSignInChoices None { get; } = new(Hello: null, Pin: null, Note: null);

    /// <summary>Whether there is anything to offer at all. When not, the sign-in opens as it always has.</summary>
    public bool Any => Hello is not null || Pin is not null;
}

/// <summary>
/// Which of this computer's saves is laid in a sign-in, and whether the page
/// asks about setting the computer up for quick sign-in afterwards.
/// </summary>
/// <remarks>
/// <para>
/// A saved PIN no longer inside its
/// <see cref="ComputerSignInRecord.PinLeaseEndsAt">lease</see> is never offered.
/// </para>
/// </remarks>
public static class ComputerSignInOffers
{
    /// <summary>
    /// The choices to offer with somebody's <b>login name</b>, on the page before
    /// anybody is signed in. The name is matched without regard to case.
    /// </summary>
    /// <param name="helloWorks">Windows Hello can actually answer on this computer right now.</param>
    /// <param name="pinWorks">The PIN can be used on this computer right now.</param>
    /// <param name="nowUtc">The current time, UTC.</param>
    public static ComputerSignInChoices ForSignIn(
        string? signInName,
        IEnumerable<ComputerSignInRecord> records,
        bool helloWorks, bool pinWorks, DateTime nowUtc)
    {
        // A null or all-blank name trims to empty and offers nothing rather than matching records
        // saved under a blank name.
        string name = signInName?.Trim() ?? "";
        if (name.Length == 0) return ComputerSignInChoices.None;

        // Both sides are trimmed before the case-blind compare, so " Ann " and "ann" pick the same
        // saves.
        return Newest(
            records.Where(r => string.Equals(r.SignInName.Trim(), name,
                StringComparison.OrdinalIgnoreCase)),
            helloWorks, pinWorks, nowUtc);
    }

    /// <summary>
    /// The choices to offer for <b>the person an idle screen is LOCKED for</b>, keyed
    /// by their account and company rather than by a login name.
    /// </summary>
    public static ComputerSignInChoices ForUnlock(
        Guid? accountId, Guid? tenantId, IEnumerable<ComputerSignInRecord> records,
        bool helloWorks, bool pinWorks, DateTime nowUtc)
    {
        // Both ids are needed; with either missing no save is matched, so an unlock never falls
        // back to another person's save.
        if (accountId is not { } account || tenantId is not { } tenant) return ComputerSignInChoices.None;
        // Keyed by account and company together, so one person's save for another company is not
        // offered on this lock screen.
        return Newest(records.Where(r => r.UserAccountId == account && r.TenantId == tenant),
            helloWorks, pinWorks, nowUtc);
    }

    /// <summary>The newest of a method's saves, only where it is still allowed to be laid.</summary>
    private static ComputerSignInChoices Newest(
        IEnumerable<ComputerSignInRecord> records,
        bool helloWorks, bool pinWorks, DateTime nowUtc)
    {
        // Sorting newest first lets FirstOrDefault pick the latest save of each kind; ties on
        // SetUpAt keep the input order, since the sort is stable.
        var all = records.OrderByDescending(r => r.SetUpAt).ToList();

        // When Hello cannot answer here, no Hello save is offered even if one is stored; the same
        // holds for the PIN below.
        var hello = helloWorks
            ? all.FirstOrDefault(r => r.Kind == ComputerSignInKind.WindowsHello)
            : null;
        // Only the newest PIN is looked at, so an older PIN with a live lease is not offered when
        // the newest one's lease has run.
        var pin = pinWorks
            ? all.FirstOrDefault(r => r.Kind == ComputerSignInKind.Pin)
            : null;

        // The note stays null unless a lease has run out; a PIN with no lease end is treated as
        // never expiring here.
        string? note = null;
        // A saved PIN whose lease has run is not offered at all, and the note says why.
        if (pin?.PinLeaseEndsAt is { } ends && ends < nowUtc)
        {
            // The lease check comes after the pinWorks gate, so when the PIN cannot be used no
            // lease note is shown either.
            pin = null;
            // With Hello also missing, Any is false yet the note is still carried, so the page can
            // explain the missing PIN.
            note = ComputerSignInWording.LeaseEnded;
        }

        // For example, with a PIN lease ending at 09:00 UTC and nowUtc at 09:01, pin is null and
        // note is LeaseEnded; at exactly 09:00 the PIN is still offered, because the compare is
        // strict.
        return new ComputerSignInChoices(hello, pin, note);
    }

    /// <summary>
    /// Whether quick sign-in on this computer should be offered once the password
    /// is through: not declined, nothing set up yet, and a method works here.
    /// </summary>
    public static bool AsksAfterPassword(bool helloWorks, bool pinWorks, bool hasHello, bool hasPin, bool declined)
        => !declined && !hasHello && !hasPin && (helloWorks || pinWorks);

    /// <summary>Whether the Hello choice is shown: Hello works, the key is held, nobody is viewed as, and signed in.</summary>
    public static bool ShowsHello(bool helloWorks, bool holdsKey, bool viewingAs, bool signedIn)
        => helloWorks && holdsKey && !viewingAs && signedIn;

    /// <summary>Whether the PIN choice is shown: the PIN works, nobody is viewed as, and signed in.</summary>
    public static bool ShowsPin(bool pinWorks, bool viewingAs, bool signedIn)
        => pinWorks && !viewingAs && signedIn;

    /// <summary>
    /// The person running the app may set up quick sign-in on this computer now:
    /// their password sign-in is still fresh.
    /// </summary>
    public static bool CanSetUpNow(DateTime? passwordSignedInAtUtc, DateTime nowUtc)
        => PhoneDeviceRules.PasswordIsFresh(passwordSignedInAtUtc, nowUtc);

    /// <summary>
    /// The person running the app holds the module for signing in on this device.
    /// </summary>
    public static bool HoldsDeviceKey(UserPermissionsDto me, ModuleLookups? owners = null)
    {
        // A null caller fails here, before the module lookup.
        ArgumentNullException.ThrowIfNull(me);
        // The module code must match the one the permissions carry; changing it turns Hello off
        // for everyone who holds the old code.
        return ModuleSurfaces.May(me, "SIGN_IN_DEVICE", owners);
    }

    /// <summary>
    /// The browser key for "do not ask again" on this computer, for this account. Per
    /// account, not per computer: on a shared computer one person saying no is for
    /// them, and must not switch the next person's question off.
    /// </summary>
    public static string DeclinedKey(Guid accountId) => $"evtarel.quickSignIn.declined.{accountId:N}";

    /// <summary>
    /// The name of the Windows Hello key laid for this save. Derived from the save's
    /// own id, so setting up again makes a NEW key.
    /// </summary>
    public static string HelloKeyName(Guid setUpId) => $"EvtaRel.SignIn.{setUpId:N}";
}

/// <summary>The words the sign-in page and Settings, This computer show for the two methods.</summary>
/// <remarks>
/// One place, so a screen says the same thing in the same words, and a word can be
/// changed once.
/// </remarks>
public static class ComputerSignInWording
{
    /// <summary>The Hello card laid over the password on the sign-in page.</summary>
    public const string SignInWithHello = "Sign in with Windows Hello";
    /// <summary>The PIN card laid over the password on the sign-in page.</summary>
    public const string SignInWithPin = "Sign in with your PIN";
    /// <summary>The rule laid between the passkey cards and the password.</summary>
    public const string Or = "Or sign in with your password";

    /// <summary>The two idle-screen buttons. An unlock keeps the session the person
    /// was in, where a sign-in begins one.</summary>
    public const string UnlockWithHello = "Unlock with Windows Hello";

    /// <summary>The idle-screen unlock button, see <see cref="UnlockWithHello"/>.</summary>
    public const string UnlockWithPin = "Unlock with your PIN";

    /// <summary>The rule laid between the idle-screen buttons and the password field.</summary>
    public const string UnlockOr = "Or type your password";

    /// <summary>The pop-up's title when somebody unlocks an idle screen with their PIN.</summary>
    public const string UnlockPinPromptTitle = "Unlock with your PIN";

    /// <summary>The pop-up's accept button for an idle-screen unlock.</summary>
    public const string UnlockPinPromptAccept = "Unlock";

    /// <summary>Said when the passkey that answered the lock screen is not the lock
    /// screen's own person's.</summary>
    public const string NotTheirs =
        "That passkey is not for the person this screen is locked for. Use their own, or choose Sign out instead.";

    /// <summary>
    /// Said when a saved PIN's lease has run out because the password was not
    /// signed in with in the last 30 days.
    /// </summary>
    public const string LeaseEnded =
        "Your PIN needs your password: it has been 30 days since you signed in with your password on this computer.";

    /// <summary>The PIN pop-up's title on the password page.</summary>
    public const string PinPromptTitle = "Sign in with your PIN";

    /// <summary>The PIN pop-up's lead sentence on the password page.</summary>
    public const string PinPromptLead = "Type the PIN you set for Raldalio on this computer.";

    /// <summary>The PIN pop-up's accept button on the password page.</summary>
    public const string PinPromptAccept = "Sign in";

    /// <summary>The choose-step's pop-up title for setting a PIN.</summary>
    public const string ChoosePinTitle = "Set a PIN for Raldalio";

    /// <summary>The choose-step's lead sentence for setting a PIN.</summary>
    public const string ChoosePinLead = "Choose a PIN of 5 digits to sign in to Raldalio on this computer. Type it twice. It can be the same as your offline PIN, or different.";

    /// <summary>The PIN pop-up's accept button on the choose-step.</summary>
    public const string ChoosePinAccept = "Set PIN";

    /// <summary>Said when the Windows prompt is closed before it has ruled either way. Nothing was written.</summary>
    public const string HelloCancelled =
        "Windows Hello was closed before it finished. Nothing was changed.";

    /// <summary>Said when no Windows Hello is set up for this Windows account.</summary>
    public const string HelloNotSetUp =
        "Windows Hello is not set up for your Windows account on this computer. Set it up in Windows Settings, Accounts, Sign-in options.";

    /// <summary>Said when the saved key is no longer answered by this computer's Hello.</summary>
    public const string HelloKeyMissing =
        "Windows Hello was reset on this computer, so it no longer signs in to Raldalio. Sign in with your password, then set it up again in Settings, This computer.";

    /// <summary>Anything else Hello answers with.</summary>
    public const string HelloFailed =
        "Windows Hello did not answer. Sign in with your password.";

    /// <summary>Said when more than one person uses Windows Hello on one Windows sign-in (see <see cref="IComputerSignInRecords.HelloShared"/>).</summary>
    public const string HelloShared =
        "Somebody else already used Windows Hello for Raldalio on this Windows sign-in, so more than one person uses it. " +
        "Windows Hello only knows that someone set up on it is there, not who, so it is now turned off for Raldalio on this Windows sign-in, for everyone. " +
        "Set a PIN for Raldalio instead: it is yours alone.";

    /// <summary>Said when the computer's security chip did not answer for the PIN.</summary>
    public const string PinKeyFailed =
        "This computer's security chip did not answer. Sign in with your password.";

    /// <summary>Said when the service could not be asked at all. Nothing was used up.</summary>
    public const string NotChecked = "Raldalio could not check that just now. Nothing was used up. Try again, or sign in with your password.";

    /// <summary>No password in this sitting: the way there is back out, not a card on this page.</summary>
    public const string SetUpNeedsPassword =
        "To set this up, sign out and sign in with your password, then come back here within ten minutes.";

    /// <summary>The heading of the offer.</summary>
    public const string OfferTitle = "Sign in faster on this computer";

    /// <summary>One sentence saying what the offered ways in are, for in front of the two cards.</summary>
    public const string OfferLead = "Next time, sign in to Raldalio on this computer without typing your password.";

    /// <summary>The Hello card's line.</summary>
    public const string OfferHelloLine = "Windows Hello uses your fingerprint, your face or your Windows Hello PIN.";

    /// <summary>The PIN card's line.</summary>
    public const string OfferPinLine = "A PIN of 5 digits, for this computer only. It needs your password again every 30 days, and five wrong PINs turn it off.";

    /// <summary>A Hello card's button.</summary>
    public const string SetUpHello = "Set up Windows Hello";

    /// <summary>A PIN card's button, see <see cref="SetUpHello"/>.</summary>
    public const string SetAPin = "Set a PIN";

    /// <summary>The offer's own way out for now.</summary>
    public const string NotNow = "Not now";

    /// <summary>"Do not ask again" in its own words.</summary>
    public const string DoNotAsk = "Do not ask me again on this computer";

    /// <summary>Said in Settings, This computer next to the Hello row, for somebody who has it.</summary>
    public const string HelloIsSetUp = "Windows Hello signs you in on this computer.";

    /// <summary>Said in Settings, This computer next to the PIN row, for somebody who has one.</summary>
    public const string PinIsSet = "Your PIN signs you in on this computer.";

    /// <summary>The removal's button, once per method.</summary>
    public const string TurnOff = "Turn off";

    /// <summary>The Hello method's name in Settings, This computer.</summary>
    public const string HelloRowName = "Windows Hello";

    /// <summary>
    /// The PIN method's name in Settings, This computer, which tells it apart from
    /// the offline PIN.
    /// </summary>
    public const string PinRowName = "PIN for Raldalio";

    /// <summary>Said in Settings, This computer under a Hello row that is not set up.</summary>
    public const string HelloOffNote = "Sign in with your fingerprint, face or Windows Hello PIN instead of your password.";

    /// <summary>Said in Settings, This computer under a PIN row that is not set up.</summary>
    public const string PinOffNote = "Sign in with a PIN of 5 digits instead of your password. Not the offline PIN: this one needs Raldalio to answer.";

    /// <summary>Said when the service could not be asked to remove a save. The save was not removed, said as such.</summary>
    public const string RemoveFailed = "Raldalio could not be reached, so it is still on. Try again in a moment.";

    /// <summary>Said with when a PIN works until.</summary>
    /// <param name="endsAtUtc">The lease's end, UTC.</param>
    public static string PinLeaseLine(DateTime? endsAtUtc)
        => endsAtUtc is { } ends
            ? $"Works until {ends.ToLocalTime():d MMMM}, then your password starts it again for another 30 days."
            : "Works for 30 days after each password sign-in on this computer.";

    /// <summary>The line said once a method is set up.</summary>
    public static string SetUpDone(ComputerSignInKind kind) => kind switch
    {
        ComputerSignInKind.WindowsHello => "Windows Hello is set up. Next time, choose Sign in with Windows Hello.",
        _ => "Your PIN is set. Next time, choose Sign in with your PIN.",
    };
}
