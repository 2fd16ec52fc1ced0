namespace EvtaRel.Hybrid;

/// <summary>
/// Keeps the engine from remembering what is typed into forms: the people's details and
/// passwords typed here are never offered again from the browser's own store.
/// </summary>
internal static class FormAutofill
{
    public static void Attach(HybridWebView host)
        => host.BlazorWebViewInitialized += (_, e) =>
        {
            var settings = e.WebView.CoreWebView2.Settings;
            settings.IsGeneralAutofillEnabled = false;
            settings.IsPasswordAutosaveEnabled = false;
        };
}
