using Raldalio.Client.Offline;
using Raldalio.Core.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The readiness rule and the words it is said in.
/// </summary>
/// <remarks>
/// <para>
/// The sentence the user reads and the word the central record keeps are one fact said two
/// ways, so the words and the state behind them live here once, not once in the page and once
/// in a copy of it. The page shows <see cref="ReadinessLine.Status"/>; the central record keeps
/// <see cref="ReadinessLine.Recall"/>.
/// </para>
/// <para>
/// What the user gets is the rule's verdict, not its inputs. A verdict that is false says why,
/// from what the posture also read, and what Windows did not say is named after what it did say.
/// </para>
/// </remarks>
public static class ReadinessWording
{
    /// <summary>The verdict when the posture meets the offline floor.</summary>
    public const string Ready = "Ready";

    /// <summary>The replacement for the negative sentence while BitLocker is encrypting.</summary>
    public const string EncryptingTheDisk = "Encrypting the disk";

    /// <summary>Recall is only opt-in by policy: on and off are both an answer (Scope & contract section 3).</summary>
    public const string RecallOff = "Off";

    /// <summary>No recall support was reported, which is not the same as the user having opted out.</summary>
    public const string RecallNotKnown = "Not known";

    /// <summary>There is no TPM at all.</summary>
    public const string NoSecurityChip = "no TPM 2.0 security chip was found";

    /// <summary>A TPM is there but only an 1.2 one, which a disk cannot be sealed to.</summary>
    public const string SecurityChipTooOld = "only a TPM 1.2 security chip was found";

    /// <summary>A TPM 2.0 is there but is not ready for use.</summary>
    public const string SecurityChipNotReady = "the security chip is not ready";

    /// <summary>The status interface is missing or was not answered, so readiness is not asserted.</summary>
    public const string SecurityChipNotKnown = "Windows did not say whether the security chip is ready";

    /// <summary>Ready, but Windows did not say what version it is.</summary>
    public const string SecurityChipVersionNotKnown = "Windows did not say whether the security chip is TPM 2.0";

    /// <summary>The disk is not under the encryption the launch was sealed to.</summary>
    public const string BitLockerOff = "BitLocker is off";

    /// <summary>The drive is readable but the seal cannot be opened until protection comes back.</summary>
    public const string BitLockerSuspended = "BitLocker protection is suspended";

    /// <summary>Not said is not the same as off: only an unsealed disk is told to turn BitLocker on.</summary>
    public const string BitLockerNotKnown = "Windows did not say whether BitLocker is on";

    /// <summary>In progress, not off: said as part of a finding when the chip side also falls short.</summary>
    public const string StillEncrypting = "the disk is still encrypting";

    /// <summary>The head of the finding, so it is one sentence however many things it names.</summary>
    public static string NotReady(string whatIsMissing)
    {
        // The head is fixed, so every negative verdict starts the same way and can be told from
        // Ready and EncryptingTheDisk by its start alone.
        return "Not ready: " + whatIsMissing;
    }

    /// <summary>
    /// The verdict and the recall word for one posture.
    /// </summary>
    public static ReadinessLine For(DevicePosture posture)
    {
        // Checked here as well as in Status, because Recall reads posture.Recall before Status
        // runs its own check.
        ArgumentNullException.ThrowIfNull(posture);

        // MeetsFloor is copied from the posture, not worked out from Status, so the record keeps
        // the floor's own verdict even if the wording changes.
        return new ReadinessLine(
            Status: Status(posture),
            Recall: Recall(posture.Recall),
            MeetsFloor: posture.MeetsOfflineFloor);
    }

