namespace Raldalio.Application.DTOs.Management;

using Raldalio.Core.Entities;

/// <summary>The platform console's crash triage list: the most recent
/// <see cref="CrashReport"/> entries from every tenant, merged into one
/// newest-first list.</summary>
/// <param name="Reports">The merged crash reports, newest first.</param>
/// <param name="TenantsQueried">How many tenants were checked.</param>
/// <param name="Unreachable">Codes of the tenants whose crash-report list
/// couldn't be read.</param>
/// <param name="Truncated"><c>true</c> when the merged set was trimmed to the
/// page cap.</param>
public sealed record PlatformCrashQueue(
    List<CrashReportDto> Reports,
    int TenantsQueried,
    List<string> Unreachable,
    bool Truncated);
