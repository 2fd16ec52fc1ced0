namespace EvtaRel.Hybrid;

/// <summary>
/// Where this copy keeps its private data under the user's local profile: a folder of its
/// own, with a separate one for debug builds.
/// </summary>
public static class LocalDataFolder
{
    public const bool IsDebugBuild =
#if DEBUG
        true;
#else
        false;
#endif

    private static string LocalAppData =>
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    /// <summary>This copy's private folder: <em>%LOCALAPPDATA%\EvtaRel.Data</em> off
    /// debug, <em>%LOCALAPPDATA%\EvtaRel.Debug.Data</em> on.</summary>
    public static string Root => RootFor(IsDebugBuild);

    /// <summary>The release copy's folder before it was renamed to <see cref="Root"/>.
    /// Null for the debug build, whose name never changed.</summary>
    public static string? LegacyRoot => LegacyRootFor(IsDebugBuild);

    internal static string RootFor(bool debugBuild) =>
        Path.Combine(LocalAppData, debugBuild ? "EvtaRel.Debug.Data" : "EvtaRel.Data");

    internal static string? LegacyRootFor(bool debugBuild) =>
        debugBuild ? null : Path.Combine(LocalAppData, "EvtaRel");
}