    /// <summary>
    /// What the page shows as the verdict.
    /// </summary>
    /// <remarks>
    /// <see cref="DiskProtection.Encrypting"/> is answered on its own only once the chip is known
    /// to be fine, so an unread chip over an encrypting disk is still a finding, and the parts
    /// Windows did not say come after the parts it did.
    /// </remarks>
    public static string Status(DevicePosture posture)
    {
        ArgumentNullException.ThrowIfNull(posture);

        // The floor's verdict wins: once it is met, no chip or disk detail is named, whatever the
        // parts below would say.
        if (posture.MeetsOfflineFloor)
        {
            return Ready;
        }

        var chip = ChipMissing(posture.Tpm);
        var disk = posture.SystemDrive.State;

        // Encrypting is named alone only when the chip side is fine. An unread or short chip over
        // an encrypting disk falls through, so the chip finding is not hidden behind "Encrypting
        // the disk".
        if (chip is null && disk == DiskProtection.Encrypting)
        {
            return EncryptingTheDisk;
        }

        // At most two parts, one for the chip and one for the disk.
        var missing = new List<string>(2);
        if (chip is not null)
        {
            missing.Add(chip);
        }

        // On gives null here, so a fine disk adds nothing and only the chip part is named.
        var diskMissing = DiskMissing(disk);
        if (diskMissing is not null)
        {
            missing.Add(diskMissing);
        }

        // A verdict that is not Ready has at least one thing missing or unknown, so this is only
        // the fallback that keeps the sentence whole if that ever stops being true.
        var whatIsMissing = missing.Count == 0
            ? SecurityChipNotKnown
            : string.Join(" and ", missing.OrderBy(NotSaid, Comparer<bool>.Create(static (left, right) => left.CompareTo(right))));

        // Example: an unread chip over a disk with BitLocker off gives "Not ready: BitLocker is
        // off and Windows did not say whether the security chip is ready". OrderBy puts false
        // (said) before true (not said) and is stable, so two said parts keep chip-then-disk
        // order.
        return NotReady(whatIsMissing);
    }

    private static bool NotSaid(string part)
    {
        // Only these three are the "Windows did not say" parts that are moved to the end.
        // StillEncrypting and the other findings count as said.
        return part is SecurityChipNotKnown or SecurityChipVersionNotKnown or BitLockerNotKnown;
    }

    /// <summary>
    /// The recall answer the central record keeps ("Recall off" and
    /// "Recall not known").
    /// </summary>
    public static string Recall(RecallState recall)
    {
        // Any value other than On or Off, including one added to the enum later, reads as not
        // known.
        return recall is RecallState.On or RecallState.Off
            ? RecallOff
            : RecallNotKnown;
    }

    /// <summary>
    /// The sentence for the chip half of the floor, or <see langword="null"/> when the chip side
    /// is not what is stopping it.
    /// </summary>
    /// <remarks>
    /// A ready chip is fine only as a TPM 2.0. A TPM 1.2 is named as too old whatever state it
    /// is in, before an absent or unready chip is.
    /// </remarks>
    private static string? ChipMissing(TpmPosture? tpm)
    {
        // Arm order matters: the first match wins. Ready with TPM 2.0 is the only null. A 1.2 chip
        // is named as too old before Absent or NotReady can match. A ready chip with an unknown
        // version is named as not said, not as fine.
        return tpm switch
        {
            null => SecurityChipNotKnown,
            { State: TpmState.Ready, Version: TpmVersion.Tpm20 } => null,
            { State: TpmState.Ready, Version: TpmVersion.Tpm12 } => SecurityChipTooOld,
            { State: TpmState.Ready } => SecurityChipVersionNotKnown,
            { Version: TpmVersion.Tpm12 } => SecurityChipTooOld,
            { State: TpmState.Absent } => NoSecurityChip,
            { State: TpmState.NotReady } => SecurityChipNotReady,
            _ => SecurityChipNotKnown,
        };
    }

    /// <summary>
    /// Any state not listed here, including one added later, is worded as not said rather than as
    /// off.
    /// </summary>
    private static string? DiskMissing(DiskProtection disk)
    {
        return disk switch
        {
            DiskProtection.On => null,
            DiskProtection.Encrypting => StillEncrypting,
            DiskProtection.Suspended => BitLockerSuspended,
            DiskProtection.Off => BitLockerOff,
            _ => BitLockerNotKnown,
        };
    }
}

/// <summary>
/// One reading of a device, in the words it is read out in.
/// </summary>
/// <param name="Status">
/// <see cref="ReadinessWording.Ready"/>, <see cref="ReadinessWording.EncryptingTheDisk"/>, or
/// a negative sentence made by <see cref="ReadinessWording.NotReady"/>.
/// </param>
/// <param name="Recall">
/// The recall word for the central record: <see cref="ReadinessWording.RecallOff"/> or
/// <see cref="ReadinessWording.RecallNotKnown"/>.
/// </param>
/// <param name="MeetsFloor">
/// The floor's own verdict, as read - never re-derived from <paramref name="Status"/> and
/// <paramref name="Recall"/>.
/// </param>
public sealed record ReadinessLine(string Status, string Recall, bool MeetsFloor);
