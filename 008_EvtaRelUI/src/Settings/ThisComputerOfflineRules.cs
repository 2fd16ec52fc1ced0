using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Modules;
using Raldalio.Client.Offline.Copy;
using Raldalio.Core.Modules;
using Raldalio.Core.Offline;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.UI.Settings;

/// <summary>
/// Which surface the personal security page shows for this computer, and which
/// choices it offers.
/// </summary>
public static class ThisComputerOfflineRules
{
    /// <summary>Whether the page shows PIN sign-in's own surface.</summary>
    public static bool Shows(bool vaultOn, bool pinWindow, bool holdsKey,
        bool viewingAs, bool signedInOnline)
        => vaultOn && pinWindow && holdsKey && !viewingAs && signedInOnline;

    /// <summary>Whether the user holds <c>Use offline access</c>.</summary>
    public static bool HoldsKey(UserPermissionsDto me, ModuleLookups? owners = null)
    {
        // The capability code is matched exactly, so it must stay in step with the name the
        // permission is granted under.
        ArgumentNullException.ThrowIfNull(me);
        // Null owners is passed through as-is, leaving ModuleSurfaces to decide how modules are
        // looked up without it.
        return ModuleSurfaces.May(me, "OFFLINE_ACCESS", owners);
    }

    /// <summary>
    /// Whether to offer setting up offline sign-in for the first time.
    /// </summary>
    /// <remarks>
    /// Not when the organisation has switched offline access off; the page
    /// says so instead, next to no button.
    /// </remarks>
    public static bool OffersSetUp(bool registered, bool organisationOff)
        => !registered && !organisationOff;

    /// <summary>Whether the page offers changing the PIN.</summary>
    /// <remarks>Not while this computer is barred.</remarks>
    public static bool OffersChangePin(OfflineDeviceStatus status)
        => status != OfflineDeviceStatus.Barred;

    /// <summary>
    /// Whether the offline copy details are shown: only for an approved or a
    /// suspended computer.
    /// </summary>
    public static bool ShowsCopy(bool copyOn, OfflineDeviceStatus status)
        => copyOn && status is OfflineDeviceStatus.Active
            or OfflineDeviceStatus.Suspended;

    /// <summary>Whether the page offers syncing the offline copy by hand.</summary>
    /// <remarks>Only an approved computer syncs.</remarks>
    public static bool OffersSyncNow(bool copyOn, OfflineDeviceStatus status)
        => copyOn && status == OfflineDeviceStatus.Active;

    /// <summary>Whether the page offers removing the PIN, the copy and the record.</summary>
    /// <remarks>A barred computer's record is not in the computer's hands to remove.</remarks>
    public static bool OffersRemove(OfflineDeviceStatus status)
        => status != OfflineDeviceStatus.Barred;

    /// <summary>Whether the page offers clearing the copy and keeping the PIN.</summary>
    /// <remarks>
    /// Only when there is a copy to clear, so the user is never offered clearing
    /// a copy that is not there.
    /// </remarks>
    public static bool OffersClear(bool copyOn, CopyOnDisk copy)
        => copyOn && copy?.Generation > 0;

    /// <summary>
    /// The status named, or null when the name is not one this build knows.
    /// </summary>
    public static OfflineDeviceStatus? StatusOf(string name)
        => Enum.TryParse(name, true, out OfflineDeviceStatus status)
            && Enum.IsDefined(status)
            ? status
            : null;

    /// <summary>
    /// The holder's own record, in the shape the PIN rules read it.
    /// </summary>
    /// <remarks>
    /// Every phone is offered, because the working one may be any. Empty and
    /// duplicate entries are dropped.
    /// </remarks>
    public static PinHolderFacts HolderFacts(UserDetailDto user)
    {
        // The holder facts feed every PIN check, so a missing user must fail here and not show up
        // later as an empty PinHolderFacts.
        ArgumentNullException.ThrowIfNull(user);

        // The primary phone goes in first. Duplicates are removed only at the end, so the primary
        // keeps its place when it also appears among PhoneNumbers.
        var digits = new List<string>();
        if (!string.IsNullOrWhiteSpace(user.PrimaryPhone))
        {
            digits.Add(user.PrimaryPhone.Trim());
        }

        // A null PhoneNumbers list counts as no extra phones rather than an error.
        foreach (var phone in user.PhoneNumbers ?? [])
        {
            if (!string.IsNullOrWhiteSpace(phone.Number))
            {
                // Entries are trimmed before Distinct, so " 021555" and "021555" become one entry.
                // "021 555" and "021555" still count as two.
                digits.Add(phone.Number.Trim());
            }
        }

        string? employeeId = user.StaffDetails?.EmployeeId;
        // Whitespace-only employee ids become null, so the PIN rules never compare against a blank
        // value.
        string? worked = !string.IsNullOrWhiteSpace(employeeId) ? employeeId.Trim() : null;
        return new PinHolderFacts(
            user.DateOfBirth is { } birth ? DateOnly.FromDateTime(birth) : null,
            digits.Distinct(StringComparer.Ordinal).ToList(),
            worked);
    }

    /// <summary>
    /// The prompt for choosing a PIN, as typed and again.
    /// </summary>
    /// <remarks>
    /// <paramref name="change"/> decides the wording. The check gives no
    /// sentence for a PIN the rules allow.
    /// </remarks>
    public static PinPromptRequest ChoosePin(PinHolderFacts holder, bool change)
    {
        // The check closure captures holder. A null holder would only fail later, when the first
        // PIN is typed.
        ArgumentNullException.ThrowIfNull(holder);
        return new(
            PinPromptKind.Choose,
            change ? ThisComputerOfflineWording.ChangeTitle : ThisComputerOfflineWording.ChooseTitle,
            ThisComputerOfflineWording.ChooseLead,
            change ? ThisComputerOfflineWording.ChangeNote : null,
            null,
            pin =>
            {
                // The closure runs on every attempt. It returns null for an allowed PIN, which the
                // prompt treats as no error.
                var verdict = PinRules.Check(pin, holder);
                return verdict.Allowed ? null : verdict.Sentence;
            },
            ThisComputerOfflineWording.SetPin);
    }
}
