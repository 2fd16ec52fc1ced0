using System;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Services.OfflineSignIn;
using Raldalio.Core.Offline;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>Whether BitLocker protects the system drive, as Explorer shows it.</summary>
/// <remarks>
/// The shell's <c>System.Volume.BitLockerProtection</c> property answers for a standard user,
/// where the encryption provider's own interface needs an administrator. Its number is kept
/// beside the named state.
/// </remarks>
internal static class BitLockerReader
{
    public static Task<DiskPosture> ReadSystemDriveAsync(CancellationToken cancellationToken)
        => Task.Run(() =>
        {
            string drive = System.IO.Path.GetPathRoot(Environment.SystemDirectory)!.TrimEnd('\\');
            var shellType = Type.GetTypeFromProgID("Shell.Application");
            if (shellType is null)
                return DiskPosture.Unknown;
            dynamic shell = Activator.CreateInstance(shellType)!;
            // 17 is the shell's "This PC" folder, which holds the drives.
            object? value = shell.NameSpace(17).ParseName(drive).ExtendedProperty("System.Volume.BitLockerProtection");
            return value is null ? DiskPosture.Unknown : Map(Convert.ToInt32(value));
        }, cancellationToken);

    public static DiskPosture Map(int value) => new(value switch
    {
        1 or 6 => DiskProtection.On,
        0 or 2 or 4 => DiskProtection.Off,
        3 => DiskProtection.Encrypting,
        5 => DiskProtection.Suspended,
        _ => DiskProtection.Unknown,
    }, value);
}
