namespace EvtaRel.Hybrid;

/// <summary>
/// The browser engine's profile folder: one under this copy's own data folder, so it survives
/// updates (which replace the program folder) and is found again by the uninstall.
/// </summary>
internal static class WebViewProfile
{
    /// <summary>The profile every window of this copy shares.</summary>
    public static string Folder => Path.Combine(LocalDataFolder.Root, "EvtaRel.WebView2");

    /// <summary>
    /// Profiles that earlier builds left: the one under the data folder's former name, and the
    /// engine's own default beside the program.
    /// </summary>
    public static IReadOnlyList<string> StaleFolders =>
    [
        .. LocalDataFolder.LegacyRoot is { } legacy ? [Path.Combine(legacy, "EvtaRel.WebView2")] : Array.Empty<string>(),
        Path.Combine(AppContext.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + ".exe.WebView2"),
    ];

    public static void Attach(HybridWebView host)
        => host.BlazorWebViewInitializing += (_, e) => e.UserDataFolder = Folder;
}
