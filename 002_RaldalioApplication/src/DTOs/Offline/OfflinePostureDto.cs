namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// Hardware/OS posture snapshot submitted by offline clients.
/// Describes TPM availability, BitLocker status, Windows Hello setup, and administrative privilege state.
/// </summary>
/// <param name="HasTpm2">Whether the physical cryptographic key vault (TPM) version 2.0 is present.</param>
/// <param name="DiskProtection">BitLocker volume protection state ("On", "Off", or "Unknown").</param>
/// <param name="HelloSetUp">Whether Windows Hello with PIN is configured, or null if not probed.</param>
/// <param name="Recall">Windows Recall feature status ("Enabled", "Disabled", or "Unknown").</param>
/// <param name="IsLocalAdmin">Whether the device runs with elevated (administrative) privileges, or null if not probed.</param>
/// <param name="PreBootPin">Whether BitLocker prompts for a pre-boot PIN as a second factor, or null if not probed.</param>
/// <param name="Managed">Whether the device is enrolled in MDM management (Intune/Autopilot), or null if not probed.</param>
public sealed record OfflinePostureDto(
    bool HasTpm2,
    string DiskProtection,
    bool? HelloSetUp,
    string Recall,
    bool? IsLocalAdmin,
    bool? PreBootPin,
    bool? Managed);
