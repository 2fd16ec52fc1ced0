namespace EvtaRel.Hybrid;

/// <summary>
/// The environment variables through which WebView2 lets the machine override what the program
/// asks for: another browser, another profile folder, other arguments or another channel.
/// </summary>
internal static class WebViewOverrides
{
    internal static readonly string[] Names =
    [
        "WEBVIEW2_BROWSER_EXECUTABLE_FOLDER",
        "WEBVIEW2_USER_DATA_FOLDER",
        "WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS",
        "WEBVIEW2_RELEASE_CHANNEL_PREFERENCE",
    ];

    /// <summary>Removes the overrides from this process, so the engine opens what the code names.</summary>
    public static void Clear()
    {
        foreach (var name in Names)
            Environment.SetEnvironmentVariable(name, null);
    }
}
