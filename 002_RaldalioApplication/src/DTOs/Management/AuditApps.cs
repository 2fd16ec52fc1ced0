using System;

namespace Raldalio.Application.DTOs.Management;

// The app measurements travel as strings. These names are the wire values.
public static class AuditApps
{
    /// <summary>
    /// Keep these lowercase: Filter lowercases its input before comparing, so an uppercase value
    /// here would never match.
    /// </summary>
    public const string Desktop = "desktop";
    public const string Phone = "phone";

    // The wire value back to its canonical form, or null when it names neither.
    public static string Filter(string? app) =>
        (app ?? "").Trim().ToLowerInvariant() switch { Desktop => Desktop, Phone => Phone, _ => null };
}
