using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Web.WebView2.Core;

namespace EvtaRel.Hybrid;

/// <summary>
/// Tells the embedded browser which language to run spell-checking in, before the browser process starts.
/// </summary>
/// <remarks>
/// WebView2 takes its spell-check language from the environment options it is created with, and there is no property to
/// change it afterwards.
/// </remarks>
internal static class SpellingLanguage
{
    /// <summary>New Zealand English.</summary>
    public const string Language = "en-NZ";

    /// <summary>Sets the language on the environment options each time the host initialises its web view.</summary>
    public static void Attach(HybridWebView host)
    {
        // A new options object is assigned, so any environment options an earlier handler set on
        // this event are replaced. Adding the handler twice sets the same value twice.
        host.BlazorWebViewInitializing += (_, e) =>
            e.EnvironmentOptions = new CoreWebView2EnvironmentOptions { Language = Language };
    }
}
