using Raldalio.Core.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The computer's TPM posture - whether the computer carries one at all and which specification version it implements.
/// </summary>
/// <param name="State">Whether the computer carries a TPM at all.</param>
/// <param name="Version">Which specification version it implements.</param>
public sealed record TpmPosture(TpmState State, TpmVersion Version)
{
    /// <summary>Nothing was read.</summary>
    public static TpmPosture Unknown { get; } = new(TpmState.Unknown, TpmVersion.Unknown);
}

/// <summary>
/// The posture of the protector on the disk the copies are held on.
/// </summary>
/// <param name="State">The posture.</param>
/// <param name="WindowsValue">The number Windows keeps for it, kept alongside so the named mapping can be checked.</param>
public sealed record DiskPosture(DiskProtection State, int? WindowsValue)
{
    /// <summary>Nothing was read.</summary>
    public static DiskPosture Unknown { get; } = new(DiskProtection.Unknown, null);
}
