using System.Diagnostics;
using System.Windows;
using EvtaRel.UI.Services;

namespace EvtaRel.Hybrid;

/// <summary>
/// The desktop's PDF export: prints the web view of the window the page is in (the active one,
/// else the shell) to a PDF in the place <see cref="PdfSavePlace"/> gives, and opens the file or
/// shows it in its folder.
/// </summary>
public sealed class WebViewPdfExport : IDocumentExport
{
    public bool CanSavePdf => true;

    public Task<string> SavePdfAsync(string fileName, bool replace = false)
        => Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                ?? Application.Current.MainWindow;
            if (window?.FindName("Host") is not HybridWebView { WebView.CoreWebView2: { } core })
                throw new InvalidOperationException("No page is open to save.");
            var folder = PdfSavePlace.Folder;
            Directory.CreateDirectory(folder);
            var path = PdfSavePlace.PathFor(folder, fileName, replace);
            if (!await core.PrintToPdfAsync(path, null))
                throw new IOException("The PDF was not written.");
            return path;
        }).Task.Unwrap();

    public void Open(string path) => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });

    public void ShowInFolder(string path) => Process.Start("explorer.exe", $"/select,\"{path}\"");
}
