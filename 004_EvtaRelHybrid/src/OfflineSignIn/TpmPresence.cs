/*
 * Works out whether a TPM exists and whether the platform crypto provider can reach it.
 * Tbsi_GetDeviceInfo settles absence and the generation first. Only after that is the provider
 * opened, and a TPM it cannot answer for is reported as Blocked rather than Present. A failure to
 * load or call the native code reports Unknown.
 */
using System;
using System.Runtime.InteropServices;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>Whether this computer has a TPM, and which generation.</summary>
/// <remarks>
/// Tbs.dll's Tbsi_GetDeviceInfo reports which generation is present without holding the
/// device open.
/// </remarks>
internal static class TpmPresence
{
    private const uint TpmVersion12 = 1;
    private const uint TpmVersion20 = 2;
    private const int SilentFlag = 0x40;  // NCRYPT_SILENT_FLAG

    [StructLayout(LayoutKind.Sequential)]
    private struct DeviceInfo
    {
        public uint StructVersion;
        public uint TpmVersion;
        public uint TpmInterfaceType;
        public uint TpmImpRevision;
    }

    [DllImport("tbs.dll", SetLastError = false)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern uint Tbsi_GetDeviceInfo(uint size, out DeviceInfo info);

    public static TpmPosture Read()
    {
        try
        {
            // The marshalled size of DeviceInfo is passed as the size of the buffer TBS fills.
            int status = (int)Tbsi_GetDeviceInfo((uint)Marshal.SizeOf<DeviceInfo>(), out var info);
            if (status == unchecked((int)0x8028400F))  // TBS_E_TPM_NOT_FOUND
                return new TpmPosture(TpmState.Absent, TpmVersion.None);
            if (status != 0)
                return TpmPosture.Unknown;

            // A generation other than 1.2 or 2.0 maps to None, while the state can still come out
            // Present or Blocked.
            var version = info.TpmVersion switch
            {
                TpmVersion12 => TpmVersion.V12,
                TpmVersion20 => TpmVersion.V20,
                _ => TpmVersion.None,
            };
            return new TpmPosture(ProviderAnswers() ? TpmState.Present : TpmState.Blocked, version);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or SEHException)
        {
            return TpmPosture.Unknown;
        }
    }

    /// <summary>The same provider the computer PIN will use, so presence and usability agree.</summary>
    private static bool ProviderAnswers()
    {
        if (NCrypt.NCryptOpenStorageProvider(out var handle, "Microsoft Platform Crypto Provider", 0) != 0)
        {
            handle.Dispose();
            return false;
        }
        // With a null buffer, NCryptGetProperty only reports the property's length. The provider
        // counts as answering when that call succeeds with a non-zero length, and the silent flag
        // keeps it from showing any UI.
        using (handle)
            return NCrypt.NCryptGetProperty(handle, "PCP_PLATFORM_TYPE", null, 0, out int length, SilentFlag) == 0
                   && length > 0;
    }
}
