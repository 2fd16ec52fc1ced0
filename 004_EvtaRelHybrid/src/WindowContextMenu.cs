using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace EvtaRel.Hybrid;

/// <summary>
/// The engine's right-click menu, cut down to editing: no Back, Reload, Save as, Print or
/// Inspect, which belong to a browser and not to this window. Where nothing is left, no menu
/// opens.
/// </summary>
internal static class WindowContextMenu
{
    /// <summary>The engine's names of the items that stay.</summary>
    internal static readonly HashSet<string> Kept = new(StringComparer.OrdinalIgnoreCase)
    {
        "undo", "redo", "cut", "copy", "paste", "pasteAndMatchStyle", "selectAll", "spellCheck",
    };

    public static void Attach(Window window, HybridWebView host)
        => host.BlazorWebViewInitialized += (_, e) => e.WebView.CoreWebView2.ContextMenuRequested += (_, args) =>
        {
            var items = args.MenuItems;
            for (var i = items.Count - 1; i >= 0; i--)
            {
                // Spelling suggestions come as commands with no name of their own.
                if (!Kept.Contains(items[i].Name) && !(items[i].Kind == CoreWebView2ContextMenuItemKind.Command && string.IsNullOrEmpty(items[i].Name)))
                    items.RemoveAt(i);
            }
            if (items.Count == 0)
                args.Handled = true;
        };
}
