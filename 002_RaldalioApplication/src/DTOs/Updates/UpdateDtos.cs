using System;

namespace Raldalio.Application.DTOs.Updates;

/// <summary>
/// Response from version check endpoint
/// </summary>
/// <param name="CurrentVersion">The version the machine is currently running</param>
/// <param name="MinimumRequiredVersion">The lowest version still permitted to run</param>
/// <param name="LatestVersion">The newest version available to this machine</param>
/// <param name="Channel">The tenant's update channel</param>
/// <param name="UpdateAvailable">True when a newer version is available</param>
/// <param name="UpdateRequired">True when an update is required</param>
/// <param name="ReleaseNotes">Release notes for the latest version</param>
/// <param name="ReleaseDate">Release date of the latest version</param>
/// <param name="Rollout">Staged-rollout offer status for this installation</param>
public record VersionInfoDto(
    string CurrentVersion,
    string MinimumRequiredVersion,
    string LatestVersion,
    string Channel,
    bool UpdateAvailable,
    bool UpdateRequired,
    string? ReleaseNotes,
    DateTime? ReleaseDate,
    RolloutInfoDto Rollout);

/// <summary>
/// Staged-rollout offer status for one installation.
/// </summary>
/// <param name="Percentage">The percentage of eligible installations offered the upgrade.</param>
/// <param name="IsInRolloutGroup">True when this installation is in the rollout group.</param>
public record RolloutInfoDto(
    int Percentage,
    bool IsInRolloutGroup);

/// <summary>
/// Per-tenant update-channel record.
/// </summary>
public record TenantUpdateChannelDto(int TenantId, string Channel);

/// <summary>
/// Request for version check
/// </summary>
/// <param name="CurrentVersion">The version the machine is currently running</param>
/// <param name="TenantId">The tenant being configured, or null when none is configured yet.</param>
public record VersionCheckRequest(string CurrentVersion, int? TenantId);
