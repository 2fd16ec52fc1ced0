using System.Reflection;

namespace EvtaRel.UI.Updates;

/// <summary>
/// The running build's version, from the executable.
/// </summary>
public static class AppVersion
{
    /// <summary>
    /// The running build's version: the informational version without
    /// any build metadata after '+', else the first three parts of the
    /// assembly version, or "dev".
    /// </summary>
    public static string Current { get; } = Read();

    /// <summary>
    /// Reads once, at first use of Current; the value never changes while the process runs.
    /// </summary>
    private static string Read()
    {
        // The entry assembly can be null when hosted by unmanaged code or a test runner, so the
        // assembly holding this type stands in.
        var assembly = Assembly.GetEntryAssembly() ?? typeof(AppVersion).Assembly;
        var info = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (info is { Length: > 0 })
        {
            // A '+' at index 0 leaves the string whole, so an informational version of only build
            // metadata is returned as it is. "1.4.2+abc123" gives "1.4.2".
            var plus = info.IndexOf('+');
            return plus > 0 ? info[..plus] : info;
        }

        return assembly.GetName().Version?.ToString(3) ?? "dev";
    }
}
