namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The build the enrolment records are taken against - read from the UI
/// assembly.
/// </summary>
/// <remarks>
/// The three-part release version ("0.0.0" when the assembly carries none).
/// </remarks>
public sealed record OfflineBuild(string Version)
{
    /// <summary>Computed once: it is fixed for the life of the process.</summary>
    public static OfflineBuild Current { get; } = new(((Func<string>)(() =>
    {
        var assembly = typeof(OfflineBuild).Assembly.GetName().Version;
        // Build is -1 when the assembly version has only two parts, so Math.Max clamps it: 1.4
        // becomes "1.4.0".
        return assembly is not null
            ? $"{assembly.Major}.{assembly.Minor}.{Math.Max(assembly.Build, 0)}"
            : "0.0.0";
    }))());
}
