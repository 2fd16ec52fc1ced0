using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// What this computer is, as offered on every sign-in attempt. Offered, not proved.
/// </summary>
public static class OfflinePostureWire
{
    public static OfflinePostureDto From(DevicePosture posture)
    {
        ArgumentNullException.ThrowIfNull(posture);

        // Only a ready TPM 2.0 counts; every other state or version is reported as false.
        bool tpm = posture.Tpm is { State: TpmState.Ready, Version: TpmVersion.Tpm20 };
        // Suspended is not On: a suspended drive keeps its keys readable, so it is reported as such.
        string disk = posture.SystemDrive.State switch
        {
            DiskProtection.On => "On",
            DiskProtection.Suspended => "Suspended",
            DiskProtection.Off or DiskProtection.Encrypting => "Off",
            _ => "Unknown"
        };
        bool? hello = posture.Hello switch
        {
            HelloState.SetUp => true,
            HelloState.NotSetUp => false,
            _ => null
        };
        string recall = posture.Recall switch
        {
            RecallState.Off or RecallState.NotOffered => "Off",
            _ => "Unknown"
        };
        bool? administrator = posture.LocalAdministrator switch
        {
            LocalAdministratorState.Administrator => true,
            LocalAdministratorState.StandardUser => false,
            _ => null
        };

        // The last two facts are not offered from here.
        return new OfflinePostureDto(tpm, disk, hello, recall, administrator, null, null);
    }
}
