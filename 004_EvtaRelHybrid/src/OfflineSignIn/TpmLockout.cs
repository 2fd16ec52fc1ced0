/*
 * Asks the TPM, through TBS, for its permanent properties and turns the answer into a lockout
 * reading. Read opens a context, submits the fixed GetCapability command, hands the response to
 * Parse, and closes any context it opened. Parse keeps only the lockout-related values. RetryAt
 * turns a reading into the instant to wait until. A missing library, a failed TBS call or a
 * response that does not parse comes back as null, not as an exception.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>The TPM's own lockout counters.</summary>
/// <remarks>
/// A GetCapability(TPM_CAP_TPM_PROPERTIES, TPM_PT_PERMANENT) sent through TBS. It only reads,
/// and leaves the chip untouched. It is the raw command because there is no managed surface for it.
/// </remarks>
internal static class TpmLockout
{
    private const uint TbsContextVersionTwo = 2, IncludeTpm20 = 4;
    private const uint LocalityZero = 0, PriorityNormal = 200;
    private const ushort NoSessions = 0x8001;
    private const uint CapabilityTpmProperties = 6, PermanentProperty = 0x200;
    private const uint LockoutCounter = 0x20E, MaxAuthFail = 0x20F,
                       LockoutInterval = 0x210, LockoutRecovery = 0x211;
    /// <summary>
    /// Bit of the TPM_PT_PERMANENT value that Parse takes as the chip reporting lockout on its own,
    /// whatever the failure count.
    /// </summary>
    private const uint InLockoutBit = 0x200;

    [StructLayout(LayoutKind.Sequential)]
    private struct ContextParams2 { public uint Version; public uint Flags; }

    [DllImport("tbs.dll", SetLastError = false)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern uint Tbsi_Context_Create(ref ContextParams2 parameters, out nint context);

    [DllImport("tbs.dll", SetLastError = false)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern uint Tbsip_Submit_Command(nint context, uint locality, uint priority,
                                                    byte[] command, uint commandLength,
                                                    byte[] result, ref uint resultLength);

    [DllImport("tbs.dll", SetLastError = false)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern uint Tbsip_Context_Close(nint context);

    /// <summary>TPM2_GetCapability(TPM_CAP_TPM_PROPERTIES, TPM_PT_PERMANENT, max 18).</summary>
    internal static ReadOnlySpan<byte> Command =>
    [
        0x80, 0x01,                                   // TPM_ST_NO_SESSIONS
        0x00, 0x00, 0x00, 0x16,                       // commandSize 22
        0x00, 0x00, 0x01, 0x7A,                       // GetCapability
        0x00, 0x00, 0x00, 0x06,                       // TPM_CAP_TPM_PROPERTIES
        0x00, 0x00, 0x02, 0x00,                       // TPM_PT_PERMANENT
        0x00, 0x00, 0x00, 0x12,                       // propertyCount 18
    ];

    /// <summary>The instant lockout opens again, or null when the chip should not be waited on.</summary>
    public static DateTimeOffset? RetryAt(TimeProvider clock) =>
        Read() is { } reading ? RetryAt(reading, clock.GetUtcNow()) : null;

    /// <summary>The instant lockout opens, or null when the chip should not be waited on.</summary>
    public static DateTimeOffset? RetryAt(TpmLockoutReading reading, DateTimeOffset now) =>
        reading.InLockout && reading.IntervalSeconds > 0
            ? now.AddSeconds(reading.IntervalSeconds)
            : null;

    public static TpmLockoutReading? Read()
    {
        nint context = 0;
        try
        {
            var parameters = new ContextParams2 { Version = TbsContextVersionTwo, Flags = IncludeTpm20 };
            if (Tbsi_Context_Create(ref parameters, out context) != 0)
                return null;

            byte[] command = Command.ToArray();
            // Room for well over the 163 bytes a full answer needs: 19 prefix bytes plus 18
            // properties of 8 bytes each.
            var response = new byte[512];
            uint responseLength = (uint)response.Length;
            if (Tbsip_Submit_Command(context, LocalityZero, PriorityNormal,
                                     command, (uint)command.Length,
                                     response, ref responseLength) != 0)
                return null;

            // TBS writes back the byte count it produced, and the minimum keeps the slice inside
            // the buffer even if that count were larger.
            return Parse(response.AsSpan(0, (int)Math.Min(responseLength, (uint)response.Length)));
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or SEHException)
        {
            return null;
        }
        finally
        {
            // Only a context that Tbsi_Context_Create actually produced is closed. A zero handle
            // means creation failed or never ran.
            if (context != 0)
                Tbsip_Context_Close(context);
        }
    }

    /// <summary>Reads the property set this needs out of a TPM2_GetCapability response.</summary>
    public static TpmLockoutReading? Parse(ReadOnlySpan<byte> response)
    {
        // Nineteen bytes is the fixed prefix: tag (2), size (4), response code (4), the one-byte
        // moreData flag, capability (4) and property count (4). The moreData byte at offset 10 is
        // never read.
        if (response.Length < 19) return null;
        if (BinaryPrimitives.ReadUInt16BigEndian(response) != NoSessions) return null;
        uint size = BinaryPrimitives.ReadUInt32BigEndian(response[2..]);
        // The declared size must cover the prefix and may not exceed what was received, so any
        // read kept under size stays inside the span.
        if (size < 19 || size > (uint)response.Length) return null;
        uint responseCode = BinaryPrimitives.ReadUInt32BigEndian(response[6..]);
        if (responseCode != 0) return null;

        uint capability = BinaryPrimitives.ReadUInt32BigEndian(response[11..]);
        uint count = BinaryPrimitives.ReadUInt32BigEndian(response[15..]);
        // Each property is a 4-byte tag followed by a 4-byte value. With count 18 the list needs
        // 19 + 18 × 8 = 163 bytes within size. The ulong arithmetic keeps a huge count from
        // wrapping past this check.
        if (capability != CapabilityTpmProperties || 19 + (ulong)count * 8 > size) return null;

        uint? permanent = null, counter = null, maxFail = null, interval = null, recovery = null;
        // Tags this code does not use are skipped. If a tag repeats, its last value wins.
        for (int i = 0; i < count; i++)
        {
            int at = 19 + i * 8;
            uint tag = BinaryPrimitives.ReadUInt32BigEndian(response[at..]);
            uint value = BinaryPrimitives.ReadUInt32BigEndian(response[(at + 4)..]);
            switch (tag)
            {
                case PermanentProperty: permanent = value; break;
                case LockoutCounter:    counter = value; break;
                case MaxAuthFail:       maxFail = value; break;
                case LockoutInterval:   interval = value; break;
                case LockoutRecovery:   recovery = value; break;
            }
        }

        // The failure counter, the failure limit and the lockout interval are required. The
        // permanent bits and the recovery time are optional, and a missing recovery time is
        // reported as 0.
        if (counter is not { } failures || maxFail is not { } maximum || interval is not { } seconds)
            return null;

        // Either signal is enough. For example, a counter of 32 against a limit of 32 counts as
        // lockout even when the permanent bit is clear.
        bool inLockout = (permanent is { } bits && (bits & InLockoutBit) != 0)
                         || failures >= maximum;
        return new TpmLockoutReading(inLockout, failures, maximum, seconds, recovery ?? 0);
    }
}
